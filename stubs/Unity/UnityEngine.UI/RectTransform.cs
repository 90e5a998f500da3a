// Stand-in for Unity's UnityEngine.RectTransform, Canvas and CanvasGroup: UI rects with pivot and anchors in the middle, the canvas scale, the group alpha.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 size;

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Vector2 sizeDelta { get => size; set => size = value; }
        public Rect rect => new Rect(-size.x / 2, -size.y / 2, size.x, size.y);

        // Sum of the local positions of t and its parents, up to but without `stop` (the whole chain when stop is not above t).
        internal static Vector2 SumPositions(Transform t, Transform stop)
        {
            float x = 0, y = 0;
            for (; t != null && !ReferenceEquals(t, stop); t = t.ParentInternal) { x += t.localPosition.x; y += t.localPosition.y; }
            return new Vector2(x, y);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1;

        // The top-most canvas above t (t included), or null: it sets the scale and is laid at the screen centre.
        internal static Canvas RootOf(Transform t)
        {
            Canvas root = null;
            for (; t != null; t = t.ParentInternal) { var c = t.gameObject.GetComponent<Canvas>(); if (c != null) root = c; }
            return root;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
    }
}
