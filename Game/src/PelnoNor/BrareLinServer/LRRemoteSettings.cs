/*
 * Fetches key/value settings from the server for an app id at most once per interval and stores
 * them in an ES2Prefs store. The typed getters read those values as strings and parse them.
 * FetchAndUpdate records the fetch time before it sends the request, so a failed request still
 * waits a full interval. A reply with at least one setting overwrites the matching keys and raises
 * ConfigUpdated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PelnoNor.Utils;

namespace PelnoNor.BrareLinServer
{
  public class LRRemoteSettings
  {
    public event Action ConfigUpdated;

    private const string URL_RemoteConfigByAppId = "remote-settings/id/{0}";
    private const string PrefKeyLastFetchTime = "__adl_pklstftch";

    private static readonly TimeSpan MinTimeIntervalBetweenFetches = TimeSpan.FromHours( 12 );

    private readonly ES2Prefs _prefs;
    private readonly string _appId;
    private readonly int _centile;

    public LRRemoteSettings( ES2Prefs prefs, string appId )
    {
      _prefs = prefs;
      _appId = appId;

      // Maps the device's normalized id to a bucket that is sent as "ct"; for example, 0.42 gives
      // 1 + 42 = 43.
      _centile = 1 + (int)( BaseApp.current.normalizedUniqueDeviceId * 100f );
    }

    public string GetString( string key, string defaultValue )
    {
      return _prefs.Get( key, defaultValue );
    }

    public int GetInt( string key, int defaultValue )
    {
      string strValue = GetString( key, string.Empty );
      int value;

      return int.TryParse( strValue, out value ) ? value : defaultValue;
    }

    public float GetFloat( string key, float defaultValue )
    {
      string strValue = GetString( key, string.Empty );
      float value;

      // Parses with the invariant culture and allows only a decimal point, so "1.5" gives 1.5
      // while "-1" or "1e3" fall back to the default.
      return float.TryParse( strValue, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value ) ? value : defaultValue;
    }

    public bool GetBoolean( string key, bool defaultValue )
    {
      string strValue = GetString( key, string.Empty ).ToLowerInvariant();
      // Any other non-empty value, matched case-insensitively against "true" and "1", returns
      // false rather than the default.
      if( strValue.Length == 0 ) return defaultValue;

      return strValue == "true" || strValue == "1";
    }

    public void FetchAndUpdate( TimeSpan? forceInterval = null )
    {
      if( string.IsNullOrEmpty( _appId ) ) return;

      // The reference point is 2000-01-01 UTC; the stored seconds are
      // relative to it, so changing it shifts every saved fetch time.
      DateTime epoch2000 = new DateTime( 2000, 1, 1, 0, 0, 0, DateTimeKind.Utc );

      DateTime lastFetchTime = epoch2000 + TimeSpan.FromSeconds( _prefs.Get( PrefKeyLastFetchTime, 0L ) );
      DateTime now = DateTime.UtcNow;

      // A forceInterval replaces the 12-hour minimum; for example, TimeSpan.Zero fetches whenever
      // the clock has reached the last stored fetch time.
      if( now < lastFetchTime + ( forceInterval ?? MinTimeIntervalBetweenFetches ) )
        return;

      _prefs.Set( PrefKeyLastFetchTime, (long)( now - epoch2000 ).TotalSeconds );

      string url = string.Format( URL_RemoteConfigByAppId, _appId );
      var queryArgs = new Dictionary<string, object>
                      {
                        { "lang", "en" },
                        { "ct", _centile }
                      };

      LRServerApi.MakeRequest<LRRemoteSettingsData>( url, queryArgs, OnRequestCompleted );
    }

    private void OnRequestCompleted( LRRemoteSettingsData data )
    {
      if( data == null || data.settings == null || data.settings.Count == 0 ) return;

      foreach( var entry in data.settings )
        _prefs.Set( entry.k, entry.v );

      if( ConfigUpdated != null ) ConfigUpdated();
    }
  }
}
