/*
 * Keeps the player's per-pack level results and time-trial best streaks, stores both locally
 * through ES2, and mirrors level progress to a platform cloud save. Level progress loads lazily on
 * first access, while streaks load in Awake. Every change to level progress goes through
 * SavePlayerProgress, which writes the main file, then a backup, then pushes to the cloud when
 * sync is ready. The cloud platform reports loaded data back through the ICallbacks methods, which
 * merge remote progress into the local copy. Start triggers that restore on successful sign-in, on
 * a change to the sync setting, or at once if the player is already signed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarleVia.Utils.Extensions;
using PelnoNor.Utils;
using UnityEngine;
using LevelPacks = GarleVia.Libraries.Flow3D.LevelPacks;

public class PlayerProgressManager : MonoBehaviour, CloudSyncPlatform.ICallbacks
{
    #region Properties and Fields

    /// <summary>
    /// Storage names; FilePlayerProgress also names the cloud save slot.
    /// </summary>
    private const string FileTimeTrialData = "time_trial";
    private const string FilePlayerProgress = "player_progress";
    private const string FilePlayerProgressBackup = "player_progress_backup";
    private CloudSyncPlatform _cloudSyncPlatform;
    private PlayerProgress _playerProgress;
    private Dictionary<string, int> _timeTrialBestStreaks;

    public static PlayerProgressManager current;
    /// <summary>
    /// Stays set until a cloud save goes through, so OnDataLoaded pushes local progress after the
    /// next load.
    /// </summary>
    [NonSerialized] public bool pushDataOnNextSync;

    private PlayerProgress playerProgress
    {
        // Loaded or created on first use, then cached for the component's lifetime.
        get { return _playerProgress ?? (_playerProgress = ES2Utils.LoadOrCreate<PlayerProgress>(FilePlayerProgress)); }
    }

    /// <summary>
    /// False when the platform factory produced no instance; every cloud call then does nothing,
    /// because isCloudSyncReady is false too.
    /// </summary>
    public bool supportsCloudSync
    {
        get { return _cloudSyncPlatform != null; }
    }

    public bool isCloudSyncReady
    {
        // All three must hold: a platform instance, the sync setting turned on, and a signed-in
        // user.
        get { return supportsCloudSync && DataManager.current.cloudSyncEnabled.Value && SocialManager.current.IsAuthenticated; }
    }

    public DateTime? lastPlayerProgressSyncDate
    {
        get { return _cloudSyncPlatform != null ? _cloudSyncPlatform.GetLastSyncDate(FilePlayerProgress) : null; }
    }

    #endregion

    #region Initialization and Cleanup

    private void Awake()
    {
        current = this;
        _timeTrialBestStreaks = ES2Utils.LoadDictionaryOrCreate<string, int>(FileTimeTrialData);
        // Passes itself as the callback target for load results.
        _cloudSyncPlatform = CloudSyncPlatform.InstantiateForCurrentPlatform(this);
    }

    private void Start()
    {
        if (supportsCloudSync)
        {
            // If the change turns sync off, isCloudSyncReady stops the restore.
            DataManager.current.cloudSyncEnabled.ValueChanged += CloudSync_RestoreProgress;
            SocialManager.current.AuthenticationFinished += success =>
            {
                if (success)
                {
                    CloudSync_RestoreProgress();
                }
            };
            if (SocialManager.current.IsAuthenticated)
            {
                CloudSync_RestoreProgress();
            }
        }
    }

    #endregion

    #region Time Trial

    public int TimeTrial_GetBestStreak(int level, int seconds)
    {
        // The key combines level and time limit: level 3 with 60 seconds is "3_60".
        string key = level + "_" + seconds;
        return _timeTrialBestStreaks.GetOrDefault(key);
    }

    public void TimeTrial_SetBestStreak(int level, int seconds, int streak)
    {
        string key = level + "_" + seconds;
        // Overwrites whatever is stored; comparing against the previous best is up to the caller.
        _timeTrialBestStreaks[key] = streak;
        SaveTimeTrialData();
    }

    #endregion

    public IList<LevelStatus> GetPackProgress(string sku)
    {
        // GetLevelSolvedCount, GetStarsCount and GetLevelStatus treat a null list as no progress.
        return playerProgress.GetPack(sku, 0);
    }

    public int GetLevelSolvedCount(string sku)
    {
        IList<LevelStatus> result = GetPackProgress(sku);
        return result != null ? result.Count(p => p.IsSolved) : 0;
    }

    public int GetStarsCount(string sku)
    {
        IList<LevelStatus> result = GetPackProgress(sku);
        return result != null ? result.Sum(p => p.Stars) : 0;
    }

    public ProgressInfo ComputeGlobalProgress()
    {
        ProgressInfo info = new ProgressInfo();

        // Free totals leave out Additional packs: a 3-star level in such a pack adds 3 to
        // StarsFull only.
        foreach (LevelPacks.Entry pack in LevelPacks.Packs)
        {
            IList<LevelStatus> packProgress = GetPackProgress(pack.Sku);
            ProgressInfo.PuzzleCategory category = info.GetCategory(pack.Category);
            foreach (LevelStatus level in packProgress)
            {
                category.StarsFull += level.Stars;
                if (!pack.Additional)
                {
                    category.StarsFreeOnly += level.Stars;
                }
                if (level.IsSolved)
                {
                    category.SolvedFull++;
                    if (!pack.Additional)
                    {
                        category.SolvedFree++;
                    }
                }
            }
        }

        return info;
    }

    public int GetPacksSolvedCount()
    {
        // A pack counts once its solved levels reach its LevelCount.
        return LevelPacks.Packs.Count(p => GetLevelSolvedCount(p.Sku) >= p.LevelCount);
    }

    public LevelStatus GetLevelStatus(string sku, int level)
    {
        // Indices past the stored list return a fresh LevelStatus that is not stored, so unplayed
        // levels read as empty.
        if (level < 0)
        {
            throw new ArgumentException("Level must be >= 0 (was " + level + ")");
        }
        // get level status
        IList<LevelStatus> packProgress = GetPackProgress(sku);
        return packProgress != null && level < packProgress.Count ? packProgress[level] : new LevelStatus();
    }

    public void UpdateLevelStatus(string sku, int level, int moves, int stars)
    {
        // ensure storage capacity
        List<LevelStatus> pack = playerProgress.GetPack(sku, level + 1);
        // Every update also saves the store, which in turn pushes to the cloud.
        pack[level].MergeResult(moves, stars);
        // save everything
        SavePlayerProgress();
    }

    public void ResetPackProgress(string sku)
    {
        // The key stays with an empty list. When the sku is absent, FirstOrDefault yields a pair
        // with a null Value, which skips the clear.
        KeyValuePair<string, List<LevelStatus>> pack = playerProgress.Packs.FirstOrDefault(p => p.Key == sku);
        if (pack.Value != null)
        {
            pack.Value.Clear();
        }
        SavePlayerProgress();
    }

    public void ResetAllPackProgress()
    {
        // The cleared progress is saved and pushed first, and only then is the cloud save deleted.
        playerProgress.Packs.Clear();
        SavePlayerProgress();
        CloudSync_ResetProgress();
    }

    public void ClearAllProgress()
    {
        ResetAllPackProgress();
        // Time-trial streaks are cleared only here, not by the pack resets.
        _timeTrialBestStreaks.Clear();
        SaveTimeTrialData();
    }

    #region Persistency

    private void SavePlayerProgress()
    {
        try
        {
            ES2.Save(playerProgress, FilePlayerProgress);
        }
        catch (ES2InvalidDataException)
        {
            // A file ES2 reports as invalid is deleted and rewritten. Any other exception from the
            // main save leaves the method before the backup and the cloud push.
            ES2.Delete(FilePlayerProgress);
            ES2.Save(playerProgress, FilePlayerProgress);
        }
        try
        {
            // A backup failure is only logged and does not stop the cloud push.
            ES2.Save(playerProgress, FilePlayerProgressBackup);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // oh well
        }

        CloudSync_SavePlayerProgress();
    }

    private void SaveTimeTrialData()
    {
        // There is no exception handling here, so a failure reaches the caller.
        ES2.Save(_timeTrialBestStreaks, FileTimeTrialData);
    }

    #endregion

    #region Cloud Sync

    public void CloudSync_RestoreProgress()
    {
        try
        {
            // Results come back through OnDataLoaded or OnDataLoadedWithConflict; exceptions are
            // logged, not rethrown.
            if (isCloudSyncReady)
            {
                _cloudSyncPlatform.LoadSavedGame(FilePlayerProgress);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void CloudSync_SavePlayerProgress()
    {
        try
        {
            if (isCloudSyncReady)
            {
                byte[] data = new CloudDataParser().PackPlayerProgress(playerProgress);
                _cloudSyncPlatform.SaveGameState(FilePlayerProgress, data);
                // Cleared only after the save call returns without error; when sync is not ready,
                // the flag keeps its value.
                pushDataOnNextSync = false;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void CloudSync_ResetProgress()
    {
        try
        {
            if (isCloudSyncReady)
            {
                // Removes only the remote copy; local files are not touched here.
                _cloudSyncPlatform.DeleteSavedGame(FilePlayerProgress);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void OnDataLoaded(byte[] bytes)
    {
        try
        {
            // A null parse result leaves local progress unchanged, and parse errors are logged
            // while the push below still runs.
            PlayerProgress playerProgress = new CloudDataParser().ParsePlayerProgress(bytes);
            if (playerProgress != null)
            {
                this.playerProgress.MergeWithProgress(playerProgress);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        // Sends the merged local progress back when a save was pending.
        if (pushDataOnNextSync)
        {
            CloudSync_SavePlayerProgress();
        }
    }

    public byte[] OnDataLoadedWithConflict(byte[] currentData, byte[] existingData)
    {
        try
        {
            // These locals shadow the property inside the try block, where this.playerProgress is
            // the stored progress. The return below sits outside the try, so it uses the property
            // again.
            PlayerProgress playerProgress = new CloudDataParser().ParsePlayerProgress(currentData),
                           existingProgress = new CloudDataParser().ParsePlayerProgress(existingData);
            if (playerProgress != null)
            {
                this.playerProgress.MergeWithProgress(playerProgress);
            }
            if (existingProgress != null)
            {
                this.playerProgress.MergeWithProgress(existingProgress);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        // The resolved version is the merged progress, so neither side's results are lost.
        return new CloudDataParser().PackPlayerProgress(playerProgress);
    }

    #endregion

    #region Nested type: ProgressInfo

    public sealed class ProgressInfo
    {
        /// <summary>
        /// Filled lazily by GetCategory, with one entry per pack category encountered.
        /// </summary>
        private readonly Dictionary<GarleVia.Libraries.Flow3D.PackCategory, PuzzleCategory> _categories = new Dictionary<GarleVia.Libraries.Flow3D.PackCategory, PuzzleCategory>();
        #region Properties and Fields

        public int TotalStars
        {
            get { return _categories.Values.Sum(c => c.StarsFull); }
        }

        public int TotalStarsFree
        {
            get { return _categories.Values.Sum(c => c.StarsFreeOnly); }
        }

        #endregion

        public PuzzleCategory GetCategory(GarleVia.Libraries.Flow3D.PackCategory category)
        {
            PuzzleCategory result;
            // A missing or null entry is replaced with a new zeroed one, so callers can add to the
            // result directly.
            if (!_categories.TryGetValue(category, out result) || result == null)
            {
                result = new PuzzleCategory();
                _categories[category] = result;
            }
            return result;
        }

        #region Nested type: PuzzleCategory

        public sealed class PuzzleCategory
        {
            /// <summary>
            /// The Free counts exclude Additional packs, while the Full counts include every pack.
            /// </summary>
            public int StarsFreeOnly;
            public int StarsFull;
            public int SolvedFree;
            public int SolvedFull;
        }

        #endregion
    }



    #endregion
}
