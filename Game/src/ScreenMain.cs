/*
 * Main menu screen that hides the top bar while shown and routes its buttons, through
 * App.TryDisplayInfoMessage, to the pack list or the daily puzzle pack.
 */
using PelnoNor.ScreenSystem;
using UnityEngine;


/// <summary>
/// Management of the "main menu" screen.
/// </summary>
public class ScreenMain : TweenGUIScreen 
{
    protected override void OnAppearing(object objParam)
    {
        App.current.showTopBar = false;
    }


    protected override void OnAppeared()
    {
        App.current.standaloneInputModule.enabled = true;
    }


    protected override void OnDisappearing()
    {
        App.current.showTopBar = true;
    }


    public void ButtonPlay_Click()
    {
        App.current.TryDisplayInfoMessage(() => ScreenManager.current.GoToScreen<ScreenPackList>());
    }


    public void OpenDailyPuzzlePack()
    {
        // Passing -1 makes the level browser scroll to the last opened level of the daily pack.
        App.current.TryDisplayInfoMessage(() => ScreenManager.current.GoToScreen<ScreenLevelBrowser>(new ScreenLevelBrowser.Parameter(DailyPuzzlesManager.current.skuDailyPuzzlePack, -1)));
    }
}
