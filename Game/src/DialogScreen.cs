/*
 * Base for dialogs. Awake finds the optional loading and background handler components, each
 * appearance hides the loading container, and subclasses get a helper that runs an interstitial
 * before closing the dialog.
 */
using System;
using PelnoNor.ScreenSystem;
using UnityEngine;

/// <summary>
/// A dialog screen (scales up/down).
/// </summary>
public class DialogScreen : TweenGUIScreen
{
    /// <summary>
    /// The <see cref="DialogLoadingContainerHandler"/> component.
    /// </summary>
    protected DialogLoadingContainerHandler loadingContainerHandler;

    /// <summary>
    /// The <see cref="DialogBackgroundHandler"/> component.
    /// </summary>
    protected DialogBackgroundHandler backgroundHandler;

	#region implemented abstract members of Screen

    protected override void Awake()
    {
	    base.Awake();
        // Either component may be absent; OnAppearing checks for null, but
        // DismissAndShowInterstitialIfReady needs both.
        loadingContainerHandler = GetComponent<DialogLoadingContainerHandler>();
        backgroundHandler = GetComponent<DialogBackgroundHandler>();
    }

    protected override void OnAppearing(object objParam)
    {
	    base.OnAppearing(objParam);
        if (loadingContainerHandler != null)
        {
            loadingContainerHandler.ShowLoadingContainer(false);
        }
    }

    #endregion

    /// <summary>
    /// Shows an interstitial ad if one is ready, then dismisses the dialog.
    /// </summary>
    /// <param name="onFinished">Callback to execute when the dialog was dismissed.</param>
    protected void DismissAndShowInterstitialIfReady(Action onFinished = null)
    {
        // The first callback blocks background dismissal and shows the loading container. The
        // second undoes both, navigates back to close this dialog, and only then runs onFinished.
        AdsManager.current.ShowInterstitialIfReady(() =>
        {
            backgroundHandler.dismissOnClick = false;
            loadingContainerHandler.ShowLoadingContainer(true);
        }, () =>
        {
            backgroundHandler.dismissOnClick = true;
            loadingContainerHandler.ShowLoadingContainer(false);
            ScreenManager.current.NavigateBack();
            if (onFinished != null) onFinished();
        });
    }
}
