using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GarleVia.Libraries.Flow3D;
using GarleVia.Utils;
using PelnoNor.Utils;
using PelnoNor.Utils.Extensions;
using I2.Loc;
using UnityEngine;

// Represents a unique reference to a daily puzzle. Note that the original puzzle is actually
// loaded from another level pack and transformed before being displayed.
public sealed class DailyPuzzleRef
{
	public string Sku;
	public int Number;
	public int RandomValue;
	
	public DailyPuzzleRef() {}

	public override string ToString()
	{
		return string.Format("DailyPuzzleRef({0} #{1}, Rand={2})", Sku, Number, RandomValue);
	}
	
	// Loads and transforms this daily puzzle into a new CubePuzzle which can then be serialized
	public CubePuzzle LoadPuzzle()
	{
		// The same RandomValue always yields the same colours and rotation, so a daily puzzle
		// looks identical every time it is loaded.
		var rand = new System.Random(RandomValue);
		var puzzle = LevelPacks.GetBySku(Sku).GetLevel(Number);
		// Colours are drawn from rand before the rotation coin flip; reordering these calls
		// changes every existing daily puzzle's look.
		puzzle.RandomizeColors(rand);
		// One clockwise turn always happens and a second one half the time, so the puzzle ends up
		// a quarter or half turn from its source.
		puzzle.RotateClockwise();
		if (rand.NextDouble() > 0.5)
			puzzle.RotateClockwise();
		return puzzle;
	}
}

public class DailyPuzzlesManager : MonoBehaviour 
{
	public static DailyPuzzlesManager current;

	// Counts of puzzles per difficulty. Index 0 corresponds to the easiest puzzles (3x3),
	// Index 1 has the 4x4's and 2 has the 5x5's.
	public int[] dailyPuzzleCounts;

	public Color packColor = Color.white;
	public string skuDailyPuzzlePack = "daily";
	
	public bool dailyPuzzlesEnabled;
	
	/// <summary>
	/// Summed on every call; with counts {3, 2, 1} this gives 6.
	/// </summary>
	public int totalLevelCount { get { return dailyPuzzleCounts.Sum(); } }
	
	public List<DailyPuzzleRef> dailyPuzzles
	{
		get
		{
			// Every read re-checks the date, so a session left open past midnight switches to the
			// new day's set on next access.
			ReloadDailyPuzzlesIfNewDay();
			return _dailyPuzzles;
		}
	}
	
	private List<DailyPuzzleRef> _dailyPuzzles;
	private int _currentLoadedDay = -1;

	// Custom level provider for the daily puzzles pack
	private CubePuzzle DailyPuzzlesLevelProvider(int level)
	{
		// Going through the dailyPuzzles property here may reload the list if the day changed, so
		// the index is checked against the current day's list.
		if (level < 0 || level >= dailyPuzzles.Count)
			throw new ArgumentException("The specified daily puzzle doesn't exist (level " + level + ")");
		return dailyPuzzles[level].LoadPuzzle();
	}

	// Make sure the singleton instance is set and register the daily puzzles pack
	private void Awake()
	{
		current = this;
		if(dailyPuzzlesEnabled)
		{
			// Create a special 'Daily Puzzles' level pack entry and add it to the known packs
			var dailyPacks = new LevelPacks.Entry(ScriptLocalization.Daily_Puzzles, skuDailyPuzzlePack, packColor)
			{
				LevelProvider = DailyPuzzlesLevelProvider,
				LevelCount = totalLevelCount,
				Description = NativeUtils.LocalDateShortString,
			};
			LevelPacks.CustomPacks.Add(dailyPacks);
		}
	}

	// Initialize the daily puzzles right away.
	private void Start()
	{
		ReloadDailyPuzzlesIfNewDay();
	}

	// Make sure the daily puzzles are fetched for the current date.
	public void ReloadDailyPuzzlesIfNewDay()
	{
		if(!dailyPuzzlesEnabled)
		{
			return;
		}
		var date = DateTime.Today;
		var offset = GetDateDayOffset(date);

		// The offset changes once per calendar day, so repeated calls within a day return without
		// reading the resource files again.
		if (_currentLoadedDay == offset)
			return;
		
		_currentLoadedDay = offset;
		_dailyPuzzles = new List<DailyPuzzleRef>();
		
		// Check previous day's completion and reset if the date has changed.
		if (DataManager.current.lastDailyPuzzlesDay.Value != offset)
		{
			AddProgressToDailyPuzzleStats();
			PlayerProgressManager.current.ResetPackProgress(skuDailyPuzzlePack);
			DataManager.current.lastDailyPuzzlesDay.Value = offset;
		}
		
		// Load the data files containing the daily puzzle references for each difficulty (binary files)
		for(int i = 0; i < dailyPuzzleCounts.Length; i++)
		{
			var count = dailyPuzzleCounts[i];
			// Difficulties with no puzzles are skipped, so their pkdaily file is never loaded.
			if (count <= 0) continue;

			// Files are numbered from 1, so index 0 reads pkdaily_1.
			var listFile = (TextAsset) Resources.Load(string.Format("pkdaily_{0}", i+1));
			using (var stream = new MemoryStream(listFile.bytes))
			{
				_dailyPuzzles.AddRange(LoadPuzzleRefs(stream, date, count));
			}
		}
	}

	// Export data stats for the soon-to-be day (about to be completed)
	private void AddProgressToDailyPuzzleStats()
	{
		var packProgress = PlayerProgressManager.current.GetPackProgress(skuDailyPuzzlePack);
		
		int solved = 0;
		int totalStars = 0;
		foreach (var status in packProgress)
		{
			totalStars += status.Stars;
			if (status.IsSolved) solved++;
		}

		DataManager.current.dailyTotalPuzzlesSolved.Value += solved;
		DataManager.current.dailyTotalStars.Value += totalStars;
		
		// A day counts as fully solved only when every daily puzzle had at least one star.
		if (solved >= totalLevelCount)
		{
			DataManager.current.dailyTotalDaysSolved.Value++;
		}
	}

	// Load a list of puzzle references from the specified stream. The stream should contain an encoded
	// reference list. The date determines where to 
	// start reading based on the day offset. The puzzleCount determines how many levels will be
	// taken from the total set and returned (for level rotation).
	public List<DailyPuzzleRef> LoadPuzzleRefs(Stream stream, DateTime date, int puzzleCount)
	{
		var result = new List<DailyPuzzleRef>();
		var br = new BitReader(stream);

		// Read all the items from the stream into memory
		var totalItemCount = (int)br.Read(16);
		var refs = new DailyPuzzleRef[totalItemCount];
		
		var rowIndex = GetDateDayOffset(date);
		for (var i = 0; i < totalItemCount; i++)
		{
			var nameLen = (int) br.Read(8);
			var nameBytes = br.ReadBytes(nameLen);
			var number = (int) br.Read(14);
			var randomValue = (int) br.Read(16);
			var sku = Encoding.ASCII.GetString(nameBytes);
			refs[i] = new DailyPuzzleRef { Sku = sku, Number = number, RandomValue = randomValue };
		}
		
		// Copy only the live items to the return value
		for(var i = rowIndex; i < (rowIndex + puzzleCount); i++)
		{
			result.Add(refs[i % totalItemCount]);
		}

		return result;
	}
	
	private int GetDateDayOffset(DateTime date)
	{ 
		var start = new DateTime(2016, 1, 1);
		// Days since 1 Jan 2016 times the largest per-difficulty count, so each day starts a fresh
		// block; with max 3, day 10 gives offset 30. Every difficulty advances by the same step.
		return (int) ((date - start).TotalDays) * dailyPuzzleCounts.Max();
	}
}
