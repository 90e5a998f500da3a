/*
 * Serves rewarded videos through Unity Ads and throws NotSupportedException for banners and
 * interstitials, which AdsManager asks of its other binder instead. Unity Ads is started in the
 * constructor and again from ShowRewardedVideo while the SDK reports it is not initialized, with
 * repeat attempts spaced by a retry interval.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

namespace PelnoNor.Ads.Platforms
{
    internal sealed class UnityAdsBinder : IAdPlatformBinder
    {
        /// <summary>
        /// Seconds that must pass after a recorded Initialize call before another one is made.
        /// </summary>
        private const int InitializationTryInterval = 5;

        private readonly string _gameId;
        private readonly bool _testMode;

        /// <summary>
        /// Stays 0 until Unity Ads is first initialized, which lets the first attempt past the
        /// interval check.
        /// </summary>
        private float _lastAdInitializationTime;

        public UnityAdsBinder(string gameId, bool testMode)
        {
            _gameId = gameId;
            _testMode = testMode;

            Initialize();
        }

        public bool SupportsBanners
        {
            get { return false; }
        }

        public bool SupportsInterstitials
        {
            get { return false; }
        }

        public bool SupportsRewardedVideos
        {
            get { return true; }
        }

        private void Initialize()
        {
            // For example, an attempt recorded at 9 s blocks a call at 12 s, since 3 < 5, while a
            // call at 15 s goes ahead.
            if (_lastAdInitializationTime > 0 && Time.time - _lastAdInitializationTime < InitializationTryInterval)
            {
                return;
            }

            // On an unsupported platform no time is recorded, so every later call tries again and
            // logs once more.
            if (Advertisement.isSupported)
            {
                Advertisement.Initialize(_gameId, _testMode);
                _lastAdInitializationTime = Time.time;
            }
            else
            {
                Debug.Log("UnityAds: Platform not supported");
            }
        }

        public int ShowBanner(bool show, AdPlacement adPlacement, string adIdentifier)
        {
            throw new NotSupportedException();
        }

        public void LoadInterstitial(string adIdentifier)
        {
            throw new NotSupportedException();
        }

        public bool CanShowInterstitial(string adIdentifier)
        {
            throw new NotSupportedException();
        }

        public void ShowInterstitial(Action dismissCallback, string adIdentifier)
        {
            throw new NotSupportedException();
        }

        public void LoadRewardedVideo(string adIdentifier)
        {
            // UnityAds doesn't load videos synchronously like admob.
        }

        public bool CanShowRewardedVideo(string adIdentifier)
        {
            return adIdentifier != null ? Advertisement.IsReady(adIdentifier) : Advertisement.IsReady();
        }

        public bool ShowRewardedVideo(Action<bool> callback, string adIdentifier)
        {
            // The show request is dropped rather than queued, and the caller gets false and can
            // ask again after initialization.
            if (!Advertisement.isInitialized)
            {
                Initialize();
                return false;
            }

            if (CanShowRewardedVideo(adIdentifier) == false)
            {
                return false;
            }

            // With an identifier, the callback receives true only when the video played to the
            // finish, not when it was skipped or failed.
            if(adIdentifier != null)
            {
                Advertisement.Show(adIdentifier, new ShowOptions {resultCallback = r => callback(r == ShowResult.Finished)});
            }
            else
            {
                Advertisement.Show();
            }

            return true;
        }
    }
}
