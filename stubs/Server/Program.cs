// Stand-in for the game maker's info-message and remote-settings web server (LRServerApi's "api/"): loopback HTTP only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StubServer
{
	/// <summary>
	/// GET /api/messages/app/{appId}?version=2&amp;lang=xx[&amp;debug=1] → {"messages":[...]}: the messages of
	/// messages.json whose app_id matches and whose date_start..date_end holds today (debug_only ones only
	/// with debug=1). GET /api/remote-settings/id/{appId}?lang=..&amp;ct=N → {"settings":[{"k":..,"v":..}]}
	/// from settings.json (an object: remote-settings id → list of k/v pairs). Files are read on every request.
	/// </summary>
	public static class InfoServer
	{
		/// <summary>
		/// Serves two JSON endpoints on loopback: Main takes an optional port (default 5080) and
		/// data folder, Start opens an HttpListener, and RunningServer's background loop passes
		/// each request to Handle. Handle splits the path into unescaped segments and routes it to
		/// Messages or Settings. Messages keeps the app's messages whose inclusive date range holds
		/// today, and Settings returns one list from settings.json; both files are re-read on each
		/// request. A non-GET request gives 405, any other path 404, and an exception a JSON error
		/// with 500. Main waits for Ctrl+C or process exit and then disposes the server.
		/// </summary>
		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 5080;
			string dataDir = args.Length > 1 ? args[1] : AppContext.BaseDirectory;
			using (var server = Start(port, dataDir, Console.WriteLine))
			{
				Console.WriteLine("server: listening on http://127.0.0.1:" + port + "/api/ (data: " + dataDir + "); Ctrl+C stops");
				var stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
				AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
				stop.Wait();
			}
			return 0;
		}

		/// <summary>
		/// Starts listening at once on http://127.0.0.1:port/ (and localhost); Stop/Dispose ends it.
		/// log (if given) gets a line per request: "server: GET /api/... -> 200".
		/// </summary>
		public static RunningServer Start(int port, string dataDir, Action<string> log = null)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Prefixes.Add("http://localhost:" + port + "/");
			listener.Start();
			return new RunningServer(listener, port, dataDir, log);
		}

		internal static void Handle(HttpListenerContext context, string dataDir, Action<string> log)
		{
			int status = 200;
			string body;
			try
			{
				var request = context.Request;
				var parts = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
				if (request.HttpMethod != "GET")
				{
					status = 405;
					body = "{\"error\":\"method not allowed\"}";
				}
				else if (parts.Length == 4 && parts[0] == "api" && parts[1] == "messages" && parts[2] == "app")
					body = Messages(dataDir, parts[3], request.QueryString["debug"] == "1");
				else if (parts.Length == 4 && parts[0] == "api" && parts[1] == "remote-settings" && parts[2] == "id")
					body = Settings(dataDir, parts[3]);
				else
				{
					status = 404;
					body = "{\"error\":\"not found\"}";
				}
			}
			catch (Exception ex)
			{
				status = 500;
				body = new JsonObject { ["error"] = ex.Message }.ToJsonString();
			}

			log?.Invoke("server: " + context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + status);
			var bytes = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private static string Messages(string dataDir, string appId, bool debug)
		{
			var today = DateTime.Today;
			var all = ReadJson(Path.Combine(dataDir, "messages.json")) as JsonArray ?? new JsonArray();
			var result = new JsonArray();
			foreach (var message in all.OfType<JsonObject>())
			{
				if ((string)message["app_id"] != appId) continue;
				if (!debug && message["debug_only"] is JsonValue d && d.TryGetValue(out bool debugOnly) && debugOnly) continue;
				if (Date(message, "date_start") is DateTime start && today < start) continue;
				if (Date(message, "date_end") is DateTime end && today > end) continue;
				result.Add(message.DeepClone());
			}
			return new JsonObject { ["messages"] = result }.ToJsonString();
		}

		private static string Settings(string dataDir, string appId)
		{
			var all = ReadJson(Path.Combine(dataDir, "settings.json")) as JsonObject ?? new JsonObject();
			var settings = all[appId] is JsonArray list ? list.DeepClone() : new JsonArray();
			return new JsonObject { ["settings"] = settings }.ToJsonString();
		}

		private static DateTime? Date(JsonObject message, string field)
		{
			var text = message[field] is JsonValue v && v.TryGetValue(out string s) ? s : null;
			if (string.IsNullOrEmpty(text)) return null;
			return DateTime.Parse(text, CultureInfo.InvariantCulture).Date;
		}

		private static JsonNode ReadJson(string path)
		{
			return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
		}
	}

	/// <summary>A started server; Stop (or Dispose) closes the listener and waits for its loop to end.</summary>
	public sealed class RunningServer : IDisposable
	{
		private readonly HttpListener _listener;
		private readonly Task _loop;
		private readonly Action<string> _log;

		public int Port { get; }
		public string DataDir { get; }
		public string BaseUrl => "http://127.0.0.1:" + Port + "/api/";

		internal RunningServer(HttpListener listener, int port, string dataDir, Action<string> log)
		{
			_listener = listener;
			_log = log;
			Port = port;
			DataDir = dataDir;
			_loop = Task.Run(Loop);
		}

		private async Task Loop()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
				catch (Exception) { return; } // stopped
				try { InfoServer.Handle(context, DataDir, _log); }
				catch (Exception) { } // client went away
			}
		}

		public void Stop()
		{
			if (!_listener.IsListening) return;
			_listener.Stop();
			_listener.Close();
			_loop.Wait(TimeSpan.FromSeconds(5));
		}

		public void Dispose() => Stop();
	}
}
