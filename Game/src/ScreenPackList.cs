/*
 * Shows the purchased packs in two lists, Classic and SixSides, laid side by side in one
 * container. Each tab button slides the container so its list is in view and recolours the
 * buttons. The lists are refilled on each appearance and whenever the purchase inventory changes,
 * with the event subscription removed again in OnDisappearing.
 */
using System.Collections.Generic;
using GarleVia.Libraries.Flow3D;
using PelnoNor.ScreenSystem;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;
using I2.Loc;
using PelnoNor.Utils;

/// <summary>
/// Pack list screen.
/// </summary>
public class ScreenPackList : TweenGUIScreen 
{
	// INSPECTOR
	public Button buttonBasic;
	public Button button6Sides;
	public PackListView packListBasic;
	public PackListView packList6Sides;
	public Transform listsContainer;

	public int pageWidth = 500;
	public Color baseButtonColor = Color.white;
	public Color highlightedButtonColor = Color.white;
	public Color baseButtonTextColor = Color.white;
	public Color baseHighlightedButtonTextColor = Color.white;

	// private
	private AbstractGoTween _currentTween;
	private List<PackListView> _packLists;
	private List<Button> _buttons;




	protected override void OnFirstLoad()
	{
		buttonBasic.onClick.AddListener(() => ChangeDisplayedList(packListBasic));
		button6Sides.onClick.AddListener(() => ChangeDisplayedList(packList6Sides));

		_packLists = new List<PackListView>() { packListBasic, packList6Sides };
		_buttons = new List<Button>() { buttonBasic, button6Sides };

		// position list at pages positions
		for (int i = 0; i < _packLists.Count; i++)
		{
			var list = _packLists[i];
			var trans = (RectTransform)list.transform;
			// Lists are placed one pageWidth apart, e.g. the second at x = 500 with the default
			// width.
			trans.anchoredPosition = new Vector2(i * pageWidth, 0);
		}

		ChangeDisplayedList(packListBasic);
	}


	protected override void OnAppearing(object objParam)
	{
		App.current.screenTitle = ScriptLocalization.Screen_Title.Packs;

		PurchaseManager.current.InventoryChanged += OnInventoryChanged;
		UpdateLists();
	}


	protected override void OnDisappearing()
	{
		PurchaseManager.current.InventoryChanged -= OnInventoryChanged;
	}


	private void OnInventoryChanged()
	{
		UpdateLists();
	}


	private void UpdateLists()
	{
		var allPacks = LevelPacks.Packs.ToList();
		// Only packs already purchased are listed here.
		allPacks = allPacks.Where(p => PurchaseManager.current.HasPurchasedPack(p.Sku)).ToList();

		var progressInfo = PlayerProgressManager.current.ComputeGlobalProgress();

		packListBasic.DisplayPacks(allPacks.Where(p => p.Category == PackCategory.Classic).ToList(), progressInfo);
		packList6Sides.DisplayPacks(allPacks.Where(p => p.Category == PackCategory.SixSides).ToList(), progressInfo);
	}


	public void ChangeDisplayedList(PackListView showList)
	{
		int listIndex = _packLists.IndexOf(showList);

		if (_currentTween != null)
			_currentTween.destroy();

		// Moves the container by -listIndex × pageWidth, e.g. index 1 goes to -500 so the second
		// list sits at x 0; any running slide is destroyed first so two tweens never move the
		// container at once.
		_currentTween = Go.to(listsContainer.transform, 0.5f, new GoTweenConfig().setEaseType(GoEaseType.CubicOut).anchoredPosition(new Vector2(listIndex * -pageWidth, 0)));

		if (showList == packListBasic)
		{
			HighlightButton(buttonBasic);
		}
		else if (showList == packList6Sides)
		{
			HighlightButton(button6Sides);
		}
	}


	private void HighlightButton(Button highlightButton)
	{
		foreach (var button in _buttons)
		{
			AnimateButton(button, button == highlightButton);
		}
	}


	private void AnimateButton(Button button, bool highlight)
	{
		// The button's first child is expected to hold its Text.
		Text buttonText = button.transform.GetChild(0).GetComponent<Text>();
		// Running colour tweens are killed so quick tab switches don't leave two tweens fighting
		// over a colour.
		Go.killAllTweensWithTarget(button.image);
		Go.killAllTweensWithTarget(buttonText);

		Go.to(button.image, 0.2f, new GoTweenConfig().colorProp("color", highlight ? highlightedButtonColor : baseButtonColor));
		Go.to(buttonText, 0.2f, new GoTweenConfig().colorProp("color", highlight ? baseHighlightedButtonTextColor : baseButtonTextColor));
	}
}
