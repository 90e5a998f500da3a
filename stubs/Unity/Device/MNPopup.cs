// Stand-in for Stan's Assets Mobile Native Popups' MNPopup: the native dialog, printed on Show and kept open (StandIn.NativeDialog) until an action is chosen.
using System;
using System.Collections.Generic;

public class MNPopup
{
    internal readonly string Title;
    internal readonly string Message;
    internal readonly List<KeyValuePair<string, Action>> Actions = new List<KeyValuePair<string, Action>>();

    public MNPopup(string title, string message)
    {
        Title = title;
        Message = message;
    }

    public void AddAction(string title, Action callback)
    {
        Actions.Add(new KeyValuePair<string, Action>(title, callback));
    }

    public void Show()
    {
        var line = "dialog: ";
        if (!string.IsNullOrEmpty(Title)) line += Title + ": ";
        line += Message;
        foreach (var action in Actions)
        {
            line += " [" + action.Key + "]";
        }
        StandIn.World.Print(line.Replace("\n", " "));
        StandIn.NativeDialog.Open(this);
    }
}
