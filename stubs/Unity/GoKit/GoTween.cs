// Stand-in for prime31 GoKit's AbstractGoTween, GoTween and GoTweenFlow: timed tweens with iterations, ping-pong, reverse and flows.
using System;
using System.Collections.Generic;

public abstract class AbstractGoTween
{
    internal float duration;               // one iteration
    internal int iterations = 1;           // -1 = forever
    internal GoLoopType loopType;
    internal Action<AbstractGoTween> onCompleteAction;
    private float _elapsed;                // over all iterations
    private bool _reversed, _complete;

    /// <summary>When false a completed tween stays with the runner, stopped, and play() starts it again.</summary>
    public bool autoRemoveOnComplete { get; set; } = true;

    internal float totalDuration => iterations < 0 ? float.PositiveInfinity : duration * iterations;

    /// <summary>Runs the tween (adding it to the runner if needed); a completed one starts over.</summary>
    public void play()
    {
        if (_complete)
        {
            _complete = false;
            _elapsed = _reversed ? totalDuration : 0;
        }
        Go.addTween(this);
    }

    /// <summary>Turns the direction of play; a reversed tween completes when it is back at its start.</summary>
    public void reverse()
    {
        _reversed = !_reversed;
    }

    /// <summary>Stops the tween for good; onComplete is not called.</summary>
    public void destroy()
    {
        _complete = true;
        Go.removeTween(this);
    }

    internal void update(float deltaTime)
    {
        if (_complete) return;
        _elapsed += _reversed ? -deltaTime : deltaTime;
        bool done = _reversed ? _elapsed <= 0 : _elapsed >= totalDuration;
        if (done) _elapsed = _reversed ? 0 : totalDuration;
        applyAt(_elapsed);
        if (done && !_complete)
        {
            _complete = true;
            if (autoRemoveOnComplete) Go.removeTween(this);
            onCompleteAction?.Invoke(this);
        }
    }

    /// <summary>Shows the state at a time over all iterations (odd ping-pong iterations run backwards).</summary>
    internal void applyAt(float elapsed)
    {
        float local = elapsed;
        if (duration > 0)
        {
            int iteration = Math.Max(0, (int)Math.Floor(elapsed / duration));
            if (iterations > 0 && iteration >= iterations) iteration = iterations - 1;
            local = elapsed - iteration * duration;
            if (loopType == GoLoopType.PingPong && iteration % 2 == 1) local = duration - local;
        }
        apply(local);
    }

    internal abstract void apply(float time);
}

public class GoTween : AbstractGoTween
{
    internal readonly object target;
    private readonly GoTweenConfig _config;
    private bool _initialized;

    public GoTween(object target, float duration, GoTweenConfig config)
    {
        this.target = target;
        this.duration = duration;
        _config = config;
        onCompleteAction = config.onCompleteAction;
    }

    internal override void apply(float time)
    {
        // A destroyed target ends the tween quietly.
        if (target is UnityEngine.Object obj && obj == null)
        {
            destroy();
            return;
        }
        if (!_initialized)
        {
            // onInit runs first, so start values are read after it.
            _initialized = true;
            _config.onInitAction?.Invoke(this);
            foreach (var property in _config.properties) property.init(target);
        }
        float t = time < duration - 1e-5f ? GoTweenConfig.ease(_config.easeType, time / duration) : 1;
        foreach (var property in _config.properties) property.apply(t);
    }
}

public class GoTweenFlow : AbstractGoTween
{
    private readonly List<KeyValuePair<float, AbstractGoTween>> _items = new List<KeyValuePair<float, AbstractGoTween>>();
    private readonly HashSet<AbstractGoTween> _started = new HashSet<AbstractGoTween>();

    public GoTweenFlow() : this(new GoTweenCollectionConfig())
    {
    }

    public GoTweenFlow(GoTweenCollectionConfig config)
    {
        iterations = config.iterations;
        loopType = config.loopType;
        onCompleteAction = config.onCompleteAction;
    }

    /// <summary>The tween starts at startTime of the flow; the flow lasts until its last tween ends.</summary>
    public GoTweenFlow insert(float startTime, AbstractGoTween tween)
    {
        _items.Add(new KeyValuePair<float, AbstractGoTween>(startTime, tween));
        duration = Math.Max(duration, startTime + tween.duration * Math.Max(1, tween.iterations));
        return this;
    }

    internal override void apply(float time)
    {
        foreach (var item in _items)
        {
            var tween = item.Value;
            if (time >= item.Key)
            {
                _started.Add(tween);
                float local = time - item.Key;
                // (start + duration) - start may fall a rounding step short of duration: the end is the end.
                tween.applyAt(local >= tween.totalDuration - 1e-5f ? tween.totalDuration : local);
            }
            else if (_started.Contains(tween))
            {
                tween.applyAt(0);   // going backwards past its start
            }
        }
    }
}
