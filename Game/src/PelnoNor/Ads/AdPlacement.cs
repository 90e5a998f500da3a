/*
 * Ad placements as bit flags that combine, e.g. 1 | 4 = 5.
 */
using System;

namespace PelnoNor.Ads
{
    [Flags]
    public enum AdPlacement
    {
        BannerTop = 1,
        BannerBottom = 2,
        Interstitials = 4,
    }
}
