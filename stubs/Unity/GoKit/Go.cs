// Stand-in for prime31 GoKit's Go: the hidden runner object whose Update advances every added tween each frame.
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
    private static readonly List<AbstractGoTween> _tweens = new List<AbstractGoTween>();
    private static Go _runner;

    static Go()
    {
        StandIn.World.Resetting += () => { _tweens.Clear(); _runner = null; };
    }

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        addTween(tween);
        return tween;
    }

    /// <summary>An added tween runs from the next frame on until it completes or is destroyed.</summary>
    public static void addTween(AbstractGoTween tween)
    {
        if (!_tweens.Contains(tween)) _tweens.Add(tween);
        // The runner is gone after a world reset (fake null) and is made again on use.
        if (_runner == null) _runner = new GameObject("GoKit").AddComponent<Go>();
    }

    public static void killAllTweensWithTarget(object target)
    {
        foreach (var tween in _tweens.ToArray())
            if (tween is GoTween goTween && ReferenceEquals(goTween.target, target))
                tween.destroy();
    }

    internal static void removeTween(AbstractGoTween tween)
    {
        _tweens.Remove(tween);
    }

    private void Update()
    {
        foreach (var tween in _tweens.ToArray())
            if (_tweens.Contains(tween)) tween.update(Time.deltaTime);
    }
}
