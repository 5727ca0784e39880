// Stand-in for Unity IAP (UnityEngine.Purchasing, IStoreListener API): initialises, and every purchase fails (answers unpaid).
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        /// <summary>Test switch: purchases succeed when set. Only a test's own call sets it; the program never does.</summary>
        public static bool TestPurchasesSucceed;
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => _instance;
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        /// <summary>
        /// Fixed to JPY in this stub, while Unity IAP reads the currency code from the platform
        /// store's product data.
        /// </summary>
        public string isoCurrencyCode { get; } = "JPY";
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        /// <summary>
        /// Always true here, while in Unity IAP it depends on what the store reports for the
        /// product.
        /// </summary>
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
    }

    /// <summary>The stand-in store offers every product id it is asked for.</summary>
    public class ProductCollection
    {
        private readonly Dictionary<string, Product> _products = new Dictionary<string, Product>();
        /// <summary>
        /// Unity IAP returns null for an id outside the configured products, but this stub makes a
        /// consumable product for any id that is not null.
        /// </summary>
        public Product WithID(string id)
        {
            if (id == null) return null;
            if (!_products.TryGetValue(id, out var p)) _products[id] = p = new Product(new ProductDefinition(id, ProductType.Consumable));
            return p;
        }
        internal void Add(ProductDefinition d) => _products[d.id] = new Product(d);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    /// <summary>Store-specific ids; the stand-in store knows products by their catalog id only.</summary>
    public class IDs
    {
        public void Add(string id, params string[] stores) { }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Calls the listener's OnInitialized on the loop, as the store answers later.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StoreController(listener);
            foreach (var d in builder.products) controller.products.Add(d);
            Engine.Post(() => listener.OnInitialized(controller, controller));
        }

        private class StoreController : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener _listener;
            public StoreController(IStoreListener listener) { _listener = listener; }
            public ProductCollection products { get; } = new ProductCollection();

            public void InitiatePurchase(Product product)
            {
                Debug.Log("UnityPurchasing: purchase " + product.definition.id);
                // Unless the test switch is set, every purchase is reported as declined, while
                // Unity IAP would hand the purchase to the platform store.
                if (!StandardPurchasingModule.TestPurchasesSucceed)
                {
                    Engine.Post(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                    return;
                }
                var tx = Guid.NewGuid().ToString("N");
                var json = JsonSerializer.Serialize(new { productId = product.definition.id, orderId = tx });
                var payload = JsonSerializer.Serialize(new { json, signature = "" });
                product.receipt = JsonSerializer.Serialize(new { Store = "GooglePlay", TransactionID = tx, Payload = payload });
                Engine.Post(() => _listener.ProcessPurchase(new PurchaseEventArgs(product)));
            }

            /// <summary>
            /// Only logs here, while Unity IAP also tells the platform store that the transaction
            /// is finished.
            /// </summary>
            public void ConfirmPendingPurchase(Product product) => Debug.Log("UnityPurchasing: confirmed " + product.definition.id);
        }
    }

    public class StoreID
    {
        public string store;
        public string id;
    }

    public class ProductCatalogItem
    {
        public string id;
        public ProductType type;
        public ICollection<StoreID> allStoreIDs { get; } = new List<StoreID>();
    }

    /// <summary>The catalog asset is not here: the default catalog is empty.</summary>
    public class ProductCatalog
    {
        public ICollection<ProductCatalogItem> allProducts { get; } = new List<ProductCatalogItem>();
        public static ProductCatalog LoadDefaultCatalog() => new ProductCatalog();
    }
}
