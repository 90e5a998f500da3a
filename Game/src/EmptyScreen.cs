/*
 * A tweened screen with no content that only sets the app's title when it is shown.
 */
using PelnoNor.ScreenSystem;
using UnityEngine;

public class EmptyScreen : TweenGUIScreen
{
    #region implemented abstract members of Screen

    protected override void OnAppearing(object objParam)
    {
        App.current.screenTitle = "Screensaver Mode";
    }

    #endregion
}
