/*
 * Closes the top screen when the dialog background is clicked, unless dismissOnClick is off, which
 * DialogScreen does while an interstitial flow runs.
 */
using PelnoNor.ScreenSystem;
using UnityEngine;
using UnityEngine.EventSystems;

public class DialogBackgroundHandler : MonoBehaviour, IPointerClickHandler
{
    public bool dismissOnClick = true;

    #region IPointerClickHandler implementation

    public void OnPointerClick(PointerEventData eventData)
    {
        if (dismissOnClick)
            ScreenManager.current.NavigateBack();
    }

    #endregion
}
