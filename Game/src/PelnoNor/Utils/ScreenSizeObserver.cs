/*
 * Polls Screen.width and Screen.height every frame and raises SizeChanged once per change. The new
 * size is stored before firing, so the next frame stays quiet. Awake records the starting size, so
 * only later changes fire, and makes this instance the static current. FireSizeChanged notifies
 * subscribers even without a change.
 */
using System;
using UnityEngine;

namespace PelnoNor.Utils
{
    /// <summary>
    /// Raises SizeChanged when the screen size changes, checked every frame.
    /// </summary>
    public class ScreenSizeObserver : MonoBehaviour
    {
        public static ScreenSizeObserver current;

        public event Action SizeChanged;

        private int _width;
        private int _height;

        private void Awake()
        {
            current = this;
            _width = Screen.width;
            _height = Screen.height;
        }

        private void Update()
        {
            TestScreenChanged();
        }

        public void TestScreenChanged()
        {
            if (Screen.width == _width && Screen.height == _height)
            {
                return;
            }

            _width = Screen.width;
            _height = Screen.height;
            FireSizeChanged();
        }

        public void FireSizeChanged()
        {
            if (SizeChanged != null)
            {
                SizeChanged();
            }
        }
    }
}
