/*
 * Stand-in for Unity IAP (UnityEngine.Purchasing, UnityEngine.Purchasing.Extension): a store that knows the
 * products the game adds, each with a fixed price, and refuses every purchase (OnPurchaseFailed). Receipts stay
 * null, so no subscription is active. Only code among the tests (internal members) can hand over a paid product.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Game.Tests")]

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing
{
    using UnityEngine.Purchasing.Extension;

    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum Result { True, False, Unsupported }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
        Dictionary<string, string> GetIntroductoryPriceDictionary();
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Definitions = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules are ignored, and every call gives a new, empty builder.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Definitions.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        internal ProductDefinition(string _id, string _store_id, ProductType _type)
        {
            id = _id;
            storeSpecificId = _store_id;
            type = _type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; }
        public decimal localizedPrice { get; private set; }
        public string isoCurrencyCode { get; private set; }

        internal ProductMetadata(decimal _price)
        {
            localizedPrice = _price;
            // Price, currency and the dollar-sign text are fixed here; in Unity IAP they come from
            // the store.
            localizedPriceString = "$" + _price.ToString("0.00", CultureInfo.InvariantCulture);
            isoCurrencyCode = "USD";
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }

        internal Product(ProductDefinition _definition, ProductMetadata _metadata)
        {
            definition = _definition;
            metadata = _metadata;
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        readonly Product[] products;

        internal ProductCollection(Product[] _products)
        {
            products = _products;
        }

        public Product[] all
        {
            get { return products; }
        }

        public Product WithID(string id)
        {
            return Array.Find(products, _p => _p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product _product)
        {
            purchasedProduct = _product;
        }
    }

    public class SubscriptionInfo
    {
        readonly bool subscribed;

        internal SubscriptionInfo(bool _subscribed)
        {
            subscribed = _subscribed;
        }

        public Result isSubscribed()
        {
            return subscribed ? Result.True : Result.False;
        }
    }

    public class SubscriptionManager
    {
        readonly Product product;

        public SubscriptionManager(Product product, string intro_json)
        {
            this.product = product;
        }

        public SubscriptionInfo getSubscriptionInfo()
        {
            // Any non-null receipt counts as subscribed, and intro_json is ignored; Unity's
            // SubscriptionManager reads the subscription state out of the receipt itself.
            return new SubscriptionInfo(product.receipt != null);
        }
    }

    public static class UnityPurchasing
    {
        // The price tier is the number at the end of the product id ("diamonds.pack.3" -> 9.99).
        static readonly decimal[] PriceTiers = { 0.99m, 1.99m, 4.99m, 9.99m, 19.99m, 49.99m, 99.99m };

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // Every added product becomes available at a derived price, and OnInitialized follows
            // on a later frame; OnInitializeFailed is never called, whereas Unity IAP asks the
            // store which products exist.
            var products = builder.Definitions.ConvertAll(_d => new Product(_d, new ProductMetadata(Price(_d))));
            PluginCallbacks.NextFrame(() => listener.OnInitialized(new Store(listener, new ProductCollection(products.ToArray())), new Extensions()));
        }

        static decimal Price(ProductDefinition _definition)
        {
            if (_definition.type == ProductType.Subscription)
            {
                return 9.99m;
            }
            int start = _definition.id.Length;
            while (start > 0 && char.IsDigit(_definition.id[start - 1]))
            {
                start--;
            }
            int tier;
            // A failed parse leaves tier 0, so an id with no trailing digits, or with more digits
            // than an int holds, costs 0.99; "pack.12" is clamped to the last tier, 99.99.
            int.TryParse(_definition.id.Substring(start), out tier);
            return PriceTiers[Math.Min(tier, PriceTiers.Length - 1)];
        }

        class Store : IStoreController
        {
            readonly IStoreListener listener;

            public ProductCollection products { get; private set; }

            public Store(IStoreListener _listener, ProductCollection _products)
            {
                listener = _listener;
                products = _products;
            }

            public void InitiatePurchase(Product product)
            {
                Debug.Log("[Store] purchase of " + product.definition.id + " refused: payment declined (this store takes no payments)");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }

        class Extensions : IExtensionProvider, IAppleExtensions
        {
            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T ? (T)(object)this : default(T);
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                // Restoring reports failure at once, with nothing restored.
                callback(false);
            }

            public Dictionary<string, string> GetIntroductoryPriceDictionary()
            {
                return new Dictionary<string, string>();
            }
        }
    }
}
