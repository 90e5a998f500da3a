using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine;

namespace PelnoNor.Ads
{
    /// <summary>
    /// Wraps one interstitial and one banner at a time; test device ids are applied to every
    /// request built after they are added.
    /// </summary>
    public class AdmobAdsHelper
    {
        private InterstitialAd _interstitial;
        private BannerView _bannerView;
        public event EventHandler DismissedInterstitial = (a, b) => { };

        private readonly List<string> _testDeviceIds = new List<string>();

        public AdmobAdsHelper()
        {
        }

        public bool IsBannerDisplayed
        {
            get { return _bannerView != null; }
        }

        public void AddTestDevice(string deviceId)
        {
            _testDeviceIds.Add(deviceId);
        }

        public void LoadInterstitial(string adUnitId)
        {
            // Only one interstitial is held at a time, so a second load call is ignored until the
            // current one has been shown or has failed to load.
            if (string.IsNullOrEmpty(adUnitId) || _interstitial != null)
            {
                return;
            }

            AdRequest.Builder adRequestBuilder = new AdRequest.Builder();

            foreach (string testDeviceId in _testDeviceIds)
            {
                adRequestBuilder.AddTestDevice(testDeviceId);
            }

            _interstitial = new InterstitialAd(adUnitId);
            // The close handler is attached to this instance only; a later interstitial gets its
            // own handler when it is loaded. A closed or failed ad is destroyed; a failed one is also
            // let go, so the next load makes a new one.
            _interstitial.OnAdClosed += delegate(object s, EventArgs e) { DismissedInterstitial(this, EventArgs.Empty); ((InterstitialAd)s).Destroy(); };
            _interstitial.OnAdFailedToLoad += delegate(object s, AdFailedToLoadEventArgs e) { ((InterstitialAd)s).Destroy(); _interstitial = null; };
            _interstitial.LoadAd(adRequestBuilder.Build());
        }

        public bool CanDisplayInterstitial()
        {
            return _interstitial != null && _interstitial.IsLoaded();
        }

        public void ShowInterstitial()
        {
            if (_interstitial != null)
            {
                _interstitial.Show();
                // Clearing the reference after Show lets the next LoadInterstitial create a fresh
                // ad, because each interstitial is shown once.
                _interstitial = null;
            }
        }

        public void ShowBanner(string admobUnitId, AdSize adSize, AdPosition adPosition)
        {
            AdRequest.Builder adRequestBuilder = new AdRequest.Builder();

            foreach (string testDeviceId in _testDeviceIds)
            {
                adRequestBuilder.AddTestDevice(testDeviceId);
            }

            // Any previous banner is torn down first so only one BannerView exists.
            DestroyBanner();
            _bannerView = new BannerView(admobUnitId, adSize, adPosition);
            _bannerView.LoadAd(adRequestBuilder.Build());
            
        }

        public void DestroyBanner()
        {
            if (_bannerView != null)
            {
                _bannerView.Hide();
                _bannerView.Destroy();
                _bannerView = null;
            }
        }
    }
}
