using UnityEngine;
using PelnoNor.Utils;
using System;
using System.Linq;
using System.Collections.Generic;

public class CubeRotationController : MonoBehaviour
{
    /// <summary>
    /// The cube's (theta - phi) delta will be increased depending on the average acceleration of the user's input. The acceleration is 
    /// calculated using the distance between two consecutive input points (frames).
    /// </summary>
    [Serializable]
    public sealed class InputSpeedIncrease
    {
        public bool enabled;
        /// <summary>
        /// The input speed multiplier will only be applied when the cube has slowdown enabled (cube GameObject's isSlowdown property).
        /// </summary>
        public bool onlyIfSlowdown;
        /// <summary>
        /// The input distance, in pixels/DPI (screen pixels per inch*), between 2 input points that will give a speed multiplier of 1.
        /// </summary>
        public float startAtDPIDelta = 0f;
        /// <summary>
        /// The input distance, in pixels/DPI (screen pixels per inch*), between 2 input points that will give the max speed multiplier (see maxSpeedMultiplier).
        /// </summary>
        public float stopAtDPIDelta = 0f;
        /// <summary>
        /// On how many "<see cref="Update"/>" frame do we calculate the delta average.
        /// </summary>
        /// <seealso cref="currentAverageDelta"/>
        public int averageOnFrameCount;
        /// <summary>
        /// The multiplier to apply to cube's (theta - phi) delta will be increased depending on the average acceleration of the user's input. 
        /// The acceleration is calculated using the distance between two consecutive input points (frames).
        /// </summary>
        public float maxSpeedMultiplier = 1f;
        /// <summary>
        /// The average distance traveled by the input during the last X frames (see <see cref="averageOnFrameCount"/>).
        /// </summary>
        [ReadOnly] public float currentAverageDelta;
        /// <summary>
        /// The last multiplier used
        /// </summary>
        [ReadOnly] public float currentMultiplier;
    }

    public enum InputMode
    {
        RelativeToScreenDpi,
        RelativeToCubeWorldWidth,
    }

    #region Fields

    [Header("Configuration")]
    public InputMode inputMode;
    /// <summary>
    /// A list of input point distances (points between 2 input positions)
    /// </summary>
    private readonly LinkedList<float> _inputDeltaHistory = new LinkedList<float>();
    /// <summary>
    /// The maximum rotation speed on theta (horizontal) axis.
    /// </summary>
    public float thetaSpeed = 100f;
    /// <summary>
    /// The maximum rotation speed on phi (vertical) axis.
    /// </summary>
    public float phiSpeed = 100f;
    /// <summary>
    /// The speed factor to use when the cube is in slowdown mode (see <see cref="isSlowdown"/>)
    /// </summary>
    public float slowdownFactor = .5f;
    /// <summary>
    /// The speed increase settings depending on the user's input acceleration
    /// </summary>
    public InputSpeedIncrease inputSpeedIncrease;
    /// <summary>
    /// Is the cube currently in slowdown mode (it goes slower than usual if so)
    /// </summary>
    public bool isSlowdown = false;
    /// <summary>
    /// When used with slowdown mode (see <see cref="isSlowdown"/>), the cube rotation can be reversed when not in slowdown mode
    /// </summary>
    public bool reverseRotationWhenNotSlowdown;

    public bool noClickOverUI;

    [Header("Scene Objects")]
    /// <summary>
    /// The cube to rotate
    /// </summary>
    public GameCube gameCube;
    /// <summary>
    /// The cube game camera
    /// </summary>
    public Camera gameCamera;

    /// <summary>
    /// Screen width when inputMode == RelativeToCubeWorldWidth
    /// </summary>
    private int _screenWidth;
    /// <summary>
    /// Ratio between screen width and 3D face width in world 
    /// </summary>
    private float _cubeFaceWidthToScreenWidthRatio;
    /// <summary>
    /// Whether to used the last input position for delta calculation or not
    /// </summary>
    private bool _hasLastInputPosition;
    private Vector2 _lastInputPosition;
    private bool _ignoreEventsUntilNextClick;

    #endregion

    #region Properties

    /// <summary>
    /// The speed increase multiplier depending on the user's input's acceleration
    /// </summary>
    float currentInputSpeedMultiplier
    {
        get
        {
            float multiplier = 1f;

            float startAtInputDelta = inputSpeedIncrease.startAtDPIDelta;
            float endAtInputDelta = inputSpeedIncrease.stopAtDPIDelta;

            // The ramp needs a non-negative range of non-zero width, otherwise the multiplier
            // stays at 1; the history is never empty here because AddInputDelta runs just before
            // this getter.
            if (startAtInputDelta >= 0 && endAtInputDelta >= 0 && startAtInputDelta != endAtInputDelta)
            {
                float inputAverage = _inputDeltaHistory.Average();

                // clamp the average to the constraints.
                if (inputAverage < startAtInputDelta) inputAverage = startAtInputDelta;
                // If stop is below start the two clamps pin the average to stop, so the ramp runs
                // downwards instead.
                if (inputAverage > endAtInputDelta) inputAverage = endAtInputDelta;

                // compute the multiplier from constraints
                multiplier = 1 + ((inputAverage - startAtInputDelta) / (endAtInputDelta - startAtInputDelta)) * (inputSpeedIncrease.maxSpeedMultiplier - 1);
            }

            return multiplier;
        }
    }

    #endregion

    #region Methods

    public void UpdateMeasurements()
    {
        if (gameCube == null || gameCamera == null)
        {
            return;
        }

        _screenWidth = Screen.width;
        // The ratio is zero until this has run with both references set, which makes
        // RelativeToCubeWorldWidth input do nothing.
        _cubeFaceWidthToScreenWidthRatio = gameCube.faceWorldWidth / gameCamera.GetOrthographicCameraWorldSize().x;
    }

    private void Update()
    {
        bool touchBegan = false, touchMoved = false, touchEnded = false;

        var inputPosition = (Vector2)Input.mousePosition;

        if (Input.GetMouseButtonDown(0))
        {
            touchBegan = true;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            touchEnded = true;
        }
        else if (Input.GetMouseButton(0))
        {
            touchMoved = true;
        }

        // update "return to wait click again..." status.
        if (touchBegan)
        {
            // A press that starts over UI blocks cube rotation until the next press, even when the
            // drag later leaves the UI.
            _ignoreEventsUntilNextClick = noClickOverUI && ScreenUtils.IsPointerOverUIObject();
        }

        // ignore if waiting for mouseup, or just mouseup...
        if (_ignoreEventsUntilNextClick || touchEnded)
        {
            // Forgetting the last position makes the next press restart delta tracking rather than
            // jump from a stale point.
            _hasLastInputPosition = false;
            return;
        }

        // reset the stored position at the first frame after press
        if (touchBegan || !_hasLastInputPosition)
        {
            _lastInputPosition = inputPosition;
            _hasLastInputPosition = true;

            // The acceleration average starts over on each new drag, so a fast drag never speeds
            // up the next one.
            _inputDeltaHistory.Clear();
            return;
        }

        // nothing more to do if not moving (mouse or touch)
        if (!touchMoved)
        {
            return;
        }

        Vector2 delta = inputPosition - _lastInputPosition;
        _lastInputPosition = inputPosition;

        if (inputMode == InputMode.RelativeToScreenDpi)
        {
            // inverse the speed when device is in HD
            float speedMul = 160.0f / App.current.screenDpi;
            delta.x = delta.x * this.thetaSpeed * speedMul * 0.02f;
            delta.y = delta.y * this.phiSpeed * speedMul * 0.02f;
        }
        else if (inputMode == InputMode.RelativeToCubeWorldWidth)
        {
            // Guards the division below against a zero or unset ratio.
            if (_cubeFaceWidthToScreenWidthRatio <= .00001f)
            {
                // no solution.
                return;
            }

            // Both axes divide by screen width so horizontal and vertical drags keep the same
            // scale.
            delta.x = delta.x / _screenWidth / _cubeFaceWidthToScreenWidthRatio * thetaSpeed;
            delta.y = delta.y / _screenWidth / _cubeFaceWidthToScreenWidthRatio * phiSpeed;
        }

        // modulate speed if slowdown is enabled
        if (isSlowdown)
        {
            delta.x = delta.x * this.slowdownFactor;
            delta.y = delta.y * this.slowdownFactor;
        }

        // check for inverse
        if (reverseRotationWhenNotSlowdown && !isSlowdown)
        {
            delta = -delta;
        }

        // modulate to the acceleration
        if (inputSpeedIncrease.enabled && !(inputSpeedIncrease.onlyIfSlowdown && !isSlowdown))
        {
            // add the distance to the history (will be averaged just later)
            AddInputDelta(delta);

            float mul = currentInputSpeedMultiplier;
            delta = new Vector2(delta.x * mul, delta.y * mul);
        }

        // apply the resulting angle shifts on cube
        this.transform.Rotate(-delta.y, delta.x, 0f, Space.World);
    }

    /// <summary>
    /// Add to recorded deltas and truncate to "on frame count"
    /// </summary>
    /// <param name="delta"></param>
    void AddInputDelta(Vector2 delta)
    {
        // A frame count below 1 is treated as 1, so the average is then just the latest delta.
        int frames = Mathf.Max(1, inputSpeedIncrease.averageOnFrameCount);
        _inputDeltaHistory.AddLast(delta.magnitude);
        while (_inputDeltaHistory.Count > frames)
        {
            _inputDeltaHistory.RemoveFirst();
        }
    }

    #endregion
}
