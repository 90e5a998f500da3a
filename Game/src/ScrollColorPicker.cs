using System;
using System.Collections.Generic;
using GarleVia.Libraries.Flow3D;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Displays a list of items that can be selected in a scroll rect. Exposed items :
/// 2 static items (block and bridge), an arbitrary number of "color" items, a selected item.
/// 
/// Features a list of Item that hold the button to select and its data,
/// and also provides the selected button as the 'selectedItem' property.
/// </summary>
public class ScrollColorPicker : MonoBehaviour 
{
	public RectTransform colorButtonPrefab;
	public Sprite blockButtonSprite;
	public Sprite bridgeButtonSprite;
	public Sprite pathButtonSprite;
	public Color blockButtonColor;
	public Color bridgeButtonColor;

	public event UnityAction SelectedColorChanged = () => {};
	public int buttonsSpacing = 5;
	
	private ScrollRect _scrollRect;
	private RectTransform _contentPanel;
	private List<Item> _items;


	public Item selectedItem { get; private set; }

	void Awake()
	{
		_scrollRect = GetComponent<ScrollRect>();
		_contentPanel = _scrollRect.content;
	}
	
	public void ShowColors(IList<Color> colors)
	{
		// Clean up previous items
		if (_items != null)
		{
			// Old buttons are destroyed before the list is rebuilt. Destroy is deferred to the end
			// of the frame.
			foreach (Item item in _items)
			{
				Destroy(item.Button.gameObject);
			}
		}
		
		
		// The static tools always occupy indices 0 and 1, so colours start at index 2.
		Item[] staticItems =
		{
			new Item(EditingTool.Block, blockButtonSprite, blockButtonColor),
			new Item(EditingTool.Bridge, bridgeButtonSprite, bridgeButtonColor),
		};
		_items = new List<Item>(staticItems);
		
		for (int i = 0; i < colors.Count; i++)
		{
			// ColorNumber is 1-based, for example colors[0] gets 1. Static items keep -1.
			_items.Add(new Item(EditingTool.Path, pathButtonSprite, colors[i], i + 1));
		}
		
		float nextXPos = buttonsSpacing;
		for (int i = 0; i < _items.Count; i++)
		{
			// The index is copied into a local so each click closure captures its own value rather
			// than the loop variable.
			int colorIndex = i;
			Item item = _items[i];
			
			RectTransform rectButton = Instantiate(colorButtonPrefab);

			Image imageFill = rectButton.GetChild(0).GetComponent<Image>();
			imageFill.sprite = item.Sprite;
			imageFill.color = item.Color;

			// Buttons are laid out left to right. With spacing 5 and width 50, the centres are at
			// 30, 85, 140, and so on.
			rectButton.localPosition = new Vector2(nextXPos + rectButton.sizeDelta.x / 2, 0);
			rectButton.SetParent(_contentPanel, false);
			
			rectButton.GetComponent<Button>().onClick.AddListener(() =>
			{
				SelectItem(colorIndex);
			});

			item.Button = rectButton;


			nextXPos += rectButton.sizeDelta.x + buttonsSpacing;
		}
		
		// The content width equals the last nextXPos, which already includes the trailing spacing.
		_contentPanel.sizeDelta = new Vector2(nextXPos, _contentPanel.sizeDelta.y);
		_scrollRect.horizontalNormalizedPosition = 0;
		
		
		selectedItem = null;
		// This selects the first colour. If colors is empty, the index is out of range and nothing
		// is selected, so selectedItem stays null and no event fires.
		SelectItem(staticItems.Length); // Navigate on first color
	}
	
	/// <summary>
	/// Out-of-range indices and reselecting the current item are ignored, so SelectedColorChanged
	/// fires only on a real change.
	/// </summary>
	private void SelectItem(int index)
	{
		if (index < 0 || index >= _items.Count)
			return;

		Item item = _items[index];
		if (selectedItem == item)
			return;
		
		
		if (selectedItem != null)
			selectedItem.Button.GetComponent<Image>().enabled = false;
		item.Button.GetComponent<Image>().enabled = true;
		selectedItem = item;
		
		SelectedColorChanged();
    }

    
    
	public sealed class Item
	{
		public readonly EditingTool EditingTool;
		public readonly int ColorNumber;
		public readonly Color Color;
		public readonly Sprite Sprite;
		public RectTransform Button;

		public Item(EditingTool editingTool, Sprite sprite, Color color, int colorNumber = -1)
		{
			EditingTool = editingTool;
			ColorNumber = colorNumber;
			Sprite = sprite;
			Color = color;
		}
	}
}
