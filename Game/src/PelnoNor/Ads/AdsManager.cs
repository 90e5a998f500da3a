using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelnoNor.Utils;
using UnityEngine;
using UnityEngine.Analytics;
using GoogleMobileAds;
using GoogleMobileAds.Api;
using PelnoNor.Ads.Platforms;

namespace PelnoNor.Ads
{
    public class AdsManager : MonoBehaviour
    {
        private const string AdProfileAnalyticsEventName = "AdProfile";

        public static AdsManager current;

        public event Action BannerHeightChanged;
        public event Action Initialized;

        [Tooltip("The cameras that will be shrinked to make space for the banner ad.")]
        public Camera[] gameCameras;
        [Tooltip("The camera that displays a background behind the banner ad (can be null).")]
        public Camera placeholderCamera;

        [Header("Ad Profiles")]
        public AdProfile[] adProfiles;

        public bool useTestAdProfile;
        public string testAdProfileName;

        [Header("Admob")]

        public AdmobIdentifiers bannerTopIds;
        public AdmobIdentifiers bannerBottomIds;

        private static readonly string[] AdmobTestDeviceIds = new string[] { "YOUR_TEST_DEVICE_ID_1", "YOUR_TEST_DEVICE_ID_2", "SIMULATOR" };

        [Header("Unity Ads")]
        public string unityAdsAndroidAppId;
        public string unityAdsIosAppId;

        [Header("Settings")]
        [Tooltip("In some cases, interstitials could be forced e.g. Screen.dpi returns an invalid value, if this is set to true it will display banners anyway")]
        public bool alwaysShowBanners;
        public bool neverUseTestAds;
        public int maxInterstitialsPerSession;
        public int firstAppLaunchExtraInterstitialDelay;
        public int[] interstitialDisplayTimes;
        public float allowBannersAboveScreenSizeRatio;

        public int extraBannerMargin;

        public bool useTestVideoAds;

        private int _interstitialsCount;

        public float LastInterstitialTime { get; private set; }

        private Action _interstitialDismissCallback;
        private float _screenDpi;
        public float BannerHeight { get; private set; }
        public bool IsInitialized { get; private set; }
        private AdProfile _adProfile;
        private AdPlatform _adPlatform;
        private IAdPlatformBinder _adPlatformBinder, _rewardedAdPlatformBinder;

        private static NativeEvents nativeEvents
        {
            get { return NativeUtils.nativeEvents; }
        }

        private bool hasReachedInterstitialLimit
        {
            get { return _interstitialsCount >= maxInterstitialsPerSession; }
        }

        private bool hasNoAds
        {
            get { return false; }
        }

        private bool canFitBannersOnScreen
        {
            get
            {
                float width = Screen.width;
                float height = Screen.height;
                float screenRatio = Math.Max(width, height)/Math.Min(width, height);

                return screenRatio >= allowBannersAboveScreenSizeRatio;
            }
        }

        private bool canDisplayBanners
        {
            get { return _screenDpi >= 5 && canFitBannersOnScreen && _adPlatformBinder != null && _adPlatformBinder.SupportsBanners; }
        }

        private float finalScreenDpi
        {
            get { return _screenDpi > 0f ? _screenDpi : ScreenUtils.ScreenDpi; }
        }

        #region MonoBehaviour

        protected virtual void Awake()
        {
            current = this;
            _screenDpi = Screen.dpi;

            Int32 finalDensityDpi = NativeUtils.androidUtils.CallStatic<int>("getDisplayMetricsDensityDpi");
            _screenDpi = Mathf.Max(_screenDpi, finalDensityDpi);
        }

        protected virtual void Start()
        {
            _adPlatform = AdPlatform.Admob;

            switch (_adPlatform)
            {
                case AdPlatform.Admob:
#if UNITY_EDITOR || UNITY_ANDROID
                    _adPlatformBinder = new AdmobBinder(neverUseTestAds ? null : AdmobTestDeviceIds);
#endif
                    break;
            }
            // After the binder is made, since the banner check asks it whether banners are supported.
            SetUserSpecificConfiguration();

            // UnityAds play video ads
            string gameId = string.Empty;
#if UNITY_EDITOR || UNITY_ANDROID
            gameId = unityAdsAndroidAppId;
#endif
            _rewardedAdPlatformBinder = new UnityAdsBinder(gameId, useTestVideoAds);

            UpdateBannerAd();

            if (nativeEvents != null)
            {
                if (nativeEvents.unityBridge == null)
                {
                    nativeEvents.UnityBridgeSet += NativeEvents_OnUnityBridgeSet;
                }
                else
                {
                    NativeEvents_OnUnityBridgeSet();
                }
            }

            IsInitialized = true;

            if (Initialized != null)
            {
                Initialized();
            }
        }

        public void ExecuteWhenInitialized(Action action)
        {
            if (IsInitialized)
            {
                action();
            }
            else
            {
                Initialized += action;
            }
        }

        #endregion

        public void LoadInterstitial(string adIdentifier)
        {
            if (hasNoAds)
            {
                return;
            }

            if (!hasReachedInterstitialLimit && _adProfile.adPlacement.UseInterstitials() && _adPlatformBinder != null && _adPlatformBinder.SupportsInterstitials)
            {
                _adPlatformBinder.LoadInterstitial(adIdentifier);
            }
        }

        public void ShowInterstitialIfReady(string adIdentifier, Action willDisplayInterstitial, Action onFinished)
        {
            if (!DoShowInterstitialIfReady(adIdentifier, willDisplayInterstitial, onFinished))
            {
                onFinished();
                _interstitialDismissCallback = null;
            }
        }

        public const float EnsureInterstitialDismissedDelay = 3f;

        private bool DoShowInterstitialIfReady(string adIdentifier, Action willDisplayInterstitial, Action onDismiss)
        {
            // Get the min seconds needed to show the interstitial ad
            int minSecondsToShowInterstitial =  interstitialDisplayTimes[Math.Min(_interstitialsCount, interstitialDisplayTimes.Length - 1)];
            if (_interstitialsCount == 0 && AppStats.current.launchCount <= 1)
            {
                // Add an extra delay before the very first interstitial on the first app launch
                minSecondsToShowInterstitial += firstAppLaunchExtraInterstitialDelay;
            }

            if(hasNoAds)
            {
                return false;
            }

            if(!_adProfile.adPlacement.UseInterstitials())
            {
                return false;
            }

            if(hasReachedInterstitialLimit)
            {
                return false;
            }

            if(Time.time - LastInterstitialTime < minSecondsToShowInterstitial)
            {
                return false;
            }

            if(_adPlatformBinder == null || !_adPlatformBinder.SupportsInterstitials)
            {
                return false;
            }

            if(_adPlatformBinder.CanShowInterstitial(adIdentifier))
            {
                if(willDisplayInterstitial != null)
                {
                    willDisplayInterstitial();
                }

                _interstitialDismissCallback = delegate
                {
                    if (onDismiss != null)
                    {
                        onDismiss();
                    }

                    LoadInterstitial(adIdentifier);
                };

                StartCoroutine(EnsureInterstitialDismissed());

                _adPlatformBinder.ShowInterstitial(CallInterstitialDismissCallback, adIdentifier);
                LastInterstitialTime = Time.time;
                _interstitialsCount++;

                return true;
            }

            LoadInterstitial(adIdentifier);

            return false;
        }

        private IEnumerator EnsureInterstitialDismissed()
        {
            yield return new WaitForSeconds(EnsureInterstitialDismissedDelay);

            CallInterstitialDismissCallback();
        }

        private void CallInterstitialDismissCallback()
        {
            if (_interstitialDismissCallback != null)
            {
                Action callback = _interstitialDismissCallback;
                UnityMainThreadDispatcher.current.Enqueue(() => callback());
                _interstitialDismissCallback = null;
            }
        }

        private void NativeEvents_OnUnityBridgeSet()
        {
        }

        private void InitializeNativeBannerAd(bool show)
        {
            if (nativeEvents == null || nativeEvents.unityBridge == null)
            {
                return;
            }

            if (show)
            {
                nativeEvents.unityBridge.RequestAdBannerHeight(height =>
                {
                    SetAdPlaceholderHeight(height);
                });
            }
            else
            {
                SetAdPlaceholderHeight(0);
                nativeEvents.unityBridge.RemoveBannerAds();
            }
        }

        private void UpdateBannerAd()
        {
            if(_adProfile == null || _adProfile.bannerPlacement == AdProfile.BannerPlacement.None)
            {
                return;
            }

            bool show = !hasNoAds;
            bool useBannerTop = _adProfile.adPlacement.UseBannerTop();

            AdmobIdentifiers identifiers = useBannerTop ? bannerTopIds : bannerBottomIds;

            int height = _adPlatformBinder.ShowBanner(show, _adProfile.adPlacement, identifiers.currentPlatformId);

            SetAdPlaceholderHeight(height*(finalScreenDpi/160f));
        }

        private void SetAdPlaceholderHeight(float height)
        {
            BannerHeight = height > 0 ? height + extraBannerMargin*(finalScreenDpi/160f) : 0;
            Rect gameRect, placeholderRect;

            if (_adProfile.adPlacement.UseBannerTop())
            {
                gameRect = new Rect(0, 0, Screen.width, Screen.height - BannerHeight);
                placeholderRect = new Rect(0, gameRect.height, gameRect.width, BannerHeight);
            }
            else if (_adProfile.adPlacement.UseBannerBottom())
            {
                gameRect = new Rect(0, BannerHeight, Screen.width, Screen.height - BannerHeight);
                placeholderRect = new Rect(0, 0, gameRect.width, BannerHeight);
            }
            else
            {
                gameRect = new Rect(0, 0, Screen.width, Screen.height);
                placeholderRect = Rect.zero;
            }

            foreach (Camera gameCamera in gameCameras)
            {
                gameCamera.pixelRect = gameRect;
            }

            if (placeholderCamera != null)
            {
                placeholderCamera.pixelRect = placeholderRect;
            }
            
            if (ScreenSizeObserver.current != null)
            {
                ScreenSizeObserver.current.FireSizeChanged();
            }

            if(BannerHeightChanged != null)
            {
                BannerHeightChanged();
            }
        }

        private void SetUserSpecificConfiguration()
        {
            if (useTestAdProfile)
            {
                _adProfile = adProfiles.FirstOrDefault(p => p.name == testAdProfileName);

                if (_adProfile == null)
                {
                    throw new Exception("Can't find test ad profile with name \"" + testAdProfileName + "\"");
                }

                Debug.Log("Using test ad profile: " + _adProfile.name);
            }
            else
            {


                if (!alwaysShowBanners && !canDisplayBanners)
                {
                    _adProfile = new AdProfile
                    {
                        name = "InterstitialsForced",
                        allowInterstitials = true,
                        bannerPlacement = AdProfile.BannerPlacement.None
                    };
                }
                else
                {
                    float totalWeight = adProfiles.Sum(p => p.weight);
                    float target = BaseApp.current.normalizedUniqueDeviceId*totalWeight;
                    float accWeight = 0f;

                    foreach(AdProfile profile in adProfiles)
                    {
                        accWeight += profile.weight;

                        if(target <= accWeight)
                        {
                            _adProfile = profile;

                            Analytics.CustomEvent(AdProfileAnalyticsEventName, new Dictionary<string, object> { { AdProfileAnalyticsEventName, _adProfile.name } });
                            break;
                        }
                    }

                    if(_adProfile == null)
                    {
                        _adProfile = adProfiles.Last();
                    }
                }


            }
        }

        #region AdProfile

        [Serializable]
        public class AdProfile
        {
            public enum BannerPlacement
            {
                None,
                Top,
                Bottom
            }

            public string name;
            public float weight;
            public BannerPlacement bannerPlacement;
            public bool allowInterstitials;

            public AdPlacement adPlacement
            {
                get
                {
                    AdPlacement p = 0;

                    if (allowInterstitials)
                    {
                        p |= AdPlacement.Interstitials;
                    }

                    if (bannerPlacement == BannerPlacement.Top)
                    {
                        p |= AdPlacement.BannerTop;
                    }
                    else if (bannerPlacement == BannerPlacement.Bottom)
                    {
                        p |= AdPlacement.BannerBottom;
                    }

                    return p;
                }
            }

        }

        #endregion

        #region AdmobIdentifiers

        [Serializable]
        public sealed class AdmobIdentifiers
        {
            public string android;
            public string iOS;
            public string windowsStore;

            public string currentPlatformId
            {
                get { return android; }
            }
        }

        #endregion

        public bool ShowVideoAd(Action<bool> callback)
        {
            if (_rewardedAdPlatformBinder != null && _rewardedAdPlatformBinder.CanShowRewardedVideo(null))
            {
                return _rewardedAdPlatformBinder.ShowRewardedVideo(callback, null);
            }
            return false;
        }
    }
  
    public static class AdPlacementExtensions
    {
        public static bool UseInterstitials(this AdPlacement placement)
        {
            return (placement & AdPlacement.Interstitials) == AdPlacement.Interstitials;
        }

        public static bool UseBannerBottom(this AdPlacement placement)
        {
            return (placement & AdPlacement.BannerBottom) == AdPlacement.BannerBottom;
        }

        public static bool UseBannerTop(this AdPlacement placement)
        {
            return (placement & AdPlacement.BannerTop) == AdPlacement.BannerTop;
        }

        public static bool UseBanners(this AdPlacement placement)
        {
            return UseBannerBottom(placement) || UseBannerTop(placement);
        }
    }
}
