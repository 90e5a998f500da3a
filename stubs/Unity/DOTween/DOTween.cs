// Stand-in for Demigiant DOTween (DG.Tweening): float and anchored-position tweens and sequences, advanced each frame by a hidden runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Imitates DOTween: To and DOAnchorPos register a Tweener in the shared _playing list, and a
    /// runner object made on demand calls DOTween.Update each frame, advancing every live, playing
    /// tween by Time.deltaTime. A tween reads its start value on its first step and eases with
    /// OutQuad or OutCubic. When it reaches its duration it runs OnComplete and kills itself.
    /// Appended tweens leave the list and are driven by their sequence at their offsets. A world
    /// reset clears the list and the runner.
    /// </summary>
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    /// <summary>
    /// Only these two eases exist here, while DOTween offers many more, such as Linear and
    /// InOutSine.
    /// </summary>
    public enum Ease
    {
        OutQuad,    // the default
        OutCubic
    }

    public static class DOTween
    {
        private static readonly List<Tween> _playing = new List<Tween>();
        private static DOTweenRunner _runner;

        static DOTween()
        {
            StandIn.World.Resetting += () => { _playing.Clear(); _runner = null; };
        }

        /// <summary>Tweens from the getter's value at the tween's start to endValue; it plays unless paused.</summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0;
            return Add(new Tweener(duration, () => start = getter(), t => setter(start + (endValue - start) * t)));
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            _playing.Add(tween);
            // The runner is gone after a world reset (fake null) and is made again on use.
            if (_runner == null) _runner = new GameObject("DOTween").AddComponent<DOTweenRunner>();
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            _playing.Remove(tween);
        }

        internal static void Update(float deltaTime)
        {
            foreach (var tween in _playing.ToArray())
                if (!tween.killed && tween.playing) tween.Advance(deltaTime);
        }
    }

    internal class DOTweenRunner : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }

    public abstract class Tween
    {
        internal bool playing = true, autoKill = true, killed;
        internal TweenCallback onStart, onComplete;
        private bool _started, _completed;
        private float _elapsed;

        internal abstract float Duration { get; }

        /// <summary>OnStart runs first, then the start values are read.</summary>
        internal void Goto(float time)
        {
            if (!_started)
            {
                _started = true;
                onStart?.Invoke();
                Startup();
            }
            Show(time);
            if (time >= Duration - 1e-5f && !_completed)
            {
                _completed = true;
                playing = false;
                onComplete?.Invoke();
            }
        }

        internal void Advance(float deltaTime)
        {
            _elapsed = Math.Min(_elapsed + deltaTime, Duration);
            Goto(_elapsed);
            if (_completed && autoKill) this.Kill();
        }

        internal virtual void Startup()
        {
        }

        internal abstract void Show(float time);
    }

    public class Tweener : Tween
    {
        internal Ease ease = Ease.OutQuad;
        private readonly float _duration;
        private readonly Action _startup;
        private readonly Action<float> _set;

        internal Tweener(float duration, Action startup, Action<float> set)
        {
            _duration = duration;
            _startup = startup;
            _set = set;
        }

        internal override float Duration => _duration;

        internal override void Startup() => _startup();

        internal override void Show(float time)
        {
            float t = time < _duration - 1e-5f ? time / _duration : 1;
            _set(ease == Ease.OutCubic ? 1 - (1 - t) * (1 - t) * (1 - t) : 1 - (1 - t) * (1 - t));
        }
    }

    /// <summary>Appended tweens run one after another, driven by the sequence (their own pause state is ignored).</summary>
    public sealed class Sequence : Tween
    {
        internal readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
        private float _duration;

        internal override float Duration => _duration;

        internal void AppendTween(Tween tween)
        {
            DOTween.Remove(tween);
            items.Add(new KeyValuePair<float, Tween>(_duration, tween));
            _duration += tween.Duration;
        }

        internal override void Show(float time)
        {
            foreach (var item in items)
                if (time >= item.Key && !item.Value.killed)
                    item.Value.Goto(Math.Min(time - item.Key, item.Value.Duration));
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween for good; OnComplete runs only with complete = true (after jumping to the end).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t.killed) return;
            if (complete) t.Goto(t.Duration);
            t.killed = true;
            DOTween.Remove(t);
            if (t is Sequence sequence)
                foreach (var item in sequence.items) item.Value.killed = true;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.playing = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            t.playing = true;
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.AppendTween(t);
            return s;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T SetAutoKill<T>(this T t) where T : Tween
        {
            t.autoKill = true;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t is Tweener tweener) tweener.ease = ease;
            return t;
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 start = default;
            return DOTween.Add(new Tweener(duration, () => start = target.anchoredPosition, t =>
            {
                if (target == null) return;   // destroyed meanwhile
                var v = new Vector2(start.x + (endValue.x - start.x) * t, start.y + (endValue.y - start.y) * t);
                target.anchoredPosition = snapping ? new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)) : v;
            }));
        }
    }
}
