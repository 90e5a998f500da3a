/*
 * Wraps Android Java calls for sharing, logging, the app version and a local date string, and
 * shows native dialogs through MNPopup. The Java class wrappers and the current activity are
 * looked up anew on each access, so nothing is cached between calls. NativeToast does nothing and
 * returns true.
 */
using UnityEngine;

namespace PelnoNor.Utils
{
  public static class NativeUtils
  {

    public static void Share( string title, string text, string imagePath = null, string imageMimeType = null )
    {

          androidSocialUtils.CallStatic( "shareWithImageAsset", title, text, imagePath, imageMimeType );

    }

    public static bool NativeToast( string text )
    {
      return true;
    }

    public static void NativeLog( string text )
    {


      var androidLog = new AndroidJavaClass( "android.util.Log" );
      // Writes at info level under the tag Unity-NativeLog; the int result is ignored.
      androidLog.CallStatic<int>( "i", "Unity-NativeLog", text );

    }

    public static string AppVersionName
    {
      get
      {
                var activity = androidActivity;
                var pm = activity.Call<AndroidJavaObject>( "getPackageManager" );
                var packageName = activity.Call<string>( "getPackageName" );


                // Flags of 0 ask for no optional data; versionName is read from the returned
                // PackageInfo.
                var info = pm.Call<AndroidJavaObject>( "getPackageInfo", packageName, 0 );

                return info.Get<string>( "versionName" );

      }
    }

    public static string LocalDateShortString
    {
      get { return androidUtils.CallStatic<string>( "getLocalDateShortString" ); }
    }

    public static AndroidJavaObject androidActivity
    {
      get
      {
        var unityPlayerClass = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );

        // Reads UnityPlayer's static currentActivity, the activity hosting the player.
        return unityPlayerClass.GetStatic<AndroidJavaObject>( "currentActivity" );
      }
    }

    public static NativeEvents nativeEvents = null;

    public static AndroidJavaClass androidSocialUtils
    {
      get { return new AndroidJavaClass( "net.torbefen.unity3d.plugin.SocialUtils" ); }
    }

    public static AndroidJavaClass androidDialogUtils
    {
      get { return new AndroidJavaClass( "net.torbefen.unity3d.plugin.DialogUtils" ); }
    }

    public static AndroidJavaClass androidUtils
    {
      get { return new AndroidJavaClass( "net.torbefen.unity3d.plugin.Utils" ); }
    }

    public static void ShowConfirmNativeDialog( string title, string message, string ok, string cancel, System.Action<bool> onResult )
    {
            MNPopup popup = new MNPopup( title, message );
            // The ok button reports true and the cancel button reports false.
            popup.AddAction( ok, () => onResult( true ) );
            popup.AddAction( cancel, () => onResult( false ) );
            popup.Show();

    }

    public static void ShowNativeDialog( string title, string message, string okButtonText )
    {
      var dialog = new MNPopup( title, message );
      // The button's action is empty, so there is nothing to report back.
      dialog.AddAction( okButtonText, () => {} );
      dialog.Show();
    }

    public static void ShowNativeDialog( string message, string okButtonText )
    {
      // Passes a null title.
      ShowNativeDialog( null, message, okButtonText );
    }

    /// <summary>
    /// Bridges Java's DialogInterface.OnClickListener to a C# action. Java calls onClick by name,
    /// so its signature must match the interface method.
    /// </summary>
    private sealed class AndroidDialogClickListener : AndroidJavaProxy
    {
      private readonly System.Action _action;

      public AndroidDialogClickListener( System.Action action )
        : base( "android.content.DialogInterface$OnClickListener" )
      {
        _action = action;
      }

      public void onClick( AndroidJavaObject dialog, int which )
      {
        // A null action makes the click a no-op, and the index of the pressed button is ignored.
        if( _action != null ) _action();
      }
    }
  }
}
