// Stand-in for Unity's UnityEngine.Social: forwards to the active platform, set by the Google Play Games stand-in's PlayGamesPlatform.Activate().
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    /// <summary>
    /// Forwards each call to the platform in Active; with none set, Active throws, unlike Unity,
    /// which falls back to a default platform.
    /// </summary>
    public static class Social
    {
        private static ISocialPlatform _active;

        static Social()
        {
            StandIn.World.Resetting += () => _active = null;
        }

        /// <summary>The platform the calls go to (set by PlayGamesPlatform.Activate).</summary>
        internal static ISocialPlatform Active
        {
            get
            {
                if (_active == null) throw new InvalidOperationException("no social platform is active");
                return _active;
            }
            set { _active = value; }
        }

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ShowLeaderboardUI()
        {
            Active.ShowLeaderboardUI();
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }
    }
}
