/*
 * Time-trial menu screen that highlights one of three difficulty buttons and labels four duration
 * buttons with their best scores for that difficulty. Picking a duration opens the game screen
 * with the chosen level and duration. On appearing, the screen restores the level that
 * StartTimeTrial saved before leaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GarleVia.Libraries.Utils;
using PelnoNor.ScreenSystem;
using PelnoNor.Utils;
using I2.Loc;

/// <summary>
/// Screen that lets the player choose a difficulty and a duration for a time trial.
/// Displays the best score of each duration for the selected difficulty,
/// and starts the game when a duration is selected.
/// </summary>
public class ScreenTimeTrial : TweenGUIScreen
{

	public const int MinLevel = 1;
	public const int MaxLevel = 3;

	/// <summary>
	/// Durations in seconds; index i matches buttonTime(i+1) and StartTimeTrial's buttonId - 1.
	/// </summary>
	public static readonly int[] TrialTimes = { 30, 60, 120, 300 };



    public Button buttonEasy;
	public Button buttonMedium;
	public Button buttonHard;
	
	public Button buttonTime1;
	public Button buttonTime2;
	public Button buttonTime3;
	public Button buttonTime4;
	
	private DifficultyButton[] _difficultyButtons;
	
	private int _level;

	protected override void Awake()
	{
		base.Awake();

		// Order matters: GetDifficultyButton maps levels 1..3 to indices 0..2.
		_difficultyButtons = new[]
		{
			new DifficultyButton(buttonEasy),
			new DifficultyButton(buttonMedium),
			new DifficultyButton(buttonHard),
		};
	}
	
	protected override void OnAppearing(object objParam)
	{
		App.current.screenTitle = ScriptLocalization.Screen_Title.Time_Trial;
		
		// SetDisplayedLevel clamps a stored value outside 1..3 into range.
		SetDisplayedLevel(DataManager.current.lastTimeTrialLevel.Value);
	}
	
	protected override void OnDisappearing()
	{
		App.current.gameController.OnHide();
	}

	public void SetDisplayedLevel(int level)
	{
		if (level < MinLevel)
			level = MinLevel;
		if (level > MaxLevel)
			level = MaxLevel;


		// _level starts at 0, so the first call always animates; the score labels are refreshed on
		// every call.
		if (level != _level)
		{
			DifficultyButton selectedButton = GetDifficultyButton(level);
			IEnumerable<DifficultyButton> remainingButtons = _difficultyButtons.Where(b => b != selectedButton);

			AnimateDifficultyButton(selectedButton, true);
			foreach (DifficultyButton button in remainingButtons)
			{
				AnimateDifficultyButton(button, false);
			}
		}


		// Set before the loop, because UpdateButtonText reads _level for the best scores.
		_level = level;

		for (int i = 0; i < TrialTimes.Length; i++)
		{
			UpdateButtonText(i);
		}
	}

	private void AnimateDifficultyButton(DifficultyButton button, bool activate)
	{
		Go.killAllTweensWithTarget(button.image);
		// The active button returns to the colour captured at Awake; the others darken from their
		// current colour.
		Go.to(button.image, 0.2f, 
			new GoTweenConfig()
				.colorProp("color", activate ? button.baseColor : button.image.color.Brightness(0.3f)));
	}

	private void UpdateButtonText(int timeIndex)
	{
		Button button = GetButtonAtIndex(timeIndex);

		// Expects the title text at child 0 and the score text at child 1.
		Text textTitle = button.transform.GetChild(0).GetComponent<Text>();
		Text textScore = button.transform.GetChild(1).GetComponent<Text>();

		textTitle.text = LocUtils.FormatTimeTrialTitle(TrialTimes[timeIndex]);
		textScore.text = string.Format(ScriptLocalization.Format.Best_Score, PlayerProgressManager.current.TimeTrial_GetBestStreak(_level, TrialTimes[timeIndex]));
	}

	private DifficultyButton GetDifficultyButton(int level)
	{
		return _difficultyButtons[level - 1];
	}

	private Button GetButtonAtIndex(int timeIndex)
	{
		switch (timeIndex)
		{
			case 0: return buttonTime1;
			case 1: return buttonTime2;
			case 2: return buttonTime3;
			case 3: return buttonTime4;
			// Only indices 0..3 have buttons.
			default: throw new Exception("Unexpected timeIndex : " + timeIndex);
		}
	}

    public void StartTimeTrial(int buttonId)
    {
		DataManager.current.lastTimeTrialLevel.Value = _level;
        // buttonId is 1-based: buttonId 3 selects TrialTimes[2], which is 120 seconds.
        ScreenManager.current.GoToScreen<ScreenGame>(new ScreenGame.Parameter(null, 0, TrialTimes[buttonId - 1], _level));
    }

    private sealed class DifficultyButton
	{
		public readonly Button button;
		public readonly Image image;
		public readonly Color baseColor;
		
		public DifficultyButton(Button button)
		{
			this.button = button;
			image = button.GetComponent<Image>();
			baseColor = image.color;
		}
	}
}
