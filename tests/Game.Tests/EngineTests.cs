using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PelnoNor.ScreenSystem;
using PelnoNor.Utils;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Issue 3: the engine stand-in as the game's own classes rely on it.
    /// </summary>
    public class EngineTests
    {
        private static readonly List<string> Calls = new List<string>();

        public class Page : TweenGUIScreen
        {
            public bool ignoresBackStack;
            public override bool ScreenIgnoresBackStack => ignoresBackStack;
            protected override void OnAppearing(object p) => Calls.Add(name + " appearing");
            protected override void OnAppeared() => Calls.Add(name + " appeared");
            protected override void OnDisappearing() => Calls.Add(name + " disappearing");
        }

        /// <summary>A fresh world with the game's statics reset (the fixture does both), left empty.</summary>
        internal static void EmptyWorld() => new Game().Dispose();

        /// <summary>Runs the call and a second of frames; returns what was printed meanwhile.</summary>
        internal static string Run(Game game, Action call)
        {
            int start = game.Output.Length;
            call();
            World.Run(1);
            return game.Output.Substring(start);
        }

        internal static T NewScreen<T>(Transform canvas, string name) where T : GUIScreen
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(canvas, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(800, 1200);
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        internal static Transform NewCanvas()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.SetActive(false);
            canvas.AddComponent<Canvas>();
            return canvas.transform;
        }

        private static string Take()
        {
            var s = string.Join(", ", Calls);
            Calls.Clear();
            return s;
        }

        [Fact]
        public void ScreensSwitchOnceTheirTweensRunAndBackFollowsTheBackStack()
        {
            EmptyWorld();
            Calls.Clear();
            var canvas = NewCanvas();
            var pages = "A B P I C".Split(' ').ToDictionary(n => n, n => NewScreen<Page>(canvas, n));
            pages["I"].ignoresBackStack = true;
            var holder = new GameObject("ScreenManager");
            holder.SetActive(false);
            var manager = holder.AddComponent<ScreenManager>();
            manager.mainScreen = pages["A"];
            holder.SetActive(true);
            World.Run(1);
            Assert.Equal("A appearing, A appeared", Take());

            manager.GoToScreen(pages["B"]);
            Assert.Equal("A disappearing, B appearing", Take());
            World.Run(1);
            Assert.Equal("B appeared", Take());
            Assert.False(pages["A"].gameObject.activeSelf);
            Assert.Equal(1, pages["B"].GetComponent<CanvasGroup>().alpha);

            manager.ShowPopup(pages["P"]);
            World.Run(1);
            Assert.Equal("P appearing, P appeared", Take());
            Assert.True(pages["B"].gameObject.activeSelf);
            manager.NavigateBack();
            World.Run(1);
            Assert.Equal("P disappearing", Take());
            Assert.False(pages["P"].gameObject.activeSelf);
            Assert.True(pages["B"].gameObject.activeSelf);

            manager.GoToScreen(pages["I"]);
            World.Run(1);
            manager.GoToScreen(pages["C"]);
            World.Run(1);
            Take();
            manager.NavigateBack();
            World.Run(1);
            Assert.Equal("C disappearing, B appearing, B appeared", Take());
            manager.NavigateBack();
            World.Run(1);
            Assert.Equal("B disappearing, A appearing, A appeared", Take());
            Assert.False(World.Ended);
            manager.NavigateBack();
            Assert.True(World.Ended);
        }

        [Fact]
        public void CubeTilesAreHitByRaysAndATouchAlongASolutionDrawsItsPipe()
        {
            using (var game = new Game())
            {
                game.Do("click Play", "click Starter", "click 1");
                var cube = App.current.gameCube;
                var tiles = cube.baseTileParent;
                int shown = tiles.childCount;
                var old = tiles.GetChild(0);
                var puzzle = Puzzles.Cube("A.B/.../A.B", "A(0aa0ab0ac) B(0ca0cb0cc)");
                cube.ShowPuzzle(puzzle);
                Assert.Equal(shown + 27, tiles.childCount);
                Assert.True(old != null);
                World.Step();
                Assert.Equal(27, tiles.childCount);
                Assert.True(old == null);

                var camera = CameraManager.current.gameCamera;
                for (int i = 0; i < tiles.childCount; i++)
                {
                    var tile = tiles.GetChild(i);
                    Assert.True(Physics.Raycast(camera.ScreenPointToRay(camera.WorldToScreenPoint(tile.position)), out var hit));
                    Assert.Same(tile, hit.transform);
                }

                game.Do("drag " + string.Join(" ", puzzle.GetPath(2).Solution.Select(t => $"{t.Point.Face}:{t.Point.X}:{t.Point.Y}")));
                Assert.Equal("0ca 0cb 0cc", puzzle.GetPath(2).Names());
                Assert.Equal(0, puzzle.GetPath(1).Length);
            }
        }

        [Fact]
        public void ClonesTimersWakingAndSerializedDefaultsAreAsInUnity()
        {
            using (var game = new Game())
            {
                var prefab = Resources.FindObjectsOfTypeAll<PackListItem>().First(p => p.name == "PackListItem");
                var clone = Object.Instantiate(prefab);
                Assert.Equal("PackListItem(Clone)", clone.name);
                Assert.Same(clone.transform, clone.textTitle.transform.parent);
                Assert.Same(clone.GetComponent<Image>(), clone.imageBackground);

                // Invoke: the daily hint toast shows 1 s later.
                var toast = App.current.toastNotification.gameObject;
                App.current.ShowDailyHintCredited();
                World.Run(0.95f);
                Assert.False(toast.activeSelf);
                World.Run(0.1f);
                Assert.True(toast.activeSelf);

                // InvokeRepeating every 0.3 s grows the background pipes by at most one piece per pipe; CancelInvoke stops it.
                int Pieces() => Resources.FindObjectsOfTypeAll<MeshRenderer>().Count(r => r.gameObject.activeInHierarchy
                    && r.transform.parent != null && r.transform.parent.GetComponent<AnimatedPipe>() != null);
                int before = Pieces();
                World.Run(0.3f);
                Assert.InRange(Pieces() - before, 1, 3);
                CameraManager.current.ShowGame(true);
                before = Pieces();
                World.Run(1);
                Assert.Equal(before, Pieces());

                // WaitForSeconds: the interstitial fallback calls back after 3 s of simulated time.
                var ads = AdsManager.current;
                int dismissed = 0;
                const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
                typeof(AdsManager).GetField("_interstitialDismissCallback", Private).SetValue(ads, (Action)(() => dismissed++));
                ads.StartCoroutine((IEnumerator)typeof(AdsManager).GetMethod("EnsureInterstitialDismissed", Private).Invoke(ads, null));
                World.Run(2.95f);
                Assert.Equal(0, dismissed);
                World.Run(0.1f);
                Assert.Equal(1, dismissed);

                var dispatcher = new GameObject("Dispatcher").AddComponent<UnityMainThreadDispatcher>();
                Assert.Same(dispatcher, UnityMainThreadDispatcher.current);

                var inactive = new GameObject("Inactive");
                inactive.SetActive(false);
                var social = inactive.AddComponent<AppSocialManager>();
                Assert.All(typeof(AppSocialManager).GetFields().Where(f => f.FieldType == typeof(SocialManager.SocialIDs)),
                    f => Assert.Equal("", ((SocialManager.SocialIDs)f.GetValue(social)).GooglePlay));
                Assert.Empty(inactive.AddComponent<AdsManager>().admobTestDeviceIds);
            }
        }

        [Fact]
        public void ThePlayerRunsEveryCommandOnTheScene()
        {
            using (var game = new Game())
            {
                var menu = game.Look();
                Assert.Contains("Button Play \"Play\"\nText Text: Play\n", menu);
                Assert.Equal("unknown command: fly\n", game.Do("fly"));
                Assert.Equal("unknown label: Nope\n", game.Do("click Nope"));
                Assert.Equal("unknown command: wait soon (wait <seconds>)\n", game.Do("wait soon"));
                Assert.Equal(menu, game.Look());

                var browser = game.Do("click ScreenMain/Play", "click Starter", "look");
                Assert.Contains("Image LevelBrowserCell(Clone): 0 stars\nButton LevelBrowserCell(Clone) \"1\"\n", browser);
                var swiped = game.Do("swipe Pager -600", "look");
                Assert.Contains("\"31\"", swiped);
                Assert.DoesNotContain("\"1\"", swiped);
                game.Do("swipe Pager 600");

                DataManager.current.displayLabels.Value = true;
                game.Do("click 1");
                var puzzle = App.current.gameCube.displayedPuzzle;
                var solution = puzzle.GetPath(1).Solution.Select(t => $"{t.Point.Face}:{t.Point.X}:{t.Point.Y}").ToList();
                Assert.Equal("unknown point: 9:9:9\n", game.Do("press 9:9:9"));
                game.Do("press " + solution[0]);
                foreach (var point in solution.Skip(1)) game.Do("move " + point);
                game.Do("release");
                var view = game.Look();
                Assert.Contains("Button Previous \"<\" (disabled)\n", view);
                Assert.Contains("Label Label(Clone): A\n", view);
                Assert.Contains("Face 0 (shown)\n", view);
                Assert.Equal(1, puzzle.FilledPaths);
                Assert.Contains("Text Moves: 1\n", view);

                float time = Time.time;
                game.Do("wait 2.5");
                Assert.Equal(time + 2.5f, Time.time, 3);
                Assert.Contains("Text Title: Starter\n", game.Do("back", "look"));
                Assert.False(game.Player.Execute("quit"));
                Assert.Equal("", game.Look());
            }
        }
    }
}
