using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

public class SocialManager : MonoBehaviour
{
  [Serializable]
  public sealed class SocialIDs
  {
    public string Name;
    public string GooglePlay;
    public string GameCenter;
    public string AmazonGameCircle;

    public string activePlatformId
    {
      get
      {
#if UNITY_IOS
        return GameCenter;
#elif UNITY_ANDROID

#if AMAZON_STORE
        return AmazonGameCircle;
#else
        return GooglePlay;
#endif
#else
        return null;
#endif
      }
    }

    public bool hasActivePlatformId
    {
      get { return !string.IsNullOrEmpty( activePlatformId ); }
    }
  }

  private const string CacheFile = "scm_cache2";

  public static SocialManager current;
  public bool gpgsDebugLogs;
  public bool debugLogs;

  private SocialCache _cache;
  private bool _isAuthenticated;

  public event Action<bool> AuthenticationFinished;

  public bool ForceProgressReports { get; protected set; }

  protected bool IsGPGS { get; private set; }

  public bool IsAuthenticated
  {
    get { return _isAuthenticated && PlayGamesPlatform.Instance.IsAuthenticated(); }
  }

  protected virtual void Awake()
  {
    current = this;
    _cache = new SocialCache( CacheFile );

#if UNITY_IOS || UNITY_ANDROID
    var config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
    PlayGamesPlatform.InitializeInstance( config );
    PlayGamesPlatform.DebugLogEnabled = gpgsDebugLogs;
    PlayGamesPlatform.Activate();
    IsGPGS = true;
#endif
  }

  protected virtual void Start()
  {
    if( !_cache.rejectedAuth )
      Authenticate();
  }

  public void Authenticate()
  {
    _cache.rejectedAuth = false;

    Social.localUser.Authenticate( success =>
                                   {
                                     _isAuthenticated = success;

                                     if( debugLogs )
                                       Debug.Log( "[Social] Authenticated : " + success );

                                     if( !success && IsGPGS )
                                       _cache.rejectedAuth = true;

                                     if( AuthenticationFinished != null )
                                       AuthenticationFinished( success );
                                   } );
  }

  public void ReportScore( SocialIDs leaderboardIDs, long score, bool higherIsBetter = true, int sampledSize = 1, Action<bool> callback = null )
  {
    if( !IsAuthenticated || !leaderboardIDs.hasActivePlatformId )
      return;

    var id = leaderboardIDs.activePlatformId;

    if( sampledSize > 1 )
    {
      int sampleCount = _cache.IncrementSampleCount( id );

      if( sampleCount < sampledSize )
      {
        if( debugLogs ) Debug.Log( string.Format( "Sampled score [{0}], ignored", leaderboardIDs.Name ) );
        return;
      }

      _cache.ResetSampleCount( id );
    }

    bool isBetter = higherIsBetter ? _cache.IsScoreGreater( id, score ) : _cache.IsScoreLower( id, score );

    if( isBetter )
    {
      if( debugLogs ) Debug.Log( string.Format( "Report score [{0}] (ldID = {1}, Score = {2}", leaderboardIDs.Name, id, score ) );

      Social.ReportScore( score, id, success =>
                                     {
                                       if( success )
                                         _cache.SetScore( id, score );

                                       if( callback != null ) callback( success );
                                     } );
    }
  }

  public void ReportProgress( SocialIDs achievementIDs, double progress, int sampledSize = 1, Action<bool> callback = null )
  {
    if( !IsAuthenticated || !achievementIDs.hasActivePlatformId )
      return;

    progress *= 100.0;
    if( progress >= 99.999 )
      progress = 100.0;
    if( progress < 0.001 )
      progress = 0.0;

    var id = achievementIDs.activePlatformId;

    if( progress < 100.0 && sampledSize > 1 )
    {
      if( !ForceProgressReports )
      {
        int sampleCount = _cache.IncrementSampleCount( id );

        if( sampleCount < sampledSize )
        {
          if( debugLogs ) Debug.Log( string.Format( "Sampled progress [{0}], ignored", achievementIDs.Name ) );
          return;
        }
      }

      _cache.ResetSampleCount( id );
    }

    if( ForceProgressReports || _cache.IsProgressHigher( id, progress ) )
    {
      if( debugLogs ) Debug.Log( string.Format( "Report progress [{0}] (achID = {1}, Progress = {2} %", achievementIDs.Name, id, progress ) );

      Social.ReportProgress( id, progress, success =>
                                           {
                                             if( success )
                                               _cache.SetProgress( id, progress );

                                             if( callback != null ) callback( success );
                                           } );
    }
  }

  public void ShowLeaderboardsUI()
  {
    if( !IsAuthenticated )
      Authenticate();
    else
      Social.ShowLeaderboardUI();
  }

  public void ShowAchievementsUI()
  {
    if( !IsAuthenticated )
      Authenticate();
    else
      Social.ShowAchievementsUI();
  }

  public void SignOut()
  {
    if( IsGPGS ) PlayGamesPlatform.Instance.SignOut();

    _cache.rejectedAuth = true;
  }
}
