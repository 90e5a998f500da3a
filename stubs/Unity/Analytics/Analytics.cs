// Stand-in for Unity Analytics (UnityEngine.Analytics): a custom event is printed (`analytics: ...`), not sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Prints each custom event with its data and always returns Ok.
    /// </summary>
    public enum AnalyticsResult
    {
        Ok,
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var line = "analytics: " + customEventName;
            if (eventData != null && eventData.Count > 0)
            {
                line += " " + string.Join(", ", eventData.Select(e => e.Key + "=" + e.Value));
            }
            StandIn.World.Print(line);
            return AnalyticsResult.Ok;
        }
    }
}
