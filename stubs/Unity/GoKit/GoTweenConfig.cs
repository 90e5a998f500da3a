// Stand-in for prime31 GoKit's GoTweenConfig, GoTweenCollectionConfig, GoEaseType and GoLoopType: what a tween animates and how.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Records tween settings. Each property call adds a GoTweenProperty. Its init reads the start
/// value from the target and fixes the end value, which is the start plus the given value when
/// relative. Its apply sets the value interpolated by the eased progress that ease returns.
/// </summary>
public enum GoEaseType
{
    /// <summary>
    /// Only four ease types exist here; GoKit's GoEaseType has many more, in In, Out and InOut
    /// forms.
    /// </summary>
    Linear,
    QuadOut,
    CubicOut,
    ElasticOut
}

public enum GoLoopType
{
    RestartFromBeginning,
    PingPong
}

public class GoTweenCollectionConfig
{
    internal int iterations = 1;
    internal GoLoopType loopType;
    internal Action<AbstractGoTween> onCompleteAction;

    public GoTweenCollectionConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        onCompleteAction = onComplete;
        return this;
    }

    /// <summary>-1 iterations = forever.</summary>
    public GoTweenCollectionConfig setIterations(int iterations, GoLoopType loopType)
    {
        this.iterations = iterations;
        this.loopType = loopType;
        return this;
    }
}

public class GoTweenConfig
{
    internal readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();
    internal GoEaseType easeType = GoEaseType.Linear;
    internal Action<AbstractGoTween> onInitAction, onCompleteAction;

    public GoTweenConfig scale(float endValue, bool isRelative = false)
    {
        return scale(new Vector3(endValue, endValue, endValue), isRelative);
    }

    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
    {
        return add(new GoTweenProperty.Vector(t => GoTweenProperty.transformOf(t).localScale,
            (t, v) => GoTweenProperty.transformOf(t).localScale = v, endValue, isRelative));
    }

    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
    {
        return add(new GoTweenProperty.Vector(t => GoTweenProperty.transformOf(t).localPosition,
            (t, v) => GoTweenProperty.transformOf(t).localPosition = v, endValue, isRelative));
    }

    public GoTweenConfig anchoredPosition(Vector2 endValue, bool isRelative = false)
    {
        return add(new GoTweenProperty.Vector(t => ((RectTransform)GoTweenProperty.transformOf(t)).anchoredPosition,
            (t, v) => ((RectTransform)GoTweenProperty.transformOf(t)).anchoredPosition = v, endValue, isRelative));
    }

    public GoTweenConfig localRotation(Quaternion endValue, bool isRelative = false)
    {
        return add(new GoTweenProperty.Rotation(endValue, isRelative));
    }

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        return add(new GoTweenProperty.Named(propertyName, typeof(float), new[] { endValue }, isRelative));
    }

    public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
    {
        return add(new GoTweenProperty.Named(propertyName, typeof(Color), new[] { endValue.r, endValue.g, endValue.b, endValue.a }, isRelative));
    }

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    public GoTweenConfig onInit(Action<AbstractGoTween> onInit)
    {
        onInitAction = onInit;
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        onCompleteAction = onComplete;
        return this;
    }

    private GoTweenConfig add(GoTweenProperty property)
    {
        properties.Add(property);
        return this;
    }

    /// <summary>Eased progress for a linear progress t in 0..1 (ElasticOut overshoots 1).</summary>
    internal static float ease(GoEaseType type, float t)
    {
        t = Mathf.Clamp01(t);
        switch (type)
        {
            case GoEaseType.QuadOut: return 1 - (1 - t) * (1 - t);
            case GoEaseType.CubicOut: return 1 - (1 - t) * (1 - t) * (1 - t);
            case GoEaseType.ElasticOut:
                if (t <= 0 || t >= 1) return t;
                const float period = 0.3f;
                return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - period / 4) * 2 * Math.PI / period) + 1);
            default: return t;
        }
    }
}

/// <summary>One animated value of a tween: start value read at the tween's start, end value absolute or relative.</summary>
internal abstract class GoTweenProperty
{
    internal abstract void init(object target);
    internal abstract void apply(float t);

    internal static Transform transformOf(object target)
    {
        switch (target)
        {
            case Transform transform: return transform;
            case Component component: return component.transform;
            case GameObject gameObject: return gameObject.transform;
            default: throw new ArgumentException("GoKit: no transform on " + target);
        }
    }

    internal sealed class Vector : GoTweenProperty
    {
        private readonly Func<object, Vector3> _get;
        private readonly Action<object, Vector3> _set;
        private readonly Vector3 _value;
        private readonly bool _relative;
        private object _target;
        private Vector3 _start, _end;

        internal Vector(Func<object, Vector3> get, Action<object, Vector3> set, Vector3 value, bool relative)
        {
            _get = get; _set = set; _value = value; _relative = relative;
        }

        internal override void init(object target)
        {
            _target = target;
            _start = _get(target);
            _end = _relative ? _start + _value : _value;
        }

        internal override void apply(float t)
        {
            _set(_target, _start + (_end - _start) * t);
        }
    }

    internal sealed class Rotation : GoTweenProperty
    {
        private readonly Quaternion _value;
        private readonly bool _relative;
        private Transform _transform;
        private Quaternion _start, _end;

        internal Rotation(Quaternion value, bool relative)
        {
            _value = value; _relative = relative;
        }

        internal override void init(object target)
        {
            _transform = transformOf(target);
            _start = _transform.localRotation;
            _end = _relative ? _start * _value : _value;
        }

        internal override void apply(float t)
        {
            _transform.localRotation = Quaternion.Slerp(_start, _end, t);
        }
    }

    /// <summary>A float or Color property (or field) found by name through reflection, handled as 1 or 4 floats.</summary>
    internal sealed class Named : GoTweenProperty
    {
        private readonly string _name;
        private readonly Type _type;
        private readonly float[] _value;
        private readonly bool _relative;
        private object _target;
        private Func<object> _get;
        private Action<object> _set;
        private float[] _start, _end;

        internal Named(string name, Type type, float[] value, bool relative)
        {
            _name = name; _type = type; _value = value; _relative = relative;
        }

        internal override void init(object target)
        {
            _target = target;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            var property = target.GetType().GetProperties(flags).FirstOrDefault(p => p.Name == _name && p.PropertyType == _type);
            var field = target.GetType().GetFields(flags).FirstOrDefault(f => f.Name == _name && f.FieldType == _type);
            if (property != null)
            {
                _get = () => property.GetValue(target);
                _set = v => property.SetValue(target, v);
            }
            else if (field != null)
            {
                _get = () => field.GetValue(target);
                _set = v => field.SetValue(target, v);
            }
            else throw new ArgumentException($"GoKit: {target.GetType().Name} has no {_type.Name} property '{_name}'");

            _start = toFloats(_get());
            _end = _value.Select((v, i) => _relative ? _start[i] + v : v).ToArray();
        }

        internal override void apply(float t)
        {
            var v = _start.Select((s, i) => s + (_end[i] - s) * t).ToArray();
            _set(_type == typeof(Color) ? (object)new Color(v[0], v[1], v[2], v[3]) : v[0]);
        }

        private static float[] toFloats(object value)
        {
            return value is Color c ? new[] { c.r, c.g, c.b, c.a } : new[] { (float)value };
        }
    }
}
