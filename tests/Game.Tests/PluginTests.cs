using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using I2.Loc;
using PelnoNor.Ads;
using PelnoNor.ScreenSystem;
using PelnoNor.Utils;
using StandIn;
using UnityEngine;
using Xunit;
using static Game.Tests.EngineTests;

namespace Game.Tests
{
    /// <summary>
    /// Issue 4: the plugin and service stand-ins as the game's own classes use them.
    /// </summary>
    public class PluginTests
    {
        public class Slide : TweenSlideGUIScreen
        {
            public int appeared;
            protected override void OnAppeared() => appeared++;
        }

        private sealed class Cloud : CloudSyncPlatform.ICallbacks
        {
            public byte[] Loaded;
            public void OnDataLoaded(byte[] bytes) => Loaded = bytes;
            public byte[] OnDataLoadedWithConflict(byte[] current, byte[] existing) => current;
        }

        [Fact]
        public void PreferencesProgressStreaksAndHintsSurviveARestart()
        {
            string data, cloud;
            using (var game = new Game())
            {
                data = game.DataDir;
                cloud = game.CloudDir;
                DataManager.current.displayLabels.Value = true;
                DataManager.current.SetLastOpenedLevel("starter", 7);
                PlayerProgressManager.current.TimeTrial_SetBestStreak(1, 300, 4);
                PurchaseManager.current.ConsumeHint();
                PlayerProgressManager.current.UpdateLevelStatus("starter", 0, 4, 3);
                File.WriteAllText(Path.Combine(data, "player_progress"), "damaged");
                PlayerProgressManager.current.UpdateLevelStatus("starter", 1, 6, 2);
                Assert.DoesNotContain("nlfh", File.ReadAllText(Path.Combine(data, "pmdata")));
            }
            using (var game = new Game(data, cloud))
            {
                Assert.True(DataManager.current.displayLabels.Value);
                Assert.Equal(7, DataManager.current.GetLastOpenedLevel("starter"));
                Assert.Equal(4, PlayerProgressManager.current.TimeTrial_GetBestStreak(1, 300));
                Assert.Equal(4, PurchaseManager.current.hintsLeft);
                Assert.Equal(3, PlayerProgressManager.current.GetLevelStatus("starter", 0).Stars);
                Assert.Equal(2, PlayerProgressManager.current.GetLevelStatus("starter", 1).Stars);
            }
        }

        [Fact]
        public void TermsComeFromTheTermsFile()
        {
            World.Reset();
            Assert.Equal("Play", ScriptLocalization.Play);
            Assert.Equal("Level 12", string.Format(ScriptLocalization.Format.Level_Number, 12));
            Assert.Null(ScriptLocalization.Get("No Such Term"));
            var set = new GameObject("Language").AddComponent<SetLanguage>();
            set._Language = "Klingon";
            set.ApplyLanguage();
            Assert.Equal("English", LocalizationManager.CurrentLanguage);
            Assert.Equal("Play", ScriptLocalization.Play);
        }

        [Fact]
        public void TweensEndAtTheirEndValuesAndReverse()
        {
            using (var game = new Game())
            {
                game.Do("click Play", "click Starter", "click 1");
                var screen = App.current.gameScreen;
                var group = screen.panelSettings.GetComponent<CanvasGroup>();
                string State() => FormattableString.Invariant($"{group.alpha:0.##} {screen.panelSettings.localScale.y:0.##} {
                    screen.buttonSettingsImage.color.g:0.##} {screen.buttonSettingsImage.transform.localRotation.eulerAngles.z:0}");
                Assert.Equal("0 0.25 1 0", State());
                Assert.Contains("Button Sound", game.Do("click Settings", "look"));
                Assert.Equal("1 1 0.5 270", State());
                Assert.DoesNotContain("Button Sound", game.Do("click Settings", "look"));
                Assert.Equal("0 0.25 1 0", State());
                screen.ToggleSettings();
                World.Run(0.1f);
                Assert.InRange(group.alpha, 0.05f, 0.95f);
                screen.ToggleSettings();
                World.Run(1);
                Assert.Equal("0 0.25 1 0", State());

                var canvas = NewCanvas();
                canvas.gameObject.SetActive(true);
                var slide = NewScreen<Slide>(canvas, "Slide");
                slide.Show(null);
                World.Run(0.25f);
                var x = ((RectTransform)slide.transform).anchoredPosition.x;
                Assert.InRange(x, 1, 799);
                Assert.Equal(0, slide.appeared);
                World.Run(1);
                Assert.Equal(0, ((RectTransform)slide.transform).anchoredPosition.x);
                Assert.Equal(1, slide.appeared);
            }
        }

        [Fact]
        public void PurchasesAreUnpaidUntilATestApprovesOne()
        {
            using (var game = new Game())
            {
                var purchases = PurchaseManager.current;
                Assert.Contains("store: ", Run(game, () => purchases.RequestPurchaseHints(10)));
                Assert.Equal(5, purchases.hintsLeft);
                Store.ApproveNext();
                Run(game, () => purchases.RequestPurchaseHints(10));
                Assert.Equal(15, purchases.hintsLeft);

                var pack = GarleVia.Libraries.Flow3D.LevelPacks.Packs.First(p => p.Additional).Sku;
                Assert.False(purchases.HasPurchasedPack(pack));
                Store.ApproveNext();
                Run(game, () => purchases.RequestPurchasePack(pack));
                Assert.True(purchases.HasPurchasedPack(pack));
            }
        }

        [Fact]
        public void PlayGamesSignsInReportsAndKeepsSavedGames()
        {
            using (var game = new Game())
            {
                Assert.True(SocialManager.current.IsAuthenticated);
                PlayerProgressManager.current.UpdateLevelStatus("starter", 0, 4, 3);
                var reports = Run(game, () => AppSocialManager.current.Report_Puzzles());
                Assert.Contains("social: score 3 on gp_ld_totalStars", reports);
                Assert.Contains("social: achievement gp_ach_stars_100 3%", reports);
                Assert.Contains("social: achievement gp_ach_stars_3000 0.1%", reports);

                var callbacks = new Cloud();
                var platform = new GpgsCloudSyncPlatform(callbacks);
                var bytes = new byte[] { 1, 2, 3, 250 };
                platform.SaveGameState("progress", bytes);
                Assert.Null(platform.GetLastSyncDate("progress"));
                World.Run(1);
                Assert.NotNull(platform.GetLastSyncDate("progress"));
                platform.LoadSavedGame("progress");
                Assert.Null(callbacks.Loaded);
                World.Run(1);
                Assert.Equal(bytes, callbacks.Loaded);
                Assert.Contains("social: saved game progress deleted", Run(game, () => platform.DeleteSavedGame("progress")));
                platform.LoadSavedGame("progress");
                World.Run(1);
                Assert.Empty(callbacks.Loaded);
            }
        }

        [Fact]
        public void AdsNotificationsAndDialogsAnswerAsThePhoneDoes()
        {
            using (var game = new Game(beforeStart: () => { Device.SetScreen(1536, 2048, 264); Device.AppVersion = "2.3"; }))
            {
                Assert.Equal(264, App.current.screenDpi);
                Assert.Equal("2.3", NativeUtils.AppVersionName);

                var admob = new AdmobAdsHelper();
                int closed = 0;
                admob.DismissedInterstitial += (s, e) => closed++;
                admob.LoadInterstitial("interstitial-id");
                Assert.True(admob.CanDisplayInterstitial());
                admob.ShowInterstitial();
                Assert.Equal(0, closed);
                World.Step();
                Assert.Equal(1, closed);
                Assert.Contains("ad: interstitial interstitial-id", game.Output);

                var binderType = typeof(IAdPlatformBinder).Assembly.GetType("PelnoNor.Ads.Platforms.UnityAdsBinder");
                var videos = (IAdPlatformBinder)Activator.CreateInstance(binderType, "1000001", false);
                bool? finished = null;
                Assert.True(videos.ShowRewardedVideo(r => finished = r, "rewardedVideo"));
                World.Step();
                Assert.True(finished);

                var manager = UTNotifications.Manager.Instance;
                var scheduled = (Dictionary<int, string>)manager.GetType().GetField("Scheduled", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
                Assert.Equal(new[] { 501, 502 }, scheduled.Keys.OrderBy(k => k));
                typeof(App).GetMethod("ScheduleNotification", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(App.current, new object[] { 3, 501 });
                Assert.Equal(2, scheduled.Count);
                Assert.Contains(DateTime.Now.AddDays(3).ToString("yyyy-MM-dd"), scheduled[501]);

                bool? answer = null;
                var shown = Run(game, () => NativeUtils.ShowConfirmNativeDialog("Rate", "Like it?", "OK", "No", r => answer = r));
                Assert.Contains("dialog: Rate: Like it? [OK] [No]", shown);
                Assert.Contains("Dialog: Rate: Like it?\nDialog button \"OK\"\nDialog button \"No\"\n", game.Look());
                game.Do("click No");
                Assert.False(answer);
                Assert.Null(NativeDialog.Title);
            }
        }
    }
}
