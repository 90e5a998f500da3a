// The start's scene: what Unity would load from the game's scene file, built in code. The game's
// real classes on GameObjects, their inspector fields set, buttons wired as the scene wires them;
// prefabs live under an inactive holder, as assets outside the scene; art is blank placeholders.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using GarleVia.Libraries.Flow3D;
using I2.Loc;
using PelnoNor.ScreenSystem;
using PelnoNor.Themes;
using PelnoNor.UnityComponents;
using PelnoNor.Utils;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds every scene object with static helpers; the private statics carry objects from one part
/// to the next, so the parts must run in the order Build calls them.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Width of both canvases in canvas units; every UI position and size below uses these units,
    /// and the height follows the screen's aspect.
    /// </summary>
    public const float CanvasWidth = 1080;
    public const string GooglePlayAppId = "com.example.cubepuzzle";
    public const string RemoteSettingsAppId = "cubepuzzle";

    /// <summary>
    /// Inactive holder for prefabs; it is never in Build's activation list, so objects under it
    /// never wake.
    /// </summary>
    private static Transform _prefabs;
    /// <summary>
    /// _ads and _build are set by Managers and read by Cameras and ScreensCanvas, and _main is set
    /// by ScreensCanvas and read by Navigation, so Managers must run first and ScreensCanvas before
    /// Navigation.
    /// </summary>
    private static AdsManager _ads;
    private static BuildManager _build;
    private static ScreenMain _main;
    private static float _canvasHeight;

    /// <summary>
    /// Builds the scene and activates it in hierarchy order (Awake runs now, Start on the first frame).
    /// </summary>
    public static void Build()
    {
        // Canvas height keeps the screen's aspect: a 1080x1920 screen gives 1920, a 720x1600 one
        // gives 2400.
        _canvasHeight = CanvasWidth * Screen.height / Screen.width;
        _prefabs = Root("Prefabs").transform;
        // The array initializer runs each part in the listed order, so the dependencies through
        // the statics are met; every root is still inactive here.
        var roots = new[]
        {
            Managers(), Cameras(), Background(), Game(), Events(), ScreensCanvas(), DialogsCanvas(), Navigation()
        };
        // App is built after all other parts because AppObject runs _wireApp once, and only wiring
        // registered through OnApp before that reaches it.
        var app = AppObject();
        // Activation order is Managers, then App, then the rest as listed, so the managers' Awake
        // runs before App's, and App's before the cameras, screens and ScreenManager.
        foreach (var root in roots.Take(1).Append(app).Concat(roots.Skip(1)))
        {
            root.SetActive(true);
        }
    }

    // ---------------------------------------------------------------- managers and app

    private static GameObject Managers()
    {
        // Every field below is set while the root is inactive, so each component's Awake, run
        // later by Build, already sees these values.
        var go = Root("Managers");
        go.AddComponent<UnityLogsObserver>();
        go.AddComponent<DataManager>();
        go.AddComponent<PlayerProgressManager>();
        go.AddComponent<LevelPacks>();
        var daily = go.AddComponent<DailyPuzzlesManager>();
        daily.dailyPuzzlesEnabled = true;
        daily.dailyPuzzleCounts = new[] { 2, 2, 2 };
        go.AddComponent<PurchaseManager>();
        // Kept in _ads so Cameras can give it the game cameras.
        var ads = _ads = go.AddComponent<AdsManager>();
        ads.interstitialDisplayTimes = new[] { 60, 120, 180 };
        ads.maxInterstitialsPerSession = 20;
        ads.minPuzzlesSolvedBeforeInterstitials = 2;
        ads.allowBannersAboveScreenSizeRatio = 1.5f;
        ads.unityAdsAndroidAppId = "1000001";
        var social = go.AddComponent<AppSocialManager>();
        // Each public SocialIDs field of AppSocialManager gets ids from its own name: a field
        // named N gets Name N and GooglePlay id gp_N.
        foreach (var field in typeof(AppSocialManager).GetFields().Where(f => f.FieldType == typeof(SocialManager.SocialIDs)))
        {
            var ids = (SocialManager.SocialIDs)field.GetValue(social);
            ids.Name = field.Name;
            ids.GooglePlay = "gp_" + field.Name;
        }
        // Both themes use the same twelve hues; Pastel only lowers saturation by 0.35.
        var themes = go.AddComponent<PuzzleThemeManager>();
        themes.themes = new[]
        {
            new PuzzleThemeManager.Theme { Name = "Classic", PathColors = Palette(0) },
            new PuzzleThemeManager.Theme { Name = "Pastel", PathColors = Palette(0.35f) },
        };
        // Each pipe piece prefab is built by PipePrefab under the prefab holder with a MeshFilter,
        // MeshRenderer and CubePipeMesh.
        var config = go.AddComponent<GameCubeConfig>();
        config.basePipeMaterial = new Material((Material)null) { name = "Pipe" };
        config.dotPrefab = PipePrefab("Dot");
        config.dotConnectedPrefab = PipePrefab("DotConnected");
        config.linePrefab = PipePrefab("Line");
        config.lineCornerPrefab = PipePrefab("LineCorner");
        config.lineEndPrefab = PipePrefab("LineEnd");
        config.blockPrefab = PipePrefab("Block");
        config.fillerPrefab = PipePrefab("Filler");
        config.bridgePrefab = PipePrefab("Bridge");
        config.baseTileColor = new Color(0.2f, 0.2f, 0.25f);
        config.bridgeColor = new Color(0.5f, 0.5f, 0.5f);
        go.AddComponent<ScreenSizeObserver>();
        // Stored so ScreensCanvas can fill its removedInReleaseBuild list.
        _build = go.AddComponent<BuildManager>();
        return go;
    }

    /// <summary>
    /// Path colours: as many as the packs' largest colour number, hues spread around the wheel.
    /// </summary>
    private static Color[] Palette(float paler)
    {
        // Twelve evenly spaced hues: i = 3 gives hue 0.25. Saturation is 0.9 minus paler, so 0.9
        // for Classic and 0.55 for Pastel, at full brightness.
        return Enumerable.Range(0, 12)
            .Select(i => new HSBColor(i / 12f, 0.9f - paler, 1f).ToColor())
            .ToArray();
    }

    /// <summary>
    /// Returns the mesh component rather than the object, since the config fields hold CubePipeMesh
    /// references.
    /// </summary>
    private static CubePipeMesh PipePrefab(string name)
    {
        var go = Prefab(name);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        return go.AddComponent<CubePipeMesh>();
    }

    private static GameObject AppObject()
    {
        var go = Root("App");
        // App's fields are all set before _wireApp runs, and the object stays inactive until Build
        // activates it second.
        var app = go.AddComponent<App>();
        app.appIdentifier.googlePlay = GooglePlayAppId;
        app.remoteSettingsAppId.googlePlay = RemoteSettingsAppId;
        app.rateDialogLaunchInterval = 5;
        app.rateDialogMinSeconds = 120;
        app.rateDialogMinPuzzlesSolved = 3;
        app.rateDialogMaxDisplays = 1;
        app.rateDialogDelaySinceInterstitial = 30;
        app.supportEmail = "support@example.com";
        app.appName = "Cube Puzzle";
        app.shareImagePath = "share.png";
        // Runs every OnApp wiring in registration order, linking App to the cameras, background
        // pipes, cube and controller, input module, game screen, title, top bar and toast.
        _wireApp(app);
        return go;
    }

    // Set by the parts below, run once App exists.
    private static Action<App> _wireApp = a => { };

    private static void OnApp(Action<App> wire)
    {
        // _wireApp starts as an empty delegate, so invoking it with nothing added does nothing;
        // wiring added after AppObject has run is never invoked.
        _wireApp += wire;
    }

    // ---------------------------------------------------------------- cameras, background, game

    private static GameObject Cameras()
    {
        var go = Root("Cameras");
        // The background camera sits further back at z -20 with orthographicSize 10, against the
        // game camera's z -10 and 5.
        var background = Node3D("Background Camera", go.transform).AddComponent<Camera>();
        background.transform.position = new Vector3(0, 0, -20);
        background.orthographicSize = 10;
        var game = Node3D("Game Camera", go.transform).AddComponent<Camera>();
        game.transform.position = new Vector3(0, 0, -10);
        game.orthographicSize = 5;
        // CameraManager sits on the background camera but points at the game camera; TilePoint and
        // CubeView reach the game camera through CameraManager.current.
        background.gameObject.AddComponent<CameraManager>().gameCamera = game;
        Themed(background.gameObject, "Background");
        OnApp(a => { a.gameCamera = game; a.backgroundCamera = background; });
        // Needs _ads, so Managers must already have run.
        _ads.gameCameras = new[] { game, background };
        return go;
    }

    private static GameObject Background()
    {
        var go = Root("Background");
        // The background root sits at z 10, farther from both cameras than the game root at z 0.
        go.transform.position = new Vector3(0, 0, 10);
        var pipes = go.AddComponent<AnimatedPipes>();
        // Two pools, each owned by its own child object: one clones the Pipe prefab, the other the
        // Corner prefab.
        pipes.pipesPool = Pool<IndexedObjectPool>(Node3D("Pipes", go.transform), PipeObject("Pipe"));
        pipes.cornersPool = Pool<IndexedObjectPool>(Node3D("Corners", go.transform), PipeObject("Corner"));
        var animated = Prefab("AnimatedPipe");
        // Only the AnimatedPipe prefab gets a material; the pool prefabs carry just a mesh filter
        // and renderer.
        animated.AddComponent<AnimatedPipe>().pipeMaterial = new Material((Material)null) { name = "Background Pipe" };
        pipes.animatedPipePrefab = animated.transform;
        OnApp(a => a.animatedPipes = pipes);
        return go;
    }

    private static GameObject PipeObject(string name)
    {
        var go = Prefab(name);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        return go;
    }

    private static GameObject Game()
    {
        var go = Root("Game");
        var controller = go.AddComponent<GameController>();
        var cubeObject = Node3D("GameCube", go.transform);
        var cube = cubeObject.AddComponent<GameCube>();
        cubeObject.AddComponent<AudioSource>();
        cube.inputController = cubeObject.AddComponent<Assets.Scripts.Game.CubeInputController>();
        cube.rotationController = cubeObject.AddComponent<CubeRotationController>();
        // a drag turns the cube by its face's width (not by screen dpi, where one tile's step turns it ~150 degrees)
        cube.rotationController.inputMode = CubeRotationController.InputMode.RelativeToCubeWorldWidth;
        // Tiles() later reads the CubeTile children of this object, so built tiles must be
        // parented here for the view and tile names to find them.
        cube.baseTileParent = Node3D("Tiles", cubeObject.transform).transform;
        var circle = Node3D("SelectionCircle", go.transform);
        circle.AddComponent<MeshFilter>();
        circle.AddComponent<MeshRenderer>();
        circle.AddComponent<QuadFixedDipSize>();
        cube.selectionCircle = circle.AddComponent<SelectionCircle>();
        var tile = Prefab("Tile");
        // Each tile clone gets a thin box collider, one unit square and 0.1 deep.
        tile.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0.1f);
        tile.AddComponent<MeshFilter>();
        tile.AddComponent<MeshRenderer>();
        tile.AddComponent<CubeTile>();
        cube.tilePrefab = tile.transform;
        var label = Prefab("Label");
        label.AddComponent<TMPro.TextMeshPro>();
        cube.labelPrefab = label.transform;
        // The controller and App hold the same cube.
        controller.gameCube = cube;
        OnApp(a => { a.gameCube = cube; a.gameController = controller; });
        return go;
    }

    private static GameObject Events()
    {
        var go = Root("EventSystem");
        go.AddComponent<EventSystem>();
        var input = go.AddComponent<StandaloneInputModule>();
        OnApp(a => a.standaloneInputModule = input);
        return go;
    }

    // ---------------------------------------------------------------- screens

    private static GameObject ScreensCanvas()
    {
        var canvas = CanvasRoot("Screens");
        var t = canvas.transform;

        // Stored in _main for Navigation, which hands it to ScreenManager as mainScreen.
        var main = _main = NewScreen<ScreenMain>(t, "ScreenMain");
        // The menu buttons run down from y 420 in steps of 160: 420, 260, 100, -60, -220, -380 and
        // -540 for the seven entries.
        float y = 420;
        foreach (var (label, call) in new (string, UnityAction)[]
        {
            (ScriptLocalization.Play, () => main.ButtonPlay_Click()),
            (ScriptLocalization.Daily_Puzzles, () => main.OpenDailyPuzzlePack()),
            (ScriptLocalization.Screen_Title.Time_Trial, () => ScreenManager.current.GoToScreen<ScreenTimeTrial>()),
            (ScriptLocalization.Store, () => ScreenManager.current.GoToScreen<ScreenStore>()),
            (ScriptLocalization.Get("About"), () => ScreenManager.current.GoToScreen<ScreenAbout>()),
            (ScriptLocalization.Get("Leaderboards"), () => AppSocialManager.current.ShowLeaderboardsUI()),
            (ScriptLocalization.Get("Achievements"), () => AppSocialManager.current.ShowAchievementsUI()),
        })
        {
            // The label is used as both the object name and the button text, and each button gets
            // a ScaleButtonAnimation.
            Btn(main.transform, label, label, 0, y, call).gameObject.AddComponent<ScaleButtonAnimation>();
            y -= 160;
        }

        // Each builder adds one inactive screen under the canvas, so sibling order follows
        // creation order.
        PackList(t);
        LevelBrowser(t);
        GameScreen(t);
        TimeTrial(t);
        Store(t);
        About(t);

        var info = NewScreen<ScreenInfoMessageFullscreen>(t, "ScreenInfoMessageFullscreen");
        info.textTitle = Label(info.transform, "Title", "", 0, 500);
        info.textMessage = Label(info.transform, "Message", "", 0, 0, 900, 600);
        info.buttonOK = Btn(info.transform, "OK", ScriptLocalization.OK, 0, -500, null);
        // Takes the Text that Btn created as the OK button's first child; this holds only while
        // the label passed to Btn is not null.
        info.textButtonOK = info.buttonOK.transform.GetChild(0).GetComponent<Text>();
        NewScreen<EmptyScreen>(t, "EmptyScreen");

        // the top bar and the toast sit above the screens
        var bar = Node("TopBar", t, 0, _canvasHeight / 2 - 60, CanvasWidth, 120);
        bar.AddComponent<Image>();
        Themed(bar, "TopBar");
        var title = Label(bar.transform, "Title", "", 0, 0, 700, 120);
        // Back spans x -530 to -350, 10 units in from the bar's left edge.
        Btn(bar.transform, "Back", ScriptLocalization.Get("Back"), -440, 0, () => ScreenManager.current.NavigateBack(), 180, 100);
        // Centred 40 above the canvas top, the toast spans from 10 below the top edge to 90 above
        // it, so it starts almost entirely outside the canvas.
        var toast = Node("Toast", t, 0, _canvasHeight / 2 + 40, 900, 100);
        toast.AddComponent<Image>();
        var toastNotification = toast.AddComponent<ToastNotification>();
        Label(toast.transform, "Text", ScriptLocalization.Daily_Hint_Notification_Message, 0, 0, 900, 100);
        // Both debug labels rest on the canvas bottom edge, the FPS at x 400 and the build target
        // at -400.
        var fps = Label(t, "FPS", "", 400, -_canvasHeight / 2 + 30, 200, 60);
        fps.gameObject.AddComponent<FPSCounter>();
        var target = Label(t, "BuildTarget", "", -400, -_canvasHeight / 2 + 30, 200, 60);
        target.gameObject.AddComponent<DebugBuildTarget>();
        OnApp(a =>
        {
            a.textScreenTitle = title;
            a.topBar = (RectTransform)bar.transform;
            a.toastNotification = toastNotification;
        });
        // These two labels are the only objects given to BuildManager here.
        _build.removedInReleaseBuild = new[] { fps.gameObject, target.gameObject };
        return canvas;
    }

    private static void PackList(Transform canvas)
    {
        var screen = NewScreen<ScreenPackList>(canvas, "ScreenPackList");
        screen.pageWidth = (int)CanvasWidth;
        screen.highlightedButtonColor = new Color(0.3f, 0.6f, 1f);
        // The two tab buttons, 500 wide at x ±270, span -520 to -20 and 20 to 520, centred 190
        // below the top, just under the 120-unit top bar.
        screen.buttonBasic = Btn(screen.transform, "Classic", ScriptLocalization.Button_Classic, -270, _canvasHeight / 2 - 190, null, 500, 100);
        screen.button6Sides = Btn(screen.transform, "6 Sides", ScriptLocalization.Button_6_Sides, 270, _canvasHeight / 2 - 190, null, 500, 100);
        // Lists is H - 240 tall and centred 120 below the middle, so it runs from the canvas
        // bottom to where the tab row ends: for H 1920, from -960 to 720.
        var lists = Node("Lists", screen.transform, 0, -120, CanvasWidth, _canvasHeight - 240);
        screen.listsContainer = lists.transform;
        screen.packListBasic = PackListView(lists.transform, "Classic List");
        screen.packList6Sides = PackListView(lists.transform, "6 Sides List");
    }

    private static PackListView PackListView(Transform parent, string name)
    {
        float height = _canvasHeight - 240;
        var go = Node(name, parent, 0, 0, CanvasWidth, height);
        var scroll = go.AddComponent<ScrollRect>();
        var content = Node("Content", go.transform, 0, 0, CanvasWidth, height);
        // A zero-height row 80 below the content's top edge; the item pool is owned by this anchor
        // rather than by the scroll content.
        var itemsAnchor = Node("Items", content.transform, 0, height / 2 - 80, CanvasWidth, 0);
        scroll.content = (RectTransform)content.transform;
        var view = go.AddComponent<PackListView>();
        view.itemSpacing = 10;
        view.paddingTop = 0;

        // Each call builds its own row prefab, so the two lists clone separate prefabs.
        var item = UiPrefab("PackListItem", 1000, 140);
        item.AddComponent<Image>();
        item.AddComponent<Button>();
        var pack = item.AddComponent<PackListItem>();
        pack.imageBackground = item.GetComponent<Image>();
        pack.textTitle = Label(item.transform, "Title", "", -200, 25, 500, 60);
        pack.textDescription = Label(item.transform, "Description", "", -200, -25, 500, 50);
        pack.textStars = Label(item.transform, "Stars", "", 300, 25, 250, 50);
        pack.textPercent = Label(item.transform, "Percent", "", 300, -25, 250, 50);
        // Pie background and progress share one rect, as do the star and lock icons.
        pack.imagePieBackground = Img(item.transform, "Pie", 430, 0, 80, 80);
        pack.imagePieProgress = Img(item.transform, "PieProgress", 430, 0, 80, 80);
        pack.imageStar = Img(item.transform, "Star", 180, 25, 40, 40);
        pack.imageLock = Img(item.transform, "Lock", 180, 25, 40, 40);
        pack.pieBackgroundBrightness = 0.4f;
        pack.pieForegroundBrightness = 1f;
        pack.lockedColorSaturation = 0.2f;
        pack.lockedColorCircleBrightness = 0.6f;
        view.itemsPool = Pool<IndexedObjectPool>(itemsAnchor, item);
        return view;
    }

    private static void LevelBrowser(Transform canvas)
    {
        var screen = NewScreen<ScreenLevelBrowser>(canvas, "ScreenLevelBrowser");
        screen.textTotalStars = Label(screen.transform, "TotalStars", "", 0, _canvasHeight / 2 - 190);
        var pager = Node("Pager", screen.transform, 0, 0, CanvasWidth, _canvasHeight);
        var scroll = pager.AddComponent<ScrollRect>();
        var content = Node("Content", pager.transform, 0, 0, CanvasWidth, _canvasHeight);
        scroll.content = (RectTransform)content.transform;
        // ScrollRectPager sits on the same object as the ScrollRect, and the pager indicator below
        // links to it.
        var scrollPager = pager.AddComponent<ScrollRectPager>();

        var cell = UiPrefab("LevelBrowserCell", 180, 180);
        cell.AddComponent<Image>();
        cell.AddComponent<Button>();
        var browserCell = cell.AddComponent<LevelBrowserCell>();
        browserCell.textLevelNumber = Label(cell.transform, "Level", "", 0, 0, 180, 180);
        // Four sprites named "0 stars" through "3 stars".
        browserCell.spriteStars = Enumerable.Range(0, 4).Select(i => new Sprite { name = i + " stars" }).ToArray();
        // Cells are pooled directly into the scroll content, unlike the pack list with its
        // separate anchor.
        screen.cellPool = Pool<IndexedObjectPool>(content, cell);

        // The indicator sits 120 above the canvas bottom.
        var indicator = Node("PagerIndicator", screen.transform, 0, -_canvasHeight / 2 + 120, 600, 40);
        var pagerIndicator = indicator.AddComponent<PagerIndicator>();
        pagerIndicator.scrollRectPager = scrollPager;
        var dot = UiPrefab("Dot", 20, 20);
        dot.AddComponent<Image>();
        pagerIndicator.dotPrefab = (RectTransform)dot.transform;
    }

    private static void GameScreen(Transform canvas)
    {
        var screen = NewScreen<ScreenGame>(canvas, "ScreenGame");
        var t = screen.transform;
        // top is 180 below the canvas top and bottom is 130 above the canvas bottom; on a
        // 1920-unit canvas these are 780 and -830.
        float top = _canvasHeight / 2 - 180, bottom = -_canvasHeight / 2 + 130;
        screen.textMovesTitle = Label(t, "MovesTitle", ScriptLocalization.Moves, -380, top, 300, 60);
        screen.textMoves = Label(t, "Moves", "", -380, top - 60, 300, 60);
        screen.textFilledPaths = Label(t, "Filled", "", 0, top, 300, 60);
        screen.textBestMoves = Label(t, "Best", "", 380, top, 300, 60);
        screen.textTimeLeft = Label(t, "TimeLeft", "", 0, top - 60, 300, 60);
        // The Solved and Perfect labels share one rect, right of the Moves value.
        screen.panelLevelSolved = (RectTransform)Label(t, "Solved", ScriptLocalization.Script.Puzzle_Solved, 380, top - 60, 300, 60).transform;
        screen.panelLevelPerfect = (RectTransform)Label(t, "Perfect", ScriptLocalization.Script.Puzzle_Perfect, 380, top - 60, 300, 60).transform;

        // The bottom row from left to right: Previous -520 to -360, Restart -340 to -100, Hint -80
        // to 160, Settings 160 to 320, Next 360 to 520, so Hint and Settings touch.
        screen.buttonPrevious = Btn(t, "Previous", ScriptLocalization.Get("Previous Level"), -440, bottom, () => GameController.current.GotoPreviousLevel(), 160, 120);
        Btn(t, "Restart", ScriptLocalization.Get("Restart"), -220, bottom, () => GameController.current.ReloadLevel(), 240, 120);
        var hint = Btn(t, "Hint", ScriptLocalization.Hints, 40, bottom, () => GameController.current.UseHint(), 240, 120);
        // HintsCount is a small button inside Hint with no label of its own; tapping it opens the
        // store, and its Count text is added next.
        var count = Btn(hint.transform, "HintsCount", null, 90, 50, () => ScreenManager.current.GoToScreen<ScreenStore>(), 80, 60);
        screen.textHintsCount = Label(count.transform, "Count", "", 0, 0, 80, 60);
        screen.buttonNext = Btn(t, "Next", ScriptLocalization.Get("Next Level"), 440, bottom, () => GameController.current.GotoNextLevel(), 160, 120);
        var settings = Btn(t, "Settings", ScriptLocalization.Get("Settings"), 240, bottom, () => screen.ToggleSettings(), 160, 120);
        // The Image that Btn put on the Settings button.
        screen.buttonSettingsImage = settings.image;

        // The panel is centred 300 above the row, so it spans bottom + 100 to bottom + 500, clear
        // of the Settings button's top at bottom + 60.
        var panel = Node("SettingsPanel", t, 240, bottom + 300, 300, 400);
        panel.AddComponent<CanvasGroup>();
        screen.panelSettings = (RectTransform)panel.transform;
        // Sound and Labels keep their button Images on the screen, while Theme just cycles
        // PuzzleThemeManager.current.
        screen.imageSettingSounds = Btn(panel.transform, "Sound", ScriptLocalization.Get("Sound"), 0, 130, () => screen.ToggleSound(), 280, 110).image;
        screen.imageSettingLabels = Btn(panel.transform, "Labels", ScriptLocalization.Get("Labels"), 0, 0, () => screen.ToggleLabels(), 280, 110).image;
        Btn(panel.transform, "Theme", ScriptLocalization.Get("Theme"), 0, -130, () => PuzzleThemeManager.current.UseNextTheme(), 280, 110);
        screen.spriteSoundOn = new Sprite { name = "sound on" };
        screen.spriteSoundOff = new Sprite { name = "sound off" };
        OnApp(a => a.gameScreen = screen);
    }

    private static void TimeTrial(Transform canvas)
    {
        var screen = NewScreen<ScreenTimeTrial>(canvas, "ScreenTimeTrial");
        var t = screen.transform;
        // The difficulty buttons pass levels 1, 2 and 3 to SetDisplayedLevel.
        screen.buttonEasy = Btn(t, "Easy", ScriptLocalization.Easy, -340, 500, () => screen.SetDisplayedLevel(1), 300, 120);
        screen.buttonMedium = Btn(t, "Medium", ScriptLocalization.Medium, 0, 500, () => screen.SetDisplayedLevel(2), 300, 120);
        screen.buttonHard = Btn(t, "Hard", ScriptLocalization.Hard, 340, 500, () => screen.SetDisplayedLevel(3), 300, 120);
        var times = new Button[4];
        for (int i = 0; i < 4; i++)
        {
            // Copies the index for the closure. A lambda over i would see its final value 4 and
            // every button would pass 5; with id, the buttons pass 1 to 4.
            int id = i + 1;
            // Rows sit at y 250, 50, -150 and -350. The buttons have no label, since the Title and
            // Best texts are added as children.
            times[i] = Btn(t, "Time " + id, null, 0, 250 - i * 200, () => screen.StartTimeTrial(id), 700, 160);
            Label(times[i].transform, "Title", "", 0, 30, 700, 70);
            Label(times[i].transform, "Best", "", 0, -40, 700, 60);
        }
        screen.buttonTime1 = times[0];
        screen.buttonTime2 = times[1];
        screen.buttonTime3 = times[2];
        screen.buttonTime4 = times[3];
    }

    private static void Store(Transform canvas)
    {
        var screen = NewScreen<ScreenStore>(canvas, "ScreenStore");
        var t = screen.transform;
        float top = _canvasHeight / 2 - 200;
        screen.textHintsTitle = Label(t, "HintsTitle", "", 0, top);
        var prices = new Text[3];
        // Hint packs of 10, 25 and 50 sit at x -340, 0 and 340, and prices[i] feeds the three
        // price fields in the same order.
        int[] amounts = { 10, 25, 50 };
        for (int i = 0; i < 3; i++)
        {
            // A local copy, so each button's closure requests its own amount.
            int amount = amounts[i];
            var b = Btn(t, "Hints " + amount, null, -340 + i * 340, top - 130, () => PurchaseManager.current.RequestPurchaseHints(amount), 300, 120);
            Label(b.transform, "Amount", amount + " " + ScriptLocalization.Hints, 0, 25, 300, 60);
            prices[i] = Label(b.transform, "Price", "", 0, -30, 300, 50);
        }
        screen.textPriceHints10 = prices[0];
        screen.textPriceHints25 = prices[1];
        screen.textPriceHints50 = prices[2];
        // Free Hint calls ShowVideoAd(true), the same action the no-hints dialog uses.
        screen.buttonFreeHint = (RectTransform)Btn(t, "Free Hint", ScriptLocalization.Free_Hint, -270, top - 270, () => App.current.ShowVideoAd(true), 500, 110).transform;
        Btn(t, "Restore", ScriptLocalization.Restore_purchases, 270, top - 270, () => PurchaseManager.current.RestorePurchases(), 500, 110);
        screen.textPurchaseRemoveAds = Label(t, "RemoveAds", ScriptLocalization.Purchase_Removes_Ads, 0, top - 370);

        var pass = Node("AllAccessPass", t, 0, top - 500, CanvasWidth, 160);
        screen.allAccessPassContainer = (RectTransform)pass.transform;
        Label(pass.transform, "Title", ScriptLocalization.All_Access_Pass, -200, 30, 600, 60);
        Label(pass.transform, "Description", ScriptLocalization.All_Access_Pass_Description, -200, -30, 600, 60);
        // Buy All gets no click handler and no Btn label here; its Price text fills the whole
        // button.
        screen.buttonBuyPacks = Btn(pass.transform, "Buy All", null, 350, 0, null, 300, 120);
        screen.textAllAccessPassPrice = Label(screen.buttonBuyPacks.transform, "Price", "", 0, 0, 300, 120);

        // A zero-height container 700 below top that owns both pools, category titles and pack
        // rows.
        var packs = Node("Packs", t, 0, top - 700, CanvasWidth, 0);
        screen.packListContainer = (RectTransform)packs.transform;
        var title = UiPrefab("CategoryTitle", 1000, 80);
        title.AddComponent<Text>();
        var item = UiPrefab("StorePackItem", 1000, 140);
        item.AddComponent<Image>();
        item.AddComponent<Button>();
        var packItem = item.AddComponent<StorePackItem>();
        packItem.backgroundImage = item.GetComponent<Image>();
        packItem.textTitle = Label(item.transform, "Title", "", -200, 25, 500, 60);
        packItem.textDescription = Label(item.transform, "Description", "", -200, -30, 500, 50);
        packItem.textPrice = Label(item.transform, "Price", "", 350, 0, 250, 60);
        screen.categoryTitlesPool = Pool<IndexedObjectPool>(packs, title);
        screen.packItemsPool = Pool<IndexedObjectPool>(packs, item);
    }

    private static void About(Transform canvas)
    {
        var screen = NewScreen<ScreenAbout>(canvas, "ScreenAbout");
        var t = screen.transform;
        float top = _canvasHeight / 2 - 200;
        screen.textVersion = Label(t, "Version", "", 0, top);
        screen.textLastSync = Label(t, "LastSync", "", 0, top - 260);
        var sync = Btn(t, "Cloud Sync", ScriptLocalization.Cloud_Sync, 0, top - 150, () => screen.CloudSyncButton_Click(), 700, 120);
        // ButtonCloudSync's toggle images sit in a 100 by 60 child at the right end of the
        // 700-wide button.
        var toggle = sync.gameObject.AddComponent<ButtonCloudSync>();
        toggle.toggleBackground = Img(sync.transform, "Toggle", 280, 0, 100, 60);
        toggle.imageOn = Img(toggle.toggleBackground.transform, "On", 0, 0, 40, 40);
        toggle.imageOff = Img(toggle.toggleBackground.transform, "Off", 0, 0, 40, 40);
        toggle.imageLoading = Img(toggle.toggleBackground.transform, "Loading", 0, 0, 40, 40);
        // Sprite names come from the image names: On, Off and Loading give sync on, sync off and
        // sync loading.
        foreach (var image in new[] { toggle.imageOn, toggle.imageOff, toggle.imageLoading })
            image.sprite = new Sprite { name = "sync " + image.name.ToLowerInvariant() };
        // Spins the loading icon at 180 degrees per second, one turn every two seconds.
        toggle.imageLoading.gameObject.AddComponent<RotateTransformAnimation>().degreesPerSecond = 180;
        toggle.toggleColorOn = new Color(0.3f, 0.8f, 0.3f);
        toggle.toggleColorOff = Color.gray;
        screen.buttonCloudSync = toggle;
        // The action buttons step down by 150 from top - 400 to top - 850.
        Btn(t, "Reset Progress", ScriptLocalization.Reset_Progress, 0, top - 400, () => screen.ResetPackProgress(), 700, 120);
        Btn(t, "Rate App", ScriptLocalization.Rate_App, 0, top - 550, () => App.current.GotoAppStoreRatingPage(), 700, 120);
        Btn(t, "Email", ScriptLocalization.Email, 0, top - 700, () => App.current.SendEmail(), 700, 120);
        Btn(t, "Share", ScriptLocalization.Get("Share"), 0, top - 850, () => App.current.ShareGame(), 700, 120);
        float x = -400;
        // Language buttons come from the header line of I2Languages.csv under World.ResourcesPath:
        // every column after the first gives one button, named and labelled with the column title.
        var terms = System.IO.Path.Combine(World.ResourcesPath, "I2Languages.csv");
        // Buttons start at x -400 and each moves 270 right, leaving 20 between the 250-wide
        // buttons; a three-column header gives two buttons, at -400 and -130.
        foreach (var language in System.IO.File.ReadLines(terms).First().Split(',').Skip(1))
        {
            var b = Btn(t, language, language, x, top - 1050, null, 250, 100);
            // set is declared inside the loop, so each listener calls ApplyLanguage for its own
            // language.
            var set = b.gameObject.AddComponent<SetLanguage>();
            set._Language = language;
            b.onClick.AddListener(() => set.ApplyLanguage());
            x += 270;
        }
    }

    // ---------------------------------------------------------------- dialogs

    private static GameObject DialogsCanvas()
    {
        var canvas = CanvasRoot("Dialogs");
        // UIDipScaler on the dialog canvas; its reference container is set below from the game-won
        // dialog.
        var scaler = canvas.AddComponent<UIDipScaler>();
        var t = canvas.transform;

        var won = Dialog<DialogGameWon>(t, "DialogGameWon");
        won.textTitle = Label(won.transform, "Title", "", 0, 300);
        won.textMoves = Label(won.transform, "Moves", "", 0, 200);
        for (int i = 0; i < 3; i++)
        {
            // Writes into DialogGameWon's own imageStars array, which must already have three
            // slots. The stars sit at x -200, 0 and 200, each with Filled and Anim images stacked
            // on it.
            won.imageStars[i] = Img(won.transform, "Star " + (i + 1), -200 + i * 200, 50, 120, 120);
            Img(won.imageStars[i].transform, "Filled", 0, 0, 120, 120).sprite = new Sprite { name = "star" };
            Img(won.imageStars[i].transform, "Anim", 0, 0, 120, 120);
        }
        won.buttonNextLevel = Btn(won.transform, "Next", ScriptLocalization.Get("Next"), 200, -150, () => won.GotoNextPuzzle(), 300, 120);
        Btn(won.transform, "Restart", ScriptLocalization.Get("Restart"), -200, -150, () => won.RestartPuzzle(), 300, 120);

        // Child 0 of the dialog is the 900 by 900 Content node that Dialog created first, before
        // the loading icon and the labels added here.
        scaler.referenceContainer = (RectTransform)won.transform.GetChild(0);

        var ended = Dialog<DialogTimeTrialEnded>(t, "DialogTimeTrialEnded");
        ended.textTitle = Label(ended.transform, "Title", "", 0, 300);
        ended.textMessage = Label(ended.transform, "Message", "", 0, 150);
        Btn(ended.transform, "Restart", ScriptLocalization.Get("Restart"), -200, -150, () => ended.RestartTimeTrial(), 300, 120);
        Btn(ended.transform, "Close", ScriptLocalization.Get("Close"), 200, -150, () => ended.Dismiss(), 300, 120);

        // The title is fixed text, and the buttons reuse the free-video and store actions.
        var noHints = Dialog<DialogNoHintsLeft>(t, "DialogNoHintsLeft");
        Label(noHints.transform, "Title", ScriptLocalization.No_Hints_Left, 0, 300);
        Btn(noHints.transform, "Watch Video", ScriptLocalization.Free_Hint, 0, 100, () => App.current.ShowVideoAd(true), 600, 120);
        Btn(noHints.transform, "Store", ScriptLocalization.Store, 0, -60, () => ScreenManager.current.GoToScreen<ScreenStore>(), 600, 120);
        return canvas;
    }

    private static T Dialog<T>(Transform canvas, string name) where T : DialogScreen
    {
        var dialog = NewScreen<T>(canvas, name);
        // Each dialog is an inactive full-canvas screen carrying a background handler and a
        // loading-container handler.
        dialog.gameObject.AddComponent<DialogBackgroundHandler>();
        var loading = dialog.gameObject.AddComponent<DialogLoadingContainerHandler>();
        // Content is created first, so it is the dialog's child 0, and it gets
        // InterceptClickEvents.
        loading.contentContainer = (RectTransform)Node("Content", dialog.transform, 0, 0, 900, 900).transform;
        loading.contentContainer.gameObject.AddComponent<InterceptClickEvents>();
        // The loading icon is a sibling of Content, centred on the dialog and spinning at 180
        // degrees per second.
        var icon = Img(dialog.transform, "Loading", 0, 0, 100, 100);
        icon.gameObject.AddComponent<RotateTransformAnimation>().degreesPerSecond = 180;
        loading.loadingContainer = (RectTransform)icon.transform;
        return dialog;
    }

    private static GameObject Navigation()
    {
        var go = Root("ScreenManager");
        // Built and activated last, so every screen and dialog already exists when ScreenManager
        // wakes.
        var manager = go.AddComponent<ScreenManager>();
        manager.mainScreen = _main;
        return go;
    }

    // ---------------------------------------------------------------- the Player's names and view

    /// <summary>
    /// Tiles are named f:x:y (the screen point of the CubeTile at face f, x, y); the view prints the
    /// shown cube's faces.
    /// </summary>
    public static void Register(Player player)
    {
        // Name lookups go to TilePoint and view requests to CubeView.
        player.RegisterPointNames(TilePoint);
        player.RegisterView(CubeView);
    }

    public static Vector2? TilePoint(string name)
    {
        // A name resolves only as three colon-separated integers for face, x and y: "2:1:3" finds
        // the tile on face 2 at x 1, y 3.
        var parts = name.Split(':');
        if (parts.Length != 3 || parts[0] != "f" && !char.IsDigit(parts[0][0])) return null;
        var cube = App.current != null ? App.current.gameCube : null;
        // No point while there is no App or no cube, or while the cube is inactive in the
        // hierarchy.
        if (cube == null || !cube.gameObject.activeInHierarchy) return null;
        int[] p;
        // A part that is not an integer leaves the name unresolved instead of throwing.
        try { p = parts.Select(int.Parse).ToArray(); } catch (FormatException) { return null; }
        // Searches only the tiles that Tiles accepts, so a CubeTile without a puzzle tile never
        // matches.
        var tile = Tiles(cube).FirstOrDefault(c => c.point.Face == p[0] && c.point.X == p[1] && c.point.Y == p[2]);
        if (tile == null) return null;
        // Projects the tile's world position through the game camera to screen pixels and drops
        // the depth.
        var point = CameraManager.current.gameCamera.WorldToScreenPoint(tile.transform.position);
        return new Vector2(point.x, point.y);
    }

    public static string CubeView()
    {
        var cube = App.current != null ? App.current.gameCube : null;
        // Returns null unless the cube is active and has a displayed puzzle.
        if (cube == null || !cube.gameObject.activeInHierarchy || cube.displayedPuzzle == null) return null;
        var puzzle = cube.displayedPuzzle;
        var tiles = Tiles(cube);
        var forward = CameraManager.current.gameCamera.transform.forward;
        var sb = new StringBuilder();
        for (int f = 0; f < puzzle.Faces; f++)
        {
            var face = tiles.Where(c => c.point.Face == f).ToList();
            // A face's centre is the mean of its tiles' world positions; Max(1, ...) stops a face
            // with no tiles from dividing by zero and leaves its centre at the origin.
            var centre = face.Aggregate(Vector3.zero, (s, c) => s + c.transform.position) / Math.Max(1, face.Count);
            var outward = centre - cube.transform.position;
            // shown: turned to the camera by more than a sliver (over ~15 degrees), so its tiles can be touched
            float facing = -(outward.x * forward.x + outward.y * forward.y + outward.z * forward.z) / Vector3.Distance(outward, Vector3.zero);
            // facing is the cosine between the face's outward direction and the direction back to
            // the camera: 1 facing it, 0 edge-on, -1 turned away. A zero outward gives NaN, which
            // fails the test, so that face is hidden.
            bool shown = puzzle.Faces == 1 || facing > 0.25f;
            // Each face prints a header line, then one row for each y from 0 to Size - 1, each row
            // listing x from 0 to Size - 1.
            sb.Append("Face ").Append(f).Append(shown ? " (shown)" : " (hidden)").Append('\n');
            for (int y = 0; y < puzzle.Size; y++)
            {
                for (int x = 0; x < puzzle.Size; x++)
                {
                    sb.Append(TileChar(puzzle.GetTile(new CubePoint(f, x, y))));
                }
                sb.Append('\n');
            }
        }
        // The last row's newline is trimmed, so a one-face puzzle of size 2 gives a header and two
        // 2-character rows.
        return sb.ToString().TrimEnd('\n');
    }

    private static CubeTile[] Tiles(GameCube cube)
    {
        // Reads the cube's tile children in sibling order, skipping any child with no CubeTile or
        // whose CubeTile has no puzzle tile.
        return Enumerable.Range(0, cube.baseTileParent.childCount)
            .Select(i => cube.baseTileParent.GetChild(i).GetComponent<CubeTile>())
            .Where(c => c != null && c.puzzleTile != null).ToArray();
    }

    private static char TileChar(Tile tile)
    {
        // The checks run in priority order: block, bridge, dot, coloured path, empty. A bridge
        // prints + whatever its colours.
        if (tile.Type == TileType.Block) return '#';
        if (tile.IsBridge) return '+';
        // Dots print upper case by colour number, so DotColor 1 gives A and 3 gives C. A path cell
        // prints its first colour in lower case, so 2 gives b.
        if (tile.Type == TileType.Dot) return (char)('A' + tile.DotColor - 1);
        if (tile.ColorCount > 0) return (char)('a' + tile.Colors[0] - 1);
        return '.';
    }

    // ---------------------------------------------------------------- building blocks

    private static GameObject Root(string name, params Type[] components)
    {
        // Roots start inactive, so components added while building wait for Build's SetActive
        // before running Awake.
        var go = new GameObject(name, components);
        go.SetActive(false);
        return go;
    }

    private static GameObject Node3D(string name, Transform parent)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the new object's local transform at identity under its
        // parent.
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A prefab asset: active itself, kept out of the scene under an inactive holder.</summary>
    private static GameObject Prefab(string name)
    {
        return Node3D(name, _prefabs);
    }

    private static GameObject UiPrefab(string name, float w, float h)
    {
        // A UI prefab under the same holder, sized w by h.
        return Node(name, _prefabs, 0, 0, w, h);
    }

    private static T Pool<T>(GameObject owner, GameObject prefab) where T : ObjectPool
    {
        // Adds the pool to the given owner and hands it the prefab; callers choose the owner,
        // which differs from list to list.
        var pool = owner.AddComponent<T>();
        pool.prefab = prefab;
        return pool;
    }

    private static GameObject CanvasRoot(string name)
    {
        var go = Root(name, typeof(RectTransform));
        var canvas = go.AddComponent<Canvas>();
        // Maps the canvas width onto the screen's pixels: 720 pixels wide gives 0.667, and 1440
        // gives 1.333.
        canvas.scaleFactor = Screen.width / CanvasWidth;
        ((RectTransform)go.transform).sizeDelta = new Vector2(CanvasWidth, _canvasHeight);
        return go;
    }

    private static T NewScreen<T>(Transform canvas, string name) where T : GUIScreen
    {
        // Each screen fills the whole canvas and is switched off before its component is added, so
        // it stays inactive after Build activates the canvas.
        var go = Node(name, canvas, 0, 0, CanvasWidth, _canvasHeight);
        go.SetActive(false);
        go.AddComponent<Image>();
        Themed(go, "Background");
        return go.AddComponent<T>();
    }

    private static void Themed(GameObject go, string group)
    {
        // The group is ThemedElement's target group, Background or TopBar above.
        go.AddComponent<ThemedElement>().targetGroup.value = group;
    }

    private static GameObject Node(string name, Transform parent, float x, float y, float w, float h)
    {
        // New RectTransforms anchor and pivot at the parent's centre, so x and y are offsets from
        // that centre, and SetParent with false keeps them local.
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        return go;
    }

    private static Text Label(Transform parent, string name, string text, float x, float y, float w = 900, float h = 80)
    {
        // The default label size is 900 by 80.
        var label = Node(name, parent, x, y, w, h).AddComponent<Text>();
        label.text = text;
        return label;
    }

    private static Image Img(Transform parent, string name, float x, float y, float w, float h)
    {
        return Node(name, parent, x, y, w, h).AddComponent<Image>();
    }

    private static Button Btn(Transform parent, string name, string label, float x, float y, UnityAction onClick, float w = 600, float h = 120)
    {
        var go = Node(name, parent, x, y, w, h);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        // A label child is made only for a non-null label and fills the button; a null onClick
        // leaves the button with no listener.
        if (label != null) Label(go.transform, "Text", label, 0, 0, w, h);
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }
}
