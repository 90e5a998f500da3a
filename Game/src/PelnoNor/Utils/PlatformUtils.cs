namespace PelnoNor.Utils
{
    public static class PlatformUtils
    {
        /// <summary>
        /// The app's page in the store of this build (Google Play).
        /// </summary>
        public static string GetAppStoreURL(string appId)
        {
            return "market://details?id=" + appId;
        }
    }
}
