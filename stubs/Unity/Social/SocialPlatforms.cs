// Stand-in for Unity's UnityEngine.SocialPlatforms: the platform and local-user interfaces that Social forwards to.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    // The game only imports this namespace (for iOS builds); a type makes the namespace exist.
    public static class GameCenterPlatform
    {
    }
}
