// Stand-in for the Google Play Games plugin's PlayGamesPlatform: instant local sign-in, best scores and achievement progress kept in files, answers a frame later.
using System;
using System.Globalization;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    /// <summary>
    /// Keeps one lazily made instance, dropped along with the debug flag when StandIn.World resets.
    /// Sign-in state lives in SignedIn. Score and progress reports keep only the highest value per
    /// id in cloud-folder files and answer through StandIn.World.Later.
    /// </summary>
    public class PlayGamesPlatform : ISocialPlatform
    {
        private const string LeaderboardsFile = "leaderboards.json", AchievementsFile = "achievements.json";

        private static PlayGamesPlatform _instance;

        private readonly LocalUser _localUser;
        private readonly SavedGameClient _savedGame;
        internal bool SignedIn;

        static PlayGamesPlatform()
        {
            StandIn.World.Resetting += () =>
            {
                _instance = null;
                DebugLogEnabled = false;
            };
        }

        private PlayGamesPlatform()
        {
            _localUser = new LocalUser(this);
            _savedGame = new SavedGameClient(this);
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get { return _instance ?? (_instance = new PlayGamesPlatform()); }
        }

        /// <summary>
        /// The configuration is ignored here, unlike the plugin, which uses it to set up the
        /// client.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (_instance == null) _instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser
        {
            get { return _localUser; }
        }

        public ISavedGameClient SavedGame
        {
            get { return _savedGame; }
        }

        public bool IsAuthenticated()
        {
            return SignedIn;
        }

        public void SignOut()
        {
            SignedIn = false;
            StandIn.World.Print("social: signed out");
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!SignedIn)
            {
                Answer(callback, false);
                return;
            }
            var scores = CloudFolder.Load<long>(LeaderboardsFile);
            long best;
            if (!scores.TryGetValue(board, out best) || score > best) best = scores[board] = score;
            CloudFolder.Save(LeaderboardsFile, scores);
            StandIn.World.Print("social: score " + score + " on " + board + " (best " + best + ")");
            Answer(callback, true);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!SignedIn)
            {
                Answer(callback, false);
                return;
            }
            var achievements = CloudFolder.Load<double>(AchievementsFile);
            double kept;
            if (!achievements.TryGetValue(achievementID, out kept) || progress > kept) kept = achievements[achievementID] = progress;
            CloudFolder.Save(AchievementsFile, achievements);
            StandIn.World.Print("social: achievement " + achievementID + " " + Percent(progress) + " (kept " + Percent(kept) + ")");
            Answer(callback, true);
        }

        /// <summary>
        /// Prints the stored best scores instead of showing the plugin's native leaderboard screen.
        /// </summary>
        public void ShowLeaderboardUI()
        {
            var scores = CloudFolder.Load<long>(LeaderboardsFile);
            StandIn.World.Print("social: leaderboards: " +
                (scores.Count == 0 ? "none" : string.Join(", ", scores.Select(s => s.Key + " " + s.Value))));
        }

        public void ShowAchievementsUI()
        {
            var achievements = CloudFolder.Load<double>(AchievementsFile);
            StandIn.World.Print("social: achievements: " +
                (achievements.Count == 0 ? "none" : string.Join(", ", achievements.Select(a => a.Key + " " + Percent(a.Value)))));
        }

        private static string Percent(double progress)
        {
            return progress.ToString("0.##", CultureInfo.InvariantCulture) + "%";
        }

        private static void Answer(Action<bool> callback, bool success)
        {
            if (callback != null) StandIn.World.Later(() => callback(success));
        }

        private sealed class LocalUser : ILocalUser
        {
            private readonly PlayGamesPlatform _platform;

            public LocalUser(PlayGamesPlatform platform)
            {
                _platform = platform;
            }

            public void Authenticate(Action<bool> callback)
            {
                // Sign-in always succeeds here, unlike the plugin, where authentication can fail
                // or be cancelled and the callback gets false.
                StandIn.World.Later(() =>
                {
                    if (!_platform.SignedIn) StandIn.World.Print("social: signed in");
                    _platform.SignedIn = true;
                    if (callback != null) callback(true);
                });
            }
        }
    }
}
