/*
 * Replaces the fades with a horizontal slide: with a sizeDelta width of 800, appearing moves the
 * anchored position from (800, 0) to (0, 0), and disappearing moves it from wherever it is to
 * (−800, 0), each over 0.5 seconds with cubic ease-out.
 */
using UnityEngine;
using DG.Tweening;

namespace PelnoNor.ScreenSystem
{
    public class TweenSlideGUIScreen : TweenGUIScreen
    {
        private Vector2 _basePosition;

        protected override Tween TweenAppear
        {
            get
            {
                RectTransform rectTransform = transform as RectTransform;
                // Set before the tween, which reads its start position when it starts.
                rectTransform.anchoredPosition = _basePosition;
                return rectTransform.DOAnchorPos(Vector2.zero, 0.5f)
                    .SetEase(Ease.OutCubic)
                    .Pause();
            }
        }

        protected override Tween TweenDisappear
        {
            get
            {
                return (transform as RectTransform).DOAnchorPos(-_basePosition, 0.5f)
                                                   .SetEase(Ease.OutCubic)
                                                   .Pause();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Read once in Awake, so later size changes do not move the slide's start and end
            // points.
            _basePosition = new Vector2((transform as RectTransform).sizeDelta.x, 0);
        }
    }
}
