/*
 * Stores named player preferences, each built from a storage key and a default value, and keeps a
 * list of editor level strings. The editor list is written back with ES2.Save after every change
 * to it. Awake runs the base setup, publishes the instance through the static current field and
 * loads the editor list. The editor methods therefore need Awake to have run first. The last
 * opened level of each pack is kept in the inherited prefs under a key made from a fixed prefix
 * plus the pack sku.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PelnoNor.Utils;
using PelnoNor.Utils.Extensions;

public class DataManager : BaseDataManager
{
	private const string KeyLastOpenedLevelPrefix = "last_level_";
	private const string FileEditorLevels = "editor_levels";
	
	public static DataManager current;

	#region Booleans

	public readonly Preference<bool> initialSetupOk = new Preference<bool>("engine_init", false);
	public readonly Preference<int> lastConnectionDay = new Preference<int>("reads_count", 0);
	public readonly Preference<bool> clickedFreeHint = new Preference<bool>("clicked_free_hint", false);

	public readonly Preference<string> lastVersion = new Preference<string>("last_app_version", string.Empty);
	public readonly Preference<int> dotsConnected = new Preference<int>("dots_connected", 0);
	
	public readonly Preference<int> lastTimeTrialLevel = new Preference<int>("time_trial_level", 1);
	public readonly Preference<int> appLaunchCount = new Preference<int>("app_launch_count", 0);
	
	public readonly Preference<bool> displayLabels = new Preference<bool>("display_labels", false);

	// Rate popup 
	public readonly Preference<bool> canShowRateDialog = new Preference<bool>("can_show_rate_dialog", true);
	/// <summary>
	/// These counters are plain fields rather than Preferences, so each new instance starts them at
	/// zero. NonSerialized also keeps Unity from storing them.
	/// </summary>
	[NonSerialized] public int puzzlesSolvedThisSession = 0;
	public readonly Preference<float> rateRefusedTime = new Preference<float>("rate_refused_time", 0f);
	[NonSerialized] public int rateDialogDisplaysThisSession = 0;
	
	// Play-until-the-end tracking
	public readonly Preference<int> solvedAllResetCount = new Preference<int>("all_rc", 0);
	
	// Daily puzzles
	public readonly Preference<int> lastDailyPuzzlesDay = new Preference<int>("daily_puzzles_day", -1);
	/// <summary>
	/// These running totals are raised by DailyPuzzlesManager.AddProgressToDailyPuzzleStats when
	/// the day changes. It adds the day's solved count and stars, and adds one day here when the
	/// solved count reached the pack's total level count.
	/// </summary>
	public readonly Preference<int> dailyTotalPuzzlesSolved = new Preference<int>("daily_puzzles_solved", 0);
	public readonly Preference<int> dailyTotalStars = new Preference<int>("daily_stars", 0);
	public readonly Preference<int> dailyTotalDaysSolved = new Preference<int>("daily_days_solved", 0);
	
	// Whether sounds (but not music) are turned on.
	public readonly Preference<bool> soundsEnabled = new Preference<bool>("sounds_enabled", true);
	// Whether we are currently syncing with cloud
	public readonly Preference<bool> cloudSyncEnabled = new Preference<bool>("cloud_sync", false);
	#endregion

	// Index into the list of puzzle themes list
	public readonly Preference<int> puzzleThemeIndex = new Preference<int>("puzzle_theme_index", 0);
	
	public List<string> editorLevels { get; private set; }
	
	protected override void Awake()
	{
		base.Awake();
		
		current = this;
		
		editorLevels = ES2Utils.LoadListOrCreate<string>(FileEditorLevels);
	}

	// Get the last opened level for the specified pack.
	public int GetLastOpenedLevel(string sku)
	{
		// The key joins prefix and sku, so "starter" is read from "last_level_starter". The value
		// is 0 when nothing was stored.
		return prefs.Get(KeyLastOpenedLevelPrefix + sku, 0);
	}

	// Set the last opened level for the specified pack.
	public void SetLastOpenedLevel(string sku, int level)
	{
		prefs.Set(KeyLastOpenedLevelPrefix + sku, level);
	}
	
	public int AddEditorLevel(string level)
	{
		editorLevels.Add(level);
		SaveEditorLevels();
		
		// Returns the index of the item just appended: a list holding 3 items yields 3.
		return editorLevels.Count - 1;
	}
	
	public void DeleteEditorLevel(int level)
	{
		// List.RemoveAt shifts every later item down by one, so indices handed out earlier by
		// AddEditorLevel may now point at a different level. An out-of-range index throws before
		// anything is saved.
		editorLevels.RemoveAt(level);
		SaveEditorLevels();
	}
	
	public void UpdateEditorLevel(int level, string data)
	{
		editorLevels[level] = data;
		SaveEditorLevels();
	}

	public void ClearEditorLevels()
	{
		editorLevels.Clear();
		SaveEditorLevels();
	}

	private void SaveEditorLevels()
	{
		// The whole list is written each time, not just the changed item.
		ES2.Save(editorLevels, FileEditorLevels);
	}
}
