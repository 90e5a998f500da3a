// Stand-in for the AdMob plugin's GoogleMobileAds.Api: interstitials load at once (or fail, with StandIn.Device.NoAdFill), print on Show and close on the next frame; banners print shown/hidden.
using System;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Fakes AdMob: an interstitial loads unless StandIn.Device.NoAdFill is set, each load allows
    /// one Show, and OnAdClosed fires a frame later; banners print when shown or hidden.
    /// </summary>
    public enum AdPosition
    {
        Top,
        Bottom,
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public static readonly AdSize Leaderboard = new AdSize(728, 90);

        private AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public class AdRequest
    {
        private AdRequest()
        {
        }

        public class Builder
        {
            public Builder AddTestDevice(string deviceId)
            {
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class InterstitialAd
    {
        private readonly string _adUnitId;
        private bool _loaded;

        public InterstitialAd(string adUnitId)
        {
            _adUnitId = adUnitId;
        }

        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public void LoadAd(AdRequest request)
        {
            // Loading finishes at once and synchronously here, unlike the plugin, where it
            // completes asynchronously and raises OnAdLoaded or OnAdFailedToLoad later.
            _loaded = !StandIn.Device.NoAdFill;
            if (!_loaded && OnAdFailedToLoad != null) OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
        }

        public void Destroy()
        {
            _loaded = false;
        }

        public bool IsLoaded()
        {
            return _loaded;
        }

        public void Show()
        {
            if (!_loaded) return;
            _loaded = false;
            StandIn.World.Print("ad: interstitial " + _adUnitId);
            StandIn.World.Later(() =>
            {
                if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
            });
        }
    }

    public class BannerView
    {
        private readonly string _adUnitId;
        private readonly AdSize _adSize;
        private readonly AdPosition _position;
        private bool _shown;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            _adUnitId = adUnitId;
            _adSize = adSize;
            _position = position;
        }

        public void LoadAd(AdRequest request)
        {
            _shown = true;
            StandIn.World.Print("ad: banner " + _adSize.Width + "x" + _adSize.Height + " " + _position.ToString().ToLowerInvariant() + " shown (" + _adUnitId + ")");
        }

        public void Hide()
        {
            if (!_shown) return;
            _shown = false;
            StandIn.World.Print("ad: banner hidden");
        }

        public void Destroy()
        {
            _shown = false;
        }
    }
}
