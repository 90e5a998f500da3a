// Stand-in for the Chartboost SDK (ChartboostSDK): declared members only; never chosen by the game, so it never has an interstitial.
using System;
using UnityEngine;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation LevelComplete = new CBLocation();

        private CBLocation()
        {
        }
    }

    public class Chartboost : MonoBehaviour
    {
        public static event Action<CBLocation> didDismissInterstitial;

        public static void cacheInterstitial(CBLocation location)
        {
        }

        public static bool hasInterstitial(CBLocation location)
        {
            return false;
        }

        public static void showInterstitial(CBLocation location)
        {
        }
    }
}
