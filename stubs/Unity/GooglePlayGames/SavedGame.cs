// Stand-in for the Google Play Games plugin's BasicApi.SavedGame: saved games as files in the cloud folder, commit time as LastModifiedTimestamp, answers a frame later.
using System;
using System.IO;

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Maps saved-game calls to files under CloudFolder.SavedGamePath. Each call works only while
    /// the platform is signed in; otherwise it answers AuthenticationError with null metadata or
    /// data. Results reach callbacks through StandIn.World.Later.
    /// </summary>
    public enum SavedGameRequestStatus
    {
        /// <summary>
        /// Only these two statuses exist here; the plugin's SavedGameRequestStatus has further
        /// failure kinds.
        /// </summary>
        Success = 1,
        AuthenticationError = -3,
    }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
        DateTime LastModifiedTimestamp { get; }
    }

    public interface IConflictResolver
    {
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);
    }

    public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData,
        ISavedGameMetadata unmerged, byte[] unmergedData);

    /// <summary>The update's description is not kept: nothing reads it back.</summary>
    public struct SavedGameMetadataUpdate
    {
        public struct Builder
        {
            public Builder WithUpdatedDescription(string description)
            {
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate();
            }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
            ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        void Delete(ISavedGameMetadata metadata);
    }
}

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;
    using GooglePlayGames.BasicApi.SavedGame;

    internal sealed class SavedGameClient : ISavedGameClient
    {
        private readonly PlayGamesPlatform _platform;

        internal SavedGameClient(PlayGamesPlatform platform)
        {
            _platform = platform;
        }

        public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
            ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
        {
            // One simulated device never makes a conflict, so conflictCallback is never called.
            Metadata metadata = null;
            // source and prefetchDataOnConflict are ignored here, unlike the plugin, where source
            // picks between cached and network data.
            if (_platform.SignedIn)
            {
                var path = CloudFolder.SavedGamePath(filename);
                // A name never committed is created by the open, as the service does.
                metadata = new Metadata(filename, File.Exists(path) ? File.GetLastWriteTime(path) : DateTime.Now);
            }
            Answer(completedCallback, metadata);
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            byte[] data = null;
            if (_platform.SignedIn)
            {
                var path = CloudFolder.SavedGamePath(metadata.Filename);
                data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            }
            var status = data != null ? SavedGameRequestStatus.Success : SavedGameRequestStatus.AuthenticationError;
            StandIn.World.Later(() => completedCallback(status, data));
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            Metadata committed = null;
            if (_platform.SignedIn)
            {
                var path = CloudFolder.SavedGamePath(metadata.Filename);
                var now = DateTime.Now;
                File.WriteAllBytes(path, updatedBinaryData);
                File.SetLastWriteTime(path, now);
                committed = new Metadata(metadata.Filename, now);
                StandIn.World.Print("social: saved game " + metadata.Filename + " (" + updatedBinaryData.Length + " bytes)");
            }
            Answer(callback, committed);
        }

        public void Delete(ISavedGameMetadata metadata)
        {
            if (!_platform.SignedIn) return;
            File.Delete(CloudFolder.SavedGamePath(metadata.Filename));
            StandIn.World.Print("social: saved game " + metadata.Filename + " deleted");
        }

        private static void Answer(Action<SavedGameRequestStatus, ISavedGameMetadata> callback, Metadata metadata)
        {
            var status = metadata != null ? SavedGameRequestStatus.Success : SavedGameRequestStatus.AuthenticationError;
            if (callback != null) StandIn.World.Later(() => callback(status, metadata));
        }

        private sealed class Metadata : ISavedGameMetadata
        {
            public Metadata(string filename, DateTime lastModifiedTimestamp)
            {
                Filename = filename;
                LastModifiedTimestamp = lastModifiedTimestamp;
            }

            public string Filename { get; private set; }
            public DateTime LastModifiedTimestamp { get; private set; }
        }
    }
}
