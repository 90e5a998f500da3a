/*
 * Plays the game through its UI commands to check the settings panel, theme colours, the rate
 * prompt and launch notifications. Solve and SolveAll turn the stored solution paths of the
 * displayed puzzle into drag commands through Game.Drag. AssertCubeColors compares every visible
 * coloured pipe mesh with the path colours of a theme. Tests reuse data and cloud directories
 * across Game instances, so the next launch sees saved settings and launch counts. Shared values
 * changed by a test, such as Device.AppVersion, are restored in finally.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Game settings, rate prompt and notifications.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>The drag along the stored solution of the shown puzzle's n-th colour.</summary>
        private static string Solve(int color)
        {
            // Single throws if the puzzle has no path of that colour or more than one.
            return Game.Drag(App.current.gameCube.displayedPuzzle.Paths.Single(p => p.Color == color));
        }

        internal static string[] SolveAll()
        {
            return App.current.gameCube.displayedPuzzle.Paths.Select(Game.Drag).ToArray();
        }

        /// <summary>The pipes and dots on the cube (not the empty tiles) have the colours of that puzzle theme.</summary>
        private static void AssertCubeColors(int theme)
        {
            // Meshes on inactive objects or with zero alpha are skipped, and at least one must
            // remain.
            var colors = Resources.FindObjectsOfTypeAll<CubePipeMesh>()
                .Where(m => m.gameObject.activeInHierarchy && m.color.a > 0).Select(m => m.color).ToList();
            Assert.NotEmpty(colors);
            Assert.All(colors, c => Assert.Contains(c, PuzzleThemeManager.current.themes[theme].PathColors));
        }

        [Fact]
        public void SettingsPanelTogglesSoundLabelsAndTheme()
        {
            string data = Game.Fresh(), cloud = Game.Fresh();
            using (var game = new Game(data, cloud))
            {
                game.Do("click Play", "click Starter", "click 1");
                // The Sound button is listed only once the settings panel is open.
                Assert.DoesNotContain("Button Sound", game.Look());
                Assert.Contains("Image Sound: sound on", game.Do("click Settings", "look"));
                Assert.Equal(1, AudioListener.volume);
                Assert.Contains("Image Sound: sound off", game.Do("click Sound", "look"));
                Assert.Equal(0, AudioListener.volume);

                // Makes one move so the Moves text can show that toggling labels leaves the game
                // state alone.
                game.Do(Solve(1));
                var cube = Scene.CubeView();
                Assert.DoesNotContain("Label ", game.Look());
                var look = game.Do("click Labels", "look");
                // Eight labels appear on this level, and the camera view stays as it was.
                Assert.Equal(8, look.Split('\n').Count(l => l.StartsWith("Label Label")));
                Assert.Equal(cube, Scene.CubeView());
                Assert.Contains("Text Moves: 1", look);

                AssertCubeColors(0);
                // Theme switches the pipe colours from theme 0 to theme 1 without moving the view.
                game.Do("click Theme");
                AssertCubeColors(1);
                Assert.Equal(cube, Scene.CubeView());

                // A second click on Settings closes the panel.
                Assert.DoesNotContain("Button Sound", game.Do("click Settings", "look"));
            }
            using (var game = new Game(data, cloud))
            {
                // The second launch reads back the saved sound, labels and theme.
                Assert.Equal(0, AudioListener.volume);
                var look = game.Do("click Play", "click Starter", "click 1", "click Settings", "look");
                Assert.Contains("Image Sound: sound off", look);
                Assert.Contains("Label Label", look);
                AssertCubeColors(1);
                // Toggling both back and restarting the level restores volume 1 and theme 0.
                game.Do("click Sound", "click Theme", "click Restart");
                Assert.Equal(1, AudioListener.volume);
                AssertCubeColors(0);
            }
        }

        [Fact]
        public void RatePromptEveryFifthLaunchOfAVersionAndAfterAPerfectSolve()
        {
            string data = Game.Fresh(), cloud = Game.Fresh();
            // Each call is a fresh launch over the same directories, with the app version set
            // before the game starts, and it returns everything that launch printed.
            string Launch(string version, params string[] commands)
            {
                using (var game = new Game(data, cloud, () => Device.AppVersion = version))
                {
                    game.Do(commands);
                    return game.Output;
                }
            }
            try
            {
                var first = Launch("1.0");
                // The first launch schedules notification 501 for the next day and 502 for a week
                // later; only the date part is matched.
                Assert.Contains($"notification: 501 at {DateTime.Now.AddDays(1):yyyy-MM-dd} ", first);
                Assert.Contains($"notification: 502 at {DateTime.Now.AddDays(7):yyyy-MM-dd} ", first);
                Assert.Contains("Daily Puzzles - 6 new daily puzzles are waiting for you!", first);

                // An update: this launch does not count. Two puzzles, then after 120 s a perfect third.
                var update = Launch("1.1", "click Play", "click Starter", "click 1");
                Assert.DoesNotContain("dialog:", update);
                using (var game = new Game(data, cloud, () => Device.AppVersion = "1.1"))
                {
                    game.Do("click Play", "click Starter", "click 1");
                    game.Do(SolveAll());
                    game.Do("click Next");
                    game.Do(SolveAll());
                    // The first two solves and 120 s of play do not prompt; the third solve, which
                    // is perfect, does.
                    Assert.DoesNotContain("dialog:", game.Do("click Next", "wait 120"));
                    var perfect = game.Do(SolveAll());
                    Assert.Contains("dialog: Rate Cube Puzzle: If you enjoy Cube Puzzle", perfect);
                    Assert.Contains("Dialog button \"No Thanks\"", game.Look());
                    // No Thanks opens no link and closes the dialog.
                    Assert.DoesNotContain("url:", game.Do("click No Thanks"));
                    Assert.DoesNotContain("Dialog:", game.Look());
                }
                // The 1.1 launch inside the using above counts as the first, and these three count
                // as the second to fourth, with no prompt.
                for (int launch = 4; launch <= 6; launch++)
                    Assert.DoesNotContain("dialog:", Launch("1.1"));
                // On the fifth counted launch of 1.1 the prompt shows and OK opens the store page;
                // the five launches after it show no prompt.
                var fifth = Launch("1.1", "click OK");
                Assert.Contains("dialog: Rate Cube Puzzle", fifth);
                Assert.Contains("url: market://details?id=com.example.cubepuzzle", fifth);
                for (int launch = 8; launch <= 12; launch++)
                    Assert.DoesNotContain("dialog:", Launch("1.1"));
            }
            finally
            {
                // Puts back the version the other tests expect.
                Device.AppVersion = "1.0";
            }
        }

        [Fact]
        public void RateDialogConditionsAreCheckedInOrder()
        {
            using (var game = new Game())
            {
                var app = App.current;
                var data = DataManager.current;
                // Caps the prompts per session at 2 for the checks below.
                app.rateDialogMaxDisplays = 2;
                bool Asks(bool ignorePlayConditions = false)
                {
                    // Searches only the output printed by this call, and dismisses any dialog so
                    // the next call starts clean.
                    int start = game.Output.Length;
                    app.ShowAskRateDialog(ignorePlayConditions);
                    bool asked = game.Output.Substring(start).Contains("dialog: Rate");
                    if (asked) game.Do("click No Thanks");
                    return asked;
                }

                // The conditions are checked one at a time, and each is made to pass before the
                // next is tested.
                data.puzzlesSolvedThisSession = 3;
                Assert.False(Asks());                       // 120 s since the start
                game.Do("wait 120");
                data.puzzlesSolvedThisSession = 2;
                Assert.False(Asks());                       // 3 puzzles this session
                data.puzzlesSolvedThisSession = 3;
                // (the phone's ad profile has no interstitials: one is taken as shown now)
                typeof(AdsManager).GetProperty("LastInterstitialTime").SetValue(AdsManager.current, Time.time);
                Assert.False(Asks());                       // 30 s after an interstitial
                game.Do("wait 30");
                Assert.True(Asks());
                Assert.False(Asks());                       // 120 s since the last one
                game.Do("wait 120");
                Assert.True(Asks());
                game.Do("wait 120");
                Assert.False(Asks());                       // at most 2 a session
                // With ignorePlayConditions the per-session cap of 2 is passed as well.
                Assert.True(Asks(true));                    // a launch prompt skips the play conditions
                data.canShowRateDialog.Value = false;
                Assert.False(Asks(true));                   // but not the opt-out
            }
        }
    }
}
