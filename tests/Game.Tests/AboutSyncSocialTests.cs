/*
 * Tests drive a Game by text commands and read its Output lines (those starting "social:", "url:"
 * or "share:") and the text dumps from look, to check the About screen, progress reset, cloud
 * sync, leaderboards and achievements. Some tests call the singletons
 * PlayerProgressManager.current, DataManager.current and AppSocialManager.current directly, so
 * they do it only inside a live Game's using block. Restart tests keep DataDir and CloudDir and
 * pass them to a second Game, so the second launch reads what the first one wrote. The
 * CloudDataParser and merge tests work on plain PlayerProgress objects and need no Game.
 */
using System.IO;
using System.Linq;
using GarleVia.Libraries.Flow3D;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// About and reset, cloud sync, leaderboards and achievements, and the progress
    /// rules they rest on.
    /// </summary>
    public class AboutSyncSocialTests
    {
        /// <summary>Every free Classic level at 3 stars, through the game's progress manager.</summary>
        private static void EarnAllFreeClassicStars()
        {
            // The progress manager singleton exists only while a Game is alive, so callers must be
            // inside one.
            var progress = PlayerProgressManager.current;
            foreach (var pack in LevelPacks.Packs.Where(p => p.Category == PackCategory.Classic && !p.Additional))
            {
                // The last level of each free Classic pack goes through UpdateLevelStatus, and the
                // loop then merges 5 moves and 3 stars into every level of that pack, so the whole
                // free Classic set reads as fully starred.
                progress.UpdateLevelStatus(pack.Sku, pack.LevelCount - 1, 5, 3);
                foreach (var level in progress.GetPackProgress(pack.Sku)) level.MergeResult(5, 3);
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndOpensRateEmailAndShare()
        {
            using (var game = new Game())
            {
                // The About screen's version text carries StandIn.Device.AppVersion.
                Assert.Contains("Text Version: Version " + StandIn.Device.AppVersion, game.Do("click About", "look"));

                Assert.Contains("url: market://details?id=", game.Do("click Rate App"));
                // Clicking Rate App clears canShowRateDialog.
                Assert.False(DataManager.current.canShowRateDialog.Value);
                // The mail subject is the app name with each space written as %20, then %20, then
                // the version.
                Assert.Contains("url: mailto:support@example.com?subject=" + App.current.appName.Replace(" ", "%20") + "%20" + StandIn.Device.AppVersion, game.Do("click Email"));
                Assert.Contains("share: " + I2.Loc.ScriptLocalization.Share_Message + " http", game.Do("click Share"));
            }
        }

        [Fact]
        public void ResetAsksFirstAndOnlyAConfirmedResetOfAFullSolveCounts()
        {
            using (var game = new Game())
            {
                // One click of Cloud Sync leaves sync on, as the sync test shows, so the confirmed
                // reset below also deletes the cloud save.
                game.Do("click About", "click Cloud Sync");
                EarnAllFreeClassicStars();

                // Reset Progress opens a confirmation dialog instead of resetting at once.
                Assert.Contains("Dialog button \"Cancel\"", game.Do("click Reset Progress", "look"));
                // A cancelled reset, done twice, sends nothing social, leaves solvedAllResetCount
                // at 0 and keeps the full 450 / 450 stars.
                var cancelled = game.Do("click Cancel", "click Reset Progress", "click Cancel");
                Assert.DoesNotContain("social:", cancelled);
                Assert.Equal(0, DataManager.current.solvedAllResetCount.Value);
                Assert.Contains("Text Stars: 450 / 450", game.Do("back", "click Play", "look"));

                // OK confirms the reset. The counter becomes 1, and the two-times achievement
                // reports 1 of 2, which is 50%.
                var confirmed = game.Do("back", "click About", "click Reset Progress", "click OK");
                Assert.Equal(1, DataManager.current.solvedAllResetCount.Value);
                Assert.Contains("social: achievement gp_ach_stars_allFree_2Times 50%", confirmed);
                Assert.Contains("social: saved game player_progress deleted", confirmed);
                // The cloud save file under CloudDir/savedgames is gone, not just emptied.
                Assert.False(File.Exists(System.IO.Path.Combine(game.CloudDir, "savedgames", "player_progress")));
                var packs = game.Do("back", "click Play", "look");
                Assert.Contains("Text Stars: 0 / 450", packs);
                Assert.DoesNotContain("Text Stars: 450", packs);
                // No Starter level still shows 3 stars after the reset.
                Assert.DoesNotContain("3 stars", game.Do("click Starter", "look"));
            }
        }

        [Fact]
        public void CloudSyncPushesResultsAndAFreshInstallMergesThemBack()
        {
            // The cloud directory outlives the first Game, so the second launch can share it.
            string cloud;
            using (var game = new Game())
            {
                cloud = game.CloudDir;
                Assert.Contains("Image On: sync on", game.Do("click About", "click Cloud Sync", "look"));
                game.Do("back", "click Play", "click Starter", "click 1");
                // Each SolveShown earns 3 stars. With sync on, the solve of level 1 pushes the
                // saved game.
                Assert.Contains("social: saved game player_progress", game.SolveShown());

                // Four backs return to the main menu. The second Cloud Sync click turns sync off,
                // so solving level 2 pushes nothing.
                Assert.Contains("Image Off: sync off", game.Do("back", "back", "back", "back", "click About", "click Cloud Sync", "look"));
                game.Do("back", "click Play", "click Starter", "click 2");
                Assert.DoesNotContain("saved game", game.SolveShown());
            }
            // A new data directory with the old cloud directory acts as a fresh install on the
            // same account.
            using (var game = new Game(Game.Fresh(), cloud))
            {
                game.Do("click Play", "click Starter", "click 3");
                game.SolveShown();
                // Turning sync on merges the cloud copy into local progress. That gives 6 stars: 3
                // for level 1 from the cloud and 3 for level 3 solved here. Level 2 was never
                // pushed, so it adds nothing.
                game.Do("back", "back", "back", "back", "click About", "click Cloud Sync", "back");

                Assert.Contains("Text LastSync: Last sync:", game.Do("click About", "look"));
                Assert.Contains("Text Stars: 6 / 450", game.Do("back", "click Play", "look"));
            }
        }

        [Fact]
        public void ASignOutLastsOverARestart()
        {
            string data, cloud;
            using (var game = new Game())
            {
                (data, cloud) = (game.DataDir, game.CloudDir);
                // The first launch signs in by itself.
                Assert.Contains("social: signed in", game.Output);
                // After this sign-out, a relaunch on the same directories does not sign in again,
                // so the sign-out is stored.
                AppSocialManager.current.SignOut();
            }
            using (var game = new Game(data, cloud))
                Assert.DoesNotContain("social: signed in", game.Output);
        }

        [Fact]
        public void WinsAndTimeTrialsReportOnlyImprovements()
        {
            using (var game = new Game())
            {
                game.Do("click Play", "click Starter", "click 1");
                var first = game.SolveShown();
                // After the first solve, total stars are 3, reported as the score and as 3/500 =
                // 0.6% on the 500-stars achievement.
                Assert.Contains("social: score 3 on gp_ld_totalStars", first);
                Assert.Contains("social: achievement gp_ach_stars_500 0.6%", first);
                game.Do("click Next");
                var second = game.SolveShown();
                // After the second solve there are 6 stars, and 6/100 = 6% on the 100-stars
                // achievement. The 500-stars achievement is not sent again on this solve.
                Assert.Contains("social: score 6 on gp_ld_totalStars", second);
                Assert.Contains("social: achievement gp_ach_stars_100 6%", second);
                Assert.DoesNotContain("gp_ach_stars_500", second);

                // Easy time trial "Time 4": one puzzle is solved, then waiting 300 s lets the
                // trial run out.
                game.Do("back", "back", "back", "back", "click Time Trial", "click Easy", "click Time 4");
                game.SolveShown();
                var trial = game.Do("wait 300");
                // One solve gives a score of 1. The tried-all achievement reports 8.33%, one
                // twelfth.
                Assert.Contains("social: score 1 on gp_ld_timeTrial_easy_5min", trial);
                Assert.Contains("social: achievement gp_ach_timeTrial_triedAll 8.33%", trial);
                // A second run with nothing solved does not beat the stored 1, so nothing is
                // reported.
                Assert.DoesNotContain("social:", game.Do("click Close", "click Time 4", "wait 300"));

                // The Leaderboards list shows the best value sent for each board.
                Assert.Contains("social: leaderboards: gp_ld_timeTrial_easy_5min 1, gp_ld_totalStars 6", game.Do("click Close", "back", "click Leaderboards"));
                Assert.Contains("gp_ach_stars_100 6%", game.Do("click Achievements"));
            }
        }

        [Fact]
        public void CloudDataRoundTripsSeveralPacks()
        {
            var progress = new PlayerProgress();
            // GetPack(sku, count) creates a pack with that many levels. MergeResult takes moves,
            // then stars.
            progress.GetPack("starter", 3)[2].MergeResult(9, 1);
            progress.GetPack("lost", 1)[0].MergeResult(4, 3);
            progress.GetPack("6s_2x2", 2)[1].MergeResult(7, 2);

            var parser = new CloudDataParser();
            // Packing to bytes and parsing back must give the same packs, and the same moves and
            // stars per level.
            var back = parser.ParsePlayerProgress(parser.PackPlayerProgress(progress));

            Assert.Equal(new[] { "starter", "lost", "6s_2x2" }.OrderBy(s => s), back.Packs.Keys.OrderBy(s => s));
            Assert.All(back.Packs, pair => Assert.Equal(
                progress.Packs[pair.Key].Select(l => (l.BestMoves, l.Stars)), pair.Value.Select(l => (l.BestMoves, l.Stars))));
            // Empty input parses to null rather than an empty progress.
            Assert.Null(parser.ParsePlayerProgress(new byte[0]));
        }

        [Fact]
        public void MergeKeepsTheBetterResultOfEitherSideAndAnUnplayedLevelNeverWipesABest()
        {
            // Local starter levels are (5,2), (7,3), (0,0). The cloud has 4 levels: (0,0), (4,2),
            // (0,0), (6,1).
            var local = new PlayerProgress();
            var levels = local.GetPack("starter", 3);
            levels[0].MergeResult(5, 2);
            levels[1].MergeResult(7, 3);
            var cloud = new PlayerProgress();
            cloud.GetPack("starter", 4)[1].MergeResult(4, 2);
            // GetPack without a count returns the 4-level pack created just above.
            cloud.GetPack("starter")[3].MergeResult(6, 1);

            // Each field keeps its better value on its own. Level 1 takes 4 moves from the cloud
            // and 3 stars from local. The cloud's unplayed level 0 does not wipe (5,2), and the
            // local pack grows to the cloud's 4 levels.
            local.MergeWithProgress(cloud);

            Assert.Equal(new[] { (5, 2), (4, 3), (0, 0), (6, 1) }, local.GetPack("starter").Select(l => (l.BestMoves, l.Stars)));
        }

        [Fact]
        public void GlobalProgressCountsFreeSolvesApartFromBonusPackSolves()
        {
            using (new Game())
            {
                // starter is a free pack and easy_2 is not. Each call records one solved level.
                PlayerProgressManager.current.UpdateLevelStatus("starter", 0, 4, 3);
                PlayerProgressManager.current.UpdateLevelStatus("easy_2", 1, 6, 2);

                var classic = PlayerProgressManager.current.ComputeGlobalProgress().GetCategory(PackCategory.Classic);

                // The free-only counts hold only starter's 3 stars and 1 solve. The full counts
                // add easy_2, giving 3 + 2 = 5 stars and 2 solves.
                Assert.Equal((3, 5, 1, 2), (classic.StarsFreeOnly, classic.StarsFull, classic.SolvedFree, classic.SolvedFull));
            }
        }

        [Fact]
        public void ASaveOverADamagedProgressFileWritesItAfresh()
        {
            string data, cloud;
            using (var game = new Game())
            {
                (data, cloud) = (game.DataDir, game.CloudDir);
                PlayerProgressManager.current.UpdateLevelStatus("starter", 0, 4, 3);
                // The progress file is overwritten with junk between two saves.
                File.WriteAllText(System.IO.Path.Combine(data, "player_progress"), "damaged");
                // This save must rewrite the whole file. After the restart both levels read back,
                // including level 0, which was saved before the damage.
                PlayerProgressManager.current.UpdateLevelStatus("starter", 1, 6, 2);
            }
            using (new Game(data, cloud))
            {
                Assert.Equal(3, PlayerProgressManager.current.GetLevelStatus("starter", 0).Stars);
                Assert.Equal(2, PlayerProgressManager.current.GetLevelStatus("starter", 1).Stars);
            }
        }

        [Fact]
        public void SocialCacheSendsOnlyBetterValuesAndCountsSamples()
        {
            using (new Game())
            {
                // A new cache under a fixed name. With nothing stored, a score of 0 counts as
                // greater, but a progress of 0 does not count as higher.
                var cache = new SocialCache("test_cache");
                Assert.True(cache.IsScoreGreater("ld", 0));
                Assert.False(cache.IsProgressHigher("ach", 0));
                cache.SetScore("ld", 10);
                cache.SetProgress("ach", 40);
                // The comparisons are strict: equal values are neither greater nor lower.
                Assert.Equal((false, true, true), (cache.IsScoreGreater("ld", 10), cache.IsScoreGreater("ld", 11), cache.IsScoreLower("ld", 9)));
                Assert.Equal((false, true), (cache.IsProgressHigher("ach", 40), cache.IsProgressHigher("ach", 41)));

                // Sample counts go 1, 2. After ResetSampleCount, a new cache under the same name
                // starts again at 1, so the reset is stored and not only held in this instance.
                Assert.Equal(new[] { 1, 2 }, new[] { cache.IncrementSampleCount("ld"), cache.IncrementSampleCount("ld") });
                cache.ResetSampleCount("ld");
                Assert.Equal(1, new SocialCache("test_cache").IncrementSampleCount("ld"));
            }
        }
    }
}
