/*
 * Scales the object to 1.2 while pressed and back to 1 on release, over 0.1 seconds. If a tween is
 * still running when the next event arrives, that tween is reversed instead of a new one starting,
 * and each tween clears itself on completion.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScaleButtonAnimation : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private const float duration = 0.1f;

    private AbstractGoTween _tween;

    public void OnPointerDown(PointerEventData e)
    {
        if (_tween != null)
        {
            _tween.reverse();
        }
        else
        {
            _tween = Go.to(transform, duration, new GoTweenConfig()
                .onComplete(t => { _tween = null; })
                .scale(1.2f, false)
            );
        }
    }

    public void OnPointerUp(PointerEventData e)
    {
        if (_tween != null)
        {
            _tween.reverse();
        }
        else
        {
            _tween = Go.to(transform, duration, new GoTweenConfig()
                .onComplete(t => { _tween = null; })
                .scale(1f, false)
            );
        }
    }
}
