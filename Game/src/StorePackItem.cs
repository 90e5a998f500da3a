/*
 * Store pack entry that recolours its title and background from one base colour and holds one
 * replaceable click action.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using PelnoNor.Utils;

public class StorePackItem : MonoBehaviour
{
	[Header("Objects")]
	public Image backgroundImage;
	public Text textTitle;
	public Text textDescription;
	public Text textPrice;

	private Button _button;
	private UnityAction _buttonListener;

	[Header("Configuration")]
	public float titleBrightness = 1;
	public float backgroundBrightness = 0.5f;

	private void Awake()
	{
		_button = GetComponent<Button>();
	}

	public void SetClickAction(UnityAction action)
	{
		// Removes only the listener this method added, so each call leaves a single action
		// registered here.
		if (_buttonListener != null)
			_button.onClick.RemoveListener(_buttonListener);
		
		_button.onClick.AddListener(action);
		_buttonListener = action;
	}

	public void ApplyColor(Color color)
	{
		// The configured brightness factors scale the title and the background separately.
		textTitle.color = color.BrightnessMul(titleBrightness);
		backgroundImage.color = color.BrightnessMul(backgroundBrightness);
	}
}
