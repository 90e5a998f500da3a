/*
 * Shows an InfoMessage full screen with its title, its description and its first action's label,
 * skipping the back stack. The OK handler, added once on first load, runs the message's first
 * action if there is one, then the optional follow-up callback. It reads whichever Parameter the
 * latest OnAppearing received.
 */
using GarleVia.Libraries.Flow3D;
using PelnoNor;
using PelnoNor.BrareLinServer;
using PelnoNor.ScreenSystem;
using PelnoNor.Utils;
using UnityEngine;
using UnityEngine.UI;

public class ScreenInfoMessageFullscreen : TweenGUIScreen
{
    public sealed class Parameter
    {
        public InfoMessage message;
        public System.Action actionAfter;
    }

    private const string FlagCenterText = "center_text";
    private const string FlagTitleColor = "title_color";

    private Parameter _param;
    public Text textTitle;
    public Text textMessage;
    public Button buttonOK;
    public Text textButtonOK;
    public Color defaultTitleColor = Color.white;

    public override bool ScreenIgnoresBackStack => true;

    protected override void OnFirstLoad()
    {
        buttonOK.onClick.AddListener(() =>
        {
            if (_param.message.actions.Count > 0)
                _param.message.actions[0].actionFunc();

            if (_param.actionAfter != null)
                _param.actionAfter();
        });
    }

    protected override void OnAppearing(object objParam)
    {
        _param = (Parameter)objParam;

        InfoMessage msg = _param.message;
        string titleColor = msg.GetFlag(FlagTitleColor);

        App.current.screenTitle = string.Empty;
        textTitle.text = msg.title;
        // A title_color flag value is parsed as a hex colour; without the flag the default colour
        // is used.
        textTitle.color = titleColor != null ? titleColor.ParseHex() : defaultTitleColor;
        textMessage.text = msg.description;
        textButtonOK.text = msg.actions[0].label;
        // The center_text flag centres the message; otherwise it is left-aligned.
        textMessage.alignment = msg.HasFlag(FlagCenterText) ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft;
    }
}
