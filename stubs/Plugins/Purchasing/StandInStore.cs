// Stand-in only (no such type in Unity IAP): the store behind the Unity IAP stand-in. It answers
// unpaid: every InitiatePurchase fails with PurchaseFailureReason.PaymentDeclined, unless a test
// called PayNext(productId) first; then the next InitiatePurchase of that product id delivers:
// the product gets a receipt and ProcessPurchase is called. Nothing else can make it pay.
// Receipt (Unity IAP's unified form): {"Store":"StandInStore","TransactionID":"<id>","Payload":"<p>"},
// where Payload is itself JSON: {"productId":"<catalogue product id>","transactionId":"<id>"}.
// Every product has price 0 and its id as price string and title. Results are delivered on a
// later frame (EngineLoop.AfterUpdate); EngineLoop.Reset drops undelivered results, PayNext calls
// and Confirmed. Everything here runs on the engine loop's thread.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class StandInStore
    {
        // Transaction ids the app confirmed with ConfirmPendingPurchase, oldest first.
        public static readonly List<string> Confirmed = new List<string>();

        internal static readonly Extensions extensions = new Extensions();
        static readonly HashSet<string> payNext = new HashSet<string>();
        static readonly List<Action> queue = new List<Action>();

        // The next InitiatePurchase of this product id delivers instead of failing.
        public static void PayNext(string productId)
        {
            payNext.Add(productId);
        }

        internal static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new List<Product>();
            foreach (ProductDefinition d in builder.products)
                products.Add(new Product(d, new ProductMetadata(d.id, d.id, 0)));
            var controller = new Controller(listener, new ProductCollection(products));
            Post(() => listener.OnInitialized(controller, extensions));
        }

        static StandInStore()
        {
            EngineLoop.AfterUpdate += Deliver;
            EngineLoop.Resetting += () =>
            {
                queue.Clear();
                payNext.Clear();
                Confirmed.Clear();
            };
        }

        static void Post(Action action)
        {
            queue.Add(action);
        }

        // Each frame, after Update: the results posted before this frame began.
        static void Deliver()
        {
            Action[] due = queue.ToArray();
            queue.Clear();
            foreach (Action action in due)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        class Controller : IStoreController
        {
            readonly IStoreListener listener;

            public Controller(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (!payNext.Remove(product.definition.id))
                {
                    Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                    return;
                }
                string transactionId = Guid.NewGuid().ToString("N");
                var payload = new Hashtable { { "productId", product.definition.id }, { "transactionId", transactionId } };
                var receipt = new Hashtable { { "Store", "StandInStore" }, { "TransactionID", transactionId }, { "Payload", JSON.JsonEncode(payload) } };
                Post(() =>
                {
                    product.transactionID = transactionId;
                    product.receipt = JSON.JsonEncode(receipt);
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }

            public void ConfirmPendingPurchase(Product product)
            {
                Confirmed.Add(product.transactionID);
            }
        }

        // Apple and Amazon extensions and configuration, as a store without them answers.
        internal class Extensions : IExtensionProvider, IAppleConfiguration, IAmazonConfiguration, IAppleExtensions, IAmazonExtensions
        {
            public T GetExtension<T>() { return (T)(object)this; }

            public string appReceipt { get { return null; } }
            public bool canMakePayments { get { return true; } }
            public string amazonUserId { get { return null; } }

            // No Amazon sandbox here: nothing to write.
            public void WriteSandboxJSON(HashSet<ProductDefinition> products) { }

            // No app receipt exists, so a refresh fails.
            public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback)
            {
                Post(errorCallback);
            }

            // Restoring succeeds and finds nothing: no ProcessPurchase follows.
            public void RestoreTransactions(Action<bool> callback)
            {
                Post(() => callback(true));
            }
        }
    }
}
