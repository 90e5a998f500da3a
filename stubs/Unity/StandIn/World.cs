// Stand-in for the Unity player's scene and frame loop: the one static world of live objects, simulated time, the frame step.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class World
    {
        public static TextWriter Out = Console.Out;
        public static void Print(string line) { Out.WriteLine(line); Out.Flush(); }
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static event Action Resetting;

        /// <summary>
        /// Each Step advances time by exactly one sixtieth of a second, so game time never depends
        /// on real elapsed time as it does in the Unity player.
        /// </summary>
        internal const float FrameTime = 1f / 60;
        internal static int Frame, Version;
        internal static double Now => Frame / 60.0;
        internal static readonly List<GameObject> RootsInternal = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> Invokes = new List<Invocation>();
        static List<Action> later = new List<Action>();
        static readonly List<Object> pendingDestroy = new List<Object>();

        internal sealed class Invocation
        {
            internal readonly MonoBehaviour Owner; internal readonly string Method; internal double Next; internal readonly float Rate;
            internal Invocation(MonoBehaviour owner, string method, double next, float rate) { Owner = owner; Method = method; Next = next; Rate = rate; }
        }

        public static IEnumerable<GameObject> Roots => RootsInternal.Where(g => !g.IsDestroyed).ToList();
        public static bool Ended { get; private set; }

        public static void End()
        {
            if (Ended) return;
            Ended = true;
            foreach (var b in Life.ActiveBehaviours().Where(b => b.Awoken)) Life.Call(b, "OnApplicationQuit");
        }

        public static void Reset()
        {
            foreach (var g in RootsInternal.ToList().SelectMany(r => Life.Subtree(r, false)))
            { g.IsDestroyed = true; foreach (var c in g.ComponentsInternal) c.IsDestroyed = true; }
            foreach (var o in Resources.Loaded.Values) o.IsDestroyed = true;
            RootsInternal.Clear(); Coroutines.Clear(); Invokes.Clear(); later.Clear(); pendingDestroy.Clear(); Resources.Loaded.Clear();
            Frame = 0; Ended = false; Version++;
            Device.ResetInternal();
            Application.ResetInternal();
            AudioListener.volume = 1;
            // Reset reseeds Random with a fixed seed, so every run draws the same sequence,
            // whereas Unity seeds its generator differently at each start.
            UnityEngine.Random.Rng = new System.Random(1);
            Resetting?.Invoke();
        }

        public static void Later(Action a) => later.Add(a);

        public static void Step()
        {
            Frame++;
            Device.ApplyInput();
            var acts = later; later = new List<Action>();
            foreach (var a in acts) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
            Life.RunStarts();
            Life.Update(false);
            foreach (var co in Coroutines.ToList())
                if (!co.Done && Coroutines.Contains(co) && co.Ready) co.Step();
            Coroutines.RemoveAll(c => c.Done);
            foreach (var inv in Invokes.ToList())
            {
                if (Now < inv.Next - 1e-6 || !Invokes.Contains(inv)) continue;
                if (inv.Rate > 0) inv.Next += inv.Rate; else Invokes.Remove(inv);
                if (!Life.Call(inv.Owner, inv.Method))
                    Debug.LogError($"Trying to Invoke method: {inv.Owner.GetType().Name}.{inv.Method} couldn't be called.");
            }
            Life.Update(true);
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToList(); pendingDestroy.Clear();
                foreach (var o in list) Life.DestroyNow(o);
            }
        }

        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds * 60 - 1e-4);
            for (int i = 0; i < n && !Ended; i++) Step();
        }

        internal static void ScheduleDestroy(Object o)
        {
            if (o is null || o.IsDestroyed || pendingDestroy.Contains(o)) return;
            pendingDestroy.Add(o);
        }

        // Live objects of a type (GameObjects or components) in hierarchy order; inactive ones only when asked.
        internal static IEnumerable<Object> Find(Type t, bool inactive)
        {
            var list = new List<Object>();
            void Add(GameObject g)
            {
                if (!inactive && !g.activeSelf) return;
                if (t.IsInstanceOfType(g)) list.Add(g);
                list.AddRange(g.ComponentsInternal.Where(t.IsInstanceOfType));
                foreach (var c in g.transform.ChildrenInternal) Add(c.GameObjectInternal);
            }
            foreach (var r in RootsInternal.ToList()) Add(r);
            return list;
        }
    }
}
