using PelnoNor.Utils;
using UnityEngine;

namespace PelnoNor.ScreenSystem
{
    /// <summary>
    /// Base of every screen. Show runs OnFirstLoad (the first time only), OnAppearing and DoShow;
    /// DoShow reports the end of its animation with OnScreenAppeared, which runs OnAppeared. Hide
    /// runs OnDisappearing and DoHide, which reports with OnScreenDisappeared.
    /// </summary>
    public class GUIScreen : MonoBehaviour
    {
        private Canvas _parentCanvas;
        private bool _loaded;

        public bool isAppearing { get; private set; }
        public bool isDisappearing { get; private set; }

        /// <summary>
        /// The canvas above the screen, found even while the screen is inactive and has not woken.
        /// </summary>
        public Canvas parentCanvas
        {
            get
            {
                if (_parentCanvas == null)
                {
                    _parentCanvas = transform.GetComponentInParentOnlyAlways<Canvas>();
                }

                return _parentCanvas;
            }
        }

        public virtual bool ScreenIgnoresBackStack
        {
            get { return false; }
        }

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        public void Show(object parameter)
        {
            if (!_loaded)
            {
                _loaded = true;
                OnFirstLoad();
            }

            OnAppearing(parameter);
            // A hide cut short by this show never reports, so its flag is cleared here.
            isDisappearing = false;
            isAppearing = true;
            DoShow();
        }

        public void Hide()
        {
            OnDisappearing();
            isAppearing = false;
            isDisappearing = true;
            DoHide();
        }

        protected void OnScreenAppeared()
        {
            isAppearing = false;
            OnAppeared();
        }

        protected void OnScreenDisappeared()
        {
            isDisappearing = false;
            if (ScreenManager.current != null)
            {
                ScreenManager.current.DisableCanvasIfNotActive(parentCanvas);
            }
        }

        protected virtual void DoShow()
        {
            gameObject.SetActive(true);
            OnScreenAppeared();
        }

        protected virtual void DoHide()
        {
            gameObject.SetActive(false);
            OnScreenDisappeared();
        }

        protected virtual void OnFirstLoad()
        {
        }

        protected virtual void OnAppearing(object objParam)
        {
        }

        protected virtual void OnAppeared()
        {
        }

        protected virtual void OnDisappearing()
        {
        }
    }
}
