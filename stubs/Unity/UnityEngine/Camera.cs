// Stand-in for Unity's UnityEngine.Camera (orthographic projection math), Collider/BoxCollider, Physics.Raycast and RaycastHit.
using System;
using StandIn;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        Rect? pixels;
        public float orthographicSize { get; set; } = 5;
        internal float nearClipPlane = 0.3f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Rect pixelRect
        {
            // Once pixelRect has been set, that stored rectangle is returned even if rect or the
            // screen size changes later, whereas Unity always derives pixelRect from rect and the
            // current screen.
            get => pixels ?? new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
            set { pixels = value; rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }
        float Aspect { get { var p = pixelRect; return p.height == 0 ? 1 : p.width / p.height; } }

        /// <summary>
        /// Always orthographic, unlike Unity, whose cameras use perspective projection unless
        /// orthographic is set.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = orthographicSize, w = h * Aspect; var p = pixelRect;
            return new Vector3(p.x + (l.x / w + 1) / 2 * p.width, p.y + (l.y / h + 1) / 2 * p.height, l.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var p = pixelRect; float h = orthographicSize, w = h * Aspect;
            var l = new Vector3(((position.x - p.x) / p.width * 2 - 1) * w, ((position.y - p.y) / p.height * 2 - 1) * h, position.z);
            return transform.position + transform.rotation * l;
        }
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            return new Ray(origin, transform.forward);
        }
    }

    public class Collider : Component { public bool enabled { get; set; } = true; }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // Slab test in the box's own space; returns the world distance along the ray, or null.
        internal float? Hit(Ray ray, out Vector3 point)
        {
            point = default;
            var m = transform.WorldMatrix; var inv = m.Inverse();
            Vector3 o = inv.Point(ray.origin), d = inv.Vector(ray.direction), lo = center - size / 2, hi = center + size / 2;
            float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
            float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, l = { lo.x, lo.y, lo.z }, h = { hi.x, hi.y, hi.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dd[i]) < 1e-9) { if (oo[i] < l[i] || oo[i] > h[i]) return null; continue; }
                float a = (l[i] - oo[i]) / dd[i], b = (h[i] - oo[i]) / dd[i];
                t0 = Math.Max(t0, Math.Min(a, b)); t1 = Math.Min(t1, Math.Max(a, b));
            }
            if (t1 < t0 || t0 < 0) return null;   // like Unity, a ray starting inside the box does not hit it
            point = m.Point(o + d * t0);
            return Vector3.Distance(ray.origin, point);
        }
    }

    public struct RaycastHit
    {
        public Transform transform => collider == null ? null : collider.transform;
        internal Collider collider;
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Only enabled BoxColliders on active objects are tested, whereas Unity's Raycast also
        /// tests other collider shapes.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default; float best = float.PositiveInfinity;
            foreach (BoxCollider b in World.Find(typeof(BoxCollider), false))
                if (b.enabled && b.Hit(ray, out var p) is float d && d < best) { best = d; hitInfo = new RaycastHit { collider = b, point = p, distance = d }; }
            return best < float.PositiveInfinity;
        }
    }
}
