/*
 * Orbit camera that circles a hidden target point at a set distance. Rotate, Zoom, Move and
 * MoveToPlayer change only the target yaw and pitch, distance and look-at point. Update then eases
 * the real distance, rotation and target position toward those values every frame.
 * UpdateCameraPosition places the camera behind the target along its rotation. Initialize must run
 * first, because it creates the target object and records the starting pose that MoveToPlayer
 * returns to.
 */
using System.Linq;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    #region Properties and Fields

    public float distance;
    public Transform pivotTransform;

    private Transform _target;
    private Quaternion _targetRotation;
    private float _targetDistance;
    private Vector3 _targetLookAt;
    private Vector3 _distanceVector;
    /// <summary>
    /// Yaw in x and pitch in y, in degrees, as accumulated by Rotate.
    /// </summary>
    private Vector2 _euler;
    private bool _initialized;

    private Vector3 _baseLookAt;
    private float _baseDistance;
    private Quaternion _baseRotation;

    public float targetDistance
    {
        get { return _targetDistance; }
        // The floor of 0.1 keeps the distance positive, so proportional zoom and pan scaling never
        // collapse to zero.
        set { _targetDistance = Mathf.Max(0.1f, value); }
    }

    public bool useMoveBounds = true;
    public float moveBounds = 100f;
    public float rotateSmoothing = 0.2f;
    public float moveSmoothing = 0.7f;

    #endregion

    #region Initialization

    private void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        // This guard makes repeated calls harmless, since Start also calls this method.
        if (_initialized)
        {
            return;
        }
        Vector3 angles = transform.eulerAngles;
        _euler.x = angles.y;
        _euler.y = angles.x;
        // Wraps pitch into [-180, 180): 350 becomes Repeat(530, 360) - 180 = -10, so later
        // clamping works on signed angles.
        _euler.y = Mathf.Repeat(_euler.y + 180f, 360f) - 180f;

        // create target transform
        _target = new GameObject("_FreeCameraTarget")
        {
            hideFlags = HideFlags.HideAndDontSave | HideFlags.HideInInspector
        }.transform;
        // With a pivot, the distance is measured to it; otherwise the target is placed distance
        // units ahead of the camera.
        if (pivotTransform != null)
        {
            distance = Vector3.Distance(pivotTransform.position, transform.position);
            _targetDistance = distance;
            _target.position = pivotTransform.position;
        }
        else
        {
            _target.position = transform.position + (transform.forward * distance);
            _targetDistance = distance;
        }
        _targetRotation = transform.rotation;
        _targetLookAt = _target.position;

        _initialized = true;
        // Positions the camera from the target and distance before the base pose is captured
        // below.
        UpdateCameraPosition();

        _baseLookAt = _targetLookAt;
        _baseDistance = distance;
        _baseRotation = transform.rotation;
    }

    #endregion

    public void MoveToPlayer(bool white, bool animate)
    {
        MoveToPlayer(white);
        if (!animate)
        {
            // Without animation the targets are applied at once, so Update has nothing left to
            // ease.
            SetCameraValues(_targetDistance, _targetRotation, _targetLookAt);
        }
    }

    public void MoveToPlayer(bool white)
    {
        _targetDistance = _baseDistance;
        _targetRotation = _baseRotation;
        _targetLookAt = _baseLookAt;

        Vector3 angles = _targetRotation.eulerAngles;
        // For the other player the yaw is turned 180 degrees about the same look-at point.
        if (!white)
        {
            angles.y += 180f;
            _targetRotation = Quaternion.Euler(angles);
        }

        // Resyncs _euler so that later Rotate calls continue from this pose.
        _euler = new Vector2(angles.y, angles.x);
    }

    public void Rotate(float dx, float dy, float phiMin, float phiMax)
    {
        _euler.x += dx;
        _euler.y -= dy;
        // Pitch is limited on each call by the range the caller passes; yaw is left unbounded.
        _euler.y = ClampAngle(_euler.y, phiMin, phiMax);
        _targetRotation = Quaternion.Euler(_euler.y, _euler.x, 0);
    }

    public void Zoom(float dy)
    {
        // Zoom is proportional to the current distance: dy 0.1 at distance 10 gives 11.
        _targetDistance += dy * _targetDistance;
        _targetDistance = Mathf.Max(0.1f, _targetDistance);
    }

    public void Move(float dx, float dy)
    {
        // Pan is scaled by distance, so the same drag covers more ground when zoomed out.
        dx *= _targetDistance;
        dy *= _targetDistance;
        // The look-at point moves opposite to the drag, along the camera's current up and right
        // axes.
        _targetLookAt = _targetLookAt - (transform.up * dy + transform.right * dx);
        // Each axis of the look-at point is clamped separately to plus or minus moveBounds.
        if (useMoveBounds)
        {
            _targetLookAt.x = Mathf.Clamp(_targetLookAt.x, -moveBounds, moveBounds);
            _targetLookAt.y = Mathf.Clamp(_targetLookAt.y, -moveBounds, moveBounds);
            _targetLookAt.z = Mathf.Clamp(_targetLookAt.z, -moveBounds, moveBounds);
        }
    }

    #region Smoothing

    private void Update()
    {
        // Each frame moves a fixed fraction toward the targets, not scaled by frame time: with
        // moveSmoothing 0.7, distance 10 and target 20 give 17.
        SetCameraValues(moveSmoothing*_targetDistance + (1f - moveSmoothing)*distance, 
                        Quaternion.Slerp(transform.rotation, _targetRotation, rotateSmoothing),
                        Vector3.Lerp(_target.position, _targetLookAt, moveSmoothing));
    }

    #endregion

    private void SetCameraValues(float distance, Quaternion rotation, Vector3 targetLookAt)
    {
        // The parameter shadows the field, hence the this qualifier.
        this.distance = distance;
        transform.rotation = rotation;
        _target.position = targetLookAt;
        UpdateCameraPosition();
    }

    private void UpdateCameraPosition()
    {
        _distanceVector.z = distance;
        // Only z of _distanceVector is ever set, so the camera sits distance units behind the
        // target along its own forward axis, facing it.
        transform.position = _target.position - transform.rotation*_distanceVector;
    }

    #region Private Methods

    private static float ClampAngle(float angle, float min, float max)
    {
        // Wraps the angle once by 360 before clamping; Rotate passes the accumulated pitch here.
        if (angle < -360f)
            angle += 360f;
        if (angle > 360f)
            angle -= 360f;
        return Mathf.Clamp(angle, min, max);
    }

    #endregion
}
