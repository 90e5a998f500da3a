/*
 * Checks time trials and daily puzzles by driving the game UI and reading the shown puzzle and the
 * timer. Shown is the puzzle on the game cube, and SecondsLeft reads the timer text. Time passes
 * through wait commands, so timer colours and the end of a trial can be checked at set seconds.
 * The last test feeds DailyPuzzlesManager.LoadPuzzleRefs a stream built with BitWriter to check
 * which entries a day picks.
 */
using System;
using System.IO;
using System.Linq;
using GarleVia.Libraries.Flow3D;
using PelnoNor.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Time trial and daily puzzles, through the start's scene and the Player.</summary>
    public class TimeTrialDailyTests
    {
        private static CubePuzzle Shown => App.current.gameCube.displayedPuzzle;

        /// <summary>
        /// Takes the field after the first ':' of the timer text as the seconds, so text like 0:22
        /// gives 22.
        /// </summary>
        private static int SecondsLeft => int.Parse(App.current.gameScreen.textTimeLeft.text.Split(':')[1]);

        [Fact]
        public void TimeTrialCountsSolvedLevelsUntilTimeIsUpAndKeepsTheBest()
        {
            using (var game = new Game())
            {
                game.Do("click Time Trial", "click Easy", "click 30 seconds");
                game.SolveShown();
                // Going back and choosing the duration again starts a new trial, so the count and
                // the level restart at 1.
                game.Do("back", "click 30 seconds");                    // leaving mid-trial: a new trial
                var look = game.Look();
                Assert.Contains("Text Title: Level 1", look);
                // Time trial levels show no Moves text.
                Assert.DoesNotContain("Text Moves", look);
                Assert.Contains("Button Previous \"<\" (disabled)", look);
                var first = Shown;
                game.SolveShown();
                Assert.NotSame(first, Shown);                            // the next random level
                Assert.Contains("Text Title: Level 2", game.Look());
                var timer = App.current.gameScreen.textTimeLeft;
                Assert.Equal(Color.white, timer.color);
                // Waits until 8 s remain, when the timer turns orange; 4 s later, with 4 left, it
                // turns red, and 5 s more ends the trial.
                game.Do("wait " + (SecondsLeft - 8));
                Assert.Equal(new Color(1, 0.5f, 0), timer.color);
                game.Do("wait 4");
                Assert.Equal(Color.red, timer.color);
                look = game.Do("wait 5", "look");
                Assert.Contains("Text Title: New Record!", look);
                // One solved level beats the stored best of 0, so the record screen shows.
                Assert.Contains("Text Message: You solved 1 puzzles in 30 Seconds", look);

                // A restarted trial with no solve ends as Time's Up, and Close returns to the list
                // showing best 1 for 30 seconds.
                look = game.Do("click Restart", "look");
                Assert.DoesNotContain("New Record!", look);
                Assert.Contains("Text Title: Level 1", look);
                look = game.Do("wait 30", "look");
                Assert.Contains("Text Title: Time's Up", look);
                look = game.Do("click Close", "look");
                Assert.Contains("Text Title: 30 Seconds\nText Best: Best: 1", look);
                Assert.Contains("Text Title: Time Trial", look);
            }
        }

        [Fact]
        public void TheBestStreakIsKeptPerDifficultyAndDurationAndTheLastDifficultyIsHighlighted()
        {
            var data = Game.Fresh();
            using (new Game(data))
            {
                // Difficulty 2 with 60 s is the medium one-minute best, as the checks below show.
                PlayerProgressManager.current.TimeTrial_SetBestStreak(2, 60, 4);
                DataManager.current.lastTimeTrialLevel.Value = 2;
            }
            using (var game = new Game(data))
            {
                var look = game.Do("click Time Trial", "look");
                Assert.Contains("Text Title: 1 Minute\nText Best: Best: 4", look);
                Assert.Contains("Text Title: 30 Seconds\nText Best: Best: 0", look);
                var screen = UnityEngine.Object.FindObjectOfType<ScreenTimeTrial>();
                // The button of the last difficulty, medium, has full red; the other two are
                // dimmed to 0.3.
                Assert.Equal(new[] { 0.3f, 1f, 0.3f }, new[] { screen.buttonEasy, screen.buttonMedium, screen.buttonHard }.Select(b => b.image.color.r));
                // Bests are kept per difficulty, so easy's one-minute best is still 0.
                Assert.Contains("Text Title: 1 Minute\nText Best: Best: 0", game.Do("click Easy", "look"));
            }
        }

        [Fact]
        public void ATieWithTheBestIsNotANewRecord()
        {
            using (var game = new Game())
            {
                // A stored best of 1 that equals this trial's single solve gives Time's Up, not
                // New Record.
                PlayerProgressManager.current.TimeTrial_SetBestStreak(1, 30, 1);
                game.Do("click Time Trial", "click Easy", "click 30 seconds");
                game.SolveShown();
                var look = game.Do("wait 30", "look");
                Assert.Contains("Text Message: You solved 1 puzzles in 30 Seconds", look);
                Assert.Contains("Text Title: Time's Up", look);
            }
        }

        [Fact]
        public void DailyPuzzlesArePlayedAndANewDayAddsThemToTheTotals()
        {
            var data = Game.Fresh();
            using (var game = new Game(data))
            {
                var look = game.Do("click Daily Puzzles", "look");
                Assert.Contains("Text Title: Daily Puzzles", look);
                Assert.Contains("Text TotalStars: Total Stars: 0", look);
                game.Do("click 1");
                var daily = DailyPuzzlesManager.current.dailyPuzzles[0];
                // The pack level that the daily entry refers to, kept for comparison with what is
                // shown.
                var source = LevelPacks.GetBySku(daily.Sku).GetLevel(daily.Number);
                // Dot positions as one sorted string, so the comparison ignores order.
                Func<CubePuzzle, string> dots = p => string.Join(" ", p.AllTiles.Where(t => t.Type == TileType.Dot).Select(t => t.Point.ToString()).OrderBy(s => s));
                // The daily puzzle's dots sit elsewhere than in its source level.
                Assert.NotEqual(dots(source), dots(Shown));              // turned
                var shown = game.Look();
                Assert.Contains("Button Previous \"<\" (disabled)", shown); // the first level of the pack
                // Reopening the puzzle on the same day gives an identical screen.
                Assert.Equal(shown, game.Do("back", "click 1", "look")); // the same every time that day
                for (int level = 0; level < 6; level++)
                {
                    game.SolveShown();
                    game.Do("click Next");
                }
                look = game.Look();
                // Six levels at three stars each make 18.
                Assert.Contains("Text TotalStars: Total Stars: 18", look);
                Assert.Contains("Image LevelBrowserCell(Clone): 3 stars", look);
                // Moves the stored day back by the largest daily count, so the next launch treats
                // these puzzles as belonging to an earlier day.
                DataManager.current.lastDailyPuzzlesDay.Value -= DailyPuzzlesManager.current.dailyPuzzleCounts.Max();
            }
            using (var game = new Game(data))
            {
                // The new day's puzzles start unsolved, while the total stars, puzzles solved (6)
                // and days solved (1) carry over.
                var look = game.Do("click Daily Puzzles", "look");
                Assert.Contains("Text TotalStars: Total Stars: 18", look);
                Assert.DoesNotContain("3 stars", look);
                Assert.Equal(6, DataManager.current.dailyTotalPuzzlesSolved.Value);
                Assert.Equal(1, DataManager.current.dailyTotalDaysSolved.Value);
            }
        }

        [Fact]
        public void LoadPuzzleRefsTakesCountFromTheDayOffsetAndWrapsAround()
        {
            var stream = new MemoryStream();
            var writer = new BitWriter(stream);
            // Stream layout: a 16-bit entry count, then for each entry an 8-bit name length, the
            // name's characters at 8 bits each, a 14-bit level number and a 16-bit random value.
            writer.Write(5, 16);
            for (int i = 0; i < 5; i++)
            {
                writer.Write(4, 8);
                foreach (var b in "pk_" + i) writer.Write(b, 8);
                writer.Write(10 + i, 14);
                writer.Write(1000 + i, 16);
            }
            writer.Flush();
            // Entry i reads back as pk_i, level 10+i and Rand 1000+i.
            var manager = new GameObject("Daily").AddComponent<DailyPuzzlesManager>();
            manager.dailyPuzzleCounts = new[] { 1, 3, 2 };
            // day 1 after 1 Jan 2016 times the largest count: offset 3, then 4 and (wrapped) 0
            stream.Position = 0;
            // The third argument is the number of refs to take.
            var refs = manager.LoadPuzzleRefs(stream, new DateTime(2016, 1, 2), 3);
            Assert.Equal(new[] { "DailyPuzzleRef(pk_3 #13, Rand=1003)", "DailyPuzzleRef(pk_4 #14, Rand=1004)", "DailyPuzzleRef(pk_0 #10, Rand=1000)" },
                refs.Select(r => r.ToString()));
        }
    }
}
