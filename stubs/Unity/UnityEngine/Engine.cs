// Stand-in for Unity's engine services (Time, Input, Touch, Screen, Application, Debug, SystemInfo, SleepTimeout), its enums and its inspector attributes.
using System;
using System.IO;
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)World.Now;
        public static float unscaledTime => (float)World.Now;
        /// <summary>
        /// deltaTime is a fixed 1/60 after the first frame and 0 before it, and unscaledTime always
        /// equals time, whereas Unity measures both from real frame time and timeScale.
        /// </summary>
        public static float deltaTime => World.Frame == 0 ? 0 : World.FrameTime;
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        internal static Vector2 Position;
        internal static bool Held, Down, Up;
        internal static KeyCode? KeyReleased;
        public static Vector3 mousePosition => Position;
        /// <summary>
        /// Only button 0 reports presses, and touches and axes always read as idle, whereas Unity
        /// reads the device.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && Down;
        public static bool GetMouseButtonUp(int button) => button == 0 && Up;
        public static bool GetMouseButton(int button) => button == 0 && Held;
        public static bool GetKeyUp(KeyCode key) => KeyReleased == key;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => default;
        public static float GetAxis(string axisName) => 0;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool multiTouchEnabled { get; set; } = true;
    }

    public static class Screen
    {
        internal static int Width = 1080, Height = 1920;
        internal static float Dpi = 320;
        public static int width => Width;
        public static int height => Height;
        public static float dpi => Dpi;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
        internal static void ResetInternal() { logMessageReceived = null; targetFrameRate = -1; }

        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isPlaying => true;
        public static string persistentDataPath
        {
            get
            {
                // Unity returns a platform data folder; here the folder comes from GAME_DATA_DIR
                // or is savedata under the working directory, and it is created on every read.
                var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "savedata");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static void OpenURL(string url) => World.Print("url: " + url);
    }

    public static class Debug
    {
        public static bool isDebugBuild => false;
        public static void Log(object message) => Write(message, LogType.Log, "log: ");
        public static void LogWarning(object message) => Write(message, LogType.Warning, "log: warning: ");
        public static void LogError(object message) => Write(message, LogType.Error, "log: error: ");
        public static void LogException(Exception exception)
        {
            World.Print("log: exception: " + exception.GetType().Name + ": " + exception.Message);
            Application.RaiseLog(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
        static void Write(object message, LogType type, string prefix)
        {
            var s = message?.ToString() ?? "Null";
            World.Print(prefix + s);
            Application.RaiseLog(s, "", type);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "5f2b8c0e9a7d4e13b6c1a2f3d4e5f607";
    }

    public enum KeyCode { None = 0, Escape = 27 }
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }
    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    [AttributeUsage(AttributeTargets.Field)]
    public class PropertyAttribute : Attribute { }
    /// <summary>
    /// These attributes drop their arguments, whereas Unity's keep them in public fields such as
    /// header, min and max.
    /// </summary>
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { internal Type type; public RequireComponent(Type requiredComponent) { type = requiredComponent; } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}

namespace UnityEngine.Serialization { internal static class Namespace { } }
namespace UnityEngine.Assertions { internal static class Namespace { } }
