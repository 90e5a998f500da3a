using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Intercepts and ignores click events.
/// </summary>
public class InterceptClickEvents : MonoBehaviour, IPointerClickHandler, IPointerDownHandler,
    IPointerUpHandler
{
    /// <inheritdoc cref="IPointerClickHandler"/>
    public void OnPointerClick(PointerEventData eventData)
    {
    }

    /// <inheritdoc cref="IPointerDownHandler"/>
    public void OnPointerDown(PointerEventData eventData)
    {
    }

    /// <inheritdoc cref="IPointerUpHandler"/>
    public void OnPointerUp(PointerEventData eventData)
    {
    }
}
