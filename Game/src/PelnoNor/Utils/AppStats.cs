using UnityEngine;

namespace PelnoNor.Utils
{
	/// <summary>
	/// This singleton component stores persistent information about the app,
	/// currently the total launch count.
	/// 
	/// <remarks>This component must live (and has access to) the preferences file</remarks>
	/// </summary>
	public class AppStats : MonoBehaviour
	{
		private const string PrefKeyLaunchCount = "launch_count";
		private const string PreferencesFileName = "adl_appstats";

		public static AppStats current;

		private ES2Prefs _prefs;

		/// <summary>
		/// Counts one launch per instance created. Keep a single instance so the count is not
		/// raised twice.
		/// </summary>
		private void Awake()
		{
			current = this;
			DontDestroyOnLoad(gameObject);

			// Written to the file immediately, so the count survives a crash.
			prefs.Set(PrefKeyLaunchCount, prefs.Get(PrefKeyLaunchCount, 0) + 1);
		}

		private ES2Prefs prefs
		{
			get { return _prefs ?? (_prefs = new ES2Prefs(PreferencesFileName, ES2Prefs.EncryptionType.None)); }
		}

		/// <summary>
		/// Includes the current launch, so the first run reads 1.
		/// </summary>
		public int launchCount
		{
			get { return prefs.Get(PrefKeyLaunchCount, 0); }
		}
	}
}
