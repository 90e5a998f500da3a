using System;

namespace PelnoNor.Ads
{
    /// <summary>
    /// One ad network as AdsManager drives it.
    /// </summary>
    public interface IAdPlatformBinder
    {
        bool SupportsBanners { get; }
        bool SupportsInterstitials { get; }

        /// <summary>
        /// Returns the banner height in dp, 0 when no banner shows.
        /// </summary>
        int ShowBanner(bool show, AdPlacement adPlacement, string adIdentifier);

        void LoadInterstitial(string adIdentifier);
        bool CanShowInterstitial(string adIdentifier);
        void ShowInterstitial(Action dismissCallback, string adIdentifier);

        bool CanShowRewardedVideo(string adIdentifier);

        /// <summary>
        /// Returns whether a show started.
        /// </summary>
        bool ShowRewardedVideo(Action<bool> callback, string adIdentifier);
    }
}
