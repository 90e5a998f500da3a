/*
 * Defines cloud save operations for named files: subclasses implement save, load and delete,
 * report loaded data through ICallbacks, and record successful syncs with RegisterLastSyncDate so
 * callers can query them by file name. The factory always builds the Google Play Games
 * implementation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class CloudSyncPlatform
{
  public interface ICallbacks
  {
    void OnDataLoaded( byte[] bytes );
    byte[] OnDataLoadedWithConflict( byte[] current, byte[] existing );
  }

  protected readonly ICallbacks Callbacks;

  #region Platform Specific

  public abstract void SaveGameState( string fileName, byte[] bytes );
  public abstract void LoadSavedGame( string fileName );
  public abstract void DeleteSavedGame( string fileName );

  #endregion

  private readonly Dictionary<string, DateTime> _lastSyncDates = new Dictionary<string, DateTime>();

  protected CloudSyncPlatform( ICallbacks callbacks )
  {
    Callbacks = callbacks;
  }

  protected void RegisterLastSyncDate( string fileName, DateTime lastSyncDate )
  {
    if( fileName == null ) return;

    _lastSyncDates[fileName] = lastSyncDate;
  }

  public DateTime? GetLastSyncDate( string fileName )
  {
    DateTime result;

    // A file with no recorded sync gives null.
    return _lastSyncDates.TryGetValue( fileName, out result ) ? result : ( DateTime? )null;
  }

  public static CloudSyncPlatform InstantiateForCurrentPlatform( ICallbacks callbacks )
  {
    return new GpgsCloudSyncPlatform( callbacks );
  }
}
