// Stand-in for Unity IAP (namespace UnityEngine.Purchasing): the builder of the product list,
// UnityPurchasing.Initialize, the store controller with its products and prices, purchases,
// restoring on Apple platforms, and the listener's result types.
// The store here takes no payment: InitiatePurchase answers OnPurchaseFailed(PaymentDeclined)
// unless a test's own call (UnityPurchasing.TestSetPaying) has switched paying on; then the
// listener's ProcessPurchase gets the product with a receipt. Answers come on a later frame, as the
// store answers after its own dialog.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }

    public enum PurchaseProcessingResult { Complete }

    public enum PurchaseFailureReason { ProductUnavailable, ExistingPurchasePending, PaymentDeclined }

    public enum InitializationFailureReason { NoProductsAvailable }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule instance;
        public static StandardPurchasingModule Instance() => instance ?? (instance = new StandardPurchasingModule());
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            if (first == null) throw new ArgumentNullException(nameof(first));
            return new ConfigurationBuilder();
        }

        /// Adding an id a second time replaces its earlier definition.
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentException("a product needs an id", nameof(id));
            definitions.RemoveAll(d => d.id == id);
            definitions.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }

        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }
        public string localizedTitle { get; }

        internal ProductMetadata(decimal price, CultureInfo culture, string title)
        {
            localizedPriceString = price.ToString("C", culture);
            localizedTitle = title;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }

        internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
        {
            this.definition = definition;
            this.metadata = metadata;
            this.availableToPurchase = availableToPurchase;
        }
    }

    public class ProductCollection
    {
        readonly List<Product> products;

        internal ProductCollection(List<Product> products) { this.products = products; }

        /// Null when the store has no product with this id.
        public Product WithID(string id) => products.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public static class UnityPurchasing
    {
        internal static bool paying;

        /// Test switch: while on, a purchase is paid and reaches ProcessPurchase with a receipt;
        /// while off (the default) every purchase is declined.
        public static void TestSetPaying(bool pays)
        {
            paying = pays;
        }

        /// The store answers once the device is online: OnInitialized with the builder's products,
        /// or OnInitializeFailed when the builder has none.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null) throw new ArgumentNullException(nameof(listener));
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            var definitions = builder.definitions.ToList();
            StoreFrames.When(() => Application.internetReachability != NetworkReachability.NotReachable, () =>
            {
                if (definitions.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                var store = new StandInStore(listener, definitions);
                listener.OnInitialized(store, store);
            });
        }
    }

    /// The store behind the controller. Its catalogue prices the products by tier in the order
    /// they were added (US dollars); a product's title is the last part of its id.
    internal sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        static readonly decimal[] PriceTiers = { 0.99m, 1.99m, 4.99m, 9.99m, 19.99m, 49.99m, 99.99m };
        static readonly CultureInfo PriceCulture = CultureInfo.GetCultureInfo("en-US");

        readonly IStoreListener listener;
        readonly List<Product> productList = new List<Product>();
        Product inFlight;

        public ProductCollection products { get; }

        internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            for (int i = 0; i < definitions.Count; i++)
            {
                var d = definitions[i];
                decimal price = PriceTiers[Math.Min(i, PriceTiers.Length - 1)];
                string title = d.id.Substring(d.id.LastIndexOf('.') + 1);
                productList.Add(new Product(d, new ProductMetadata(price, PriceCulture, title), true));
            }
            products = new ProductCollection(productList);
        }

        public T GetExtension<T>() where T : IStoreExtension => this is T extension ? extension : default(T);

        static bool OnApplePlatform =>
            Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer;

        public void InitiatePurchase(Product product)
        {
            if (product == null || !productList.Contains(product) || !product.availableToPurchase)
            {
                StoreFrames.Run(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                return;
            }
            if (inFlight != null)
            {
                StoreFrames.Run(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                return;
            }
            inFlight = product;
            StoreFrames.Run(() =>
            {
                inFlight = null;
                if (!UnityPurchasing.paying)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                string transactionID = Guid.NewGuid().ToString("N");
                product.transactionID = transactionID;
                product.receipt = Receipt(product, transactionID);
                listener.ProcessPurchase(new PurchaseEventArgs(product));
                // A completed consumable is used up and keeps no receipt.
                product.receipt = null;
                product.transactionID = null;
            });
        }

        /// The receipt names the store of the platform and carries the order; it is not signed.
        static string Receipt(Product product, string transactionID)
        {
            string payload = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "orderId", transactionID },
                { "productId", product.definition.storeSpecificId },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
            });
            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "Store", OnApplePlatform ? "AppleAppStore" : "GooglePlay" },
                { "TransactionID", transactionID },
                { "Payload", payload },
            });
        }

        /// On Apple platforms the callback gets true (all products are consumables, so none is owned
        /// to deliver again); elsewhere there is no App Store to restore from and it gets false.
        public void RestoreTransactions(Action<bool> callback)
        {
            StoreFrames.Run(() =>
            {
                if (!OnApplePlatform)
                {
                    callback?.Invoke(false);
                    return;
                }
                callback?.Invoke(true);
            });
        }
    }

    /// Runs the store's answers on a later frame of the engine loop; an exception in a listener
    /// is logged, as it would be in the player.
    internal static class StoreFrames
    {
        internal static void Run(Action act) => When(() => true, act);

        internal static void When(Func<bool> ready, Action act)
        {
            Action check = null;
            check = () =>
            {
                if (!ready()) return;
                Engine.OnFrame -= check;
                try { act(); }
                catch (Exception e) { Debug.LogException(e); }
            };
            Engine.OnFrame += check;
        }
    }
}
