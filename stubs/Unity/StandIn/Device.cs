// Stand-in for the phone the game runs on: its screen size and density, and the finger and keys that feed UnityEngine.Input.
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    public static class Device
    {
        public static bool PointerOverUI;
        /// <summary>The ad network has no ad to give (as on a network error): interstitial loads fail.</summary>
        public static bool NoAdFill;
        public static string AppVersion = "1.0";

        enum Kind { Press, Move, Release, Key }
        static readonly Queue<(Kind kind, Vector2 p, KeyCode key)> queue = new Queue<(Kind, Vector2, KeyCode)>();

        public static void SetScreen(int width, int height, float dpi = 320) { Screen.Width = width; Screen.Height = height; Screen.Dpi = dpi; }
        public static void Press(Vector2 p) => queue.Enqueue((Kind.Press, p, KeyCode.None));
        public static void Move(Vector2 p) => queue.Enqueue((Kind.Move, p, KeyCode.None));
        public static void Release() => queue.Enqueue((Kind.Release, default, KeyCode.None));
        public static void Key(KeyCode k) => queue.Enqueue((Kind.Key, default, k));

        // At the start of a frame: the one-frame flags clear, then queued input applies up to one press, release or key.
        internal static void ApplyInput()
        {
            Input.Down = Input.Up = false; Input.KeyReleased = null;
            while (queue.Count > 0)
            {
                var (kind, p, key) = queue.Dequeue();
                switch (kind)
                {
                    case Kind.Move: Input.Position = p; continue;
                    case Kind.Press: Input.Position = p; Input.Down = Input.Held = true; break;
                    case Kind.Release: Input.Up = true; Input.Held = false; break;
                    case Kind.Key: Input.KeyReleased = key; break;
                }
                break;
            }
        }

        internal static void ResetInternal()
        {
            queue.Clear(); PointerOverUI = NoAdFill = false; AppVersion = "1.0";
            Input.Position = default; Input.Held = Input.Down = Input.Up = false; Input.KeyReleased = null;
            SetScreen(1080, 1920, 320);
        }
    }
}
