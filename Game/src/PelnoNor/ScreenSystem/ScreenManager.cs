/*
 * Runs screen navigation through a static current instance: Awake collects every GUIScreen and
 * leaves it inactive, Start shows mainScreen, and GoToScreen, ShowPopup and NavigateBack all
 * funnel into DisplayScreen. DisplayScreen hides the outgoing screen, pushes it on a back stack
 * and shows the new one, raising ScreenWillChange before and ScreenDidChange after. Popups leave
 * the screen below visible, and Escape walks the back stack until it is empty, then sends the
 * Android app to the background.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace PelnoNor.ScreenSystem
{
    public class ScreenManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; the last ScreenManager to wake is the one kept.
        /// </summary>
        public static ScreenManager current;
        
        public GUIScreen mainScreen;

        /// <summary>
        /// One displayed screen, the parameter passed to its Show, and whether it was opened as a
        /// popup.
        /// </summary>
        private sealed class ScreenInfo
        {
            public readonly GUIScreen screen;
            public readonly object parameter;
            public readonly bool isPopup;

            public ScreenInfo(GUIScreen screen, object parameter, bool isPopup = false)
            {
                this.screen = screen;
                this.parameter = parameter;
                this.isPopup = isPopup;
            }
        }

        public delegate void ScreenChangeEventHandler(GUIScreen previousScreen, GUIScreen newScreen);
        public event ScreenChangeEventHandler ScreenWillChange;
        public event ScreenChangeEventHandler ScreenDidChange;

        /// <summary>
        /// Screens to return to; NavigateBack pops them in reverse order of display.
        /// </summary>
        private Stack<ScreenInfo> _backstack;
        private ScreenInfo _currentScreenInfo;
        private List<GUIScreen> _screens;

        public GUIScreen displayedScreen
        {
            // _currentScreenInfo is null until Start displays mainScreen, so reading this earlier
            // throws.
            get { return _currentScreenInfo.screen; }
        }

        private void Awake()
        {
            current = this;
            _backstack = new Stack<ScreenInfo>();
            _screens = new List<GUIScreen>();

            // FindObjectsOfTypeAll also returns inactive objects, so screens are found even though
            // they start deactivated.
            var screens = Resources.FindObjectsOfTypeAll<GUIScreen>();
            foreach (var screen in screens)
            {
                _screens.Add(screen);
                InitializeScreen(screen);
            }
        }

        private void Start()
        {
            GoToScreen(mainScreen);
        }

        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape)) NavigateBack();
        }

        /// <summary>
        /// Turning the canvas on and then the screen lets the screen's components run Awake once;
        /// both are then turned off again so they start hidden.
        /// </summary>
        private static void InitializeScreen(GUIScreen screen)
        {
            screen.parentCanvas.gameObject.SetActive(true);
            screen.gameObject.SetActive(true);
            screen.gameObject.SetActive(false);
            screen.parentCanvas.gameObject.SetActive(false);
        }

        /// <summary>
        /// Passing the current screen as fromScreenInfo marks the move as backward, so
        /// DisplayScreen does not push it onto the stack again.
        /// </summary>
        public void NavigateBack()
        {
            if (_backstack.Count > 0)
            {
                var screenInfo = _backstack.Pop();
                DisplayScreen(screenInfo, _currentScreenInfo);
            }
            else
            {
                ExitApplication();
            }
        }

        public void GoToScreen(GUIScreen screen)
        {
            GoToScreen(screen, null);
        }

        public void GoToScreen(GUIScreen screen, object parameter)
        {
            // Null or the already displayed screen is ignored and raises no events; ShowPopup has
            // no such check.
            if (screen == null || (_currentScreenInfo != null && _currentScreenInfo.screen == screen)) return;
            DisplayScreen(new ScreenInfo(screen, parameter));
        }

        public void GoToScreen<T>(object parameter = null) where T : GUIScreen
        {
            // Takes the first collected screen that is a T or derives from it.
            GUIScreen screen = _screens.Find(s => s is T);
            if (screen != null)
            {
                GoToScreen(screen, parameter);
            }
            else
            {
                Debug.LogError("Can't find screen of type " + typeof (T).FullName);
            }
        }

        public void ShowPopup(GUIScreen popup)
        {
            ShowPopup(popup, null);
        }

        public void ShowPopup(GUIScreen popup, object parameter)
        {
            DisplayScreen(new ScreenInfo(popup, parameter, true));
        }

        public void ShowPopup<T>(object parameter = null) where T : GUIScreen
        {
            GUIScreen screen = _screens.Find(s => s is T);
            if (screen != null)
            {
                ShowPopup(screen, parameter);
            }
            else
            {
                Debug.LogError("Can't find popup of type " + typeof (T).FullName);
            }
        }

        /// <summary>
        /// fromScreenInfo is null for forward moves and holds the screen being left when
        /// NavigateBack calls this.
        /// </summary>
        private void DisplayScreen(ScreenInfo newScreenInfo, ScreenInfo fromScreenInfo = null)
        {
            if (ScreenWillChange != null)
                ScreenWillChange(_currentScreenInfo != null ? _currentScreenInfo.screen : null, newScreenInfo.screen);

            newScreenInfo.screen.parentCanvas.gameObject.SetActive(true);

            // Opening a popup keeps the current screen visible beneath it; going back hides the
            // screen being left, whether or not it is a popup.
            if (_currentScreenInfo != null && (!newScreenInfo.isPopup || fromScreenInfo != null))
                _currentScreenInfo.screen.Hide();

            // Only forward moves push, and a screen whose ScreenIgnoresBackStack is true is never
            // pushed.
            if (_currentScreenInfo != null && fromScreenInfo == null && !_currentScreenInfo.screen.ScreenIgnoresBackStack)
            {
                _backstack.Push(_currentScreenInfo);
            }

            // Going back from a popup reveals a screen that was never hidden, so Show is not
            // called again; e.g. Main, ShowPopup(P), Escape: P hides and Main is left as it was.
            if(fromScreenInfo == null || !fromScreenInfo.isPopup)
                newScreenInfo.screen.Show(newScreenInfo.parameter);

            var oldScreenInfo = _currentScreenInfo;
            _currentScreenInfo = newScreenInfo;

            if (ScreenDidChange != null)
                ScreenDidChange(oldScreenInfo != null ? oldScreenInfo.screen : null, newScreenInfo.screen);
        }

        /// <summary>
        /// Deactivates the canvas only when none of its direct children is active in hierarchy; a
        /// single active child keeps it on.
        /// </summary>
        public void DisableCanvasIfNotActive(Canvas canvas)
        {
            var trans = canvas.transform;
            int childCount = trans.childCount;
            bool keepCanvasActive = false;
            for (int i = 0; i < childCount; i++)
            {
                var child = trans.GetChild(i);
                if (child.gameObject.activeInHierarchy)
                {
                    keepCanvasActive = true;
                    break;
                }
            }

            if (!keepCanvasActive)
            {
                canvas.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Stack enumeration starts at the top, so the screen NavigateBack would return to is
        /// listed first.
        /// </summary>
        public void PrintBackstack()
        {
            StringBuilder sb = new StringBuilder("Screen backstack :\n");
            foreach (var backstackItem in _backstack)
            {
                sb.Append(backstackItem.screen.GetType().Name).Append("\n");
            }

            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Calls the Android activity's moveTaskToBack, which sends the app to the background
        /// instead of quitting it.
        /// </summary>
        private static void ExitApplication()
        {
            using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                var activity = player.GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call<bool>("moveTaskToBack", true);
            }
        }
    }
}
