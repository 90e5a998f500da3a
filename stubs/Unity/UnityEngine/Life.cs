// Stand-in for Unity's native object life: messages by name, activation and destruction, the serializer's defaults and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using StandIn;

namespace UnityEngine
{
    internal static class Life
    {
        // A behaviour type's messages, found by name (any visibility, most derived first) and made into fast delegates.
        internal sealed class Messages
        {
            readonly Type type;
            readonly Dictionary<string, Func<MonoBehaviour, object>> map = new Dictionary<string, Func<MonoBehaviour, object>>();
            internal readonly Func<MonoBehaviour, object> Update, LateUpdate;
            internal Messages(Type t) { type = t; Update = Get("Update"); LateUpdate = Get("LateUpdate"); }
            internal Func<MonoBehaviour, object> Get(string name)
            {
                if (map.TryGetValue(name, out var f)) return f;
                MethodInfo m = null;
                for (var k = type; m == null && k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                    m = k.GetMethod(name, Declared, null, Type.EmptyTypes, null);
                if (m != null && (m.ReturnType == typeof(void) || m.ReturnType == typeof(IEnumerator)) && !m.DeclaringType.ContainsGenericParameters)
                    f = (Func<MonoBehaviour, object>)typeof(Messages).GetMethod(nameof(Make), BindingFlags.NonPublic | BindingFlags.Static)
                        .MakeGenericMethod(m.DeclaringType).Invoke(null, new object[] { m });
                else if (m != null) f = b => m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
                return map[name] = f;
            }
            static Func<MonoBehaviour, object> Make<T>(MethodInfo m) where T : MonoBehaviour
            {
                if (m.ReturnType == typeof(void)) { var a = (Action<T>)m.CreateDelegate(typeof(Action<T>)); return b => { a((T)b); return null; }; }
                var f = (Func<T, IEnumerator>)m.CreateDelegate(typeof(Func<T, IEnumerator>)); return b => f((T)b);
            }
        }
        static readonly Dictionary<Type, Messages> Types = new Dictionary<Type, Messages>();
        internal static Messages Of(Type t) => Types.TryGetValue(t, out var m) ? m : Types[t] = new Messages(t);
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static bool Call(MonoBehaviour b, string name) => Call(b, b.Msgs.Get(name));
        static bool Call(MonoBehaviour b, Func<MonoBehaviour, object> f)
        {
            if (f == null) return false;
            try { if (f(b) is IEnumerator e) b.StartCoroutine(e); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        // The object and its descendants, depth first; with activeOnly, inactive children (and what is below them) are left out.
        internal static List<GameObject> Subtree(GameObject root, bool activeOnly)
        {
            var list = new List<GameObject>();
            void Add(GameObject g) { list.Add(g); foreach (var c in g.transform.ChildrenInternal.ToList()) if (!activeOnly || c.GameObjectInternal.activeSelf) Add(c.GameObjectInternal); }
            Add(root);
            return list;
        }

        internal static void Activate(GameObject root)
        {
            World.Version++;
            foreach (var go in Subtree(root, true))
                foreach (var c in go.ComponentsInternal.ToList())
                {
                    if (!go.activeInHierarchy || go.IsDestroyed) break;
                    if (c is MonoBehaviour mb && !mb.IsDestroyed) Wake(mb);
                }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.Awoken) { mb.Awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && !mb.Enabled && !mb.IsDestroyed && mb.GameObjectInternal.activeInHierarchy) Enable(mb);
        }
        static bool startsPending;
        internal static void Enable(MonoBehaviour mb) { mb.Enabled = true; startsPending |= !mb.Started; Call(mb, "OnEnable"); }
        internal static void Disable(MonoBehaviour mb) { mb.Enabled = false; Call(mb, "OnDisable"); }

        internal static void Deactivate(GameObject root)
        {
            World.Version++;
            var objs = Subtree(root, true);
            foreach (var mb in objs.SelectMany(g => g.ComponentsInternal.OfType<MonoBehaviour>()).ToList())
                if (mb.Enabled) Disable(mb);
            var set = new HashSet<GameObject>(objs);
            World.Coroutines.RemoveAll(c => set.Contains(c.Owner.GameObjectInternal));
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.IsDestroyed) return;
            World.Version++;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                var all = Subtree(go, false);
                foreach (var mb in all.SelectMany(g => g.ComponentsInternal.OfType<MonoBehaviour>()).ToList())
                    if (mb.Awoken && !mb.IsDestroyed) Call(mb, "OnDestroy");
                var t = go.transform;
                if (t.ParentInternal != null) t.ParentInternal.ChildrenInternal.Remove(t); else World.RootsInternal.Remove(go);
                foreach (var g in all) { g.IsDestroyed = true; foreach (var c in g.ComponentsInternal) c.IsDestroyed = true; }
            }
            else if (o is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
                if (c is MonoBehaviour mb) { if (mb.Enabled) Disable(mb); if (mb.Awoken) Call(mb, "OnDestroy"); }
                c.GameObjectInternal.ComponentsInternal.Remove(c);
                c.IsDestroyed = true;
            }
            else o.IsDestroyed = true;
            World.Coroutines.RemoveAll(k => k.Owner.IsDestroyed);
            World.Invokes.RemoveAll(i => i.Owner.IsDestroyed);
        }

        // Live behaviours of active objects, in hierarchy order (depth first, components in the order added).
        // Cached until the hierarchy changes (World.Version); callers only read it.
        static List<MonoBehaviour> cached; static int cachedVersion = -1;
        internal static List<MonoBehaviour> ActiveBehaviours()
        {
            if (cachedVersion == World.Version && cached != null) return cached;
            var list = new List<MonoBehaviour>();
            void Add(GameObject g)
            {
                if (!g.activeSelf) return;
                var cs = g.ComponentsInternal;
                for (int i = 0; i < cs.Count; i++) if (cs[i] is MonoBehaviour mb) list.Add(mb);
                var ch = g.transform.ChildrenInternal;
                for (int i = 0; i < ch.Count; i++) Add(ch[i].GameObjectInternal);
            }
            var roots = World.RootsInternal;
            for (int i = 0; i < roots.Count; i++) Add(roots[i]);
            cachedVersion = World.Version;
            return cached = list;
        }

        internal static void RunStarts()
        {
            for (int pass = 0; pass < 20 && startsPending; pass++)
            {
                startsPending = false;
                var list = ActiveBehaviours().Where(b => !b.Started && b.Enabled).ToList();
                if (list.Count == 0) return;
                foreach (var b in list)
                    if (!b.Started && b.Enabled && !b.IsDestroyed) { b.Started = true; Call(b, "Start"); }
            }
        }

        internal static void Update(bool late)
        {
            // Behaviours are updated in hierarchy order, whereas Unity orders Update calls by
            // script execution order, not by the hierarchy.
            foreach (var b in ActiveBehaviours())
                if (b.Started && b.Enabled && !b.IsDestroyed) Call(b, late ? b.Msgs.LateUpdate : b.Msgs.Update);
        }
    }

    // What Unity's serializer does for the game's types: which fields it keeps, their defaults, and deep copies.
    internal static class Serializer
    {
        static readonly Assembly StandInAssembly = typeof(Object).Assembly, CoreAssembly = typeof(object).Assembly;
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Type[] Bookkeeping = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject) };

        internal static bool IsSerialized(FieldInfo f) => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        internal static bool IsSerializableClass(Type t) => t.IsClass && !t.IsAbstract && !t.IsGenericType && t.Assembly != CoreAssembly && !(t.Namespace ?? "").StartsWith("System")
            && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);

        static Type ElementType(Type t) => t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        internal static IEnumerable<FieldInfo> GameFields(Type type)
        {
            for (var t = type; t != null && t.Assembly != StandInAssembly && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Declared)) if (IsSerialized(f)) yield return f;
        }

        static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); } catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // A new component's serialized fields: null strings, arrays, lists and [Serializable] classes get values.
        internal static void ApplyDefaults(object o, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in GameFields(o.GetType()))
            {
                Type ft = f.FieldType, et = ElementType(ft);
                var v = f.GetValue(o);
                if (v == null)
                {
                    v = ft == typeof(string) ? "" : ft.IsArray && et != null ? Array.CreateInstance(et, 0) : et != null ? Create(ft) : IsSerializableClass(ft) ? Create(ft) : null;
                    if (v == null) continue;
                    f.SetValue(o, v);
                }
                if (IsSerializableClass(ft)) ApplyDefaults(v, depth + 1);
                else if (et != null && IsSerializableClass(et) && v is IList list)
                    for (int i = 0; i < list.Count; i++) { if (list[i] == null) list[i] = Create(et); ApplyDefaults(list[i], depth + 1); }
            }
        }

        // Copies a component's fields into its clone: game types their serialized fields, stand-in types all but the bookkeeping.
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && t != typeof(object) && !Bookkeeping.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if (t.Assembly == StandInAssembly ? !f.IsStatic && !f.IsLiteral : IsSerialized(f))
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Delegate d:
                    return Delegate.Combine(d.GetInvocationList().Select(x => x.Target is Object t && map.TryGetValue(t, out var nt)
                        ? Delegate.CreateDelegate(x.GetType(), nt, x.Method) : x).ToArray());
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return na;
            }
            var t = v.GetType();
            if (depth > 10) return v;
            if (ElementType(t) != null && !t.IsArray)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) nl.Add(CopyValue(x, map, depth));
                return nl;
            }
            if (t.IsValueType ? t.Assembly != StandInAssembly && t.Assembly != CoreAssembly && !t.IsPrimitive && !t.IsEnum : IsSerializableClass(t))
            {
                var n = t.IsValueType ? v : Create(t);   // v is a boxed copy already for structs
                if (t.Assembly == StandInAssembly) CopyFields(v, n, map, depth + 1);
                else foreach (var f in GameFieldsOf(t)) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
                return n;
            }
            return v;
        }

        static IEnumerable<FieldInfo> GameFieldsOf(Type type)
        {
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (var f in t.GetFields(Declared)) if (IsSerialized(f)) yield return f;
        }

        // JSON of a prefab asset: the serialized fields only; references to Unity objects are left out.
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(), ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) =>
                GameFieldsOf(type).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType) && f.DeclaringType != typeof(Object)).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms); p.Readable = p.Writable = true; return p;
            }
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original is null || original.IsDestroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component)) return original.CloneAsset();
            var src = original as GameObject ?? ((Component)original).GameObjectInternal;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();

            GameObject Make(GameObject s, Transform parent)
            {
                var d = new GameObject(s.NameInternal, s.activeSelf, s.transform.GetType());
                map[s] = d; map[s.transform] = d.transform; pairs.Add((s.transform, d.transform));
                d.hideFlags = s.hideFlags;
                if (parent != null) { World.RootsInternal.Remove(d); d.transform.ParentInternal = parent; parent.ChildrenInternal.Add(d.transform); }
                d.transform.localPosition = s.transform.localPosition; d.transform.localRotation = s.transform.localRotation; d.transform.localScale = s.transform.localScale;
                foreach (var c in s.ComponentsInternal.Skip(1))
                {
                    var k = (Component)Activator.CreateInstance(c.GetType(), true);
                    k.GameObjectInternal = d; d.ComponentsInternal.Add(k); map[c] = k; pairs.Add((c, k));
                    if (c is Behaviour b) ((Behaviour)k).EnabledInternal = b.EnabledInternal;
                }
                foreach (var ch in s.transform.ChildrenInternal) Make(ch.GameObjectInternal, d.transform);
                return d;
            }

            var root = Make(src, null);
            root.name = src.name + "(Clone)";
            root.transform.localPosition = position ?? src.transform.position;
            root.transform.localRotation = rotation ?? src.transform.rotation;
            foreach (var (s, d) in pairs) Serializer.CopyFields(s, d, map);
            World.Version++;
            if (root.activeInHierarchy) Life.Activate(root);
            return map[original];
        }
    }
}
