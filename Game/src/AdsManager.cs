/*
 * Chooses an ad layout for the device and drives banner, interstitial and rewarded-video ads, with
 * AdMob set as the SDK in Start and Chartboost branches kept alongside. Start picks an AdProfile:
 * a named test profile, forced interstitials on screens too square for banners, or a weighted pick
 * seeded by the device id. It then sets up the banner and Unity Ads video. The profile's placement
 * flags decide which ads appear, and banner height is converted from dp to pixels to shrink the
 * game cameras' pixel rects. Interstitials are gated by purchase state, a per-session cap, a
 * minimum interval and puzzles solved, and their dismiss callback runs once, from the SDK event or
 * a fallback timer.
 */
using PelnoNor.Ads;
using PelnoNor.Utils;
using ChartboostSDK;
using GoogleMobileAds.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;

public class AdsManager : MonoBehaviour
{
	#region Inner types

	/// <summary>
	/// Used to reference AdMob ids for various platforms. Used in the inspector.
	/// Normal Serializable <see cref="Dictionary"/> is not supported by Unity so we need to wrap it.
	/// </summary>
	[Serializable]
	public sealed class AdmobIDsEntry
	{
		public string android;
		public string iOS;
		
		/// <summary>
		/// Returns the android entry; the iOS value is stored but not read here.
		/// </summary>
		public string currentPlatformId
		{
			get
			{
				return android;
			}
		}
    }

	/// <summary>
	/// Each value is its own bit, so one profile can combine placements, e.g. BannerBottom |
	/// Interstitials = 2 + 4 = 6.
	/// </summary>
	[Flags]
	public enum AdPlacement
	{
		BannerTop = 1 << 0,
		BannerBottom = 1 << 1,
		Interstitials = 1 << 2,
	}

	public enum AdsSdk
	{
		Admob = 0,
		Chartboost = 1,
		MicrosoftNative = 2,
	}

	/// <summary>
	/// One ad layout: Weight is its share in the device-seeded pick in
	/// SetUserSpecificConfiguration, and AdPlacement holds the flags tested by the Use* properties.
	/// </summary>
	private sealed class AdProfile
	{
		public readonly string Name;
		public readonly float Weight;

		public readonly AdPlacement AdPlacement;

		public AdProfile(float weight, string name, AdPlacement adPlacement)
		{
			this.Weight = weight;
			this.Name = name;
			this.AdPlacement = adPlacement;
		}

		public bool UseInterstitials
		{
			get
			{
				return (AdPlacement & AdPlacement.Interstitials) == AdPlacement.Interstitials;
			}
		}

		public bool UseBannerBottom
		{
			get
			{
				return (AdPlacement & AdPlacement.BannerBottom) == AdPlacement.BannerBottom;
			}
		}

		public bool UseBannerTop
		{
			get
			{
				return (AdPlacement & AdPlacement.BannerTop) == AdPlacement.BannerTop;
			}
		}

		/// <summary>
		/// A profile with both banner flags counts once here; InitializeAdBanner and
		/// SetAdPlaceholderHeight then favour the top position.
		/// </summary>
		public bool UseBanners
		{
			get
			{
				return UseBannerBottom || UseBannerTop;
			}
		}
	}

	#endregion

	#region Constants


	private const string AdProfileAnalyticsEventName = "Advertisement_3";

	/// <summary>
	/// Seconds after showing an interstitial before the dismiss callback is forced, in case no
	/// dismiss event has arrived.
	/// </summary>
	public const float EnsureInterstitialDismissedDelay = 3;

	#endregion

	#region Unity Members

	public static AdsManager current;

	public float unityAdsInitializationTryInterval = 5f;
	/// <summary>
	/// Compared against _interstitialsCount, which only grows when an interstitial is actually
	/// displayed.
	/// </summary>
	public int maxInterstitialsPerSession = 100;

	/// <summary>
	/// In density-independent units; SetAdPlaceholderHeight converts it to pixels with Screen.dpi /
	/// 160.
	/// </summary>
	public int extraBannerMargin = 0;
	public bool useTestVideoAds;
	public bool useTestAdProfile = false;

	public string testAdProfileName;

	/// <summary>
	/// Every camera here gets the same pixelRect, sized to keep the banner strip free.
	/// </summary>
	public Camera[] gameCameras;

	#region Admob

	[Header("AdMob")]
	public string[] admobTestDeviceIds;

	private static readonly AdmobIDsEntry AdmobBannerTopIDs = new AdmobIDsEntry()
	{
		android = "YOUR_ADMOB_ANDROID_BANNER_TOP_ID",
		iOS = "YOUR_ADMOB_IOS_BANNER_TOP_ID",
	};

	private static readonly AdmobIDsEntry AdmobBannerBottomIDs = new AdmobIDsEntry()
	{
		android = "YOUR_ADMOB_ANDROID_BANNER_BOTTOM_ID",
		iOS = "YOUR_ADMOB_IOS_BANNER_BOTTOM_ID",
	};

	private static readonly AdmobIDsEntry AdmobInterstitialIDs = new AdmobIDsEntry()
	{
		android = "YOUR_ADMOB_ANDROID_INTERSTITIAL_ID",
		iOS = "YOUR_ADMOB_IOS_INTERSTITIAL_ID"
	};

	private AdmobAdsHelper _admobAdsHelper;
	
	#endregion

	#region Unity Ads

	[Header("Unity Ads")]
	public string unityAdsIosAppId;
	public string unityAdsAndroidAppId;

	#endregion

	#region Configuration

	[Header("Configuration")]
	public int minPuzzlesSolvedBeforeInterstitials;
	public int firstAppLaunchExtraInterstitialDelay;
	/// <summary>
	/// Minimum seconds between interstitials, indexed by how many were shown this session, with the
	/// last entry reused after that; it needs at least one entry or the computed index becomes -1.
	/// </summary>
	public int[] interstitialDisplayTimes;
	/// <summary>
	/// Compared with the long side divided by the short side of the screen.
	/// </summary>
	public float allowBannersAboveScreenSizeRatio;

	#endregion

	/// <summary>
	/// Time.time of the last shown interstitial; it starts at 0, so the first interstitial also
	/// waits its delay measured from app start.
	/// </summary>
	public float LastInterstitialTime
	{
		get;
		private set;
	}

	#endregion

	#region Properties

	private static NativeEvents nativeEvents
	{
		get
		{
			return NativeUtils.nativeEvents;
		}
	}

	private bool hasReachedInterstitialLimit
	{
		get
		{
			return _interstitialsCount >= maxInterstitialsPerSession;
		}
	}

	private bool canFitBannersOnScreen
	{
		get
		{
			float width = Screen.width;
			float height = Screen.height;
			// E.g. 1920x1080 gives 1.78 and passes a threshold of 1.5, while 1024x768 gives 1.33
			// and leads to the interstitials-only profile.
			float ratio = Math.Max(width, height) / Math.Min(width, height);
			return ratio >= allowBannersAboveScreenSizeRatio;
		}
	}

	#endregion

	#region Unity lifecycle

	void Awake()
	{
		current = this;

		//
		// Correcting the DPI returned by Unity
		//
		_screenDpi = Screen.dpi;
		// Keeps the larger of Unity's dpi and the Android display density, so a low or zero
		// Screen.dpi is replaced.
		int realDpiDensity = NativeUtils.androidUtils.CallStatic<int>("getDisplayMetricsDensityDpi");
		_screenDpi = Mathf.Max(_screenDpi, realDpiDensity);
	}

	void Start()
	{
		// The SDK is fixed before the profile is chosen; InitializeAdBanner below reads both the
		// profile and the AdMob helper, so this order matters.
		_adsSdk = AdsSdk.Admob;
		SetUserSpecificConfiguration();

		switch (_adsSdk)
		{
			case AdsSdk.Admob:
				_admobAdsHelper = new AdmobAdsHelper();
				// Both SDK dismiss paths go through CallInterstitialDismissCallback, which clears
				// the callback, so only the first of the event and the fallback timer runs it.
				_admobAdsHelper.DismissedInterstitial += (object s, EventArgs e) => CallInterstitialDismissCallback();

				foreach (var id in admobTestDeviceIds)
				{
					_admobAdsHelper.AddTestDevice(id);
				}
				break;
			case AdsSdk.Chartboost:
				Chartboost.didDismissInterstitial += location => CallInterstitialDismissCallback();
				break;
			default:
				break;
		}

		InitializeAdBanner();
		InitializeVideoAds();

		if (nativeEvents != null)
        {
			// If the native bridge is not ready yet, subscribe and wait for it; otherwise handle
			// it immediately.
			if (nativeEvents.unityBridge == null)
			{
				nativeEvents.UnityBridgeSet += NativeEvents_OnUnityBridgeSet;
			}
			else
			{
				NativeEvents_OnUnityBridgeSet();
			}
        }

		if (PurchaseManager.current != null)
		{
			// Re-runs banner setup whenever ad display changes, e.g. after a no-ads purchase, when
			// the banner is destroyed and the cameras get the full screen.
			PurchaseManager.current.DisplayAdsChanged += InitializeAdBanner;
		}
	}

	#endregion

	#region Fields

	private AdsSdk _adsSdk;
	private float _lastAdInitializationTime;
	
	private int _interstitialsCount;

	private float _screenDpi;
	private AdProfile _adProfile;

	/// <summary>
	/// Candidates for the weighted pick; weights are relative and need not sum to 100.
	/// </summary>
	private readonly List<AdProfile> AdProfiles = new List<AdProfile>()
	{
		new AdProfile(100, "BannerBottom", AdPlacement.BannerBottom),
	};

	/// <summary>
	/// Pending callback for the interstitial currently on screen, set when one is shown and cleared
	/// on its first invocation.
	/// </summary>
	private Action _interstitialDismissCallback;

	#endregion

	private IEnumerator EnsureInterstitialDismissed()
	{
		yield return new WaitForSeconds(EnsureInterstitialDismissedDelay);

		CallInterstitialDismissCallback();
	}

	public void LoadInterstitial()
	{
		if (PurchaseManager.current.noAds)
		{
			return;
		}

		// Preloads only when the profile wants interstitials and the cap isn't reached; Chartboost
		// caches under the same LevelComplete location that DoShowInterstitialIfReady checks.
		var useInterstitials = _adProfile.UseInterstitials;
		if (!hasReachedInterstitialLimit && useInterstitials)
		{
			switch (_adsSdk)
			{
				case AdsSdk.Admob:
					_admobAdsHelper.LoadInterstitial(AdmobInterstitialIDs.currentPlatformId);
					break;
				case AdsSdk.Chartboost:
					Chartboost.cacheInterstitial(CBLocation.LevelComplete);
					break;
				default:
					break;
			}
		}
	}

	private void CallInterstitialDismissCallback()
	{
		if (_interstitialDismissCallback != null)
		{
			// Copied to a local before the field is cleared so the queued lambda still has it; the
			// callback runs later through the main-thread dispatcher, not inline.
			var dismissCallback = _interstitialDismissCallback;
			UnityMainThreadDispatcher.current.Enqueue(() =>
				dismissCallback.Invoke()
			);
			_interstitialDismissCallback = null;
		}
	}

	public void ShowInterstitialIfReady(Action willDisplayInterstitial, Action onFinished)
	{
		// onFinished runs at once when nothing is shown; otherwise it runs when the interstitial
		// is dismissed or the fallback timer fires.
		var displayedInterstitial = DoShowInterstitialIfReady(willDisplayInterstitial, onFinished);

		// There is no interstitial shown. Call 'onFinish' immediately.
		if (!displayedInterstitial)
		{
			onFinished();
			_interstitialDismissCallback = null;
		}
	}

	private bool DoShowInterstitialIfReady(Action willDisplayInterstitial, Action onDismiss)
	{
		// E.g. with interstitialDisplayTimes {60, 90, 120}: count 0 gives 60, count 1 gives 90,
		// count 5 gives index min(5, 2) = 2, so 120.
		var delay = interstitialDisplayTimes[Math.Min(_interstitialsCount, (interstitialDisplayTimes.Length - 1))];

		//
		// Display first-ever interstitial after additional delay
		//

		if (_interstitialsCount == 0 && DataManager.current.appLaunchCount.Value == 0)
		{
			delay += firstAppLaunchExtraInterstitialDelay;
		}

		// Gates in order: no-ads purchase, profile without interstitials, session cap, time since
		// the last one, puzzles solved this session; any failure means nothing is shown.
		if (PurchaseManager.current.noAds)
		{
			return false;
		}

		if (!_adProfile.UseInterstitials)
		{
			return false;
		}

		if (hasReachedInterstitialLimit)
		{
			return false;
		}

		if (Time.time - LastInterstitialTime < delay)
		{
			return false;
		}

		if (DataManager.current.puzzlesSolvedThisSession < minPuzzlesSolvedBeforeInterstitials)
		{
			return false;
		}

		var displayedInterstitial = false;

		switch (_adsSdk)
		{
			case AdsSdk.Admob:
				if (_admobAdsHelper.CanDisplayInterstitial())
				{
					if (willDisplayInterstitial != null)
					{
						willDisplayInterstitial();
					}
					// Callback and timer are set up before ShowInterstitial, so a dismissal
					// reported at any point afterwards finds them.
					_interstitialDismissCallback = onDismiss;
					StartCoroutine(EnsureInterstitialDismissed());

					_admobAdsHelper.ShowInterstitial();
					displayedInterstitial = true;
				}
				else
				{
					// Not loaded yet: start a load so a later call can show it; this call still
					// reports false.
					LoadInterstitial();
				}
				break;
			case AdsSdk.Chartboost:
				if (Chartboost.hasInterstitial(CBLocation.LevelComplete))
				{
					if (willDisplayInterstitial != null)
					{
						willDisplayInterstitial();
					}
					_interstitialDismissCallback = onDismiss;
					StartCoroutine(EnsureInterstitialDismissed());

					Chartboost.showInterstitial(CBLocation.LevelComplete);
					displayedInterstitial = true;
				}
				break;
			default:
				break;
		}

		// Timestamp and count change only when an ad was shown, so a failed attempt doesn't
		// restart the interval.
		if (displayedInterstitial)
		{
			LastInterstitialTime = Time.time;
			_interstitialsCount++;

			return true;
		}

		return false;
	}

	private void NativeEvents_OnUnityBridgeSet()
    {
    }

	private void InitializeNativeAdBanner()
	{
		if (nativeEvents == null || nativeEvents.unityBridge == null)
		{
			return;
		}

		if (!PurchaseManager.current.noAds) //setup banner
		{
			// The banner height comes back asynchronously from the native bridge and is applied to
			// the cameras when it arrives.
			nativeEvents.unityBridge.RequestAdBannerHeight(height =>
			{
				SetAdPlaceholderHeight(height);
			});
		}
		else
		{
			//no banner
			SetAdPlaceholderHeight(0);
			nativeEvents.unityBridge.RemoveBannerAds();
		}
	}

	private void InitializeNativeVideoAds()
	{
		if (nativeEvents == null || nativeEvents.unityBridge == null)
		{
			return;
		}

		// The bridge is handed an action that grants a free hint through PurchaseManager.
		nativeEvents.unityBridge.InitializeVideoAds(() => PurchaseManager.current.AddFreeHint());
	}

	private void InitializeAdBanner()
	{
		// No banner while Chartboost is active or when the corrected DPI is 10 or less.
		if (_adsSdk == AdsSdk.Chartboost || _screenDpi <= 10)
		{
			return;
		}

		if (PurchaseManager.current == null)
		{
			Debug.LogWarning("PM.current == null");
			return;
		}

		var noAds = PurchaseManager.current.noAds;
		// An existing banner is kept while ads are allowed; in every other case it is destroyed
		// before deciding whether to show a new one.
		if (!noAds && _admobAdsHelper.IsBannerDisplayed)
		{
			return;
		}
		_admobAdsHelper.DestroyBanner();

		if (noAds || !_adProfile.UseBanners)
		{
			SetAdPlaceholderHeight(0);
			return;
		}

		int width;

		AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject displayMetrics = new AndroidJavaObject("android.util.DisplayMetrics");
		AndroidJavaObject currActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject windowManager = currActivity.Call<AndroidJavaObject>("getWindowManager");
		AndroidJavaObject display = windowManager.Call<AndroidJavaObject>("getDefaultDisplay");
		display.Call("getMetrics", displayMetrics);

		int densityDpi = displayMetrics.Get<int>("densityDpi");
		// Converts pixels to dp, e.g. 1440 px at densityDpi 560 gives 1440 / 3.5 = 411 dp,
		// narrower than Leaderboard's 728, so the standard Banner is used.
		width = (int)((float)Screen.width / (((float)densityDpi) / 160));

		var adSize = (width >= AdSize.Leaderboard.Width) ? AdSize.Leaderboard : AdSize.Banner;
		// Converts the chosen height from dp to pixels, e.g. Banner's 50 dp at a corrected DPI of
		// 560 gives ceil(175) = 175.
		SetAdPlaceholderHeight(Mathf.CeilToInt(adSize.Height * _screenDpi / 160f));

		var useBannerTop = _adProfile.UseBannerTop;
		// A profile with both banner flags uses the top IDs and position.
		var adsIds = useBannerTop
			? AdmobBannerTopIDs
			: AdmobBannerBottomIDs;
		_admobAdsHelper.ShowBanner(adsIds.currentPlatformId, adSize, useBannerTop ? AdPosition.Top : AdPosition.Bottom);
	}

	private void InitializeVideoAds()
	{
		// Throttles retries, e.g. an attempt at t = 12 s blocks calls until t = 17 s with the
		// default 5 s interval.
		if (_lastAdInitializationTime > 0 && Time.time - _lastAdInitializationTime < unityAdsInitializationTryInterval)
		{
			return;
		}

		if (Advertisement.isSupported)
		{
			Advertisement.Initialize(unityAdsAndroidAppId, useTestVideoAds);
			_lastAdInitializationTime = Time.time;
		}
	}

	private void SetAdPlaceholderHeight(float height)
	{
		// The margin is added only when a banner exists, so a height of 0 leaves the cameras on
		// the full screen.
		if (height > 0)
		{
			height += extraBannerMargin * (Screen.dpi / 160f);
		}

		Rect rect;

		// Unity pixel rects start at the bottom-left: for a top banner y stays 0 and the height
		// shrinks at the top, while for a bottom banner the rect starts height pixels up.
		if (_adProfile.UseBannerTop)
		{
			rect = new Rect(0, 0, Screen.width, Screen.height - height);
		}
		else if (_adProfile.UseBannerBottom)
		{
			rect = new Rect(0, height, Screen.width, Screen.height - height);
		}
		else
		{
			rect = new Rect(0, 0, Screen.width, Screen.height);
		}
		
		foreach (var gameCamera in gameCameras)
		{
			gameCamera.pixelRect = rect;
		}
	}

	private void SetUserSpecificConfiguration()
	{
		if (useTestAdProfile)
		{
			// A test profile name that isn't in AdProfiles throws, stopping Start before any ads
			// are set up.
			_adProfile = AdProfiles.FirstOrDefault(p => p.Name == testAdProfileName);
			if (_adProfile == null)
			{
				throw new Exception("Can't find test ad profile with name \"" + testAdProfileName + "\"");
			}
			Debug.Log("Using test ad profile: " + _adProfile.Name);
		}
		else if (!canFitBannersOnScreen)
		{
			// Built on the fly and not in AdProfiles; its weight of 0 is never used.
			_adProfile = new AdProfile(0, "InterstitialsForced", AdPlacement.Interstitials);
		}
		else
		{
			var sum = AdProfiles.Sum(p => p.Weight);
			// Walks the cumulative weights to find the first total at or above rnd, e.g. weights
			// 30 and 70 with rnd = 0.5 × 100 = 50 skip 30 and pick the second at 100.
			var rnd = App.current.normalizedUniqueDeviceId * sum;

			float currentSum = 0;
			foreach (var profile in AdProfiles)
			{
				currentSum += profile.Weight;
				if (rnd <= currentSum)
				{
					_adProfile = profile;

					var parameters = new Dictionary<string, object>() { { "AdProfile", _adProfile.Name } };
					// The analytics event is sent only for this weighted pick, not for the test or
					// forced profiles.
					Analytics.CustomEvent(AdProfileAnalyticsEventName, parameters);
					return;
				}
			}

			// Reached only if rnd exceeds the weight sum; the last profile is used instead.
			Debug.LogError("Unexpected random value: " + rnd + " (max is " + sum + ")");
			_adProfile = AdProfiles.Last();
		}
	}

    public bool ShowVideoAd(Action<ShowResult> callback)
	{
        // Set before any check, so it is recorded even when no video ends up shown.
        DataManager.current.clickedFreeHint.Value = true;

		// Returns false while uninitialized (after a throttled retry) or not ready, and true only
		// once Show has been called; the result then arrives through the callback.
		if (!Advertisement.isInitialized)
		{
			InitializeVideoAds();
			return false;
		}

		if (Advertisement.IsReady())
		{
			var options = new ShowOptions();
			options.resultCallback = callback;
			Advertisement.Show(null, options);
		}
		else
		{
			return false;
		}
		return true;
	}
}
