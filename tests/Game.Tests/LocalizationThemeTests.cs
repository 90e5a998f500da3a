/*
 * Checks that every shown text comes from the terms file, that language switching and parameter
 * terms work, that time strings are formatted, that theme colours apply, and that UI helpers
 * behave. The localization test builds a copy of the resources with a second language and points
 * World.ResourcesPath at it only for that test, restoring it afterwards. The other tests use the
 * normal resources with a live Game, or call static formatters directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using LevelPacks = GarleVia.Libraries.Flow3D.LevelPacks;
using GarleVia.Libraries.Utils;
using I2.Loc;
using PelnoNor.Themes;
using PelnoNor.Utils;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Localization, UI themes, UI helper components.
    /// </summary>
    public class LocalizationThemeTests
    {
        /// <summary>
        /// A global parameter source that answers only the AUTHOR parameter. While its object is
        /// active, {[AUTHOR]} resolves.
        /// </summary>
        private sealed class Author : RegisterGlobalParameters
        {
            public override string GetParameterValue(string name)
            {
                return name == "AUTHOR" ? "Pelno" : null;
            }
        }

        /// <summary>
        /// A copy of the game's resources whose terms file holds a second language, "Pseudo" (every
        /// text marked with a leading ~), and a term with a parameter.
        /// </summary>
        private static string PseudoResources()
        {
            // The copy goes to a fresh directory, so the game's own resources stay untouched.
            var dir = Game.Fresh();
            foreach (var file in Directory.GetFiles(World.ResourcesPath))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            var lines = File.ReadAllLines(Path.Combine(dir, "I2Languages.csv")).ToList();
            lines.Add("Made By,Made by {[AUTHOR]}");
            // The header gains a Pseudo column, and each row repeats its text with ~ in front. A
            // quoted text keeps its quote first, so a row Play,Play becomes Play,Play,~Play.
            var pseudo = lines.Select((line, i) =>
            {
                if (i == 0) return line + ",Pseudo";
                var text = line.Substring(line.IndexOf(',') + 1);
                return line + "," + (text.StartsWith("\"") ? "\"~" + text.Substring(1) : "~" + text);
            });
            File.WriteAllLines(Path.Combine(dir, "I2Languages.csv"), pseudo);
            return dir;
        }

        [Fact]
        public void EveryTextComesFromTheTermsFileAndALanguageButtonAppliesIt()
        {
            var resources = World.ResourcesPath;
            try
            {
                // The path must change before start so that the game loads the changed terms. The
                // finally block restores it for later tests.
                using (var game = new Game(beforeStart: () => World.ResourcesPath = PseudoResources()))
                {
                    var shown = game.Do("look", "click Time Trial", "look", "back", "click Store", "look", "back",
                        "click About", "look", "back", "click Play", "look", "click Starter", "look", "click 1",
                        "click Settings", "look");
                    shown += game.Do(SettingsTests.SolveAll()) + game.Look();
                    Assert.Contains("Text Title: Puzzle Perfect", shown);
                    // no text empty, unfilled or shown as its term's key
                    var texts = Regex.Matches(shown, @"^(?:Text [^:]*: (.*)|Button .*?""(.*)""(?: \(disabled\))?)\r?$", RegexOptions.Multiline)
                        .Select(m => m.Groups[1].Value + m.Groups[2].Value).ToList();
                    var keys = File.ReadLines(World.ResourcesPath + "/I2Languages.csv").Select(l => l.Split(',')[0]).ToList();
                    Assert.All(texts, t => Assert.True(t.Length > 0 && !Regex.IsMatch(t, @"\{\d\}|\{\[") && (!keys.Contains(t) || ScriptLocalization.Get(t) == t), t));
                    Assert.All(LevelPacks.Packs, p => Assert.False(string.IsNullOrEmpty(p.Description), p.Sku));
                    // Every public static term property, on ScriptLocalization and on its nested
                    // types, must give text.
                    foreach (var type in typeof(ScriptLocalization).GetNestedTypes().Append(typeof(ScriptLocalization)))
                        foreach (var term in type.GetProperties(BindingFlags.Public | BindingFlags.Static))
                            Assert.False(string.IsNullOrEmpty((string)term.GetValue(null)), term.Name);

                    game.Do("back", "back", "back", "back", "click About", "click Pseudo", "back", "click About");
                    // The Pseudo button on About switches the language, and the version then shows
                    // with ~.
                    Assert.Equal("Pseudo", LocalizationManager.CurrentLanguage);
                    Assert.Contains("Text Version: ~Version 1.0", game.Look());
                    // A language missing from the terms leaves the current language unchanged.
                    var unknown = new GameObject("Klingon").AddComponent<SetLanguage>();
                    unknown._Language = "Klingon";
                    unknown.ApplyLanguage();
                    Assert.Equal("Pseudo", LocalizationManager.CurrentLanguage);
                    game.Do("click English", "back", "click About");
                    Assert.Contains("Text Version: Version 1.0", game.Look());

                    // With no parameter source, the placeholder stays as written.
                    Assert.Equal("Made by {[AUTHOR]}", ScriptLocalization.Get("Made By"));
                    var author = new GameObject("Author", typeof(Author));
                    Assert.Equal("Made by Pelno", ScriptLocalization.Get("Made By"));
                    author.SetActive(false);
                    Assert.Equal("Made by {[AUTHOR]}", ScriptLocalization.Get("Made By"));
                }
            }
            finally
            {
                World.ResourcesPath = resources;
            }
        }

        [Theory]
        [InlineData(59, "59 Seconds")]
        [InlineData(60, "1 Minute")]
        [InlineData(150, "2 Minutes")]
        public void TimeTrialTitlesAreFormatTerms(int seconds, string title)
        {
            using (new Game())
            {
                // 59 s stays in seconds. Whole minutes are counted, so 150 s gives "2 Minutes".
                Assert.Equal(title, LocUtils.FormatTimeTrialTitle(seconds));
            }
        }

        [Theory]
        [InlineData(1, true, "1 second")]
        [InlineData(60, true, "1 minute 0 seconds")]
        [InlineData(3725, true, "1 hour 2 minutes 5 seconds")]
        [InlineData(7260, false, "2 hours ")]
        public void LongDurationsNameEachUnit(int seconds, bool complete, string text)
        {
            // 3725 = 3600 + 120 + 5 gives 1 hour, 2 minutes and 5 seconds, with singular units for
            // 1. When complete is false, 7260 shows only "2 hours " with a trailing space.
            Assert.Equal(text, LocUtils.FormatSecondsLong(seconds, complete));
        }

        [Fact]
        public void ThemedElementsTakeTheThemeColours()
        {
            using (var game = new Game())
            {
                var themes = ThemeManager.current;
                // Reads the colour a named theme gives a group.
                Color Of(string theme, string group) => themes.themes.Single(t => t.name == theme).GetEntry(group).color;
                var main = UnityEngine.Object.FindObjectOfType<ScreenMain>().GetComponent<Image>();
                var camera = App.current.backgroundCamera;
                Assert.Equal(Of("Dark", "Background"), main.color);
                Assert.Equal(Of("Dark", "Background"), camera.backgroundColor);

                // A theme change recolours what is already shown, and screens opened later take it
                // too.
                themes.SetCurrentTheme("Light");
                Assert.Equal(Of("Light", "Background"), main.color);
                game.Do("click Play");
                Assert.Equal(Of("Light", "TopBar"), App.current.topBar.GetComponent<Image>().color);
                Assert.Equal(Of("Light", "Background"), UnityEngine.Object.FindObjectOfType<ScreenPackList>().GetComponent<Image>().color);

                Assert.DoesNotContain("Theme not found", game.Output);
                // An unknown theme logs a warning and changes no colour. UseNextTheme goes from
                // Light to Dark.
                themes.SetCurrentTheme("Neon");
                Assert.Contains("log: warning: Theme not found : Neon", game.Output);
                Assert.Equal(Of("Light", "Background"), camera.backgroundColor);
                themes.UseNextTheme();
                Assert.Equal(Of("Dark", "TopBar"), App.current.topBar.GetComponent<Image>().color);
                Assert.Equal(Of("Dark", "Background"), camera.backgroundColor);
            }
        }

        [Fact]
        public void UiHelpersWorkWhereTheSceneHasThem()
        {
            using (var game = new Game())
            {
                // debug-only labels are gone in a release build; logs are observed
                Assert.Empty(Resources.FindObjectsOfTypeAll<FPSCounter>());
                Assert.Empty(Resources.FindObjectsOfTypeAll<DebugBuildTarget>());
                var toast = ScriptLocalization.Daily_Hint_Notification_Message;
                App.current.ShowDailyHintCredited();
                // The daily hint toast shows once 1.5 s have passed.
                Assert.Contains(toast, game.Do("wait 1.5", "look"));
                App.current.toastNotification.Show();
                // A second Show during the first toast only logs this line. The toast is gone 2 s
                // later.
                Assert.Equal("Can't show toast : already displaying one", UnityLogsObserver.current.lastEntries.Last.Value);
                Assert.DoesNotContain(toast, game.Do("wait 2", "look"));

                // buttons grow while pressed
                var play = UnityEngine.Object.FindObjectOfType<ScaleButtonAnimation>();
                play.OnPointerDown(null);
                game.Do("wait 0.2");
                // After 0.2 s held down, the button has grown to 1.2. After release it is back to
                // 1.
                Assert.Equal(1.2f, play.transform.localScale.x, 3);
                play.OnPointerUp(null);
                game.Do("wait 0.2");
                Assert.Equal(1f, play.transform.localScale.x, 3);

                // one dot a page, the moving one follows the pager
                game.Do("click Play", "click Starter");
                var dots = UnityEngine.Object.FindObjectOfType<PagerIndicator>().transform;
                // Five page dots plus the moving dot, which is the last child.
                Assert.Equal(5 + 1, dots.childCount);
                var moving = dots.GetChild(dots.childCount - 1);
                float x = moving.localPosition.x;
                game.Do("swipe Pager -600");
                // One swipe moves one page, so the moving dot shifts by the gap between the first
                // two dots.
                Assert.Equal(dots.GetChild(1).localPosition.x - dots.GetChild(0).localPosition.x, moving.localPosition.x - x, 2);
                var pager = UnityEngine.Object.FindObjectOfType<ScrollRectPager>();

                // dialogs: sized in dips, the content takes clicks, the background closes, the loading icon turns
                game.Do("click 31");
                // Solving level 31 brings up the won dialog.
                game.Do(SettingsTests.SolveAll());
                var won = UnityEngine.Object.FindObjectOfType<DialogGameWon>();
                var scaler = UnityEngine.Object.FindObjectOfType<UIDipScaler>();
                // The reference width is 200 dips at a scale factor of 2, so 400.
                Assert.Equal(200 * 2, scaler.referenceContainer.sizeDelta.x * scaler.GetComponent<Canvas>().scaleFactor, 2);
                won.GetComponent<DialogLoadingContainerHandler>().ShowLoadingContainer(true);
                var icon = won.GetComponent<DialogLoadingContainerHandler>().loadingContainer;
                float turned = icon.localRotation.eulerAngles.z;
                game.Do("wait 0.5");
                // The icon turns 90 degrees in 0.5 s. Adding 360 and taking mod 360 handles the
                // angle wrapping past zero.
                Assert.Equal(90, (icon.localRotation.eulerAngles.z - turned + 360) % 360, 0);
                won.GetComponent<DialogLoadingContainerHandler>().ShowLoadingContainer(false);
                // A click on the content keeps the dialog open, and a click on its background
                // closes it.
                Assert.Contains("Title: Puzzle Perfect", game.Do("click DialogGameWon/Content", "look"));
                Assert.DoesNotContain("Title: Puzzle Perfect", game.Do("click DialogGameWon", "look"));

                // a page whose position falls a hair under its exact value in floats
                pager.Initialize(12);
                pager.ScrollToPage(7, false);
                // With 12 pages, jumping to page 7 without animation must report 7 even if the
                // float position lands just under it.
                Assert.Equal(7, pager.currentPage);
            }
        }

        [Fact]
        public void BackgroundThreadRunnerRunsOneAtATimeAndReportsExceptions()
        {
            var gate = new ManualResetEventSlim();
            var failed = new SemaphoreSlim(0);
            var runner = new BackgroundThreadRunner(c =>
            {
                // The work waits on the gate, then throws.
                gate.Wait();
                throw new InvalidOperationException("boom");
            });
            Exception caught = null;
            runner.BackgroundThreadException += (sender, ex) =>
            {
                caught = ex;
                failed.Release();
            };
            runner.Start();
            // A second Start while running throws.
            Assert.Throws<Exception>(() => runner.Start());
            gate.Set();
            Assert.True(failed.Wait(5000));
            Assert.Equal("boom", caught.Message);
            // The exception reaches the event, and then IsRunning turns false.
            Assert.True(SpinWait.SpinUntil(() => !runner.IsRunning, 5000));
            // A stopped runner can start again. The gate is open now, so it fails and reports at
            // once.
            runner.Start();
            Assert.True(failed.Wait(5000));
        }
    }
}
