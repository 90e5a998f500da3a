/*
 * Formats second counts as text: an English long form built by recursion, and localized time-trial
 * titles.
 */
using I2.Loc;

namespace GarleVia.Libraries.Utils
{
	public static class LocUtils
	{
		/// <summary>
		/// Writes the largest unit first, then recurses on the remainder when complete: 3725 gives
		/// "1 hour 2 minutes 5 seconds", and 120 gives "2 minutes 0 seconds".
		/// </summary>
		public static string FormatSecondsLong(int seconds, bool complete = true)
		{
			if (seconds == 1)
				return "1 second";
			if (seconds < 60)
				return seconds + " seconds";
			if (seconds < 2*60)
				return "1 minute " + (complete ? FormatSecondsLong(seconds % 60) : string.Empty);
			if (seconds < 3600)
				return (seconds / 60) + " minutes " + (complete ? FormatSecondsLong(seconds % 60) : string.Empty);
			if (seconds < 2*3600)
				return "1 hour " + (complete ? FormatSecondsLong(seconds % 3600) : string.Empty);
			return (seconds / 3600) + " hours " + (complete ? FormatSecondsLong(seconds % 3600) : string.Empty);
		}
		
		public static string FormatTimeTrialTitle(int seconds)
		{
			if (seconds < 60)
			    return string.Format(ScriptLocalization.Format.Time_Seconds, seconds);
			if (seconds == 60)
			    return ScriptLocalization.Format.Time_1_Minute;
			// Integer division truncates, so 90 seconds shows a minute count of 1.
			return string.Format(ScriptLocalization.Format.Time_Minutes, seconds / 60);
		}
	}
}
