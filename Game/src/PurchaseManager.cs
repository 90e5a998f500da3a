/*
 * Wraps Unity IAP and a SecureStorage store that holds hint balances and owned products. Awake
 * publishes the instance and opens the storage; Start initializes the store once and grants
 * first-run and daily hints. InitializePurchasing registers the hint packs, the all-access pass
 * and the additional level packs. Purchases run asynchronously: RequestPurchase starts them,
 * ProcessPurchase credits hints or records ownership, and OnInventoryChanged recomputes noAds and
 * raises the events the UI listens to. All store queries return early or empty until OnInitialized
 * has stored the controller.
 */
using System;
using System.Linq;
using GarleVia.Libraries.Flow3D;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Allow in-app purchases
/// </summary>
public class PurchaseManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// SKU prefix for purchasable hints.
    /// </summary>
    public const string SkuHintsPrefix = "net.torbefen.flow3d.hints_";

    /// <summary>
    /// SKU of the "All Access Pass".
    /// </summary>
    public const string SkuAllAccessPass = "net.torbefen.flow3d.all_packs";

    /// <summary>
    /// SKU prefix for sets...
    /// </summary>
    public const string SkuPackPrefix = "net.torbefen.flow3d.pack_";

    /// <summary>
    /// Storage keys...
    /// </summary>
    private const string StorageKeyHintBalance = "nlfh",
                         StorageKeyPurchaseCount = "skpc";

    /// <summary>
    /// The only PurchaseManager instance...
    /// </summary>
    public static PurchaseManager current;

    /// <summary>
    /// These are static, so they outlive this component; Start only initializes the store while the
    /// controller is still null.
    /// </summary>
    private static IStoreController _storeController;
    private static IExtensionProvider _storeExtensionProvider;

    /// <summary>
    /// Occurs when the purchase inventory changed (e.g. after restoring a transaction).
    /// </summary>
    public event Action InventoryChanged = () => { };

    /// <summary>
    /// Occurs after an item was successfully purchased.
    /// </summary>
    public event Action<string> PurchaseSuccessful = sku => { };

    /// <summary>
    /// Occurs when the "no ads" state changed after a purchase was made.
    /// </summary>
    public event Action DisplayAdsChanged = () => { };

    /// <summary>
    /// Whether all purchases should be cleared.
    /// </summary>
    public bool clearAllPurchases;

    /// <summary>
    /// If above 0, daily hints for this amount will be granted on the first request within a session.
    /// </summary>
    public int dailyBonusHints = 1;

    /// <summary>
    /// During first-run setup this amount is credited in full, not topped up, when the balance is
    /// below it: a balance of 2 becomes 7 with the default 5.
    /// </summary>
    public int baseHints = 5;
    public float minTimeBetweenFreeHints = 5; // in seconds

    /// <summary>
    /// Holds the Time.time of the last free hint; 0 means none yet, so the first request is never
    /// throttled.
    /// </summary>
    private float _lastFreeHintTime;
    /// <summary>
    /// Every balance and ownership check goes through this storage, which is created in Awake, so
    /// members that read it can't be used earlier.
    /// </summary>
    private SecureStorage _storage;

    /// <summary>
    /// Gets a value indicating whether ads are disabled because of a purchase.
    /// </summary>
    /// <value><c>true</c> if no ads; otherwise, <c>false</c>.</value>
    public bool noAds { get; private set; }

    private static bool IsInitialized
    {
        // Both are set together in OnInitialized; until then, purchases, prices and restores do
        // nothing.
        get { return _storeController != null && _storeExtensionProvider != null; }
    }

    /// <summary>
    /// Gets a value indicating whether purchases are enabled.
    /// </summary>
    /// <value>
    /// <c>True</c> if purchases are possible on the current device; otherwise, <c>false</c>.
    /// </value>
    public bool canMakePurchases
    {
        get { return IsInitialized; }
    }

    /// <summary>
    /// Gets the amount of hints currently in the user's balance.
    /// </summary>
    public int hintsLeft
    {
        // Read from storage on every access, so it reflects credits and debits at once.
        get { return _storage.GetBalance(StorageKeyHintBalance); }
    }

    /// <summary>
    /// Gets a value indicating whether the "All Access Pass" was bought.
    /// In that case, no sets will be locked.
    /// </summary>
    /// <value><c>true</c> if this instance has all access pass; otherwise, <c>false</c>.</value>
    public bool hasAllAccessPass
    {
        get { return _storage.HasPurchase(SkuAllAccessPass); }
    }

    /// <summary>
    /// Awake runs before any Start, so other components can use current and its storage from their
    /// own Start.
    /// </summary>
    private void Awake()
    {
        current = this;
        _storage = new SecureStorage("pmdata");
    }

    private void Start()
    {
        // Create the store
        if (_storeController == null)
        {
            // This only starts asynchronous initialization; the hint grants below don't depend on
            // it.
            InitializePurchasing();
        }

        // Check if this is the first time, and if yes, initialize balance
        if (!DataManager.current.initialSetupOk.Value)
        {
            // Allow receiving the base hints at T=0
            if (_storage.GetBalance(StorageKeyHintBalance) < baseHints)
            {
                _storage.CreditBalance(StorageKeyHintBalance, baseHints);
            }
            // Marking setup as done keeps later launches from receiving the base hints again.
            DataManager.current.initialSetupOk.Value = true;
        }

        // Grant daily bonus if the last login was some days ago
        if (dailyBonusHints > 0)
        {
            // Whole UTC days since the Unix epoch, truncated.
            var epoch = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays;
            var lastLoginEpoch = DataManager.current.lastConnectionDay.Value;
            // A stored day of 0 means no earlier launch, so nothing is credited then. Otherwise
            // one bonus is credited however many days have passed: last day 100 and today 103
            // credit dailyBonusHints once, and today 100 credits nothing.
            if (lastLoginEpoch > 0 && lastLoginEpoch < epoch)
            {
                _storage.CreditBalance(StorageKeyHintBalance, dailyBonusHints);
                App.current.ShowDailyHintCredited();
            }
            // Always saved, so further launches on the same day credit nothing.
            DataManager.current.lastConnectionDay.Value = epoch;
        }
    }

    public void InitializePurchasing()
    {
        if (IsInitialized)
        {
            return;
        }

        // Initialize
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        var productType = ProductType.NonConsumable;
        // Debug builds register the pass and the packs as consumable instead of non-consumable.
        if (Debug.isDebugBuild) productType = ProductType.Consumable;
        // ProcessPurchase parses the count after the prefix, so 10, 25 and 50 here are the hint
        // amounts credited; GooglePlay gets its own store id.
        builder.AddProduct(SkuHintsPrefix + 10, ProductType.Consumable, new IDs
        {
            {"net.torbefen.cube_connect.hints_10", "GooglePlay"},
        });
        builder.AddProduct(SkuHintsPrefix + 25, ProductType.Consumable, new IDs
        {
            {"net.torbefen.cube_connect.hints_25", "GooglePlay"},
        });
        builder.AddProduct(SkuHintsPrefix + 50, ProductType.Consumable, new IDs
        {
            {"net.torbefen.cube_connect.hints_50", "GooglePlay"},
        });
        builder.AddProduct(SkuAllAccessPass, productType, new IDs
        {
            {"net.torbefen.cube_connect.all_packs", "GooglePlay"},
        });
        // Only packs flagged Additional are sold; HasPurchasedPack treats every other pack as
        // owned.
        foreach (var pack in LevelPacks.Packs.Where(pack => pack.Additional))
        {
            builder.AddProduct(SkuPackPrefix + pack.Sku, productType, new IDs
            {
                {"net.torbefen.cube_connect.pack_" + pack.Sku, "GooglePlay"},
                {"net.torbefen.cube_connect.pack_" + pack.Sku, "AppleAppStore"},
                {SkuPackPrefix + pack.Sku, "AmazonApps"},
            });
        }
        // The result arrives later in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Begin the in-app purchase flow for buying hints.
    /// </summary>
    public void RequestPurchaseHints(int amount)
    {
        // An amount with no registered product, such as 20, finds nothing in RequestPurchase and
        // starts no purchase.
        RequestPurchase(SkuHintsPrefix + amount);
    }

    /// <summary>
    /// Begin the in-app purchase flow for buying a set.
    /// </summary>
    /// <param name="packSku">The sku of the set.</param>
    public void RequestPurchasePack(string packSku)
    {
        RequestPurchase(SkuPackPrefix + packSku);
    }

    /// <summary>
    /// Begin the in-app purchase flow for a product.
    /// </summary>
    /// <param name="sku">The sku of the product.</param>
    public void RequestPurchase(string sku)
    {
        if (!IsInitialized)
        {
            return;
        }

        var product = _storeController.products.WithID(sku);
        // Unknown or unavailable products are ignored without feedback; a successful purchase is
        // reported through ProcessPurchase.
        if (product != null && product.availableToPurchase)
        {
            _storeController.InitiatePurchase(product);
        }
    }

    /// <summary>
    /// Restore purchases previously made by this customer.
    /// Some providers require this (e.g. Google)
    /// </summary>
    public void RestorePurchases()
    {
        // Restores only on iOS and macOS; restored products come back through ProcessPurchase,
        // which credits or records them again.
        if (!IsInitialized)
        {
            return;
        }

        // Note: IAP store is not available on platforms other than iOS or Mac.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // Fetch the Apple store-specific subsystem.
            var apple = _storeExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions(result =>
            {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then
                // no purchases are available to be restored.
            });
        }
    }

    /// <summary>
    /// Consumes a previously bought hint.
    /// </summary>
    public void ConsumeHint()
    {
        // Unlike AddFreeHint, this raises no InventoryChanged event.
        _storage.DebitBalance(StorageKeyHintBalance, 1);
    }

    /// <summary>
    /// Adds a free hint to the user's balance, unless the last free hint was added
    /// less than <see cref="minTimeBetweenFreeHints"/> seconds ago.
    /// </summary>
    public bool AddFreeHint()
    {
        // With the default 5 seconds, a grant at 12.0 followed by a request at 15.0 is refused
        // because 3 < 5.
        if (_lastFreeHintTime > 0 && Time.time - _lastFreeHintTime < minTimeBetweenFreeHints)
        {
            return false;
        }
        _storage.CreditBalance(StorageKeyHintBalance, 1);
        _lastFreeHintTime = Time.time;
        // noAds isn't recomputed here, since only purchases and the pass affect it.
        InventoryChanged();
        return true;
    }

    /// <summary>
    /// Determines whether the current user has bought the given set.
    /// </summary>
    /// <param name="sku">The sku of the set.</param>
    public bool HasPurchasedPack(string sku)
    {
        var pack = GarleVia.Libraries.Flow3D.LevelPacks.GetBySku(sku);
        // Packs not marked Additional are always owned; otherwise the all-access pass or the
        // pack's own prefixed SKU grants it.
        return !pack.Additional || hasAllAccessPass || _storage.HasPurchase(SkuPackPrefix + sku);
    }

    /// <summary>
    /// Gets the localized price for the given hint count (e.g. "US$ 0.35")
    /// </summary>
    /// <param name="hintCount">The amount of hints, as configured in the Android market</param>
    /// <returns></returns>
    public string GetHintsPrice(int hintCount)
    {
        return GetItemPrice(SkuHintsPrefix + hintCount);
    }

    /// <summary>
    /// Gets the localized price for a set (e.g. "€ 0.35")
    /// </summary>
    /// <param name="packSku">The set which price to get.</param>
    public string GetPackPrice(string packSku)
    {
        if (!IsInitialized)
        {
            return string.Empty;
        }
        var product = _storeController.products.WithID(SkuPackPrefix + packSku);
        return product != null ? product.metadata.localizedPriceString : string.Empty;
    }

    /// <summary>
    /// Gets the localized price for an item (e.g. "US$ 0.35")
    /// </summary>
    /// <param name="sku">The item which price to get.</param>
    public string GetItemPrice(string sku)
    {
        // Prices are empty strings until the store is initialized, or when no product matches.
        if (!IsInitialized)
        {
            return string.Empty;
        }
        var product = _storeController.products.WithID(sku);
        return product != null ? product.metadata.localizedPriceString : string.Empty;
    }

    private void OnInventoryChanged()
    {
        // Recomputed only while false, so once any purchase is counted or the pass is owned, noAds
        // stays true for the session and DisplayAdsChanged fires only on that switch.
        if (!noAds)
        {
            var oldNoAds = noAds;
            noAds = _storage.GetBalance(StorageKeyPurchaseCount) > 0 || hasAllAccessPass;
            if (oldNoAds != noAds) DisplayAdsChanged();
        }
        InventoryChanged();
    }

    #region IStoreListener

    /// <summary>
    /// Called when Unity IAP is ready to make purchases.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _storeController = controller;
        _storeExtensionProvider = extensions;
        // Recomputes noAds from stored purchases as soon as the store is ready.
        OnInventoryChanged();
    }

    /// <summary>
    /// Called when Unity IAP encounters an unrecoverable initialization error.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }

    /// <summary>
    /// <inheritdoc cref="IStoreListener"/>
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // This is the internal product id registered in InitializePurchasing, not the
        // store-specific one.
        var sku = args.purchasedProduct.definition.id;

        // Check if this is a hint package, and if yes, credit the appropriate sum of hints
        if (sku.StartsWith(SkuHintsPrefix, StringComparison.Ordinal))
        {
            // The amount is the id's suffix, so the prefix plus 25 credits 25 hints; a non-numeric
            // suffix would make Int32.Parse throw.
            _storage.CreditBalance(StorageKeyHintBalance, Int32.Parse(sku.Substring(SkuHintsPrefix.Length)));
        }
        else
        {
            // Any other product, whether the pass or a pack, is recorded as owned.
            _storage.SetPurchased(sku);
        }
        _storage.CreditBalance(StorageKeyPurchaseCount, 1 + _storage.GetBalance(StorageKeyPurchaseCount));

        // Dispatch event, and return. Unity IAP will log this purchase as a processed item.
        PurchaseSuccessful(sku);
        // Purchase listeners hear of the purchase before noAds and the inventory listeners are
        // updated.
        OnInventoryChanged();
        // Complete tells Unity IAP the purchase is handled, so it isn't delivered again.
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Called when a purchase fails.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
    }

    #endregion
}
