/*
 * Turns pointer input into orbit, zoom and pan calls on the sibling CameraController each frame.
 * One touch or the left mouse button rotates, a two-finger pinch or the right button zooms, and
 * the middle button pans, with rotation taking precedence over zoom and zoom over pan. The mouse
 * wheel also changes the target distance whenever no finger is down.
 */
using UnityEngine;

[RequireComponent(typeof(CameraController))]
public class FreeCameraController : MonoBehaviour
{
	#region Fields

	private CameraController _cameraController;

	public float thetaSpeed = 250f;
	public float phiSpeed = 120f;
	public float moveSpeed = 10;
	public float zoomSpeed= 30;
	public float phiBoundMax = 89f;
	public float phiBoundMin = 0;

	public bool allowRotation = true;
	public bool allowZoom = true;
	public bool allowMove = true;
	
	#endregion
	
	#region Methods
	
	void Awake()
	{
		_cameraController = GetComponent<CameraController>();
	}
	
	void LateUpdate()
	{
		int touchCount = Input.touchCount;
		// With three or more touches none of the three modes is active, and the wheel branch below
		// is skipped too.
		bool rotate = (touchCount == 1 || (touchCount == 0 && Input.GetMouseButton(0)));
		bool zoom = (touchCount == 2 || (touchCount == 0 && Input.GetMouseButton(1)));
		bool move = (touchCount == 0 && Input.GetMouseButton(2));

		float x, y;

		if (touchCount == 1)
		{
			// Touch deltas are scaled to a 160 DPI baseline. At 320 DPI a 10 pixel swipe gives x =
			// 10 * 0.2 * 0.5 = 1, which the rotate branch turns into 1 * 250 * 0.02 = 5.
			float speedMul = 160.0f / App.current.screenDpi;
			x = Input.GetTouch (0).deltaPosition.x * 0.2f * speedMul;
			y = Input.GetTouch (0).deltaPosition.y * 0.2f * speedMul;
		}
		else if (touchCount == 2)
		{
			x = 0;
			y = currentFramePinchZoomMagnitude * 0.25f;
		}
		else
		{
			x = Input.GetAxis ("Mouse X");
			y = Input.GetAxis ("Mouse Y");
		}
		
		if (rotate)
		{
			if (allowRotation)
			{
				x = x * this.thetaSpeed * 0.02f;
				y = y * this.phiSpeed * 0.02f;
				
				_cameraController.Rotate(x, y, phiBoundMin, phiBoundMax);
			}
		}
		else if (zoom)
		{
			if (allowZoom)
			{
				_cameraController.Zoom(y * this.zoomSpeed * 0.005f);
			}
		}
		else if (move)
		{
			if (allowMove)
			{
				_cameraController.Move(x * this.moveSpeed * 0.005f, y * this.moveSpeed * 0.005f);
			}
		}

		// compute zoom from scrollwheel on editor and desktop.
		if (touchCount == 0)
		{
			_cameraController.targetDistance -= Input.GetAxis ("Mouse ScrollWheel") * zoomSpeed * 0.5f;
		}
	}

	private static float currentFramePinchZoomMagnitude
	{
		get
		{
			// current frame touch information
			Touch touch0 = Input.GetTouch (0);
			Touch touch1 = Input.GetTouch (1);

			// calculate distance between previous frame touch positions
			Vector2 previousTouch0Position;
			Vector2 previousTouch1Position;
			previousTouch0Position = touch0.position - touch0.deltaPosition;
			previousTouch1Position = touch1.position - touch1.deltaPosition;

			float previousMagnitude = (previousTouch0Position - previousTouch1Position).magnitude;
			float currentMagnitude = (touch0.position - touch1.position).magnitude;
			
			// Positive when the fingers move together. Going from 200 to 180 pixels apart returns
			// 20, so y = 5 and Zoom receives 5 * 30 * 0.005 = 0.75.
			return previousMagnitude - currentMagnitude;
		}
	}
	
	#endregion
}
