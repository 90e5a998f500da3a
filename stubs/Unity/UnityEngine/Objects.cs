// Stand-in for Unity's UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour (fake null, components, activation, coroutines, Invoke) and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        internal string NameInternal;
        public string name
        {
            get => this is Component c && c.GameObjectInternal != null ? c.GameObjectInternal.NameInternal : NameInternal;
            set { if (this is Component c && c.GameObjectInternal != null) c.GameObjectInternal.NameInternal = value; else NameInternal = value; }
        }
        public HideFlags hideFlags { get; set; }
        internal bool IsDestroyed;

        static bool Dead(Object o) => o is null || o.IsDestroyed;
        public static bool operator ==(Object x, Object y) => Dead(x) || Dead(y) ? Dead(x) && Dead(y) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsDestroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) => World.ScheduleDestroy(obj);
        /// <summary>
        /// This has an empty body in this stub, while Unity marks the object so that it survives
        /// loading a new scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
        public static T FindObjectOfType<T>() where T : Object => (T)World.Find(typeof(T), false).FirstOrDefault();
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, position, rotation);
        internal virtual Object CloneAsset() { var c = (Object)MemberwiseClone(); c.name = name + "(Clone)"; return c; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentsInternal = new List<Component>();
        bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true) { foreach (var t in components) AddComponentInternal(t); }
        internal GameObject(string name, bool active, Type transformType = null)
        {
            this.name = name; this.active = active;
            var tr = (Transform)Activator.CreateInstance(transformType ?? typeof(Transform), true);
            tr.GameObjectInternal = this; ComponentsInternal.Add(tr);
            World.RootsInternal.Add(this); World.Version++;
        }

        public Transform transform => (Transform)ComponentsInternal[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.ParentInternal == null || transform.ParentInternal.GameObjectInternal.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value; World.Version++;
            bool now = activeInHierarchy;
            if (!was && now) Life.Activate(this); else if (was && !now) Life.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponentInternal(typeof(T));
        public T GetComponent<T>() => (T)(object)ComponentsInternal.FirstOrDefault(c => c is T);
        internal IEnumerable<Component> FindInChildren(Type t, bool inactive) =>
            !inactive && !activeInHierarchy ? Enumerable.Empty<Component>() :
            ComponentsInternal.Where(t.IsInstanceOfType).Concat(transform.ChildrenInternal.SelectMany(c => c.GameObjectInternal.FindInChildren(t, inactive)));

        internal Component AddComponentInternal(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t)) return t.IsInstanceOfType(transform) ? transform : ReplaceTransform(t);
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.type != null && !rc.type.IsAbstract && !ComponentsInternal.Any(rc.type.IsInstanceOfType)) AddComponentInternal(rc.type);
            var c = (Component)Activator.CreateInstance(t, true);
            c.GameObjectInternal = this; ComponentsInternal.Add(c); World.Version++;
            Serializer.ApplyDefaults(c);
            if (activeInHierarchy && c is MonoBehaviour mb) Life.Wake(mb);
            return c;
        }

        Transform ReplaceTransform(Type t)
        {
            var old = transform; var tr = (Transform)Activator.CreateInstance(t, true);
            tr.GameObjectInternal = this; tr.CopyFrom(old); ComponentsInternal[0] = tr; old.IsDestroyed = true;
            return tr;
        }
    }

    public class Component : Object
    {
        internal GameObject GameObjectInternal;
        public GameObject gameObject => GameObjectInternal;
        public Transform transform => GameObjectInternal.transform;
        public T GetComponent<T>() => GameObjectInternal.GetComponent<T>();
        public T GetComponentInChildren<T>() => (T)(object)GameObjectInternal.FindInChildren(typeof(T), false).FirstOrDefault();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.ParentInternal)
                if (t.GameObjectInternal.activeInHierarchy) { var c = t.GameObjectInternal.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
    }

    public class Behaviour : Component
    {
        internal bool EnabledInternal = true;
        public bool enabled
        {
            get => EnabledInternal;
            set
            {
                if (EnabledInternal == value) return;
                EnabledInternal = value;
                if (this is MonoBehaviour mb && mb.Awoken && GameObjectInternal.activeInHierarchy) { if (value && !mb.Enabled) Life.Enable(mb); else if (!value && mb.Enabled) Life.Disable(mb); }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken, Started, Enabled;
        Life.Messages msgs;
        internal Life.Messages Msgs => msgs ??= Life.Of(GetType());
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!GameObjectInternal.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            World.Coroutines.Add(co);
            co.Step();
            return co;
        }

        public void Invoke(string methodName, float time) => World.Invokes.Add(new World.Invocation(this, methodName, World.Now + time, -1));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => World.Invokes.Add(new World.Invocation(this, methodName, World.Now + time, repeatRate));
        public void CancelInvoke(string methodName) => World.Invokes.RemoveAll(i => i.Owner == this && i.Method == methodName);
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    // A running coroutine: a stack of enumerators (nested IEnumerators run inside) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait; double waitUntil; int waitFrame;
        internal bool Done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { Owner = owner; stack.Push(routine); }

        internal bool Ready => wait switch
        {
            null => World.Frame > waitFrame,
            WaitForSeconds _ => World.Now >= waitUntil - 1e-6,
            CustomYieldInstruction c => World.Frame > waitFrame && !c.keepWaiting,
            Coroutine c => c.Done,
            _ => World.Frame > waitFrame,
        };

        internal void Step()
        {
            while (stack.Count > 0)
            {
                bool more;
                try { more = stack.Peek().MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Done = true; return; }
                if (!more) { stack.Pop(); continue; }
                var y = stack.Peek().Current;
                if (y is IEnumerator e2 && !(y is CustomYieldInstruction)) { stack.Push(e2); continue; }
                wait = y; waitFrame = World.Frame;
                if (y is WaitForSeconds w) waitUntil = World.Now + w.Seconds;
                return;
            }
            Done = true;
        }
    }
}
