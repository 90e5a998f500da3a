// Stand-in for Unity's UnityEngine.Transform: hierarchy (parent, sibling order) and local TRS with world = parent world × TRS.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform ParentInternal;
        internal readonly List<Transform> ChildrenInternal = new List<Transform>();
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;

        protected Transform() { }

        internal void CopyFrom(Transform o)
        {
            lp = o.lp; lr = o.lr; ls = o.ls; ParentInternal = o.ParentInternal;
            ChildrenInternal.AddRange(o.ChildrenInternal);
            foreach (var c in ChildrenInternal) c.ParentInternal = this;
            if (ParentInternal != null) ParentInternal.ChildrenInternal[ParentInternal.ChildrenInternal.IndexOf(o)] = this;
        }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = Norm(value); }
        public Vector3 localScale { get => ls; set => ls = value; }

        internal Matrix LocalMatrix => Matrix.TRS(lp, lr, ls);
        internal Matrix WorldMatrix => ParentInternal == null ? LocalMatrix : ParentInternal.WorldMatrix * LocalMatrix;
        /// <summary>
        /// This stub keeps the lossy scale internal, under this name, while Unity exposes it
        /// publicly as lossyScale.
        /// </summary>
        internal Vector3 LossyScale => ParentInternal == null ? ls : Vector3.Scale(ParentInternal.LossyScale, ls);

        public Vector3 position
        {
            get => ParentInternal == null ? lp : ParentInternal.WorldMatrix.Point(lp);
            set => lp = ParentInternal == null ? value : ParentInternal.WorldMatrix.Inverse().Point(value);
        }
        public Quaternion rotation
        {
            get => ParentInternal == null ? lr : Norm(ParentInternal.rotation * lr);
            set => localRotation = ParentInternal == null ? value : Quaternion.Inverse(ParentInternal.rotation) * value;
        }
        /// <summary>
        /// Here eulerAngles is read-only, while Unity's Transform.eulerAngles can also be assigned
        /// to set the rotation.
        /// </summary>
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void Rotate(Vector3 eulers) => Rotate(eulers.x, eulers.y, eulers.z, Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(xAngle, yAngle, zAngle, Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            var q = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) localRotation = lr * q; else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public Transform parent { get => ParentInternal; set => SetParent(value, true); }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent is null || parent.IsDestroyed) parent = null;
            if (ReferenceEquals(parent, ParentInternal)) return;
            for (var p = parent; p != null; p = p.ParentInternal) if (p == this) return;
            bool was = GameObjectInternal.activeInHierarchy;
            Vector3 wp = position, ws = LossyScale; Quaternion wr = rotation;
            if (ParentInternal != null) ParentInternal.ChildrenInternal.Remove(this); else World.RootsInternal.Remove(GameObjectInternal);
            ParentInternal = parent;
            if (parent != null) parent.ChildrenInternal.Add(this); else World.RootsInternal.Add(GameObjectInternal);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                if (parent != null) { var s = parent.LossyScale; ls = new Vector3(D(ws.x, s.x), D(ws.y, s.y), D(ws.z, s.z)); } else ls = ws;
            }
            World.Version++;
            bool now = GameObjectInternal.activeInHierarchy;
            if (!was && now) Life.Activate(GameObjectInternal); else if (was && !now) Life.Deactivate(GameObjectInternal);
        }

        public int childCount => ChildrenInternal.Count;
        /// <summary>
        /// An out-of-range index throws the list's ArgumentOutOfRangeException in this stub, while
        /// Unity throws a UnityException saying the transform child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => ChildrenInternal[index];
        public void SetAsLastSibling()
        {
            World.Version++;
            if (ParentInternal != null) { ParentInternal.ChildrenInternal.Remove(this); ParentInternal.ChildrenInternal.Add(this); }
            else { World.RootsInternal.Remove(GameObjectInternal); World.RootsInternal.Add(GameObjectInternal); }
        }

        static float D(float a, float b) => b == 0 ? a : a / b;
        static Quaternion Norm(Quaternion q)
        {
            var m = (float)System.Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m < 1e-6f ? Quaternion.identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
    }

    public enum Space { World = 0, Self = 1 }
}
