/*
 * Store screen that lists unpurchased packs by category, hint and all-access prices, pulses the
 * free-hint button and fades in the remove-ads text. OnInventoryChanged is the single refresh
 * path: hint count, prices, pack list and pulse state. OnAppearing subscribes to the purchase
 * events, refreshes at once and starts the text animation; OnDisappearing unsubscribes and stops
 * the pulse.
 */
using System.Collections.Generic;
using System.Linq;
using GarleVia.Libraries.Flow3D;
using PelnoNor.ScreenSystem;
using PelnoNor.Utils;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Store screen.
/// </summary>
public class ScreenStore : TweenGUIScreen
{
    [Header("Objects")]
    public Text textHintsTitle;
    public Text textPriceHints10;
    public Text textPriceHints25;
    public Text textPriceHints50;
    public Text textAllAccessPassPrice;
    public Button buttonBuyPacks;
    public RectTransform buttonFreeHint;

    public RectTransform packListContainer;
    public RectTransform allAccessPassContainer;

    public Text textPurchaseRemoveAds;

    public IndexedObjectPool categoryTitlesPool;
    public IndexedObjectPool packItemsPool;

    [Header("Configuration")]
    public string textHintsFormat = "x {0}";
    public float animFreeHintDuration = 0.5f;
    public float animFreeHintDelay = 2f;
    public float animFreeHintScale = 1.2f;
    public bool animFreeHintEnabled = true;

    public float animAdsTextDelay = 0.3f;
    public float animAdsTextDuration = 0.3f;
    public float animAdsTextOffset = -10f;

    // ---- private objects
    private GoTweenFlow _freeHintTween;
    private AbstractGoTween _showPurchaseRemoveAdsTween;
    /// <summary>
    /// Null until the first OnAppearing captures the text's original colour; with
    /// _baseTextPurchaseRemoveAdsPosition it is the target the fade-in returns to.
    /// </summary>
    private Color? _baseTextPurchaseRemoveAdsColor;
    private Vector2 _baseTextPurchaseRemoveAdsPosition;


   protected override void OnFirstLoad()
    {
        buttonBuyPacks.onClick.AddListener(() => PurchaseManager.current.RequestPurchase("net.torbefen.flow3d.all_packs"));
    }
    

    protected override void OnAppearing(object objParam)
    {
        App.current.screenTitle = string.Empty;

        PurchaseManager.current.InventoryChanged += OnInventoryChanged;
        PurchaseManager.current.PurchaseSuccessful += OnPurchaseSuccessful;

        OnInventoryChanged();

        // Captured once, since later appearances first set the text transparent and offset, and
        // reading it then could record that altered state.
        if (_baseTextPurchaseRemoveAdsColor == null)
        {
            _baseTextPurchaseRemoveAdsColor = textPurchaseRemoveAds.color;
            _baseTextPurchaseRemoveAdsPosition = textPurchaseRemoveAds.rectTransform.anchoredPosition;
        }

        // A previous flow is destroyed so two flows never animate the text together.
        if (_showPurchaseRemoveAdsTween != null)
            _showPurchaseRemoveAdsTween.destroy();

        // Start state: white at alpha 0, shifted by animAdsTextOffset, e.g. 10 units lower with
        // the default -10.
        textPurchaseRemoveAds.color = Color.white.Alpha(0);
        textPurchaseRemoveAds.rectTransform.anchoredPosition = _baseTextPurchaseRemoveAdsPosition + new Vector2(0, animAdsTextOffset);

        var flow = new GoTweenFlow() { autoRemoveOnComplete = true };
        // Both tweens are inserted at the same time, so fade and slide run together, starting
        // after animAdsTextDelay (0.3 s) and lasting animAdsTextDuration (0.3 s).
        flow.insert(animAdsTextDelay, new GoTween(textPurchaseRemoveAds, animAdsTextDuration, new GoTweenConfig().colorProp("color", _baseTextPurchaseRemoveAdsColor.Value)));
		flow.insert(animAdsTextDelay, new GoTween(textPurchaseRemoveAds.rectTransform, animAdsTextDuration, new GoTweenConfig().setEaseType(GoEaseType.QuadOut).anchoredPosition(_baseTextPurchaseRemoveAdsPosition)));

        _showPurchaseRemoveAdsTween = flow;
        Go.addTween(flow);
        flow.play();
    }


    protected override void OnDisappearing()
    {
        PurchaseManager.current.InventoryChanged -= OnInventoryChanged;
        PurchaseManager.current.PurchaseSuccessful -= OnPurchaseSuccessful;

        UpdateFreeHintAnimation(forceDisable: true);
    }
    

    private void UpdatePackList()
    {
        var allPacks = LevelPacks.Packs.ToList();

        // filter not purchased puzzles
        allPacks = allPacks.Where(p => !PurchaseManager.current.HasPurchasedPack(p.Sku)).ToList();

        var listBasicPacks = allPacks.Where(p => p.Category == PackCategory.Classic).ToList();
		var list6SidesPacks = allPacks.Where(p => p.Category == PackCategory.SixSides).ToList();

        // Both pools are rewound to index 0 before the list is rebuilt from nextPooledObject.
        categoryTitlesPool.SetIndex(0, immediateDeactivation: true);
        packItemsPool.SetIndex(0, immediateDeactivation: true);

        AddPackItems(ScriptLocalization.Button_Classic, listBasicPacks);
        AddPackItems(ScriptLocalization.Button_6_Sides, list6SidesPacks);

        // The all-access pass is shown only while at least one pack is unpurchased.
        allAccessPassContainer.gameObject.SetActive(listBasicPacks.Count + list6SidesPacks.Count > 0);
    }


    private void AddPackItems(string categoryName, List<LevelPacks.Entry> packs)
    {
        // An empty category adds neither a title nor items.
        if (packs.Count == 0) return;

        var catTitle = categoryTitlesPool.nextPooledObject.GetComponent<Text>();
        // Moving each object to the end keeps the order title, then its packs, e.g. Classic title,
        // classic packs, 6 Sides title, its packs.
        catTitle.transform.SetAsLastSibling();
        catTitle.text = categoryName;
        catTitle.gameObject.SetActive(true);

        foreach (var p in packs)
        {
            // A per-iteration copy for the purchase callback.
            var localPack = p;
            var packItem = packItemsPool.nextPooledObject.GetComponent<StorePackItem>();
            packItem.transform.SetAsLastSibling();
            packItem.textTitle.text = p.Title;
            packItem.textDescription.text = string.Format(ScriptLocalization.Format.Puzzle_Count, p.LevelCount);
            packItem.textPrice.text = PurchaseManager.current.GetPackPrice(p.Sku);
            packItem.ApplyColor(p.Color);
            packItem.SetClickAction(() => PurchaseManager.current.RequestPurchasePack(localPack.Sku));
            packItem.gameObject.SetActive(true);
        }
    }


    private void UpdateFreeHintAnimation(bool forceDisable = false)
    {
        // stop animation for several reasons
        if (!animFreeHintEnabled || forceDisable || DataManager.current.clickedFreeHint.Value)
        {
            buttonFreeHint.localScale = Vector3.one;
            if (_freeHintTween != null)
            {
                _freeHintTween.destroy();
                _freeHintTween = null;
            }
            return;
        }

        // do nothing if already animating
        if (_freeHintTween != null) return;

        // create free hint button animation
        _freeHintTween = new GoTweenFlow(new GoTweenCollectionConfig().setIterations(-1, GoLoopType.PingPong));
        _freeHintTween.insert(animFreeHintDelay, new GoTween(buttonFreeHint, animFreeHintDuration, new GoTweenConfig().scale(animFreeHintScale)));
        Go.addTween(_freeHintTween);
        _freeHintTween.play();
    }


    private void UpdatePrices()
    {
        var allAccessPassPrice = PurchaseManager.current.GetItemPrice("net.torbefen.flow3d.all_packs");

        textPriceHints10.text = PurchaseManager.current.GetHintsPrice(10);
        textPriceHints25.text = PurchaseManager.current.GetHintsPrice(25);
        textPriceHints50.text = PurchaseManager.current.GetHintsPrice(50);
        // An empty price falls back to the localized Buy label.
        textAllAccessPassPrice.text = string.IsNullOrEmpty(allAccessPassPrice) ? ScriptLocalization.Buy : allAccessPassPrice;
    }


    private void OnInventoryChanged()
    {
        // With the default format and 7 hints left this reads "x 7".
        textHintsTitle.text = string.Format(textHintsFormat, PurchaseManager.current.hintsLeft);

        UpdatePrices();
        UpdatePackList();
        UpdateFreeHintAnimation();
    }


    private void OnPurchaseSuccessful(string sku) 
    {
    }
}
