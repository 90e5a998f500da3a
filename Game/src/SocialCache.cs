/*
 * Caches, in an unencrypted ES2Prefs file, the last reported leaderboard scores and achievement
 * progress, per-id sample counters, and whether the player declined sign-in. Keys are prefixed by
 * kind, so one id can hold a score, a progress and a count at once. The comparison methods tell
 * whether a new value beats the cached one.
 */
using PelnoNor.Utils;
using UnityEngine;

public class SocialCache
{
  public delegate bool IsBetterFunc( double oldValue, double newValue );

  private const string KeyRejectedAuth = "rejected_auth";

  private const string AchievementProgressFmt = "a_{0}";
  private const string LeaderboardFmt = "l_{0}";
  private const string SampleCountFmt = "sc_{0}";

  private readonly ES2Prefs _prefs;

  public SocialCache( string file )
  {
    _prefs = new ES2Prefs( file, ES2Prefs.EncryptionType.None ) { IgnoreIOExceptions = true };
  }

  public bool rejectedAuth
  {
    get { return _prefs.Get( KeyRejectedAuth, false ); }
    set { _prefs.Set( KeyRejectedAuth, value ); }
  }

  public bool IsScoreGreater( string leaderboardId, long newScore )
  {
    return IsScoreBetter( leaderboardId, newScore, ( oldVal, newVal ) => newVal > oldVal );
  }

  public bool IsScoreLower( string leaderboardId, long newScore )
  {
    return IsScoreBetter( leaderboardId, newScore, ( oldVal, newVal ) => newVal < oldVal );
  }

  public bool IsScoreBetter( string leaderboardId, long newScore, IsBetterFunc isBetter )
  {
    var key = LeaderboardKey( leaderboardId );
    long oldScore;

    // A leaderboard with no cached score always counts as better, so its first score is reported.
    return !_prefs.TryGet( key, out oldScore ) || isBetter( oldScore, newScore );
  }

  public bool IsProgressHigher( string achievementId, double newProgress )
  {
    var key = AchievementKey( achievementId );
    // Missing progress reads as 0, so a first report of 0 is not higher and is skipped.
    var oldProgress = _prefs.Get( key, 0.0 );

    return newProgress > oldProgress;
  }

  public void SetScore( string leaderboardId, long score )
  {
    _prefs.Set( LeaderboardKey( leaderboardId ), score );
  }

  public void SetProgress( string achievementId, double progress )
  {
    _prefs.Set( AchievementKey( achievementId ), progress );
  }

  /// <summary>
  /// Returns the count after incrementing, so a fresh id gives 1.
  /// </summary>
  public int IncrementSampleCount( string id )
  {
    var key = SampleCountKey( id );
    int count = _prefs.Get( key, 0 );

    count++;
    _prefs.Set( key, count );

    return count;
  }

  public void ResetSampleCount( string id )
  {
    _prefs.Set( SampleCountKey( id ), 0 );
  }

  private static string LeaderboardKey( string id )
  {
    return string.Format( LeaderboardFmt, id );
  }

  private static string AchievementKey( string id )
  {
    return string.Format( AchievementProgressFmt, id );
  }

  private static string SampleCountKey( string id )
  {
    return string.Format( SampleCountFmt, id );
  }
}
