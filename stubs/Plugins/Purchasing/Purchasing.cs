// Stand-in for the Unity IAP plugin (UnityEngine.Purchasing): the builder, module, store listener
// and controller, products and the Apple/Amazon extension interfaces the store's Billing calls.
// The store behind it ANSWERS UNPAID: Initialize reports the builder's products as available;
// InitiatePurchase fails with PaymentDeclined; restore finds nothing; there is no app receipt.
// Only a test's own call to StandInStore.PayNext(productId) makes the next purchase of that id
// deliver (see StandInStore.cs). As in Unity IAP, results arrive on a later frame, on the main
// thread, never inside the call that asked for them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    // The stand-in store always initializes, so no failure reason is ever given.
    public enum InitializationFailureReason { }

    public enum PurchaseFailureReason { PurchasingUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined }

    // The app answers Pending and confirms each purchase itself.
    public enum PurchaseProcessingResult { Pending }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleConfiguration
    {
        string appReceipt { get; }
        bool canMakePayments { get; }
    }

    public interface IAmazonConfiguration
    {
        void WriteSandboxJSON(HashSet<ProductDefinition> products);
    }

    public interface IAppleExtensions
    {
        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IAmazonExtensions
    {
        string amazonUserId { get; }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, decimal price)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedPrice = price;
        }

        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
        public decimal localizedPrice { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        readonly List<Product> list;

        internal ProductCollection(List<Product> products)
        {
            list = products;
        }

        public Product[] all { get { return list.ToArray(); } }

        public Product WithID(string id)
        {
            return list.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        ConfigurationBuilder() { }

        public HashSet<ProductDefinition> products { get; } = new HashSet<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products)
        {
            foreach (ProductDefinition p in products) this.products.Add(p);
            return this;
        }

        public T Configure<T>()
        {
            return (T)(object)StandInStore.extensions;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore.Initialize(listener, builder);
        }
    }
}
