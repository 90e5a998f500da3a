using GarleVia.Libraries.Flow3D;
using System;
using System.Collections.Generic;
using System.Linq;
using static GarleVia.Libraries.Flow3D.LevelPacks;
using PelnoNor.ScreenSystem;
using I2.Loc;
using UnityEngine;
using Stopwatch = System.Diagnostics.Stopwatch;

/// <summary>
/// Game controller
/// </summary>
public class GameController : BaseCubeController
{
    #region Types
    
	private sealed class TimeTrialInfo
	{
		public int level;
		public int maxSeconds;
		public float timeLeft;
		public Stack<int> levelsLeft;
		public int levelsSolved = 0;
	}
	
	#endregion
	
	#region Fields

	[Header("Configuration")]
    public float minTimeBetweenHints = .33f;
	private TimeTrialInfo _timeTrialInfo;
	private Entry _levelPack;
	private CubePuzzle _puzzle;
	private LevelStatus _levelStatus;
	private bool _timeTrialLevelDone;
    private int _currentLevel;
	private bool _keepPuzzleOnNextLoad;
    private float _lastRevealHintTime;
    private int _baseTimeTrialLevel, _baseTimeTrialSeconds;

	#endregion
	
	#region Properties
	
	public new static GameController current
	{
		get { return (GameController)BaseCubeController.current; }
	}
	
	#endregion
	
	#region Methods

	#region Unity Event Methods

	protected override void Start()
	{
		base.Start();

        App.current.gameCube.MovePlayed += UpdateUI;

        // The controller starts disabled and is enabled only while the game screen is in use.
        gameObject.SetActive(false);
	}

	private void Update()
	{
		if (_timeTrialInfo != null && _timeTrialInfo.timeLeft > 0f)
		{
			// The per-frame timer only counts down; reaching zero ends the run exactly once
			// because the outer check then fails.
			_timeTrialInfo.timeLeft -= Mathf.Max(0f, Time.deltaTime);
			App.current.gameScreen.timeLeft = _timeTrialInfo.timeLeft;

			if (_timeTrialInfo.timeLeft <= 0f)
			{
				OnTimeTrialEnded();
			}
		}
	}

	#endregion

	public void ReloadLevel()
    {
        int level = _currentLevel;
		Initialize();
        LoadLevel(level);
    }

    public void Initialize()
    {
        // Resetting to -1 stops LoadLevel from skipping a reload of the same index.
        _currentLevel = -1;
        gameCube.displayLabels = DataManager.current.displayLabels.Value;
        gameCube.showPaths = true;
    }

    public void RestartTimeTrial()
    {
        if (_baseTimeTrialLevel > 0 && _baseTimeTrialSeconds > 0)
        {
            StartTimeTrial(_baseTimeTrialLevel, _baseTimeTrialSeconds);
        }
        else
        {
            UnityEngine.Debug.LogError("No Time Trial parameters to restart");
        }
    }

	public void StartTimeTrial(int level, int seconds)
    {
        _baseTimeTrialLevel = level;
        _baseTimeTrialSeconds = seconds;

		// A kept puzzle leaves the current time trial state as it is and only refreshes the UI.
		if (_keepPuzzleOnNextLoad)
		{
			_keepPuzzleOnNextLoad = false;
			UpdateUI();
			return;
		}

	    Initialize();
		
		_levelPack = LevelPacks.GetTimeTrialPack(level);
		_timeTrialInfo = new TimeTrialInfo()
		{
			level = level,
			maxSeconds = seconds,
			timeLeft = seconds
		};

		GotoNextLevel();
	}

    public void LoadLevel(string sku, int level)
    {
        if (_keepPuzzleOnNextLoad)
        {
            // req #725: Hints Don't Carry Over Between Puzzles
            level = _currentLevel;
        }

        Initialize();

        _levelPack = LevelPacks.GetBySku(sku);
        _timeTrialInfo = null;

        LoadLevel(level);
    }

    /// <summary>
    /// Does the level loading stuff (update UI, puzzle...)
    /// </summary>
    void LoadLevel(int level)
	{
		// A kept puzzle stays on the cube without a range check and without a second GameWon
		// subscription.
		if (_keepPuzzleOnNextLoad && _puzzle != null)
		{
			_keepPuzzleOnNextLoad = false;
		}
		else
		{
			// Reloading the level already shown does nothing; callers set _currentLevel to -1
			// beforehand to force it.
			if (_currentLevel == level)
			{
				// do nothing as we'll reload the same level.
				return;
			}

			if (level < 0 || level >= _levelPack.LevelCount)
			{
				UnityEngine.Debug.LogWarning("Can't load level " + level + " (not found in pack)");
				return;
			}

			_puzzle = _levelPack.GetLevel(level);
			// Each newly loaded puzzle gets its own subscription; repeats are blocked by the
			// same-level check above.
			_puzzle.GameWon += OnGameWon;
		}

		_currentLevel = level;
		_levelStatus = PlayerProgressManager.current.GetLevelStatus(_levelPack.Sku, level);

		App.current.gameScreen.bestMoves = _levelStatus.BestMoves;

		gameCube.ShowPuzzle(_puzzle);

		UpdateUI();
		DataManager.current.SetLastOpenedLevel(_levelPack.Sku, level);

		AdsManager.current.LoadInterstitial();
	}
	
	public void GotoNextLevel()
	{
		if (_timeTrialInfo != null)
		{
			if (_timeTrialInfo.levelsLeft == null || _timeTrialInfo.levelsLeft.Count == 0)
			{
				// Levels are shuffled once into a stack and popped until it is empty, so no level
				// repeats before all have been played.
				var levelsLeft = Enumerable.Range(0, _levelPack.LevelCount).OrderBy(n => UnityEngine.Random.value);
				_timeTrialInfo.levelsLeft = new Stack<int>(levelsLeft);
			}
			
			// req #699: Time Trial Mode: Same Level as previous.
			_currentLevel = -1;
			LoadLevel(_timeTrialInfo.levelsLeft.Pop());
			_timeTrialLevelDone = false;
		}
		else
		{
			LoadLevel(_currentLevel + 1);
		}
	}

	public void GotoPreviousLevel()
	{
		LoadLevel(_currentLevel - 1);
	}

	public void OnHide()
	{
		// used if we leave during time trial, return to menu, and come back in time trial: we advance to a new level.
		_timeTrialInfo = null;
	}

	/// <summary>
	/// Will prevent the game controller from changing the game on next load level.
	/// This is useful for puzzle solver guidance where puzzle is created by PuzzleEditor but we want to keep it in game.
	/// </summary>
	public void KeepPuzzleOnNextLoad()
	{
		_keepPuzzleOnNextLoad = true;
	}

	/// <summary>
	/// Helper method to finish the puzzle from anywhere (game won popup, menu...)
	/// </summary>
	public void WinPuzzle()
	{
		OnGameWon();
	}

	public void FinishTimeTrialNow()
	{
		if (_timeTrialInfo != null)
		{
			// Leaves a tiny positive remainder so the next Update takes the normal path that ends
			// the run.
			_timeTrialInfo.timeLeft = .01f;
		}
	}

	void UpdateUI()
	{
		// update player progress, because if you change it from
		// the player, we want it to be updated in game!
		LevelStatus progress = PlayerProgressManager.current.GetLevelStatus(_levelPack.Sku, _currentLevel);

		if (_timeTrialInfo != null)
		{
			App.current.screenTitle = String.Format(ScriptLocalization.Format.Level_Number, _timeTrialInfo.levelsSolved + 1);
		}
		else
		{
			App.current.screenTitle = _levelPack.Title + " " + (_currentLevel + 1);
		}

		App.current.gameScreen.moves = _puzzle.Moves;
		App.current.gameScreen.SetFilledPaths(_puzzle.FilledPaths, _puzzle.TotalPaths);
		App.current.gameScreen.UpdateSolvedStatus(progress.IsSolved, progress.IsPerfect);
		App.current.gameScreen.hintsCount = PurchaseManager.current.hintsLeft;

		// Previous and next navigation is disabled in time trial and at the ends of the pack.
		App.current.gameScreen.SetNavigationButtonsEnabled(_timeTrialInfo == null && _currentLevel > 0, _timeTrialInfo == null && _currentLevel < _levelPack.LevelCount - 1);
	}

	public void OnTimeTrialEnded()
	{
		int bestStreak = PlayerProgressManager.current.TimeTrial_GetBestStreak(_timeTrialInfo.level, _timeTrialInfo.maxSeconds);
		// A tie with the stored streak is not recorded as a new best.
		bool isNewBestStreak = _timeTrialInfo.levelsSolved > bestStreak;

		if (isNewBestStreak)
		{
			PlayerProgressManager.current.TimeTrial_SetBestStreak(_timeTrialInfo.level, _timeTrialInfo.maxSeconds, _timeTrialInfo.levelsSolved);
		}

        AppSocialManager.current.ReportScore_TimeTrial(_timeTrialInfo.level, _timeTrialInfo.maxSeconds);
        AppSocialManager.current.ReportTimeTrialTryCount();

		ScreenManager.current.ShowPopup<DialogTimeTrialEnded>(new DialogTimeTrialEnded.Parameter(_timeTrialInfo.maxSeconds, _timeTrialInfo.levelsSolved, isNewBestStreak));
	}

    public void UseHint()
    {
        if (Time.time - _lastRevealHintTime < minTimeBetweenHints)
        {
            return;
        }

        if (PurchaseManager.current.hintsLeft <= 0)
        {
            ScreenManager.current.ShowPopup<DialogNoHintsLeft>(null);
        }
        else
        {
            if (_puzzle.RevealLastSelectedPath(gameCube.lockRevealedHints))
            {
                _lastRevealHintTime = Time.time;
                gameCube.RefreshCube();
                PurchaseManager.current.ConsumeHint();
                App.current.gameScreen.hintsCount = PurchaseManager.current.hintsLeft;
            }
        }
    }
    
	/// <summary>
	/// Raised when the puzzle has been won, will update user's hiscores and ask him if he wants to retry or go to the next level.
	/// </summary>
	private void OnGameWon()
	{
		DataManager.current.puzzlesSolvedThisSession++;

		if (_timeTrialInfo != null)
		{
			// prevent this from being called twice if the cube is clicked multiple
			// times before loading the next level (game won dialog will be on the way).
			if (_timeTrialLevelDone)
			{
				return;
			}

			_timeTrialInfo.levelsSolved++;
			_timeTrialLevelDone = true;
			// The short delay lets the solved state show before the next random level loads.
			Invoke("GotoNextLevel", 0.4f);
		}
		else
		{
			// compute result
			bool isPerfect = (_puzzle.Moves == _puzzle.TotalPaths);

			int stars = GetStarsCount(_puzzle.Moves, _puzzle.TotalPaths);

			if (isPerfect)
			{
				App.current.ShowAskRateDialog(false);
			}

			// update best result if needed
			if (_levelStatus.BestMoves <= 0 || _levelStatus.BestMoves > _puzzle.Moves)
			{
				PlayerProgressManager.current.UpdateLevelStatus(_levelPack.Sku, _currentLevel, _puzzle.Moves, stars);

				_levelStatus = PlayerProgressManager.current.GetLevelStatus(_levelPack.Sku, _currentLevel);
				App.current.gameScreen.bestMoves = _levelStatus.BestMoves;
			}

			AppSocialManager.current.Report_Puzzles();

			ScreenManager.current.ShowPopup<DialogGameWon>(new DialogGameWon.Parameter(_puzzle.Moves, _puzzle.TotalPaths, stars, _currentLevel + 1 >= _levelPack.LevelCount));
		}
	}
	
	private static int GetStarsCount(int moves, int perfectMoves)
	{
		if (moves <= perfectMoves)
		{
			return 3;
		}
		else if (moves <= perfectMoves * 1.5f)
		{
			return 2;
		}
		else
		{
			return 1;
		}
	}
	
	#endregion
}
