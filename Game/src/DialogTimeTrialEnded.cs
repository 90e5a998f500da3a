/*
 * Dialog shown when a time trial ends. OnAppearing casts its argument to Parameter and shows a
 * new-record or time-elapsed title with a localized message built from the solved count and the
 * formatted time. Its buttons restart the trial or close the dialog through the interstitial
 * helper.
 */
using GarleVia.Libraries.Utils;
using PelnoNor.ScreenSystem;
using I2.Loc;
using UnityEngine.UI;

/// <summary>
/// A screen that is shown when a Time Trial has been ended.
/// </summary>
public class DialogTimeTrialEnded : DialogScreen
{
    /// <summary>
    /// Class holding a parameter.
    /// </summary>
    public sealed class Parameter
    {
        public int Time;
        public int Solved;
        public bool IsScoreBetter;

        public Parameter(int time, int solved, bool isScoreBetter)
        {
            Time = time;
            Solved = solved;
            IsScoreBetter = isScoreBetter;
        }
    }

    /// <summary>
    /// The headline 'text' component.
    /// </summary>
    public Text textTitle;

    /// <summary>
    /// The message 'text' component.
    /// </summary>
    public Text textMessage;

    #region implemented abstract members of DialogScreen

    protected override void OnAppearing(object objParam)
    {
        var obj = (Parameter)objParam;
        textTitle.text = obj.IsScoreBetter ? ScriptLocalization.Script.New_Record : ScriptLocalization.Script.Time_Elapsed;
        // The format string gets the solved count as its first argument and the formatted time as
        // its second.
        textMessage.text = string.Format(ScriptLocalization.Format.Time_Trial_Result,
            obj.Solved,
            LocUtils.FormatTimeTrialTitle(obj.Time));
    }

    #endregion

    #region UnityEngine.UI callbacks (Player)

    /// <summary>
    /// Restarts the timetrial immediately.
    /// </summary>
    public void RestartTimeTrial()
    {
        ScreenManager.current.NavigateBack();
        GameController.current.RestartTimeTrial();
    }

    /// <summary>
    /// Dismisses the dialog.
    /// </summary>
    public void Dismiss()
    {
        // The helper already navigates back once, so this extra NavigateBack also leaves the
        // screen below the dialog.
        DismissAndShowInterstitialIfReady(onFinished: () => ScreenManager.current.NavigateBack());
    }

    #endregion
}
