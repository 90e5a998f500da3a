/*
 * Tests drive a Game through menus to check hints, store purchases and ads, reading "store:" and
 * "ad:" output lines and look dumps. Purchases come back unpaid unless Store.ApproveNext is called
 * before the click. The default screen is a 1080x1920 phone, and Tablet starts the game at
 * 1536x2048, where banner and interstitial rules differ. Some tests reach PurchaseManager,
 * DataManager and AdsManager singletons directly to set session counts or call ad methods between
 * commands.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using GarleVia.Libraries.Flow3D;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Hints, store and purchases, ads, through the start's scene and the Player, and the
    /// rules they rest on. The billing stand-in answers unpaid unless a test approves.
    /// </summary>
    public class HintsStoreAdsTests
    {
        private const string Tablet = "1536x2048";

        /// <summary>
        /// The invariant culture keeps a dot as the decimal mark whatever the machine's locale, so
        /// "wait" always parses the number.
        /// </summary>
        private static string Wait(float seconds) => "wait " + seconds.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Keeps the look from "Face 0" to the end, so cube states can be compared without the
        /// counters. A look with no cube makes IndexOf return -1, and Substring then throws.
        /// </summary>
        private static string Cube(string look) => look.Substring(look.IndexOf("Face 0", StringComparison.Ordinal));

        // ---------------------------------------------------------------- hints

        [Fact]
        public void AHintRevealsTheSelectedPathLocksItCountsAsAMoveAndUsesAHint()
        {
            using (var game = new Game())
            {
                // Level 1 starts with 5 hints.
                Assert.Contains("Count: 05", game.Do("click Play", "click Starter", "click 1", "look"));

                // The drag is one move. Hint then reveals the path from the selected tile and
                // costs a hint.
                var look = game.Do("drag 0:1:0 0:2:0", "click Hint", "look");

                Assert.Contains("Count: 04", look);
                Assert.Contains("Face 0 (shown)\nABb\n...\n...\nFace 1 (shown)\nb.D\nb.C\nb..", look);
                var locked = game.Do("drag 0:1:0 1:1:0", "look"); // the hinted path is locked
                Assert.Equal(Cube(look), Cube(locked));
                // Moves is 2 (the drag and the hint), so the locked drag added none and changed no
                // face.
                Assert.Contains("Text Moves: 2", locked);

                // a second hint within minTimeBetweenHints is ignored
                GameController.current.UseHint();
                // Two UseHint calls in a row take only one hint: the count goes from 04 to 03.
                GameController.current.UseHint();
                Assert.Contains("Count: 03", game.Look());
            }
        }

        [Fact]
        public void AtZeroHintsTheDialogOffersAVideoHintAndTheStore()
        {
            using (var game = new Game())
            {
                // Four hints take the count from 5 to 1, and the one on level 2 leaves 0.
                game.Do("click Play", "click Starter", "click 1", "click Hint", "click Hint", "click Hint", "click Hint", "click Next");
                var level2 = game.Do("click Hint", "look");
                Assert.Contains("Count: 00", level2);

                Assert.Contains("Text Title: No Hints Left", game.Do("click Hint", "look"));
                // Watch Video plays a video ad and back closes the dialog. The next Hint then
                // works and changes the cube, so the video gave one hint.
                Assert.Contains("ad: video", game.Do("click Watch Video", "back"));
                var look = game.Do("click Hint", "look");
                Assert.DoesNotContain("No Hints Left", look);
                Assert.NotEqual(Cube(level2), Cube(look));

                // Store opened from the dialog shows x 0. Back returns to the dialog, not to the
                // level.
                Assert.Contains("Text HintsTitle: x 0", game.Do("click Hint", "click Store", "look"));
                var back = game.Do("back", "look");
                Assert.Contains("No Hints Left", back);
                Assert.DoesNotContain("HintsTitle", back);
            }
        }

        [Fact]
        public void ALaunchOnALaterDayAddsTheDailyHintAndShowsTheToastASecondLater()
        {
            string data = Game.Fresh(), cloud = Game.Fresh();
            using (var game = new Game(data, cloud))
                DataManager.current.lastConnectionDay.Value--;
            using (var game = new Game(data, cloud))
            {
                // The toast is not shown at launch, only after a further wait. The store then
                // shows 6 hints: 5 base plus 1 daily.
                Assert.DoesNotContain("daily hint", game.Look());
                Assert.Contains("Text Text: Your free daily hint is waiting for you!", game.Do("wait 0.5", "look"));
                Assert.Contains("x 6", game.Do("click Store", "look"));
            }
        }

        [Fact]
        public void TheBaseHintsComeOnceAndTheDailyHintOnceOnTheFirstLaunchOfALaterDay()
        {
            string data = Game.Fresh(), cloud = Game.Fresh();
            // Launch reads the hints at start, spends one, then moves the stored day back by
            // daysBack.
            int Launch(int daysBack = 0)
            {
                using (var game = new Game(data, cloud))
                {
                    int hints = PurchaseManager.current.hintsLeft;
                    PurchaseManager.current.ConsumeHint();
                    DataManager.current.lastConnectionDay.Value -= daysBack;
                    return hints;
                }
            }

            // Trace: launch 1 gets 5 base hints and leaves 4. Launch 2 is the same day, reads 4,
            // leaves 3 and moves 3 days back. Launch 3 adds the daily hint, 3 + 1 = 4, and leaves
            // 3. Launch 4 is the same day again, so it reads 3 with no bonus.
            Assert.Equal(5, Launch());
            Assert.Equal(4, Launch(daysBack: 3));
            Assert.Equal(4, Launch());
            Assert.Equal(3, Launch());
        }

        // ---------------------------------------------------------------- store

        [Fact]
        public void TheStoreListsHintsPricesAndPacksAndEveryPurchaseIsAnsweredUnpaid()
        {
            using (var game = new Game())
            {
                var look = game.Do("click Store", "look");
                Assert.Contains("Text HintsTitle: x 5", look);
                Assert.Contains("Button Buy All \"Buy\"", look);
                // Exactly one price line is shown.
                Assert.Single(look.Split('\n'), l => l.StartsWith("Text Price:"));
                // Category titles give their text after ": ", and pack buttons give their quoted
                // label.
                var listed = look.Split('\n').Where(l => l.StartsWith("Text CategoryTitle") || l.StartsWith("Button StorePackItem"))
                    .Select(l => l.Contains(":") ? l.Substring(l.IndexOf(':') + 2) : l.Split('"')[1]).Select(s => s.Trim());
                string[] Bonus(PackCategory c) => LevelPacks.Packs.Where(p => p.Additional && p.Category == c).Select(p => p.Title).ToArray();
                // Only Additional packs are sold, listed as "Classic" and its bonus packs, then "6
                // Sides" and its bonus packs.
                Assert.Equal(new[] { "Classic" }.Concat(Bonus(PackCategory.Classic)).Append("6 Sides").Concat(Bonus(PackCategory.SixSides)), listed);

                var bought = game.Do("click Hints 10", "click Hints 25", "click Hints 50", "click Buy All", "click Lost Levels");
                // Each of the five buy clicks gets a "not paid" answer. The store stays unchanged
                // and the banner stays up.
                Assert.Equal(5, bought.Split('\n').Count(l => l.StartsWith("store: ") && l.Trim().EndsWith(" not paid")));
                Assert.Equal(look, game.Look());
                Assert.DoesNotContain("banner hidden", game.Output);

                // Free Hint plays a video ad and adds one hint, from 5 to 6.
                Assert.Contains("ad: video", game.Do("click Free Hint"));
                Assert.Contains("Text HintsTitle: x 6", game.Look());
            }
        }

        [Fact]
        public void AFreeHintIsAddedAtMostOnceInTheMinimumInterval()
        {
            using (var game = new Game())
            {
                // Two quick clicks add only one hint. After minTimeBetweenFreeHints, another click
                // brings the count to 7.
                game.Do("click Store", "click Free Hint", "click Free Hint");
                Assert.Contains("x 6", game.Look());
                Assert.Contains("x 7", game.Do(Wait(PurchaseManager.current.minTimeBetweenFreeHints), "click Free Hint", "look"));
            }
        }

        [Fact]
        public void AnApprovedHintsPurchaseCreditsTheAmountAndRemovesTheBanner()
        {
            using (var game = new Game())
            {
                game.Do("click Store");
                // ApproveNext comes before the click so that this purchase is paid.
                Store.ApproveNext();
                var shown = game.Do("click Hints 25", "look");

                Assert.Contains("store: net.torbefen.flow3d.hints_25 paid", shown);
                // 5 + 25 = 30 hints. Paying hides the banner, and the game camera gets the full
                // 1080x1920 back.
                Assert.Contains("x 30", shown);
                Assert.Contains("ad: banner hidden", shown);
                Assert.Equal(new Rect(0, 0, 1080, 1920), App.current.gameCamera.pixelRect);
            }
        }

        [Fact]
        public void AnApprovedPackLeavesTheStoreAndJoinsThePackList()
        {
            using (var game = new Game())
            {
                game.Do("click Store");
                Store.ApproveNext();
                var store = game.Do("click Easy 2", "look");

                // The bought pack leaves the store but the pass stays. The pack then shows in the
                // 6 Sides pack list.
                Assert.DoesNotContain("\"Easy 2\"", store);
                Assert.Contains("All-Access Pass", store);
                Assert.Contains("Button PackListItem(Clone) \"Easy 2\"", game.Do("back", "click Play", "click 6 Sides", "look"));
            }
        }

        [Fact]
        public void TheAllAccessPassUnlocksEveryPackAndHidesThePass()
        {
            using (var game = new Game())
            {
                game.Do("click Store");
                Store.ApproveNext();
                var store = game.Do("click Buy All", "look");

                Assert.DoesNotContain("All-Access Pass", store);
                Assert.DoesNotContain("StorePackItem", store);
                // Every pack reports as purchased, including the free ones, and no store pack item
                // is left.
                Assert.All(LevelPacks.Packs, p => Assert.True(PurchaseManager.current.HasPurchasedPack(p.Sku)));
            }
        }

        // ---------------------------------------------------------------- ads

        [Fact]
        public void OnThePhoneTheBannerIsKeptClearAtTheBottomOfTheGameCameras()
        {
            using (var game = new Game())
            {
                // At launch the phone shows a bottom banner. Every game camera starts 100 px up,
                // with a height of 1920 - 100 = 1820.
                Assert.Contains("ad: banner 320x50 bottom shown", game.Output);
                Assert.All(AdsManager.current.gameCameras, c => Assert.Equal(new Rect(0, 100, 1080, 1820), c.pixelRect));

                // Even with two solves this session and 60 s waited, the phone shows no
                // interstitial.
                DataManager.current.puzzlesSolvedThisSession = 2;
                game.Do("wait 60");
                AdsManager.current.LoadInterstitial();
                AdsManager.current.ShowInterstitialIfReady(null, () => { });
                Assert.DoesNotContain("ad: interstitial", game.Output);
            }
        }

        [Fact]
        public void OnATabletNextShowsAnInterstitialAfterTwoSolvedPuzzlesAndTheFirstDisplayTime()
        {
            using (var game = new Game(screen: Tablet))
            {
                // The tablet has no banner, so the camera covers the whole screen.
                Assert.Equal(new Rect(0, 0, 1536, 2048), App.current.gameCamera.pixelRect);
                game.Do("click Play", "click Starter", "click 1");
                game.SolveShown();
                game.Do("click Next");
                game.SolveShown();
                // Waits until the first display time, measured from the current Time.time.
                game.Do(Wait(AdsManager.current.interstitialDisplayTimes[0] - Time.time));

                string titleWhenShown = null;
                var output = World.Out;
                // The Spy records the screen title at the moment the interstitial line is written,
                // then World.Out is restored.
                World.Out = new Spy(output, l => { if (l.StartsWith("ad: interstitial")) titleWhenShown = App.current.screenTitle; });
                var next = game.Do("click Next", "look");
                World.Out = output;

                // The ad shows while still on Starter 2. Next then goes to Starter 3 without the
                // won dialog. Right after one more solve, Next shows no second ad.
                Assert.Equal("Starter 2", titleWhenShown);
                Assert.Contains("Text Title: Starter 3", next);
                Assert.DoesNotContain("Puzzle Perfect", next);
                game.SolveShown();
                Assert.DoesNotContain("ad: interstitial", game.Do("click Next"));
            }
        }

        [Fact]
        public void AnInterstitialThatFailedToLoadAtStartIsLoadedAgainLater()
        {
            // With NoAdFill set only during start, the first interstitial load fails.
            using (var game = new Game(screen: Tablet, beforeStart: () => Device.NoAdFill = true))
            {
                Device.NoAdFill = false;
                DataManager.current.puzzlesSolvedThisSession = 2;
                game.Do("wait 60");
                AdsManager.current.ShowInterstitialIfReady(null, () => { });
                // The first request shows nothing, and the second one shows the ad.
                Assert.DoesNotContain("ad: interstitial", game.Output);
                AdsManager.current.ShowInterstitialIfReady(null, () => { });
                Assert.Contains("ad: interstitial", game.Output);
            }
        }

        [Fact]
        public void TheAdsLibraryPicksABannerProfileOnThePhone()
        {
            using (var game = new Game())
            {
                // The ads manager is built on a new object with one Bottom profile of weight 1, a
                // bottom banner id and no cameras to resize.
                var ads = new GameObject("Ads").AddComponent<PelnoNor.Ads.AdsManager>();
                ads.adProfiles = new[] { new PelnoNor.Ads.AdsManager.AdProfile { name = "Bottom", weight = 1, bannerPlacement = PelnoNor.Ads.AdsManager.AdProfile.BannerPlacement.Bottom } };
                ads.bannerBottomIds = new PelnoNor.Ads.AdsManager.AdmobIdentifiers { android = "bottom" };
                ads.gameCameras = new Camera[0];
                // The phone's ratio, 1920/1080 ≈ 1.78, is above 1.5. One short wait is enough for
                // the bottom banner with the "bottom" id to show.
                ads.allowBannersAboveScreenSizeRatio = 1.5f;
                Assert.Contains("ad: banner 320x50 bottom shown (bottom)", game.Do("wait 0.1"));
            }
        }

        /// <summary>
        /// Only WriteLine(string) is overridden. Each such line goes to the callback first, then to
        /// the wrapped writer, while other writes stay in this writer's own buffer.
        /// </summary>
        private sealed class Spy : StringWriter
        {
            private readonly TextWriter _to;
            private readonly Action<string> _line;
            public Spy(TextWriter to, Action<string> line) { _to = to; _line = line; }
            public override void WriteLine(string value) { _line(value); _to.WriteLine(value); }
        }

        [Fact]
        public void InterstitialsFollowTheDisplayTimesTheFirstLaunchDelayAndTheSessionLimit()
        {
            using (var game = new Game(screen: Tablet))
            {
                var ads = AdsManager.current;
                // A first-launch delay of 30 s and a limit of 4 shows per session.
                ads.firstAppLaunchExtraInterstitialDelay = 30;
                ads.maxInterstitialsPerSession = 4;
                int calls = 0, finished = 0;
                // Shows waits, sets the session's solved count, loads and requests an
                // interstitial, and reports whether an ad line appeared after that point.
                bool Shows(float after, int solved = 2)
                {
                    game.Do(Wait(after));
                    DataManager.current.puzzlesSolvedThisSession = solved;
                    int before = game.Output.Length;
                    ads.LoadInterstitial();
                    ads.ShowInterstitialIfReady(null, () => finished++);
                    calls++;
                    return game.Output.IndexOf("ad: interstitial", before, StringComparison.Ordinal) >= 0;
                }

                // Trace: at 89 s, one second under 60 + 30, nothing shows. Two seconds later with
                // one solve, still nothing. At the same time with two solves, the ad shows.
                Assert.False(Shows(60 + 30 - Time.time - 1));
                Assert.False(Shows(2, solved: 1));
                Assert.True(Shows(0));
                // Next comes 119 s with nothing, then 1.5 s more and a show. Then 179 s with
                // nothing, 1.5 s more and a show, then 180.5 s and a fourth show. The fifth
                // request, 360 s later, fails on the session limit.
                Assert.False(Shows(120 - 1));
                Assert.True(Shows(1.5f));
                Assert.False(Shows(180 - 1));
                Assert.True(Shows(1.5f));
                Assert.True(Shows(180 + 0.5f));
                Assert.False(Shows(180 * 2));

                // After EnsureInterstitialDismissedDelay, every request's finished callback has
                // run once, even for the nine calls that showed nothing.
                game.Do(Wait(AdsManager.EnsureInterstitialDismissedDelay));
                Assert.Equal(calls, finished);
            }
        }
    }
}
