using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Action that represents a toast that displays a quick notification to the player.
/// This object can be displayed or hidden via its Show() and Dismiss() methods.
/// In addition, the toast can be dismissed by the user by clicking on it,
/// or automatically after a certain amount of time.
/// </summary>
public class ToastNotification : MonoBehaviour, IPointerClickHandler
{
	public float animationDuration = 0.3f;
	public float displayTime = 1;
	public float showDeltaY = 100;
	
	private bool _canDismiss;
	private float _dismissAtTime;


	private RectTransform rectTransform
	{
		get { return (RectTransform) transform; }
	}
	
	void Update()
	{
		// A value of 0 means no auto-dismiss is scheduled, which is the case until the show
		// animation finishes.
		if (_dismissAtTime > 0 && Time.time >= _dismissAtTime)
		{
			Dismiss();
		}
	}
	
	/// <summary>
	/// Shows the toast and dismisses it after an automatic delay.
	/// </summary>
	public void Show()
	{
		// Only one toast is shown at a time. A second Show while active is dropped, not queued.
		if (gameObject.activeInHierarchy)
		{
			Debug.Log("Can't show toast : already displaying one");
			return;
		}
		
		gameObject.SetActive(true);
		
		_dismissAtTime     = 0;
		_canDismiss        = false;
		// The move is relative, shifting down by showDeltaY. Dismissal moves back up by the same
		// amount, so the start position must be the hidden one.
		Go.to(rectTransform, animationDuration, new GoTweenConfig().setEaseType(GoEaseType.CubicOut).onComplete(t =>
		{
			_canDismiss 	   = true;
			_dismissAtTime     = Time.time + displayTime;
		})
		.localPosition(new Vector3(0, -showDeltaY), true));
	}

	/// <summary>
	/// Allows the player to dismiss the toast on click.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		if (_canDismiss)
		{
			Dismiss();
		}
	}

	/// <summary>
	/// Responsible for starting the animation to dismiss the toast.
	/// </summary>
	public void Dismiss()
	{
		// Dismissal is blocked during the show animation and while a dismiss is in progress, so a
		// double dismiss cannot move the toast twice.
		if (!_canDismiss)
			return;
		
		_canDismiss = false;
		Go.to(rectTransform, animationDuration, new GoTweenConfig().setEaseType(GoEaseType.CubicOut).onComplete(t =>
		{
			gameObject.SetActive(false);
		})
		.localPosition(new Vector3(0, showDeltaY), true));
	}
}
