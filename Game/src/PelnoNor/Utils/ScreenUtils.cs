using UnityEngine;
using UnityEngine.EventSystems;

namespace PelnoNor.Utils
{
    public static class ScreenUtils
    {
        /// <summary>
        /// Screen.dpi, or 160 when the device does not tell it.
        /// </summary>
        public static float ScreenDpi
        {
            get { return Screen.dpi > 0f ? Screen.dpi : 160f; }
        }

        public static bool IsPointerOverUIObject()
        {
            return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
        }
    }
}
