/*
 * Models the info messages received from the server and picks the one to show. CheckForUpdates
 * asks the server for this app's messages, and the first one in server order that passes
 * CanDisplayMessage gets its action delegates built. That message becomes the single waiting
 * message and NewMessageToDisplay fires. The app then takes it with PopNextMessageToDisplay, which
 * counts the view. Launch counts, per-message view counts and the flags set by actions that
 * prevent future displays are all stored in the prefs given to the constructor.
 */
using System;
using System.Collections.Generic;
using PelnoNor.Utils;
using UnityEngine;

namespace PelnoNor.BrareLinServer
{
    [Serializable]
    public class InfoMessageList
    {
        public List<InfoMessage> messages;
    }

    [Serializable]
    public class InfoMessage
    {
        [Serializable]
        public class ActionItem
        {
            /// <summary>
            /// Not part of the server data; MakeActionFunctions fills it in to open the target and,
            /// when requested, record that the message must not show again.
            /// </summary>
            public Action actionFunc;
            public string label;
            public string target_type;
            public string target;
            public bool prevents_future_displays;
        }

        [Serializable]
        public class LocalizationItem
        {
            public string lang;
            public string str;
        }

        public object id;
        public string app_id;
        public string use_resource_id;
        public string title;
        public string description;
        public List<ActionItem> actions;
        public string flags;
        public string display_mode;
        public int display_seconds_interval;
        public int display_count_interval;
        public string display_daytime_start;
        public string display_daytime_end;
        public int first_display_after_seconds;
        public int first_display_after_launches;
        public int max_view_count;
        public string date_start;
        public string date_end;
        public bool debug_only;

        public bool HasFlag(string flag)
        {
            return GetFlag(flag) != null;
        }

        /// <summary>
        /// Flags are a semicolon-separated list of key=value pairs or bare keys, e.g. for "mute;
        /// color=red", GetFlag("color") returns "red", GetFlag("mute") returns "true" and any other
        /// key returns null.
        /// </summary>
        public string GetFlag(string flag)
        {
            if (flags == null || flag == null)
            {
                return null;
            }

            foreach (string flagPair in flags.Split(';'))
            {
                // Trimming allows spaces after the semicolons.
                string[] key_value = flagPair.Trim().Split('=');

                if (key_value[0] == flag)
                {
                    return key_value.Length > 1 ? key_value[1] : "true";
                }
            }

            return null;
        }
    }

    public class LRInfoMessageManager
    {
        private const string URL_AllMessagesByAppId = "messages/app/{0}";

        private const string PrefKeyLaunchCount = "launch_count";
        private const string PrefKeyViewCountPrefix = "vc_";
        private const string PrefKeyPreventFutureDisplays = "pfd_";

        public event Action NewMessageToDisplay;

        private readonly string AppId;
        private readonly ES2Prefs _prefs;

        private InfoMessage _waitingMessage;

        public LRInfoMessageManager(ES2Prefs prefs, string appId)
        {
            _prefs = prefs;
            AppId = appId;
        }

        /// <summary>
        /// The app has to call this on each launch, since CanDisplayMessage compares the stored
        /// count with first_display_after_launches.
        /// </summary>
        public void IncrementLaunchCount()
        {
            int launchCount = _prefs.Get<int>(PrefKeyLaunchCount);
            _prefs.Set<int>(PrefKeyLaunchCount, launchCount + 1);
        }

        // This is a very generic method for checking info messages. App can detect when messages are ready using a NewMessageToDisplay event
        public void CheckForUpdates(string languageCode, bool includeDebug = false)
        {
            if (includeDebug)
            {
                Debug.LogWarning("[LRInfoMessageManager] Checking updates including debug!");
            }

            // Without an app id no request is made and no event fires.
            if (AppId != null)
            {
                var url = string.Format(URL_AllMessagesByAppId, AppId);
                var fields = new Dictionary<string,object>{{"version", 2}, {"lang", languageCode}};

                if(includeDebug)
                {
                    fields.Add("debug", "1");
                }

                // Messages are only handled inside this response callback, so NewMessageToDisplay
                // is raised from there.
                LRServerApi.MakeRequest<InfoMessageList>(url, fields, messageList => PushFirstValidMessage(messageList.messages));
            }
        }

        private bool CanDisplayMessage(InfoMessage message)
        {
            // Set under the message id by an action with prevents_future_displays, and from then
            // on it blocks the message for good.
            bool preventsFutureDisplays = _prefs.Get(PrefKeyPreventFutureDisplays + message.id, false);

            if (preventsFutureDisplays)
            {
                return false;
            }

            int launchCount = _prefs.Get<int>(PrefKeyLaunchCount);
            int viewCount = _prefs.Get<int>(PrefKeyViewCountPrefix + message.id);

            // For example, a message with first_display_after_launches 3 and max_view_count 2
            // shows from the third counted launch until it has been popped twice, and a
            // max_view_count of 0 never shows.
            return launchCount >= message.first_display_after_launches && viewCount < message.max_view_count;
        }

        private void PushFirstValidMessage(IEnumerable<InfoMessage> messages)
        {
            foreach (InfoMessage message in messages)
            {
                if (CanDisplayMessage(message))
                {
                    MakeActionFunctions(message);
                    // A later check replaces a message still waiting here, even if it was never
                    // viewed.
                    _waitingMessage = message;

                    if(NewMessageToDisplay != null)
                    {
                        NewMessageToDisplay();
                    }

                    break;
                }
            }
        }

        private void MakeActionFunctions(InfoMessage message)
        {
            foreach (InfoMessage.ActionItem action in message.actions)
            {
                // Each delegate keeps its own item, and the outer message for the prefs key.
                InfoMessage.ActionItem localAction = action;

                localAction.actionFunc = delegate
                {
                    // Other target types open nothing but still apply prevents_future_displays.
                    switch (localAction.target_type)
                    {
                        case "download":
                            Application.OpenURL(PlatformUtils.GetAppStoreURL(localAction.target));
                            break;
                        case "open_url":
                            Application.OpenURL(localAction.target);
                            break;
                    }

                    if (localAction.prevents_future_displays)
                    {
                        _prefs.Set(PrefKeyPreventFutureDisplays + message.id, true);
                    }
                };
            }
        }

        public InfoMessage PopNextMessageToDisplay()
        {
            if (_waitingMessage == null)
            {
                return null;
            }
            else
            {
                // The view is counted when the app takes the message, not when it arrives, so a
                // message that is never popped uses up no views.
                string viewCountKey = PrefKeyViewCountPrefix + _waitingMessage.id;
                int viewCount = _prefs.Get<int>(viewCountKey);
                _prefs.Set<int>(viewCountKey, viewCount + 1);

                InfoMessage message = _waitingMessage;
                // Cleared so that a second call returns null until a later check finds a message.
                _waitingMessage = null;

                return message;
            }
        }
    }
}
