// Stand-in for Unity's UnityEngine.UI.ScrollRect: normalized positions computed from the content's and viewport's rects, setting them moves the content; drags move the content.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Bounds places the content against the viewport on one axis by summing local positions; the
    /// normalized positions and the drags read it and only ever shift the content's
    /// anchoredPosition.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        private Vector2 dragStart, contentStart;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        // The visible window; its own rect when none is set.
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool inertia { get; set; } = true;

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(0, value); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(1, value); }

        internal RectTransform View => m_Viewport != null ? m_Viewport : transform as RectTransform;

        static float Axis(Vector2 v, int axis) => axis == 0 ? v.x : v.y;

        // Content rect min and size, viewport rect min and size, on one axis, in the viewport's space.
        private void Bounds(int axis, out float cMin, out float cSize, out float vMin, out float vSize)
        {
            var view = View;
            float offset = Axis(RectTransform.SumPositions(m_Content, null) - RectTransform.SumPositions(view, null), axis);
            Vector2 cs = m_Content.sizeDelta, vs = view.sizeDelta;
            cSize = Axis(cs, axis); vSize = Axis(vs, axis);
            cMin = offset - cSize / 2; vMin = -vSize / 2;
        }

        private float GetNormalized(int axis)
        {
            if (m_Content == null) return 0;
            Bounds(axis, out var cMin, out var cSize, out var vMin, out var vSize);
            float hidden = cSize - vSize;
            return hidden > 0.0001f ? (vMin - cMin) / hidden : 0;
        }

        private void SetNormalized(int axis, float value)
        {
            if (m_Content == null) return;
            Bounds(axis, out var cMin, out var cSize, out var vMin, out var vSize);
            Move(axis, vMin - value * (cSize - vSize) - cMin);
        }

        private void Move(int axis, float d)
        {
            var p = m_Content.anchoredPosition;
            m_Content.anchoredPosition = axis == 0 ? new Vector2(p.x + d, p.y) : new Vector2(p.x, p.y + d);
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            if (m_Content == null) return;
            dragStart = eventData.position;
            contentStart = m_Content.anchoredPosition;
        }

        // The content follows the finger (screen pixels / canvas scale) on each axis where it is larger than the viewport.
        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (m_Content == null) return;
            var canvas = Canvas.RootOf(transform);
            float scale = canvas != null && canvas.scaleFactor > 0 ? canvas.scaleFactor : 1;
            var delta = eventData.position - dragStart;
            for (int axis = 0; axis < 2; axis++)
            {
                Bounds(axis, out var cMin, out var cSize, out var vMin, out var vSize);
                if (cSize - vSize <= 0.0001f) continue;
                float want = Axis(contentStart, axis) + Axis(delta, axis) / scale;
                float newMin = cMin + want - Axis(m_Content.anchoredPosition, axis);
                // A hard clamp at the edges, where Unity's default elastic movement lets the
                // content overshoot and spring back.
                newMin = Mathf.Clamp(newMin, vMin - (cSize - vSize), vMin);
                Move(axis, newMin - cMin);
            }
        }

        /// <summary>
        /// Empty, and inertia is never read, so no glide follows a drag as it does in Unity.
        /// </summary>
        void IEndDragHandler.OnEndDrag(PointerEventData eventData) { }
    }
}
