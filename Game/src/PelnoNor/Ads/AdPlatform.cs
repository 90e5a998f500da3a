/*
 * Lists the ad platforms the ads code can target; only one.
 */
namespace PelnoNor.Ads
{
    public enum AdPlatform
    {
        Admob,
    }
}
