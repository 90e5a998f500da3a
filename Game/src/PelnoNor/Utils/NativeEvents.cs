using System;
using UnityEngine;

namespace PelnoNor.Utils
{
    /// <summary>
    /// What a native wrapper app offers the game.
    /// </summary>
    public interface INativeUnityBridge
    {
        void RequestAdBannerHeight(Action<float> callback);
        void RemoveBannerAds();
        void InitializeVideoAds(Action onRewarded);
    }

    /// <summary>
    /// Receives the bridge that a native wrapper app hands in. An Android build has no wrapper, so
    /// no scene holds this.
    /// </summary>
    public class NativeEvents : MonoBehaviour
    {
        public event Action UnityBridgeSet;

        private INativeUnityBridge _unityBridge;

        public INativeUnityBridge unityBridge
        {
            get { return _unityBridge; }
            set
            {
                _unityBridge = value;
                if (UnityBridgeSet != null)
                {
                    UnityBridgeSet();
                }
            }
        }
    }
}
