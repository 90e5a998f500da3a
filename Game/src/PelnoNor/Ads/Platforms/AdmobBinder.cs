/*
 * Adapts AdmobAdsHelper to the IAdPlatformBinder interface that AdsManager uses. It handles
 * banners and interstitials, while the rewarded video methods throw NotSupportedException.
 * ShowBanner measures the screen width in density-independent units through Android's
 * DisplayMetrics, picks a banner size from it and returns that size's height for AdsManager to
 * scale into pixels. The callback given to ShowInterstitial is stored and later run when the
 * helper raises DismissedInterstitial.
 */
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine;

namespace PelnoNor.Ads.Platforms
{
    internal sealed class AdmobBinder : IAdPlatformBinder
    {
        private readonly AdmobAdsHelper _admobAdsHelper;
        
        /// <summary>
        /// Each ShowInterstitial call overwrites this and nothing clears it, so a dismissal runs
        /// whichever callback was stored last.
        /// </summary>
        private Action _dismissCallback;

        public AdmobBinder(IEnumerable<string> testDeviceIds)
        {
            _admobAdsHelper = new AdmobAdsHelper();

            if(testDeviceIds != null)
            {
                foreach(string testDeviceId in testDeviceIds)
                {
                    _admobAdsHelper.AddTestDevice(testDeviceId);
                }
            }

            // Subscribed once for the binder's lifetime; the helper raises this event from the
            // close handler of each interstitial it loads.
            _admobAdsHelper.DismissedInterstitial += delegate(object s, EventArgs e)
            {
                if (_dismissCallback != null)
                {
                    _dismissCallback();
                }
            };
        }

        public bool SupportsBanners
        {
            get { return true; }
        }

        public bool SupportsInterstitials
        {
            get { return true; }
        }

        public bool SupportsRewardedVideos
        {
            get { return false; }
        }

        public int ShowBanner(bool show, AdPlacement adPlacement, string adIdentifier)
        {
            // A banner already on screen is left in place and 0 is reported.
            if (show && _admobAdsHelper.IsBannerDisplayed)
            {
                return 0;
            }

            // The earlier banner is removed before the checks below, so a hide request, a
            // placement without banners or an empty ad unit id all end with no banner and a height
            // of 0.
            _admobAdsHelper.DestroyBanner();

            if (!show || !adPlacement.UseBanners() || string.IsNullOrEmpty(adIdentifier))
            {
                return 0;
            }

            int screenWidth;
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject metrics = new AndroidJavaObject("android.util.DisplayMetrics"))
                using (AndroidJavaObject currentActivityObject = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using (AndroidJavaObject windowManager = currentActivityObject.Call<AndroidJavaObject>("getWindowManager"))
                using (AndroidJavaObject display = windowManager.Call<AndroidJavaObject>("getDefaultDisplay"))
                {
                    display.Call("getMetrics", metrics);
                    int densityDpi = metrics.Get<int>("densityDpi");
                    // Converts pixels to dp at 160 dpi per dp, e.g. a 1080-pixel-wide screen at
                    // densityDpi 480 gives 1080 / 3 = 360.
                    screenWidth = (int) (Screen.width/(densityDpi/160f));
                }
            }

            AdSize adSize;

            // A width below the leaderboard's falls back to the standard banner.
            if (screenWidth >= AdSize.Leaderboard.Width)
            {
                adSize = AdSize.Leaderboard;
            }
            else
            {
                adSize = AdSize.Banner;
            }

            _admobAdsHelper.ShowBanner(adIdentifier, adSize, adPlacement.UseBannerTop() ? AdPosition.Top : AdPosition.Bottom);

            // The height is in dp, and AdsManager multiplies it by dpi / 160 to get pixels.
            return adSize.Height;
        }

        public void LoadInterstitial(string adIdentifier)
        {
            _admobAdsHelper.LoadInterstitial(adIdentifier);
        }

        public bool CanShowInterstitial(string adIdentifier)
        {
            return _admobAdsHelper.CanDisplayInterstitial();
        }

        public void ShowInterstitial(Action dismissCallback, string adIdentifier)
        {
            _dismissCallback = dismissCallback;

            _admobAdsHelper.ShowInterstitial();
        }

        public void LoadRewardedVideo(string adIdentifier)
        {
            throw new NotSupportedException();
        }

        public bool CanShowRewardedVideo(string adIdentifier)
        {
            throw new NotSupportedException();
        }

        public bool ShowRewardedVideo(Action<bool> callback, string adIdentifier)
        {
            throw new NotSupportedException();
        }
    }
}
