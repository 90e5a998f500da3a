/*
 * Reports the player's progress to game-service leaderboards and achievements through the
 * SocialManager base. Achievement progress is passed as a fraction of its goal, so values above 1
 * occur once a goal is passed. Report_Puzzles covers stars and solved puzzles. The two time-trial
 * methods cover the five-minute leaderboards and the tried-all achievement. ForceProgressReports
 * is set in Awake and cleared at the end of Report_Puzzles.
 */
using GarleVia.Libraries.Flow3D;
using UnityEngine;

public class AppSocialManager : SocialManager
{
    /// <summary>
    /// Casts the base singleton, so it works only when the registered SocialManager is an
    /// AppSocialManager.
    /// </summary>
    public static new AppSocialManager current
    {
        get
        {
            return (AppSocialManager)SocialManager.current;
        }
    }

    #region Configuration

    [Header("Leaderboards")]
    public SocialIDs ld_totalStars;
    public SocialIDs ld_timeTrial_easy_5min;
    public SocialIDs ld_timeTrial_medium_5min;
    public SocialIDs ld_timeTrial_hard_5min;

    [Header("Achievements")]
    public SocialIDs ach_stars_100;
    public SocialIDs ach_stars_500;
    public SocialIDs ach_stars_1000;
    public SocialIDs ach_stars_1500;
    public SocialIDs ach_stars_2000;
    public SocialIDs ach_stars_3000;
    public SocialIDs ach_stars_allFree;
    public SocialIDs ach_stars_allFull;
    public SocialIDs ach_stars_allFree_2Times;
    public SocialIDs ach_stars_allFree_3Times;
    public SocialIDs ach_puzzlePacks_solvedAll;
    public SocialIDs ach_timeTrial_triedAll;

    #endregion

    protected override void Awake()
    {
        base.Awake();
        ForceProgressReports = true;
    }

    public void Report_Puzzles()
    {
        var info = PlayerProgressManager.current.ComputeGlobalProgress();
        var classicInfo = info.GetCategory(PackCategory.Classic);
        var classicMeta = LevelPacks.Info.GetCategory(PackCategory.Classic);

        ReportScore(ld_totalStars, info.TotalStars);

        // E.g. 250 total stars report 2.5 here and 0.5 for ach_stars_500.
        ReportProgress(ach_stars_100, info.TotalStars / 100.0);
        ReportProgress(ach_stars_500, info.TotalStars / 500.0, 5);
        ReportProgress(ach_stars_1000, info.TotalStars / 1000.0, 5);
        ReportProgress(ach_stars_1500, info.TotalStars / 1500.0, 10);
        ReportProgress(ach_stars_2000, info.TotalStars / 2000.0, 10);
        ReportProgress(ach_stars_3000, info.TotalStars / 3000.0, 10);
        ReportProgress(ach_stars_allFree, classicInfo.StarsFreeOnly / (double)classicMeta.TotalStars_FreeOnly, 10);
        ReportProgress(ach_stars_allFull, classicInfo.StarsFull / (double)classicMeta.TotalStars, 10);

        ReportProgress(ach_puzzlePacks_solvedAll, classicInfo.SolvedFree / (double)LevelPacks.TotalPuzzleCount_FreeOnly, 10);

        // count the number of "solving all free puzzles" 
        var solvedAll = DataManager.current.solvedAllResetCount.Value;
        // The stored reset count gains one when all free classic stars are currently held; e.g.
        // one reset plus a full set gives 2, which reports 1.0 for the two-times achievement.
        if (classicInfo.StarsFreeOnly >= classicMeta.TotalStars_FreeOnly)
        {
            solvedAll++;
        }
        ReportProgress(ach_stars_allFree_2Times, solvedAll / 2.0);
        ReportProgress(ach_stars_allFree_3Times, solvedAll / 3.0);

        // Only the first call after Awake runs with ForceProgressReports set.
        ForceProgressReports = false;
    }

    public void ReportScore_TimeTrial(int level, int seconds)
    {
        // Only 300-second trials have leaderboards; other lengths, and levels other than 1 to 3,
        // are ignored.
        if (seconds != 5 * 60)
        {
            return;
        }
        SocialIDs socialId;
        switch (level)
        {
            case 1:
                socialId = ld_timeTrial_easy_5min;
                break;
            case 2:
                socialId = ld_timeTrial_medium_5min;
                break;
            case 3:
                socialId = ld_timeTrial_hard_5min;
                break;
            default:
                return;
        }
        // Reports the best streak stored for this level and length, not the streak of the last
        // trial.
        var bestStreak = PlayerProgressManager.current.TimeTrial_GetBestStreak(level, seconds);
        ReportScore(socialId, bestStreak);
    }

    public void ReportTimeTrialTryCount()
    {
        // E.g. MaxLevel 3 and two trial times give 6 pairs; if 3 pairs have a streak above 0, the
        // report is 0.5.
        var total = ScreenTimeTrial.MaxLevel * ScreenTimeTrial.TrialTimes.Length;
        var tryCount = 0;
        for (var level = ScreenTimeTrial.MinLevel; level <= ScreenTimeTrial.MaxLevel; level++)
        {
            foreach (var seconds in ScreenTimeTrial.TrialTimes)
            {
                var bestStreak = PlayerProgressManager.current.TimeTrial_GetBestStreak(level, seconds);
                if (bestStreak > 0)
                {
                    tryCount++;
                }
            }
        }
        ReportProgress(ach_timeTrial_triedAll, (float)tryCount / (float)total);
    }
}
