/*
 * Runs a local info server in-process and checks how the game fetches, shows and limits info
 * messages and how remote settings reach the ad rules. The nested Server picks a free loopback
 * port, starts InfoServer on it with a log callback, and points GAME_SERVER_URL at it. Every Game
 * created inside its using block therefore talks to it, and tests count request lines in that log.
 * DataDir writes the server's data files to a fresh directory. Several Game instances share data
 * and cloud directories to show what persists between launches.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PelnoNor.BrareLinServer;
using PelnoNor.Utils;
using StubServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The info messages and remote settings of the server replacement, started in-process on a
    /// free loopback port with GAME_SERVER_URL pointing at it.
    /// </summary>
    public class ServerTests
    {
        private sealed class Server : IDisposable
        {
            /// <summary>
            /// Holds every line the server logs, in arrival order; Count reads it after the
            /// requests have finished.
            /// </summary>
            public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
            private readonly RunningServer _server;

            public Server(string dataDir)
            {
                // Binding port 0 lets the OS choose a free port; the listener is stopped at once
                // so the server can bind that port itself.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                _server = InfoServer.Start(port, dataDir, Log.Enqueue);
                // Set only after the server has started, so the URL carries the real port; Dispose
                // clears it before stopping the server.
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", _server.BaseUrl);
            }

            /// <summary>
            /// Counts log lines containing the text, so a fragment such as the remote-settings path
            /// also matches requests whose query, like ct=, varies.
            /// </summary>
            public int Count(string part) => Log.Count(line => line.Contains(part));

            public void Dispose()
            {
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
                _server.Dispose();
            }
        }

        private static string DataDir(string file, string json)
        {
            var dir = Game.Fresh();
            // The tests write JSON with single quotes inside verbatim strings, and those are
            // turned into double quotes here.
            File.WriteAllText(Path.Combine(dir, file), json.Replace('\'', '"'));
            return dir;
        }

        [Fact]
        public void TheMessageShowsBeforeTheNextScreenAndTheSettingsChangeTheAds()
        {
            // the shipped data: one message for the app; a debug-only, an outdated and another app's never show
            using (var server = new Server(AppContext.BaseDirectory))
            {
                // The three launches below reuse the same data and cloud directories, so view
                // counts and the settings fetch time carry over.
                string data = Game.Fresh(), cloud = Game.Fresh();
                using (var game = new Game(data, cloud))
                {
                    // Expects exactly one message request carrying the app id, version 2 and
                    // language en, answered 200.
                    Assert.Equal(1, server.Count("GET /api/messages/app/googleplay@com.example.cubepuzzle?version=2&lang=en -> 200"));
                    // The ct parameter is left open, since only the request count matters.
                    Assert.Equal(1, server.Count("GET /api/remote-settings/id/cubepuzzle?lang=en&ct="));
                    var ads = AdsManager.current;
                    // These ad values come from the shipped remote settings.
                    Assert.Equal(new[] { 90, 150, 240 }, ads.interstitialDisplayTimes);
                    Assert.Equal((3, 10, 300), (ads.minPuzzlesSolvedBeforeInterstitials, ads.maxInterstitialsPerSession, ads.firstAppLaunchExtraInterstitialDelay));

                    // The message opens when Play is pressed, before the Packs screen it leads to.
                    var look = game.Do("click Play", "look");
                    Assert.Contains("Text Title: New puzzles!", look);
                    Assert.Contains("Text Message: Fresh daily puzzles", look);
                    var screen = UnityEngine.Object.FindObjectOfType<ScreenInfoMessageFullscreen>();
                    // The title colour and the centred text come from the message flags.
                    Assert.Equal("#FFC107".ParseHex(), screen.textTitle.color);
                    Assert.Equal(TextAnchor.MiddleCenter, screen.textMessage.alignment);

                    // Read More opens the link and continues to Packs; back then skips the
                    // message.
                    var after = game.Do("click Read More", "look");
                    Assert.Contains("url: https://example.com/cubepuzzle/news", after);
                    Assert.Contains("Text Title: Packs", after);
                    Assert.DoesNotContain("New puzzles!", game.Do("back", "look")); // the message is not on the back stack
                }
                using (var game = new Game(data, cloud))
                {
                    Assert.Equal(1, server.Count("remote-settings")); // fetched at most every 12 hours
                    Assert.Equal(3, AdsManager.current.minPuzzlesSolvedBeforeInterstitials); // kept
                    // The second view comes from a different button, Daily Puzzles.
                    Assert.Contains("Text Title: New puzzles!", game.Do("click Daily Puzzles", "look"));
                }
                using (var game = new Game(data, cloud))
                {
                    var look = game.Do("click Play", "look"); // max_view_count 2 reached
                    Assert.DoesNotContain("Button OK", look);
                    Assert.Contains("Text Title: Packs", look);
                }
            }
        }

        [Fact]
        public void FlagsAreKeyValuePairsAndABareKeyReadsTrue()
        {
            // Flags are split on ';' and the space after it is ignored. A key=value pair gives its
            // value and a bare key gives "true". GetFlag matches whole keys, so title does not
            // match title_color, and a message without flags has none.
            var message = new InfoMessage { flags = "title_color=#FFC107; center_text" };

            Assert.Equal("#FFC107", message.GetFlag("title_color"));
            Assert.Equal("true", message.GetFlag("center_text"));
            Assert.Null(message.GetFlag("title"));
            Assert.False(new InfoMessage().HasFlag("center_text"));
        }

        [Fact]
        public void AMessageWaitsForItsLaunchCountShowsAtMostItsViewCountAndAnOptOutEndsIt()
        {
            // Message a waits for the second launch, allows five views and has an action that
            // opens another app's store page and stops future displays; b shows from the first
            // launch, once.
            var dir = DataDir("messages.json", @"[
                { 'id': 'a', 'app_id': 'googleplay@test', 'first_display_after_launches': 2, 'max_view_count': 5,
                  'actions': [ { 'label': 'Get', 'target_type': 'download', 'target': 'com.example.other', 'prevents_future_displays': true } ] },
                { 'id': 'b', 'app_id': 'googleplay@test', 'first_display_after_launches': 1, 'max_view_count': 1, 'actions': [] } ]");
            using (new Server(dir))
            using (var game = new Game())
            {
                InfoMessage Launch()
                {
                    // Each launch builds a new manager over the same "rules" prefs, so launch and
                    // view counts persist between calls.
                    var manager = new LRInfoMessageManager(new ES2Prefs("rules"), "googleplay@test");
                    manager.IncrementLaunchCount();
                    manager.CheckForUpdates("en");
                    // Gives the fetch started by CheckForUpdates time to finish before the queue
                    // is read.
                    game.Do("wait 1");
                    var message = manager.PopNextMessageToDisplay();
                    // At most one message is queued per launch.
                    Assert.Null(manager.PopNextMessageToDisplay());
                    return message;
                }

                // On launch 1 only b qualifies; by launch 2 b has used its single view and a now
                // qualifies.
                Assert.Equal("b", Launch().id);
                var optOut = Launch();
                Assert.Equal("a", optOut.id);
                // Running the opt-out action opens the market link, and the third launch gets
                // nothing even though a has views left.
                optOut.actions[0].actionFunc();
                Assert.Contains("url: market://details?id=com.example.other", game.Output);
                Assert.Null(Launch());
            }
        }

        [Fact]
        public void SettingsReadInvariantlyABadTimingsListKeepsTheOldOnesAndAFetchWaits12Hours()
        {
            // The timings value has a non-number in the middle; the other keys exercise the typed
            // getters.
            var dir = DataDir("settings.json", @"{ 'cubepuzzle': [
                { 'k': 'interstitial_timings', 'v': '90,x,240' }, { 'k': 'interstitial_min_puzzles_solved', 'v': '4' },
                { 'k': 'i', 'v': '7' }, { 'k': 'f', 'v': '1.5' }, { 'k': 'bad', 'v': 'x' },
                { 'k': 't', 'v': 'TRUE' }, { 'k': 'one', 'v': '1' }, { 'k': 'yes', 'v': 'yes' } ] }");
            var culture = CultureInfo.CurrentCulture;
            // This culture uses ',' as the decimal separator and '.' as the group separator, so
            // any culture-dependent parse of 1.5 would go wrong.
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo.CurrentCulture = comma;
            try
            {
                using (var server = new Server(dir))
                {
                    string data = Game.Fresh();
                    using (var game = new Game(data))
                    {
                        // The bad list is logged as a FormatException and the previous timings 60,
                        // 120 and 180 stay, while the separate min-puzzles key still applies.
                        Assert.Contains("log: exception: FormatException", game.Output);
                        Assert.Equal(new[] { 60, 120, 180 }, AdsManager.current.interstitialDisplayTimes);
                        Assert.Equal(4, AdsManager.current.minPuzzlesSolvedBeforeInterstitials);

                        var settings = App.current.remoteSettings;
                        // GetInt returns the default for an unparsable or missing key.
                        Assert.Equal((7, 3, 3), (settings.GetInt("i", 0), settings.GetInt("bad", 3), settings.GetInt("none", 3)));
                        // 1.5 reads as 1.5 despite the comma culture, and an unparsable value
                        // gives the default.
                        Assert.Equal((1.5f, 2f), (settings.GetFloat("f", 0), settings.GetFloat("bad", 2f)));
                        // GetBoolean accepts TRUE in upper case and 1 as true, reads yes as false
                        // even with a true default, and gives the default only when the key is
                        // missing.
                        Assert.Equal((true, true, false, true),
                            (settings.GetBoolean("t", false), settings.GetBoolean("one", false), settings.GetBoolean("yes", true), settings.GetBoolean("none", true)));
                    }

                    // Builds a setup action that stores the last fetch time in the adl_rms prefs.
                    // The time is set the given hours back and stored as whole seconds since the
                    // DateTime built here.
                    Action fetchedHoursAgo(double hours) => () => new ES2Prefs("adl_rms").Set("__adl_pklstftch",
                        (long)(DateTime.UtcNow.AddHours(-hours) - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
                    // 11.9 hours ago is inside the 12-hour window, so no new fetch happens; 12.1
                    // hours is past it, so the count rises to 2.
                    using (new Game(data, null, fetchedHoursAgo(11.9))) Assert.Equal(1, server.Count("remote-settings"));
                    using (new Game(data, null, fetchedHoursAgo(12.1))) Assert.Equal(2, server.Count("remote-settings"));
                }
            }
            finally
            {
                // Restores the culture so that later tests parse as before.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
