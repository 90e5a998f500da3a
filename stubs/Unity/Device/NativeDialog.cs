// Stand-in only (no Unity counterpart): the native dialog (MNPopup) open on the simulated phone, for the Player and tests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIn
{
    public static class NativeDialog
    {
        // Open dialogs, the last one on top (the one shown and clicked).
        private static readonly List<MNPopup> Shown = new List<MNPopup>();

        static NativeDialog()
        {
            World.Resetting += () => Shown.Clear();
        }

        private static MNPopup Top
        {
            get { return Shown.Count > 0 ? Shown[Shown.Count - 1] : null; }
        }

        /// <summary>The open dialog's title ("" when it has none); null when no dialog is open.</summary>
        public static string Title
        {
            get { return Top == null ? null : Top.Title ?? ""; }
        }

        /// <summary>The open dialog's message; null when no dialog is open.</summary>
        public static string Message
        {
            get { return Top == null ? null : Top.Message ?? ""; }
        }

        /// <summary>The open dialog's action labels, in order; empty when none is open.</summary>
        public static IList<string> Labels
        {
            get { return Top == null ? new List<string>() : Top.Actions.Select(a => a.Key).ToList(); }
        }

        /// <summary>Closes the open dialog and runs the action with that label (exact, else ignoring case);
        /// false (and the dialog stays open) when it has no such label.</summary>
        public static bool Choose(string label)
        {
            var top = Top;
            if (top == null) return false;
            var index = top.Actions.FindIndex(a => a.Key == label);
            if (index < 0) index = top.Actions.FindIndex(a => string.Equals(a.Key, label, StringComparison.OrdinalIgnoreCase));
            if (index < 0) return false;
            Shown.Remove(top);
            var action = top.Actions[index].Value;
            if (action != null) action();
            return true;
        }

        /// <summary>The back key on the open dialog: chooses its last action (its cancel button); false when none is open.</summary>
        public static bool Cancel() => Top != null && Choose(Labels.LastOrDefault());

        internal static void Open(MNPopup popup)
        {
            Shown.Add(popup);
        }
    }
}
