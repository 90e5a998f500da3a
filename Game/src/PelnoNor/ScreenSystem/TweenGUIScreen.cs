/*
 * Animates a screen's show and hide. Showing activates the object at zero alpha and, one frame
 * later, plays the appear tween and then calls OnScreenAppeared. Hiding plays the disappear tween,
 * then deactivates the object and calls OnScreenDisappeared. Subclasses replace the fades by
 * overriding TweenAppear and TweenDisappear; a null tween skips the animation and runs the
 * callbacks at once.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace PelnoNor.ScreenSystem
{
    public class TweenGUIScreen : GUIScreen
    {
        private Tween _currentTween;
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Uses the CanvasGroup already on the object, or adds one on first access.
        /// </summary>
        protected CanvasGroup canvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                    if (_canvasGroup == null)
                    {
                        _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                    }
                }

                return _canvasGroup;
            }
        }

        protected virtual Tween TweenAppear
        {
            get
            {
                // Fades alpha from its current value, which DoShow sets to 0, up to 1 over 0.3
                // seconds; it is paused so that PlayTween decides when it runs.
                return DOTween.To(() => canvasGroup.alpha, v => canvasGroup.alpha = v, 1, 0.3f)
                    .Pause();
            }
        }

        protected virtual Tween TweenDisappear
        {
            get { return DOTween.To(() => canvasGroup.alpha, v => canvasGroup.alpha = v, 0, 0.1f).Pause(); }
        }

        protected override void DoShow()
        {
            gameObject.SetActive(true);
            canvasGroup.alpha = 0;
            StartCoroutine(DoShowTweenNextFrame());
        }

        IEnumerator DoShowTweenNextFrame()
        {
            // The appear tween is built after this one-frame wait, so the TweenAppear getter runs
            // then and not during DoShow.
            yield return null;

            var finalTween = MakeTweenWrapper(TweenAppear);

            if (finalTween != null)
            {
                finalTween.OnComplete(() => { OnScreenAppeared(); });
                PlayTween(finalTween);
            }
            else
            {
                OnScreenAppeared();
            }
        }

        protected override void DoHide()
        {
            var finalTween = MakeTweenWrapper(TweenDisappear);

            if (finalTween != null)
            {
                finalTween.OnComplete(() =>
                {
                    gameObject.SetActive(false);
                    OnScreenDisappeared();
                });

                PlayTween(finalTween);
            }
            else
            {
                gameObject.SetActive(false);
                OnScreenDisappeared();
            }
        }

        private void PlayTween(Tween tween)
        {
            // Killing the old tween does not complete it, so its OnComplete is skipped: a hide
            // interrupted by a show leaves the object active and never calls OnScreenDisappeared.
            if (_currentTween != null) _currentTween.Kill();
            _currentTween = tween;
            if (tween != null) tween.Play();
        }

        /// <summary>
        /// Wrapping in a sequence lets callers set OnComplete on the wrapper without replacing
        /// callbacks on the inner tween.
        /// </summary>
        private static Tween MakeTweenWrapper(Tween tween)
        {
            if (tween == null) return null;
            return DOTween.Sequence()
                .Append(tween)
                .SetAutoKill();
        }
    }
}
