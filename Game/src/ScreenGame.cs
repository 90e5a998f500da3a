/*
 * Hosts the puzzle. On appearing it activates the game controller, loads either a normal level or
 * a time trial from its Parameter, keeps the device awake and subscribes to sound, screen size and
 * theme changes; OnDisappearing undoes each of these. Write-only properties and setters let
 * gameplay code push moves, best moves, hints, time left, filled paths, solved state and
 * navigation state into the labels. Label, theme or screen size changes rebuild the cube through a
 * reload. The settings panel opens and closes with a combined tween that can be reversed midway.
 */
using PelnoNor;
using PelnoNor.ScreenSystem;
using PelnoNor.Utils;
using UnityEngine;
using UnityEngine.UI;

public class ScreenGame : TweenGUIScreen
{
    public sealed class Parameter
    {
        public readonly string Sku;
        public readonly int Level;
        /// <summary>
        /// A TimeTrialTime above zero selects time-trial mode, and OnAppearing then uses
        /// TimeTrialLevel instead of Sku and Level.
        /// </summary>
        public readonly int TimeTrialTime;
        public readonly int TimeTrialLevel;

        public Parameter(string sku, int level, int timeTrialTime = 0, int timeTrialLevel = 0)
        {
            Sku = sku;
            Level = level;
            TimeTrialTime = timeTrialTime;
            TimeTrialLevel = timeTrialLevel;
        }
    }

    public Text textMoves;
    public Text textMovesTitle;
    public Text textBestMoves;
    public Text textTimeLeft;
    public Text textFilledPaths;
    public Text textHintsCount;

    public Button buttonPrevious;
    public Button buttonNext;

    public Image imageSettingSounds;
    public Image imageSettingLabels;
    public Image buttonSettingsImage;
    public RectTransform panelLevelSolved;
    public RectTransform panelLevelPerfect;
    public RectTransform panelSettings;
    public Sprite spriteSoundOn;
    public Sprite spriteSoundOff;

    private AbstractGoTween _showSettingsTween;
    private CanvasGroup _panelSettingsCanvasGroup;
    private int _settingsButtonCount;

    protected override void Awake()
    {
        base.Awake();
        _panelSettingsCanvasGroup = panelSettings.GetComponent<CanvasGroup>();
        _panelSettingsCanvasGroup.alpha = 0;
        // Counts the settings button plus the panel's children; collapsed, the panel is scaled
        // down to one such row, e.g. 3 children give 4 and a scale of 0.25.
        _settingsButtonCount = 1 + panelSettings.transform.childCount;
        panelSettings.transform.localScale = new Vector3(1, 1f / _settingsButtonCount, 1);
    }

    protected override void OnAppearing(object objParam)
    {
        var param = (Parameter)objParam;
        GameController.current.gameObject.SetActive(true);

        bool timeTrialMode = param.TimeTrialTime > 0;
        SetTimeTrialMode(timeTrialMode);

        if (timeTrialMode)
            GameController.current.StartTimeTrial(param.TimeTrialLevel, param.TimeTrialTime);
        else
            GameController.current.LoadLevel(param.Sku, param.Level);

        GameController.current.ShowCube(true);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Each subscription here is removed in OnDisappearing; without that, handlers would keep
        // running for a hidden screen.
        DataManager.current.soundsEnabled.ValueChanged += UpdateSettingsPanelUi;
        ScreenSizeObserver.current.SizeChanged += OnScreenSizeChanged;
        PuzzleThemeManager.current.ThemeChanged += RecreateCube;
        UpdateSettingsPanelUi();
    }

    protected override void OnAppeared()
    {
        GameController.current.gameCube.UpdateFPS();
    }

    protected override void OnDisappearing()
    {
        GameController.current.ShowCube(false);
        GameController.current.gameObject.SetActive(false);
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        DataManager.current.soundsEnabled.ValueChanged -= UpdateSettingsPanelUi;
        ScreenSizeObserver.current.SizeChanged -= OnScreenSizeChanged;
        PuzzleThemeManager.current.ThemeChanged -= RecreateCube;
    }

    public int bestMoves
    {
        set
        {
            // A value of zero or below shows "Best: -".
            if (textBestMoves != null)
                textBestMoves.text = "Best: " + (value > 0 ? string.Empty + value : "-");
        }
    }

    public int hintsCount
    {
        // D2 pads to two digits, e.g. 5 shows as 05.
        set { textHintsCount.text = value.ToString("D2"); }
    }

    public int moves
    {
        set { textMoves.text = string.Empty + value; }
    }

    public float timeLeft
    {
        set
        {
            // Seconds are rounded up, so 59.2 shows 1:00 and 0.4 shows 0:01.
            int secInt = Mathf.CeilToInt(value);
            textTimeLeft.text = (secInt / 60) + ":" + (secInt % 60).ToString("00");

            // White above 10 seconds, orange above 5, red from 5 down.
            if (value > 10)
                textTimeLeft.color = Color.white;
            else if (value > 5)
                textTimeLeft.color = new Color(1, 0.5f, 0);
            else
                textTimeLeft.color = Color.red;
        }
    }

    public void SetFilledPaths(int filled, int total)
    {
        if (textFilledPaths != null)
            textFilledPaths.text = "Filled: " + (total > 0 ? (filled + "/" + total) : "-");
    }

    public void SetTimeTrialMode(bool enable)
    {
        if (textBestMoves != null)
            textBestMoves.gameObject.SetActive(!enable);

        textMovesTitle.gameObject.SetActive(!enable);
        textMoves.gameObject.SetActive(!enable);
        // Previous is disabled during a time trial; Next is left as it was.
        buttonPrevious.interactable = !enable;
        textTimeLeft.gameObject.SetActive(enable);
    }

    public void ToggleSound()
    {
        DataManager.current.soundsEnabled.Value = !DataManager.current.soundsEnabled.Value;
    }

    public void ToggleLabels()
    {
        DataManager.current.displayLabels.Value = !DataManager.current.displayLabels.Value;
        RecreateCube();
    }

    public void ToggleSettings()
    {
        // A tap while the panel is animating plays the running tween backwards rather than
        // starting another.
        if (_showSettingsTween != null)
        {
            _showSettingsTween.reverse();
            return;
        }

        float duration = 0.3f;
        // The direction comes from the panel's current alpha, so a nearly invisible panel counts
        // as hidden.
        bool hide = _panelSettingsCanvasGroup.alpha > 0.05f;

        // All four tweens start at time 0 and last 0.3 s: the fade, the vertical scale, the button
        // tint and a quarter turn of the settings icon.
        GoTweenFlow tween = new GoTweenFlow(new GoTweenCollectionConfig().onComplete(t => { _showSettingsTween = null; }));
        tween.insert(0, new GoTween(_panelSettingsCanvasGroup, duration, new GoTweenConfig()
                .floatProp("alpha", hide ? 0 : 1, false)
        ));
        tween.insert(0, new GoTween(panelSettings.transform, duration, new GoTweenConfig()
                .setEaseType(GoEaseType.CubicOut)
                .scale(new Vector3(1, hide ? 1f / _settingsButtonCount : 1, 1), false)
        ));
        tween.insert(0, new GoTween(buttonSettingsImage, duration, new GoTweenConfig()
                .colorProp("color", hide ? Color.white : Color.gray, false)
        ));
        tween.insert(0, new GoTween(buttonSettingsImage.transform, duration, new GoTweenConfig()
                .setEaseType(GoEaseType.CubicOut)
                .localRotation(hide ? Quaternion.identity : Quaternion.Euler(0, 0, -90), false)
        ));

        _showSettingsTween = tween;
        _showSettingsTween.play();
    }

    private void RecreateCube()
    {
        // Called before ReloadLevel so the rebuilt cube picks up new label, theme or size
        // settings.
        GameController.current.KeepPuzzleOnNextLoad();
        GameController.current.ReloadLevel();
        UpdateSettingsPanelUi();
    }

    private void OnScreenSizeChanged()
    {
        RecreateCube();
    }

    private void UpdateSettingsPanelUi()
    {
        imageSettingSounds.sprite = DataManager.current.soundsEnabled.Value ? spriteSoundOn : spriteSoundOff;
        imageSettingLabels.color = DataManager.current.displayLabels.Value ? Color.white : Color.gray;
    }

    public void UpdateSolvedStatus(bool isSolved, bool isPerfect)
    {
        // A perfect result hides the plain solved panel so only one of the two shows.
        panelLevelSolved.gameObject.SetActive(isSolved && !isPerfect);
        panelLevelPerfect.gameObject.SetActive(isPerfect);
    }

    public void SetNavigationButtonsEnabled(bool prevEnabled, bool nextEnabled)
    {
        buttonPrevious.interactable = prevEnabled;
        buttonNext.interactable = nextEnabled;
    }
}
