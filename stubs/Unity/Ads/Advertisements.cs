// Stand-in for Unity Ads (UnityEngine.Advertisements): initializes at once, always ready; a shown video is printed and answers Finished on the next frame.
using System;

namespace UnityEngine.Advertisements
{
    /// <summary>
    /// Fakes ad display: Initialize only sets isInitialized, which a world reset clears, and Show
    /// prints, then reports Finished, or Failed when uninitialized, on the next frame.
    /// </summary>
    public enum ShowResult
    {
        Failed,
        Finished,
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static Advertisement()
        {
            StandIn.World.Resetting += () => isInitialized = false;
        }

        public static bool isSupported
        {
            get { return true; }
        }

        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = true;
        }

        public static bool IsReady()
        {
            return isInitialized;
        }

        public static bool IsReady(string placementId)
        {
            return isInitialized;
        }

        public static void Show()
        {
            Show(null, null);
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            var result = isInitialized ? ShowResult.Finished : ShowResult.Failed;
            if (isInitialized) StandIn.World.Print("ad: video" + (placementId != null ? " " + placementId : ""));
            if (showOptions != null && showOptions.resultCallback != null)
            {
                var callback = showOptions.resultCallback;
                StandIn.World.Later(() => callback(result));
            }
        }
    }
}
