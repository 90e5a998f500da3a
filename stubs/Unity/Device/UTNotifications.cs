// Stand-in for the UTNotifications plugin's Manager: scheduled local notifications printed.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
    /// <summary>
    /// Shares one Manager that a world reset clears; Initialize always succeeds, and scheduling
    /// only prints the notification.
    /// </summary>
    public class Manager
    {
        private static Manager _instance;

        static Manager()
        {
            StandIn.World.Resetting += () => _instance = null;
        }

        public static Manager Instance
        {
            get { return _instance ?? (_instance = new Manager()); }
        }

        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            return true;
        }

        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id,
            IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            var line = "notification: " + id + " at " + triggerDateTime.ToString("yyyy-MM-dd HH:mm") + ": " + title + " - " + text;
            StandIn.World.Print(line);
        }
    }
}
