/*
 * Central app component, reachable as App.current, that wires platform services into the game at
 * launch and offers UI actions. Awake reads the screen density, starts leaving full screen and
 * schedules two reminder notifications. Start tweens the app in, sets the drag threshold and sound
 * volume, and counts launches for the rate dialog. It also starts the info message service and
 * applies remote ad settings, both now and whenever the remote config updates. The remaining
 * methods show the rate dialog under its conditions, open the store, mail and share targets, play
 * rewarded video ads and show a delayed toast.
 */
using GarleVia.Libraries.Flow3D;
using PelnoNor.BrareLinServer;
using PelnoNor.ScreenSystem;
using PelnoNor.Utils;
using I2.Loc;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Screen = UnityEngine.Screen;

public class App : BaseApp
{
    #region Configuration

    // Rate App Dialog
    [Header("Rate App Dialog")]
    public int rateDialogLaunchInterval;
    public int rateDialogMinSeconds;
    public int rateDialogMinPuzzlesSolved;
    public int rateDialogMaxDisplays;
    public int rateDialogDelaySinceInterstitial;

    /// <summary>
    /// Drag threshold in density-independent units, converted to pixels in Start.
    /// </summary>
    public int dipDragThreshold = 16;

    public string supportEmail;
    public string appName;
    public string windowsStoreAppId;
    public string shareImagePath;
    public const int StarsPerLevel = 3;

    #endregion

    #region Debug

    // Debug

    [Header("Debug")]
    [Tooltip("[UNITY_EDITOR only] Sets the language of the UI.")]
    public string testLanguage;

    #endregion

    #region Objects

    // Objects

    [Header("Objects")]
    public Camera gameCamera;

    public Camera backgroundCamera;

    public Text textScreenTitle;

    public RectTransform topBar;

    public GameCube gameCube;

    public AnimatedPipes animatedPipes;

    public ToastNotification toastNotification;

    public GameController gameController;

    public StandaloneInputModule standaloneInputModule;

    public ScreenGame gameScreen;

    #endregion

    #region Private fields

    private LRInfoMessageManager _infoMessageManager;

    /// <summary>
    /// Time.time of the last rate dialog; it stays 0 until one is shown, so the minimum gap is
    /// first measured from app start.
    /// </summary>
    private float _lastRateDialogDisplayTime;

    /// <summary>
    /// The two reminders use this id and the next one; the same fixed ids are scheduled again on
    /// each launch.
    /// </summary>
    private const int DailyNotificationFirstId = 501;

    #endregion

    #region Setting keys

    private const string RemoteSetting_InterstitialTimings = "interstitial_timings";
    private const string RemoteSetting_FirstInterstitialExtraDelay = "interstitial_first_lifetime_delay";
    private const string RemoteSetting_MinPuzzlesSolvedBeforeInterstitials = "interstitial_min_puzzles_solved";
    private const string RemoteSetting_MaxInterstitialsPerSession = "interstitial_max_session_displays";
    private const string RemoteSetting_AllowBannersAboveScreenRatio = "allow_banners_above_screen_ratio";

    #endregion

    public static App current;

    public float screenDpi { get; private set; }

    public bool isScreenDpiUnknown { get; private set; }

    /// <summary>
    /// Pixels divided by density over 160; e.g. 1080 pixels at 480 dpi give 360.
    /// </summary>
    public float screenDipWidth
    {
        get
        {
            return Screen.width / (screenDpi / 160f);
        }
    }

    public float screenDipHeight
    {
        get
        {
            return Screen.height / (screenDpi / 160f);
        }
    }

    public bool showTopBar
    {
        get
        {
            // Uses activeInHierarchy, so this reads false also when a parent of the bar is
            // inactive.
            return topBar.gameObject.activeInHierarchy;
        }
        set
        {
            topBar.gameObject.SetActive(value);
        }
    }

    public string screenTitle
    {
        get
        {
            return textScreenTitle.text;
        }
        set
        {
            textScreenTitle.text = value;
        }
    }

    private string BrareLinServerAppId
    {
        get
        {
            return "googleplay@" + appIdentifier.googlePlay;
        }
    }

    /// <summary>
    /// Leaves full screen, then waits three frames before asking the observer to test for a screen
    /// change, so the check sees the size after the switch.
    /// </summary>
    private IEnumerator DisableAndroidImmersiveMode()
    {
        Screen.fullScreen = false;
        yield return null;
        yield return null;
        yield return null;
        ScreenSizeObserver.current.TestScreenChanged();
    }

    #region Unity callbacks

    protected override void Awake()
    {
        base.Awake();

        current = this;

        StartCoroutine(DisableAndroidImmersiveMode());

        // get screenDpi
        screenDpi = NativeUtils.androidUtils.CallStatic<int>("getDisplayMetricsDensityDpi");
        // Values of 1 or less are treated as unreported and replaced by 160, where one
        // density-independent unit equals one pixel.
        if (screenDpi <= 1.0f)
        {
            screenDpi = 160f;
        }

        if (toastNotification != null)
        {
            toastNotification.gameObject.SetActive(false);
        }

        NativeUtils.nativeEvents = FindObjectOfType<NativeEvents>();

        UTNotifications.Manager.Instance.Initialize(false);
        // Reminders one and seven days ahead, with ids 501 and 502.
        ScheduleNotification(1, DailyNotificationFirstId);
        ScheduleNotification(7, DailyNotificationFirstId + 1);
    }

    private void ScheduleNotification(int days, int notificationId)
    {
        var date = DateTime.Now.AddDays(days);
        // The localized message is filled with the total daily level count.
        var message = string.Format(ScriptLocalization.Notification_Message_Daily_Puzzles, DailyPuzzlesManager.current.totalLevelCount);
        UTNotifications.Manager.Instance.ScheduleNotification(date, ScriptLocalization.Daily_Puzzles, message, notificationId);
    }

    protected override void Start()
    {
        base.Start();

        // Scale App on start
        GoTween goTrans = new GoTween(transform, 0.2f, new GoTweenConfig().scale(1f));
        goTrans.autoRemoveOnComplete = true;
        Go.addTween(goTrans);

        // E.g. 16 units at 480 dpi give 48 pixels.
        EventSystem.current.pixelDragThreshold = (int)Mathf.Round(dipDragThreshold * screenDpi / 160f);

        // update sound volume on sound settings changed
        DataManager.current.soundsEnabled.ValueChanged += UpdateSoundsEnabled;
        // Called once directly, because the subscription only reacts to later changes.
        UpdateSoundsEnabled();

        #region Ask Rate

        var currentVersion = NativeUtils.AppVersionName;
        // A new version only records itself. Launches are counted while the version stays the
        // same, and every rateDialogLaunchInterval-th one forces the dialog past the play
        // conditions. The interval must be non-zero because it is used with %.
        if (DataManager.current.lastVersion.Value != currentVersion)
        {
            DataManager.current.lastVersion.Value = currentVersion;
        }
        else
        {
            DataManager.current.appLaunchCount.Value++;
            if (DataManager.current.appLaunchCount.Value % rateDialogLaunchInterval == 0)
            {
                ShowAskRateDialog(true);
            }
        }

        #endregion

        InitializeLRServerServices();

        // update FPS on screen changed
        ScreenManager.current.ScreenDidChange += (s1, s2) => { GameController.current.gameCube.UpdateFPS(); };

        AdsManager.current.LoadInterstitial();

        remoteSettings.ConfigUpdated += ApplyRemoteSettings;
        // Applied once now for values already loaded, and again on each ConfigUpdated.
        ApplyRemoteSettings();
    }

    private void ApplyRemoteSettings()
    {
        // interstitials
        try
        {
            // A comma list such as "60,120,300" becomes [60, 120, 300]; a bad entry throws in
            // int.Parse, is logged, and the previous times stay in place.
            var interstitialDisplayTimes = remoteSettings.GetString(RemoteSetting_InterstitialTimings, null);
            if (!string.IsNullOrEmpty(interstitialDisplayTimes))
            {
                AdsManager.current.interstitialDisplayTimes = interstitialDisplayTimes
                    .Split(',')
                    .Select(int.Parse)
                    .ToArray();
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        // frequency
        try
        {
            // Each read falls back to the current value, so a missing key leaves that setting
            // unchanged. This block is separate from the timings block, so a failure there does
            // not skip these reads.
            AdsManager.current.minPuzzlesSolvedBeforeInterstitials = remoteSettings.GetInt(
                RemoteSetting_MinPuzzlesSolvedBeforeInterstitials, AdsManager.current.minPuzzlesSolvedBeforeInterstitials);
            AdsManager.current.maxInterstitialsPerSession = remoteSettings.GetInt(
                RemoteSetting_MaxInterstitialsPerSession, AdsManager.current.maxInterstitialsPerSession);
            AdsManager.current.firstAppLaunchExtraInterstitialDelay = remoteSettings.GetInt(
                RemoteSetting_FirstInterstitialExtraDelay, AdsManager.current.firstAppLaunchExtraInterstitialDelay);
            AdsManager.current.allowBannersAboveScreenSizeRatio = remoteSettings.GetFloat(
                RemoteSetting_AllowBannersAboveScreenRatio, AdsManager.current.allowBannersAboveScreenSizeRatio);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    #endregion

    #region Custom methods

    public void TryDisplayInfoMessage(Action displayNextScreenFunc)
    {
        // A null manager, e.g. when its constructor threw, means there is no message, and the
        // continuation runs at once.
        var infoMessage = _infoMessageManager != null ? _infoMessageManager.PopNextMessageToDisplay() : null;
        if (infoMessage != null)
        {
            ScreenManager.current.GoToScreen<ScreenInfoMessageFullscreen>(new ScreenInfoMessageFullscreen.Parameter
            {
                message = infoMessage,
                actionAfter = displayNextScreenFunc,
            });
        }
        else
        {
            displayNextScreenFunc();
        }
    }

    private void InitializeLRServerServices()
    {
        var language = LocalizationManager.CurrentLanguageCode;
        // Reduced to a two-letter lowercase code, e.g. "pt-BR" becomes "pt"; null, empty or
        // one-letter codes fall back to "en".
        if (language == null || language.Length < 2)
        {
            language = "en";
        }
        else
        {
            language = language.ToLower().Substring(0, 2);
        }

        // retrieve info messages
        try
        {
            // If the constructor throws, the exception is logged, _infoMessageManager stays null
            // and TryDisplayInfoMessage shows no messages.
            _infoMessageManager = new LRInfoMessageManager(new ES2Prefs("lrinfomm"), BrareLinServerAppId);
            _infoMessageManager.IncrementLaunchCount();
            var useBetaScreen = false;
            _infoMessageManager.CheckForUpdates(language, useBetaScreen);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    private void UpdateSoundsEnabled()
    {
        AudioListener.volume = DataManager.current.soundsEnabled.Value ? 1 : 0;
    }

    /// <summary>
    /// Activating then deactivating leaves the object inactive, while Unity runs Awake on its
    /// components the first time they become active.
    /// </summary>
    private static void InitializePanel(GameObject gameObject)
    {
        gameObject.SetActive(true);
        gameObject.SetActive(false);
    }

    public void ShowAskRateDialog(bool ignorePlayConditions = false)
    {
        var currentTime = Time.time;
        var lastInterstitialTime = AdsManager.current.LastInterstitialTime;

        // Conditions are checked in order and the first match decides. Without permission nothing
        // is shown, and a forced call shows the dialog. Otherwise it needs at least
        // rateDialogMinSeconds since the last dialog, fewer than rateDialogMaxDisplays this
        // session and at least rateDialogMinPuzzlesSolved puzzles this session. If an interstitial
        // has been shown (time above 0), it also needs rateDialogDelaySinceInterstitial seconds
        // since that interstitial.
        var showDialogForReal = false;
        // Cleared by GotoAppStoreRatingPage; this blocks even forced displays.
        if (DataManager.current.canShowRateDialog.Value == false)
        {
            // nothing
        }
        else if (ignorePlayConditions)
        {
            showDialogForReal = true;
        }
        else if (currentTime - _lastRateDialogDisplayTime < rateDialogMinSeconds) // play conditions
        {
            // nothing
        }
        else if (DataManager.current.rateDialogDisplaysThisSession >= rateDialogMaxDisplays)
        {
            // nothing
        }
        else if (DataManager.current.puzzlesSolvedThisSession < rateDialogMinPuzzlesSolved)
        {
            // nothing
        }
        else if (lastInterstitialTime > 0 && currentTime - lastInterstitialTime < rateDialogDelaySinceInterstitial)
        {
            // nothing
        }
        else
        {
            showDialogForReal = true;
        }

        if (showDialogForReal)
        {
            NativeUtils.ShowConfirmNativeDialog(string.Format(ScriptLocalization.Format.Rate_App_Dialog_Title, appName),
                string.Format(ScriptLocalization.Format.Rate_App_Dialog_Message, appName),
                ScriptLocalization.OK,
                ScriptLocalization.No_Thanks,
                (result) =>
                {
                    if (result)
                    {
                        GotoAppStoreRatingPage();
                    }
                }
                );
            // Counted on display, whatever the user answers.
            DataManager.current.rateDialogDisplaysThisSession++;
            _lastRateDialogDisplayTime = Time.time;
        }
    }

    #region Menu

    public void ShowDailyHintCredited()
    {
        // Runs the toast one second later, called by method name.
        Invoke("ShowDailyHintCredited_Delayed", 1f);
    }

    private void ShowDailyHintCredited_Delayed()
    {
        toastNotification.Show();
    }

    public void GotoAppStoreRatingPage()
    {
        Application.OpenURL("market://details?id=" + appIdentifier.googlePlay);
        // Once the store page has been opened, the dialog is never offered again.
        DataManager.current.canShowRateDialog.Value = false;
    }

    public void SendEmail()
    {
        var store = @"Google Play";

        // Only the spaces in appName are escaped, e.g. "My App" becomes "My%20App"; the version
        // name is inserted as it is.
        var url =
            $"mailto:{supportEmail}?subject={appName.Replace(" ", "%20")}%20{NativeUtils.AppVersionName}%20({store})";
        Application.OpenURL(url);
    }

    public void ShareGame()
    {
        string url = @"http://share.example/game";
        NativeUtils.Share(string.Empty,
            ScriptLocalization.Share_Message + "\n" + url,
            shareImagePath
            );
    }

    public void ShowVideoAd(bool addFreeHint)
    {
        // Set before the ad is tried, so it records the tap even when no video plays.
        DataManager.current.clickedFreeHint.Value = true;

        Action<ShowResult> displayAd = result =>
        {
            // The hint is granted only for a finished ad, not for a skipped or failed one, and
            // only when addFreeHint is set.
            if (addFreeHint && result == ShowResult.Finished)
            {
                PurchaseManager.current.AddFreeHint();
            }
        };

        // A false return means no ad was shown, so the user is told instead.
        if (!AdsManager.current.ShowVideoAd(displayAd))
        {
            ShowNoVideoAvailableMessage();
        }
    }

    private static void ShowNoVideoAvailableMessage()
    {
        NativeUtils.ShowNativeDialog(ScriptLocalization.Script.Sorry_No_Videos_Available, ScriptLocalization.OK);
    }

    #endregion

    #endregion
}
