/*
 * Implements the cloud save operations on Google Play Games saved games. Each public operation
 * returns at once if the player isn't signed in. Otherwise it opens the file with manual conflict
 * resolution and continues in a callback: saves commit the bytes with a timestamped description,
 * loads read the data and hand it to the callbacks, and deletes remove the opened file. Successful
 * writes and reads record the file's last-modified time as its sync date.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class GpgsCloudSyncPlatform : CloudSyncPlatform
{
  /// <summary>
  /// Set by the read callback in LoadSavedGame right before the private overload runs, and null
  /// until the first successful read.
  /// </summary>
  private ISavedGameMetadata _nextRegisteredSavedGame;

  public GpgsCloudSyncPlatform( ICallbacks callbacks )
    : base( callbacks )
  {
  }

  private void OpenFile( string filename, Action<SavedGameRequestStatus, ISavedGameMetadata> onOpenCallback )
  {
    PlayGamesPlatform.Instance.SavedGame.OpenWithManualConflictResolution(
      filename, DataSource.ReadCacheOrNetwork, true, ManualConflictHandler, onOpenCallback );
  }

  /// <summary>
  /// Asks the callbacks to choose between the unmerged and original data. The answer is matched by
  /// reference, so a merged or copied array throws instead of being committed.
  /// </summary>
  private void ManualConflictHandler(
    IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData )
  {
    var bestData = Callbacks.OnDataLoadedWithConflict( unmergedData, originalData );

    if( bestData == unmergedData )
      resolver.ChooseMetadata( unmerged );
    else if( bestData == originalData )
      resolver.ChooseMetadata( original );
    else
      throw new Exception( "The callback must return one of the two byte[] parameters" );
  }

  public override void SaveGameState( string fileName, byte[] bytes )
  {
    if( !PlayGamesPlatform.Instance.IsAuthenticated() ) return;

    OpenFile(
      fileName, ( status, metadata ) =>
                {
                  if( status != SavedGameRequestStatus.Success )
                  {
                    return;
                  }

                  var builder = new SavedGameMetadataUpdate.Builder();
                  builder = builder.WithUpdatedDescription( "Saved: " + DateTime.Now );
                  SavedGameMetadataUpdate updatedMetadata = builder.Build();

                  PlayGamesPlatform.Instance.SavedGame.CommitUpdate( metadata, updatedMetadata, bytes, OnSavedGameWritten );
                } );
  }

  /// <summary>
  /// Registers the sync date only on success, using the timestamp the service reports for the
  /// committed file.
  /// </summary>
  private void OnSavedGameWritten( SavedGameRequestStatus status, ISavedGameMetadata game )
  {
    if( status == SavedGameRequestStatus.Success )
    {
      RegisterLastSyncDate( game.Filename, game.LastModifiedTimestamp );
    }
  }

  public override void LoadSavedGame( string fileName )
  {
    if( !PlayGamesPlatform.Instance.IsAuthenticated() ) return;

    OpenFile(
      fileName, ( status, metadata ) =>
                {
                  if( status == SavedGameRequestStatus.Success )
                  {
                    // Set when this file's data arrives, so overlapping loads each record their own file.
                    PlayGamesPlatform.Instance.SavedGame.ReadBinaryData( metadata, ( readStatus, data ) =>
                    {
                      _nextRegisteredSavedGame = metadata;
                      LoadSavedGame( readStatus, data );
                    } );
                  }
                } );
  }

  /// <summary>
  /// Hands the data to the callbacks first, then records the sync date from the metadata stored
  /// just before this call.
  /// </summary>
  private void LoadSavedGame( SavedGameRequestStatus status, byte[] data )
  {
    if( status != SavedGameRequestStatus.Success )
    {
      return;
    }

    Callbacks.OnDataLoaded( data );

    if( _nextRegisteredSavedGame != null )
      RegisterLastSyncDate( _nextRegisteredSavedGame.Filename, _nextRegisteredSavedGame.LastModifiedTimestamp );
  }

  public override void DeleteSavedGame( string fileName )
  {
    if( !PlayGamesPlatform.Instance.IsAuthenticated() ) return;

    OpenFile(
      fileName, ( status, game ) =>
                {
                  if( status == SavedGameRequestStatus.Success )
                  {
                    PlayGamesPlatform.Instance.SavedGame.Delete( game );
                  }
                } );
  }
}
