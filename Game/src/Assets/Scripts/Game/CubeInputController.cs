/*
 * Turns left-mouse input into select, drag and release events for the cube view, optionally
 * requiring the button to be held still for a delay before anything is selected. Update sends each
 * frame's button state to one of three handlers. The handlers share the press position, the press
 * time and two flags across frames. In immediate mode a press selects and later held frames raise
 * drag events. In long-click mode held frames report progress until the delay passes, then select,
 * or cancel if the pointer strays too far. Each handled release raises the unselect event.
 */
using GarleVia.Utils.Extensions;
using PelnoNor.Utils;
using UnityEngine;

namespace Assets.Scripts.Game
{
    public class CubeInputController : MonoBehaviour
    {
        #region Properties and Fields

        public bool selectAfterLongClickOnly;
        /// <summary>
        /// Tolerance for pointer drift during a long click, in density-independent units that
        /// longClickPixelArea converts to pixels.
        /// </summary>
        public int longClickDipArea = 12;
        /// <summary>
        /// Seconds the button must be held in long-click mode before selection fires.
        /// </summary>
        public float longClickDelay = 1f;
        public bool noClickOverUI;

        private Vector3 _initialPosition;
        private float _lastClickTime;
        private bool _isClicking;
        private bool _noClickUntilNextMouseDown;

        /// <summary>
        /// True between a handled press and the next release; a press skipped over UI leaves it
        /// unchanged.
        /// </summary>
        public bool hasActiveInput { get; private set; }

        /// <summary>
        /// Converts dips to pixels against a 160 dpi baseline: 12 dips on a 320 dpi screen gives 24
        /// pixels.
        /// </summary>
        private float longClickPixelArea
        {
            get { return longClickDipArea * App.current.screenDpi / 160f; }
        }

        #endregion

        #region Events

        public event System.Action<Vector2> LongClickStarted;
        public event System.Action<Vector2, float> LongClickPending;
        public event System.Action<bool> LongClickCancelled;
        public event System.Action<Vector2> PerformSelect;
        public event System.Action<Vector2> PerformMove;
        public event System.Action<Vector2> PerformUnselect;

        #endregion

        private void Update()
        {
            // A press over UI is skipped when noClickOverUI is set, and the held button then
            // neither selects nor cancels until the next press.
            if (Input.GetMouseButtonDown(0) && !(noClickOverUI && ScreenUtils.IsPointerOverUIObject()))
            {
                HandleMouseDown(Input.mousePosition);
            }
            else if (Input.GetMouseButtonDown(0))
            {
                _noClickUntilNextMouseDown = true;
            }
            else if (Input.GetMouseButton(0))
            {
                // GetMouseButton is also true on the press frame, but the else-if chain keeps that
                // frame out of the move handler; after that it runs on every held frame, whether
                // or not the pointer moved.
                HandleMouseMove(Input.mousePosition);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                HandleMouseUp(Input.mousePosition);
            }
        }

        private void HandleMouseDown(Vector2 mousePosition)
        {
            hasActiveInput = true;
            _noClickUntilNextMouseDown = false;

            // if player has to long click, we don't perform selection and instead start the timer
            if (selectAfterLongClickOnly)
            {
                // Start position and time are kept for the drift and delay checks in
                // HandleMouseMove.
                _initialPosition = mousePosition;
                _lastClickTime = Time.time;
                // False marks the pending long-click phase; HandleMouseMove sets it true once the
                // delay has passed.
                _isClicking = false;
                if (LongClickStarted != null)
                {
                    LongClickStarted(mousePosition);
                }
            }
            // otherwise we simply select the current block
            else
            {
                // True sends the following held frames to PerformMove instead of the long-click
                // checks.
                _isClicking = true;
                if (PerformSelect != null)
                {
                    PerformSelect(mousePosition);
                }
            }
        }

        private void HandleMouseMove(Vector2 mousePosition)
        {
            // Already selected, so each held frame is a drag.
            if (_isClicking)
            {
                if (PerformMove != null)
                {
                    PerformMove(mousePosition);
                }
            }
            else if (selectAfterLongClickOnly && !_noClickUntilNextMouseDown)
            {
                // check if we've exceeded the max distance allowed for a long click
                if (Vector3.Distance(_initialPosition, mousePosition) > longClickPixelArea)
                {
                    // Leaving the drift radius ends this long click, and the flag stops further
                    // checks until the next press.
                    _noClickUntilNextMouseDown = true;
                    if (LongClickCancelled != null)
                    {
                        LongClickCancelled(true);
                    }
                    return;
                }
                // Time held since the press; the long click completes on the first held frame at
                // or past the delay, even if the pointer never moved.
                float elapsed = Time.time - _lastClickTime;
                if (elapsed >= longClickDelay)
                {
                    _isClicking = true;
                    if (PerformSelect != null)
                    {
                        PerformSelect(mousePosition);
                    }
                }
                else if (LongClickPending != null)
                {
                    // Progress fraction below 1: with a 1 s delay, 0.25 s held reports 0.25.
                    LongClickPending(mousePosition, elapsed/longClickDelay);
                }
            }
        }

        private void HandleMouseUp(Vector2 mousePosition)
        {
            // Cleared before the events fire, so handlers already see input as finished.
            hasActiveInput = false;

            // Raised on every handled release, whether or not a selection happened.
            if (PerformUnselect != null)
            {
                PerformUnselect(mousePosition);
            }

            // cancel long click if it happened with a mouse up
            if (selectAfterLongClickOnly && !_isClicking)
            {
                if (LongClickCancelled != null)
                {
                    LongClickCancelled(true);
                }
            }
            // Cleared after the test above, so a release after a long-click selection cancels nothing.
            _isClicking = false;
        }
    }
}
