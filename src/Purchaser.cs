/*
 * Wraps Unity IAP for the shop: it registers a fixed catalog of diamond, key, VIP and book-offer
 * products, starts purchases and relays store results to ShopInfo. InitializePurchasing fills the
 * static Purchases list, adds every entry's MarketID to the builder and calls
 * UnityPurchasing.Initialize, which answers later through OnInitialized or OnInitializeFailed. The
 * store controller and extension provider are static, so all Purchaser instances share one store
 * connection once OnInitialized has run. A purchase goes from BuyItem through the store to
 * ProcessPurchase or OnPurchaseFailed, which look the product back up in Purchases.
 */
using UnityEngine.Purchasing;
using System.Collections.Generic;
using UnityEngine;

public class Purchaser : MonoBehaviour, IStoreListener {
    /// <summary>
    /// Set in OnInitialized; IsReadyToCheckSubscription and IsSubscriptionActive depend on it.
    /// </summary>
    private IAppleExtensions m_AppleExtensions;

    private static IStoreController m_StoreController = null;
    private static IExtensionProvider m_StoreExtensionProvider = null;

    /// <summary>
    /// Catalog that maps a shop section and in-game index to a store product ID. It is null until
    /// InitializePurchasing runs, so the lookup methods need that call first.
    /// </summary>
    static List<InAppData> Purchases;
    public Purchaser () {

    }
    /// <summary>
    /// Only checks the controller, so a second call before OnInitialized arrives starts
    /// initialization again.
    /// </summary>
    public void StartInit() {
        if (m_StoreController == null) {
            InitializePurchasing ();
        }
    }
    public void InitializePurchasing () {
        if (IsInitialized ()) {
            return;
        }

        // The list is rebuilt from scratch each time initialization runs, so entries never
        // accumulate. Each pair of section and index must be unique because GetItemData and
        // BuyItem return the first match.
        Purchases = new List<InAppData> ();
        Purchases.Add (new InAppData (EShopSection.Diamonds, 0, 20, 20, 0, "diamonds.pack.0"));
        Purchases.Add (new InAppData (EShopSection.Diamonds, 1, 50, 60, 20, "diamonds.pack.1"));
        Purchases.Add (new InAppData (EShopSection.Diamonds, 2, 200, 250, 25, "diamonds.pack.2"));
        Purchases.Add (new InAppData (EShopSection.Diamonds, 3, 400, 550, 37, "diamonds.pack.3"));
        Purchases.Add (new InAppData (EShopSection.Diamonds, 4, 1000, 1500, 50, "diamonds.pack.4"));

        Purchases.Add (new InAppData (EShopSection.Keys, 0, 5, 5, 0, "keys.pack.0"));
        Purchases.Add (new InAppData (EShopSection.Keys, 1, 25, 30, 20, "keys.pack.1"));
        Purchases.Add (new InAppData (EShopSection.Keys, 2, 100, 150, 50, "keys.pack.2"));

        Purchases.Add (new InAppData (EShopSection.VIP, 0, 0, 0, 0, "vip.subscription.0"));

        Purchases.Add (new InAppData (EShopSection.Offers, 0, 0, 0, 0, "offers.books.0"));
        Purchases.Add (new InAppData (EShopSection.Offers, 1, 0, 0, 0, "offers.books.1"));
        Purchases.Add (new InAppData (EShopSection.Offers, 2, 0, 0, 0, "offers.books.2"));
        Purchases.Add (new InAppData (EShopSection.Offers, 3, 0, 0, 0, "offers.books.3"));
        Purchases.Add (new InAppData (EShopSection.Offers, 4, 0, 0, 0, "offers.books.4"));
        Purchases.Add (new InAppData (EShopSection.Offers, 5, 0, 0, 0, "offers.books.5"));
        Purchases.Add (new InAppData (EShopSection.Offers, 6, 0, 0, 0, "offers.books.6"));
        Purchases.Add (new InAppData (EShopSection.Offers, 7, 0, 0, 0, "offers.books.7"));
        Purchases.Add (new InAppData (EShopSection.Offers, 8, 0, 0, 0, "offers.books.8"));
        Purchases.Add (new InAppData (EShopSection.Offers, 9, 0, 0, 0, "offers.books.9"));
        Purchases.Add (new InAppData (EShopSection.Offers, 10, 0, 0, 0, "offers.books.10"));
        Purchases.Add (new InAppData (EShopSection.Offers, 11, 0, 0, 0, "offers.books.11"));
        Purchases.Add (new InAppData (EShopSection.Offers, 12, 0, 0, 0, "offers.books.12"));
        Purchases.Add (new InAppData (EShopSection.Offers, 13, 0, 0, 0, "offers.books.13"));
        Purchases.Add (new InAppData (EShopSection.Offers, 14, 0, 0, 0, "offers.books.14"));
        Purchases.Add (new InAppData (EShopSection.Offers, 15, 0, 0, 0, "offers.books.15"));
        // Each product is registered with its own ConsumableType, and the store offers only the
        // IDs added here.
        var builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());

        for (int i = 0; i < Purchases.Count; i++) {
            builder.AddProduct (Purchases [i].MarketID, Purchases [i].ConsumableType);
        }
        // Initialization is asynchronous, and IsInitialized stays false until OnInitialized stores
        // the controller.
        UnityPurchasing.Initialize (this, builder);
    }

    private bool IsInitialized () {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }
    /// <summary>
    /// Returns null when no entry has this section and index.
    /// </summary>
    public InAppData GetItemData (EShopSection _section, int _id) {
        var found_element = Purchases.Find (delegate (InAppData _p) {
            return _p.GameType == _section && _p.GameID == _id;
        });
        return found_element;
    }
    /// <summary>
    /// Expects a catalog entry for the pair. The purchase result arrives later through
    /// ProcessPurchase or OnPurchaseFailed, not from this call.
    /// </summary>
    public void BuyItem (EShopSection _section, int _id) {
        var found_element = Purchases.Find (delegate (InAppData _p) {
            return _p.GameType == _section && _p.GameID == _id;
        });
        BuyProductID (found_element.MarketID);
    }
    /// <summary>
    /// Only logs when the store is not ready or the product is unknown or not purchasable, so
    /// ShopInfo hears nothing in those cases.
    /// </summary>
    void BuyProductID (string productId) {
        if (IsInitialized ()) {
            var product = m_StoreController.products.WithID (productId);
            if (product != null && product.availableToPurchase) {
                Debug.Log (string.Format ("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase (product);
            }
            else {
                Debug.Log ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else {
            Debug.Log ("BuyProductID FAIL. Not initialized.");
        }
    }

    /// <summary>
    /// Only Apple platforms restore explicitly. The callback reports only whether the restore ran;
    /// restored items are delivered through ProcessPurchase.
    /// </summary>
    public void RestorePurchases () {
        if (!IsInitialized ()) {
            Debug.Log ("RestorePurchases FAIL. Not initialized.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer) {
            Debug.Log ("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions> ();

            apple.RestoreTransactions (result => {
                Debug.Log ("RestorePurchases continuing: " + result +
                    ". If no further messages, no purchases available to restore.");
            });
        }
        else {
            Debug.Log ("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }
    /// <summary>
    /// Returns the store's localized price text, or an empty string while the store is not ready or
    /// the ID is unknown.
    /// </summary>
    public string GetPriceByID (string _id) {
        if (m_StoreController == null || m_StoreController.products == null) {
            return string.Empty;
        } else {
            Product _product = m_StoreController.products.WithID (_id);
            if (_product == null) {
                return string.Empty;
            } else {
                return _product.metadata.localizedPriceString;
            }
        }
    }
    /// <summary>
    /// Before initialization this yields a default RevenueData. Afterwards it expects _id to be a
    /// registered product and copies its local price, converted from decimal to double, and its ISO
    /// currency code.
    /// </summary>
    public RevenueData GetRevenueDataByID (string _id, string _trans_id) {
        if (m_StoreController == null || m_StoreController.products == null) {
            return new RevenueData ();
        } else {
            Product _product = m_StoreController.products.WithID (_id);
            return new RevenueData (_id, _trans_id, (double)_product.metadata.localizedPrice, _product.metadata.isoCurrencyCode) { ProductID = _id };
        }
    }
    /// <summary>
    /// Storing both references here is what makes IsInitialized true. The Apple extension is kept
    /// for subscription checks, and ShopInfo is then asked for the VIP state.
    /// </summary>
    public void OnInitialized (IStoreController controller, IExtensionProvider extensions) {
        Debug.Log ("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        m_AppleExtensions = extensions.GetExtension<IAppleExtensions> ();
        ShopInfo.GetVIPSubscriptionState ();
    }
    public void OnInitializeFailed (InitializationFailureReason error) {
        Debug.Log ("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Looks up the bought product by store ID. A known product is reported to ShopInfo with its
    /// revenue data, receipt and a validity flag that is always true here, and an unknown one is
    /// reported as a failure. Returning Complete in both cases tells Unity IAP the transaction is
    /// finished.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs args) {
        bool validPurchase = true;
        var data = Purchases.Find (delegate (InAppData _p) {
            return _p.MarketID == args.purchasedProduct.definition.id;
        });
        if (data != null) {
            ShopInfo.PurchaseComplete (data, GetRevenueDataByID (data.MarketID, args.purchasedProduct.transactionID), args.purchasedProduct.receipt, validPurchase);
        } else {
            ShopInfo.PurchaseFail ();
        }
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason) {
        ShopInfo.PurchaseFail ();
        Debug.Log (string.Format ("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
    }

    /// <summary>
    /// Subscription checks need a finished initialization and the Apple extension stored in
    /// OnInitialized.
    /// </summary>
    public bool IsReadyToCheckSubscription () {
        Debug.Log ("IsReadyToCheckSubscription ");
        Debug.Log ("IsReadyToCheckSubscription " + !IsInitialized () + " " + (m_AppleExtensions == null));
        if (!IsInitialized () || m_AppleExtensions == null) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Call only after IsReadyToCheckSubscription returns true, since this uses the Apple extension
    /// and controller directly. The first product that has a receipt and is a subscription decides
    /// the answer. Its Apple introductory price JSON is looked up by store-specific ID, or is null
    /// when absent, and SubscriptionManager reports whether it is subscribed. Returns false when no
    /// such product exists.
    /// </summary>
    public bool IsSubscriptionActive () {
        Debug.Log ("IsSubscriptionActive ");
        var product_dict = m_AppleExtensions.GetIntroductoryPriceDictionary ();
        foreach (Product product in m_StoreController.products.all) {
            if (product.receipt != null) {
                if (product.definition.type == ProductType.Subscription) {
                    Debug.Log ("subscription found ");
                    string intro_json = product_dict == null || !product_dict.ContainsKey (product.definition.storeSpecificId)
                        ? null : product_dict[product.definition.storeSpecificId];
                    SubscriptionManager p = new SubscriptionManager (product, intro_json);

                    SubscriptionInfo info = p.getSubscriptionInfo ();
                    return info.isSubscribed () == Result.True;
                };
            }
        };
        return false;
    }
}
