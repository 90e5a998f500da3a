// Stand-in for Unity's UnityEngine.WWW: a real HTTP GET on a background task, waited for with `yield return` (loopback addresses only).
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private volatile bool _done;
        private string _text, _error;
        private readonly Task _request;

        public WWW(string url)
        {
            // No outside network address is ever called.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.IsLoopback)
            {
                _error = "not called: only loopback addresses are reachable (" + url + ")";
                _done = true;
                return;
            }
            _request = Task.Run(async () =>
            {
                try
                {
                    using (var response = await Client.GetAsync(uri))
                    {
                        _text = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    _error = e.Message;
                }
                finally
                {
                    _done = true;
                }
            });
        }

        /// <summary>
        /// True until the request has finished (answered or failed). The frame loop runs on simulated
        /// time, faster than the wire, so the first look waits for the answer: a loopback request is
        /// answered on the frame after it was made, whatever the machine's speed.
        /// </summary>
        public override bool keepWaiting
        {
            get { _request?.Wait(); return !_done; }
        }

        /// <summary>The answer's body ("" until done).</summary>
        public string text
        {
            get { return _done ? _text ?? string.Empty : string.Empty; }
        }

        /// <summary>Null on success; the failure (e.g. "404 Not Found") otherwise.</summary>
        public string error
        {
            get { return _done ? _error : null; }
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s);
        }

        public void Dispose()
        {
        }
    }
}
