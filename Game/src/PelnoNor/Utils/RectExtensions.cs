/*
 * Returns a copy of a Rect with its x, y, width or height replaced (Set) or offset (Add), keeping
 * the other three values.
 */
using UnityEngine;

namespace PelnoNor.Utils
{
    public static class RectExtensions
    {
        /*
         * Immutable extension methods
         */
        public static Rect SetX(this Rect rect, float x)
        {
            return new Rect(x, rect.yMin, rect.width, rect.height);
        }

        public static Rect SetY(this Rect rect, float y)
        {
            return new Rect(rect.xMin, y, rect.width, rect.height);
        }

        public static Rect SetWidth(this Rect rect, float width)
        {
            return new Rect(rect.xMin, rect.yMin, width, rect.height);
        }

        public static Rect SetHeight(this Rect rect, float height)
        {
            return new Rect(rect.xMin, rect.yMin, rect.width, height);
        }

        public static Rect AddX(this Rect rect, float x)
        {
            // Shifting x keeps the width, so the whole rect moves: (10, 20, 100, 50) with AddX(5)
            // starts at 15 and ends at 115.
            return new Rect(rect.xMin + x, rect.yMin, rect.width, rect.height);
        }

        public static Rect AddY(this Rect rect, float y)
        {
            return new Rect(rect.xMin, rect.yMin + y, rect.width, rect.height);
        }

        public static Rect AddWidth(this Rect rect, float width)
        {
            // Width changes keep xMin, so the rect grows or shrinks at its right edge;
            // AddWidth(30) turns a width of 100 into 130.
            return new Rect(rect.xMin, rect.yMin, rect.width + width, rect.height);
        }

        public static Rect AddHeight(this Rect rect, float height)
        {
            return new Rect(rect.xMin, rect.yMin, rect.width, rect.height + height);
        }
    }
}
