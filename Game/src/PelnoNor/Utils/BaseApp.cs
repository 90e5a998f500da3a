/*
 * Sets up app-wide state when the root object wakes: frame rate and input settings, the AppStats
 * and UnityMainThreadDispatcher objects that AdsManager reaches through their current instances,
 * and remote settings, which are built only when this platform has an id and are fetched in Start.
 * It also derives a per-device number from the device id, which AdsManager scales by the total
 * profile weight to pick an ad profile.
 */
using System;
using PelnoNor.BrareLinServer;
using UnityEngine;

namespace PelnoNor.Utils
{
    // Should be application root
    public class BaseApp : MonoBehaviour
    {
        private const string RemoteSettingsPrefsName = "adl_rms";

        public LRRemoteSettings remoteSettings { get; private set; }

        public static BaseApp current;

        [Tooltip("The app identifier (package name on android, App ID on iOS, ...).")]
        public MultiStoreString appIdentifier;

        public MultiStoreString remoteSettingsAppId;

        [Header("Configuration")]
        public Int32 frameRate = 60;

        /// <summary>
        /// -1 marks the value as not yet computed.
        /// </summary>
        private float _normalizedUniqueDeviceId = -1f;
        private string _uniqueDeviceId;

        public float normalizedUniqueDeviceId
        {
            get
            {
                // Computed once from the hash of the device id and cached, so it stays the same
                // for the rest of the session.
                if (_normalizedUniqueDeviceId < 0f)
                {
                    int hash = uniqueDeviceId.GetHashCode();
                    ADRandom random = new ADRandom(hash);
                    _normalizedUniqueDeviceId = (float) random.NextDouble();
                }

                return _normalizedUniqueDeviceId;
            }
        }

        public string uniqueDeviceId
        {
            get
            {
                if (_uniqueDeviceId == null)
                {
                    _uniqueDeviceId = SystemInfo.deviceUniqueIdentifier;
                }

                return _uniqueDeviceId;
            }
        }

        #region MonoBehaviour

        protected virtual void Awake()
        {
            current = this;
            Application.targetFrameRate = frameRate;
            Input.simulateMouseWithTouches = true;
            Input.multiTouchEnabled = false;
            useGUILayout = false;

            // AdsManager reads AppStats.current and UnityMainThreadDispatcher.current, so these
            // objects must exist before it handles interstitials.
            new GameObject("AppStats").AddComponent<AppStats>();
            new GameObject("UnityMainThreadDispatcher").AddComponent<UnityMainThreadDispatcher>();

            // With no id for this platform, remoteSettings stays null and Start skips the fetch.
            if (!String.IsNullOrEmpty(remoteSettingsAppId.currentPlatformValue))
            {
                remoteSettings = new LRRemoteSettings(new ES2Prefs(RemoteSettingsPrefsName), remoteSettingsAppId.currentPlatformValue);
            }
        }

        protected virtual void Start()
        {
            if (remoteSettings != null)
            {
                remoteSettings.FetchAndUpdate();
            }
        }

        #endregion
    }
}
