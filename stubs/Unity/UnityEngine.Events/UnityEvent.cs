// Stand-in for Unity's UnityEngine.Events: UnityAction and UnityEvent (listeners called in the order they were added).
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        // Never changed in place, only replaced, so a copied event never shares later changes with its original.
        [SerializeField] private UnityAction[] calls = new UnityAction[0];

        public void AddListener(UnityAction call)
        {
            var a = calls ?? new UnityAction[0];
            Array.Resize(ref a, a.Length + 1);
            a[a.Length - 1] = call;
            calls = a;
        }

        public void RemoveListener(UnityAction call)
        {
            var i = Array.LastIndexOf(calls ?? new UnityAction[0], call);
            if (i < 0) return;
            var a = new UnityAction[calls.Length - 1];
            Array.Copy(calls, 0, a, 0, i);
            Array.Copy(calls, i + 1, a, i, calls.Length - i - 1);
            calls = a;
        }

        public void RemoveAllListeners() { calls = new UnityAction[0]; }

        public void Invoke()
        {
            foreach (var c in calls ?? new UnityAction[0]) c?.Invoke();
        }
    }
}
