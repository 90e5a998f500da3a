/*
 * Switches a dialog's loading container on or off. DialogScreen hides it every time the dialog
 * appears and shows it while an interstitial flow has the dialog locked.
 */
using UnityEngine;

/// <summary>
/// Hides and shows containers (e.g. while loading ads).
/// </summary>
public class DialogLoadingContainerHandler : MonoBehaviour
{
    /// <summary>
    /// The main content of the dialog.
    /// </summary>
    public RectTransform contentContainer;

    /// <summary>
    /// The container that will be shown while loading.
    /// </summary>
    public RectTransform loadingContainer;

    public void ShowLoadingContainer(bool show)
    {
        loadingContainer.gameObject.SetActive(show);
    }
}
