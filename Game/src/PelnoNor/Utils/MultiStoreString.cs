using System;

namespace PelnoNor.Utils
{
    /// <summary>
    /// A value that differs by app store.
    /// </summary>
    [Serializable]
    public class MultiStoreString
    {
        public string googlePlay;

        /// <summary>
        /// The value for the store of this build: Google Play, the build being for Android.
        /// </summary>
        public string currentPlatformValue
        {
            get { return googlePlay; }
        }
    }
}
