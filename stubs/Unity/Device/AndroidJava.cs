// Stand-in for Unity's AndroidJavaObject/AndroidJavaClass/AndroidJavaProxy: the simulated phone answers the game's Java calls by class and member name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Routes every Java call to AndroidPhone.Answer, which matches "class.method" and either
    /// returns canned values or prints. Fields live in a dictionary on each object; getPackageInfo
    /// fills versionName, and Display.getMetrics fills densityDpi from Screen.dpi, rounded.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string ClassName;
        internal readonly Dictionary<string, object> Fields = new Dictionary<string, object>();

        public AndroidJavaObject(string className, params object[] args)
        {
            ClassName = className;
            if (className == "android.util.DisplayMetrics")
            {
                Fields["densityDpi"] = 0;
            }
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)AndroidPhone.Answer(this, methodName, args);
        }

        public void Call(string methodName, params object[] args)
        {
            AndroidPhone.Answer(this, methodName, args);
        }

        /// <summary>
        /// Uses the same lookup as Call, so static and instance calls are not told apart here,
        /// unlike Unity.
        /// </summary>
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)AndroidPhone.Answer(this, methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            AndroidPhone.Answer(this, methodName, args);
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            object value;
            if (!Fields.TryGetValue(fieldName, out value))
            {
                throw AndroidPhone.NoSuch(ClassName, fieldName);
            }
            return (FieldType)value;
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (ClassName == AndroidPhone.UnityPlayer && fieldName == "currentActivity")
            {
                return (FieldType)(object)new AndroidJavaObject(AndroidPhone.Activity);
            }
            throw AndroidPhone.NoSuch(ClassName, fieldName);
        }

        /// <summary>
        /// Releases nothing, unlike Unity, where Dispose frees the underlying Java reference.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }

    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface)
        {
        }
    }

    /// <summary>The simulated phone's Java side: one answer per class and member the game calls.</summary>
    internal static class AndroidPhone
    {
        internal const string UnityPlayer = "com.unity3d.player.UnityPlayer";
        internal const string Activity = "com.unity3d.player.UnityPlayerActivity";
        internal const string PackageName = "com.example.cubepuzzle";
        private const string Plugin = "net.torbefen.unity3d.plugin.";

        private static int DensityDpi
        {
            get { return (int)Math.Round(Screen.dpi); }
        }

        internal static object Answer(AndroidJavaObject target, string method, object[] args)
        {
            switch (target.ClassName + "." + method)
            {
                case Plugin + "Utils.getDisplayMetricsDensityDpi":
                    return DensityDpi;
                case Plugin + "Utils.getLocalDateShortString":
                    return DateTime.Now.ToShortDateString();
                case Plugin + "SocialUtils.shareWithImageAsset":
                    var parts = new List<string>();
                    foreach (var arg in args)
                    {
                        if (!string.IsNullOrEmpty(arg as string)) parts.Add(((string)arg).Replace("\n", " "));
                    }
                    StandIn.World.Print("share: " + string.Join(" | ", parts));
                    return null;
                case "android.util.Log.i":
                    StandIn.World.Print("log: I/" + args[0] + ": " + args[1]);
                    return 0;
                case Activity + ".moveTaskToBack":
                    StandIn.World.End();
                    return true;
                case Activity + ".getPackageName":
                    return PackageName;
                case Activity + ".getPackageManager":
                    return new AndroidJavaObject("android.content.pm.PackageManager");
                case "android.content.pm.PackageManager.getPackageInfo":
                    if ((string)args[0] != PackageName) throw NoSuch("android.content.pm.PackageManager", "package " + args[0]);
                    var info = new AndroidJavaObject("android.content.pm.PackageInfo");
                    info.Fields["versionName"] = StandIn.Device.AppVersion;
                    return info;
                case Activity + ".getWindowManager":
                    return new AndroidJavaObject("android.view.WindowManager");
                case "android.view.WindowManager.getDefaultDisplay":
                    return new AndroidJavaObject("android.view.Display");
                case "android.view.Display.getMetrics":
                    ((AndroidJavaObject)args[0]).Fields["densityDpi"] = DensityDpi;
                    return null;
                default:
                    throw NoSuch(target.ClassName, method);
            }
        }

        /// <summary>
        /// Unity reports a missing Java member with an AndroidJavaException; this stub throws
        /// InvalidOperationException.
        /// </summary>
        internal static Exception NoSuch(string className, string member)
        {
            return new InvalidOperationException("the simulated phone has no Java member " + className + "." + member);
        }
    }
}
