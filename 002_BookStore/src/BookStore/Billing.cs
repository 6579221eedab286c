/*
 * Connects the app's in-app catalog to Unity IAP, with this component as the store listener. Init
 * turns ScenesManager catalog entries into product definitions keyed by catalog id and mapped to
 * the store id for the running platform. OnInitialized keeps the controller and extensions, copies
 * localized prices onto catalog entries and fills availableInApps. Purchase sets the processing
 * flag, shows the processing screen and stores the callbacks. ProcessPurchase then sends the
 * receipt payload to AccountManager.CheckReceipt, whose callback fires the stored success or
 * failure action, clears state through ProcessingDone and confirms the pending transaction.
 * Separate helpers restore or re-check receipts for Apple and Google Play.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace BookStore {
	public class Billing : MonoBehaviour, IStoreListener {
		#region PUBLIC FIELDS
		/// <summary>
		/// Set in Awake to the most recently awoken component, so other code reaches the store
		/// through the class.
		/// </summary>
		public static Billing instance;
		public bool isAmazon;
		public bool isSandbox;
		public string amazonUserId;
		/// <summary>
		/// Stays null until OnInitialized fills it with the catalog entries the store controller
		/// recognised.
		/// </summary>
		[NonSerialized] public global::BookStore.Structure.InAppPurchase[] availableInApps;
		#endregion
		
		#region PRIVATE FIELDS
		/// <summary>
		/// Set together with m_StoreExtensionProvider in OnInitialized, and IsInitialized requires
		/// both to be non-null.
		/// </summary>
		private IStoreController controller;
		private IExtensionProvider m_StoreExtensionProvider;
		/// <summary>
		/// Callbacks for the purchase in flight, stored by Purchase and invoked by
		/// ProcessPurchasedProduct or OnPurchaseFailed.
		/// </summary>
		private System.Action onPurchaseSuccess;	
		private System.Action onPurchaseFail;
		private System.Action onPurchaseCancel;
		private bool initialized = false;
		private bool initializing = false;
		/// <summary>
		/// True from Purchase until ProcessingDone, and while set it blocks new purchases and makes
		/// GetProduct return null.
		/// </summary>
		private bool processing = false;
		#endregion		

		private void Awake () {
			instance = this;
		}

		#region INITIALIZATION
		public void Init() {
			// Stops a second store initialization while one is running or after one has finished.
			if (initialized || initializing) {
				return;
			}
			initializing = true;

			if (ScenesManager.instance.data.inApps == null) {
				return;
			}

			List<ProductDefinition> products = new List<ProductDefinition>();
			HashSet<string> idSet = new HashSet<string>();
			// Each entry starts with its catalog id, which Android replaces with the Amazon or
			// Google Play id and iOS with the iOS id. An entry whose chosen id is empty is
			// skipped, and when two entries share a store id only the first is kept.
			foreach (KeyValuePair<string, global::BookStore.Structure.InAppPurchase> inAppKeyValue in ScenesManager.instance.data.inApps) {
				var inAppItem = inAppKeyValue.Value;
				string id = inAppItem.id;

				if (Application.platform == RuntimePlatform.Android) {
					id = isAmazon ? inAppItem.amazonId : inAppItem.googleplayId;
				} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
					id = inAppItem.iosId;
				}

				if (!string.IsNullOrEmpty(id) && !idSet.Contains(id)) {
					idSet.Add(id);
					ProductType productType = ProductType.NonConsumable;
					if (inAppItem.type == "consumable") {
						productType = ProductType.Consumable;
					} else if (inAppItem.type == "subscription") {
						productType = ProductType.Subscription;
					}
					
					// Only consumable entries are registered, with the catalog id as the product
					// id and the store id as its store-specific id.
					if (productType == ProductType.Consumable) {
						products.Add(new ProductDefinition(inAppItem.id, id, productType));
					}
				}
			}

			// With nothing to register, initializing is cleared so Init can be called again.
			if (products.Count > 0) {
				var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
				builder.AddProducts(products);
				// In Amazon sandbox mode the product list is written out as sandbox JSON before
				// initializing.
				if (Application.platform == RuntimePlatform.Android && isAmazon && isSandbox) {
					builder.Configure<IAmazonConfiguration>().WriteSandboxJSON(builder.products);
				}
				UnityPurchasing.Initialize (this, builder);
			} else {
				initializing = false;
			}

		}

		public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
		{
			this.controller = controller;
			this.m_StoreExtensionProvider = extensions;
			
			List<global::BookStore.Structure.InAppPurchase> availableList = new List<global::BookStore.Structure.InAppPurchase>();
			// Query the product catalog for valid purchases
			foreach (KeyValuePair<string, global::BookStore.Structure.InAppPurchase> inAppObject in ScenesManager.instance.data.inApps) {
				global::BookStore.Structure.InAppPurchase inAppItem = inAppObject.Value;
				// The lookup uses the catalog id that Init gave each definition, so unregistered
				// entries return null and stay out of availableInApps.
				Product product = controller.products.WithID(inAppItem.id);
				if (product == null) continue;

				inAppItem.localizedPriceString = product.metadata.localizedPriceString;
				inAppItem.localizedPrice = product.metadata.localizedPrice;
				availableList.Add(inAppItem);
			}
			availableInApps = availableList.ToArray();

			// Prevent from initializing store twice
			initializing = false;
			initialized = true;
			
			if (Application.platform == RuntimePlatform.Android) {
				if (!isAmazon) {
					// On google play we need to get what purchases were made
					RefreshGooglePlayPurchases();
				} else {
					// The Amazon user id comes from the Amazon extension and is reported to
					// UserPreferences as an event.
					amazonUserId = extensions.GetExtension<IAmazonExtensions>().amazonUserId;
					UserPreferences.instance.SendEvent("amazonUserId", new System.Collections.Hashtable().AddValues(new object[]{"id", amazonUserId}));
				}
			}
		}

		public void CheckAppleReceipt(System.Action onComplete = null) {
			if (Application.platform != RuntimePlatform.IPhonePlayer && onComplete != null) {
				onComplete();
			}

			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			var appleConfig = builder.Configure<IAppleConfiguration>();

			string appReceipt = appleConfig.appReceipt;
			
			NDebug.Log(new object[]{"UserID" + AccountManager.instance.userPreferences.UserID});
			Product restoreProduct;
			
			// Check if the restore product is available in Apple Store
			string transactionId = "com.alsanix.book.buyall.restore";
			string restoreProductIAPId = string.Empty;
			restoreProduct = controller.products.WithID(transactionId);
			// The restore product's id is sent only when that product is purchasable and already
			// holds a receipt.
			if ( restoreProduct != null && restoreProduct.availableToPurchase && restoreProduct.hasReceipt)
			{
				restoreProductIAPId = restoreProduct.definition.id;
			}
			
			// A successful check reloads account data with GetAllData before onComplete runs,
			// while a failed check calls onComplete at once.
			AccountManager.instance.CheckReceipt(appReceipt, restoreProductIAPId, (isSuccess, isChecked, receiptId) => {
				if (isSuccess) {
					AccountManager.instance.GetAllData((success)=>{
						if (onComplete != null) {
							onComplete();	
						}
					});
				} else {
					if (onComplete != null) {
						onComplete();
					}
				}
			}, false, false);
		}
		
		public void RefreshGooglePlayPurchases() {
			if (Application.platform != RuntimePlatform.Android) return;
			
			Product[] purchases = controller.products.all;

			// Counts the receipts sent for checking. Each callback decrements it, and the callback
			// that brings it back to zero calls GetAllData once.
			int counter = 0;
			for (int i = 0; i < purchases.Length; i++) {
				if (purchases[i] == null || !purchases[i].hasReceipt) continue;
				
				counter++;
				// The Unity IAP receipt is a JSON object, and only its Payload string goes to the
				// account check.
				Hashtable receipt = JSON.JsonDecode(purchases[i].receipt) as Hashtable;
				AccountManager.instance.CheckReceipt(receipt["Payload"] as string, purchases[i].definition.id, (isSuccess, isChecked, receiptId) => {
					counter--;
					if (counter == 0) {
						AccountManager.instance.GetAllData((success)=>{
						});
					}
				}, false, false);
			}
		}

		public void RefreshAppleReceipts(System.Action<string> onComplete = null) {
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				var extensions = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
				// The refreshed receipt is passed on success and null on error, and every non-iOS
				// platform gets null right away.
				extensions.RefreshAppReceipt ((receipt) => {
					if (onComplete != null) {
						onComplete(receipt);
					}
				}, () => {
					if (onComplete != null) {
						onComplete(null);
					}
				});
			} else {
				if (onComplete != null) {
					onComplete(null);
				}
			}
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			initializing = false;
		}

		public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
		{
			// A user cancel goes to the cancel callback and any other reason to the fail callback,
			// and both paths end in ProcessingDone.
			if (p == PurchaseFailureReason.UserCancelled) {
				if (onPurchaseCancel != null) {
					onPurchaseCancel();
				}
			} else {
				if (onPurchaseFail != null) {
					onPurchaseFail();
				}
			}
			ProcessingDone();
		}
		#endregion

		/// <summary>
		/// Reads the Apple configuration flag from a newly built purchasing configuration.
		/// </summary>
		public bool CanMakePayments() {
			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			var appleConfig = builder.Configure<IAppleConfiguration>();
			bool canMakePayments = appleConfig.canMakePayments;
			return canMakePayments;
		}


		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			UserPreferences.instance.metricEvents.BuyCoinsLog(e.purchasedProduct.definition.id, "ProcessingResult");
			ProcessPurchasedProduct(e.purchasedProduct);
			// Pending leaves the transaction unconfirmed until ConfirmPendingPurchase runs in the
			// CheckReceipt callback, so Unity IAP delivers it again if the app stops before that.
			return PurchaseProcessingResult.Pending;
		}

		private void ProcessPurchasedProduct(Product product) {
			NDebug.Log(new object[]{product.metadata.localizedTitle, product.receipt, product.transactionID});
			Hashtable jsonObj = JSON.JsonDecode(product.receipt) as Hashtable;

			UserPreferences.instance.metricEvents.BuyCoinsLog(product.definition.id, "ProcessPurchasedProductBegin");
			AccountManager.instance.CheckReceipt(jsonObj["Payload"] as string, product.definition.id, (isSuccess, isChecked, receiptId) => {
				if (isSuccess) {
					UserPreferences.instance.metricEvents.BuyCoinsLog(product.definition.id, "ProcessPurchasedProductSuccess");
					if (onPurchaseSuccess != null) {
						onPurchaseSuccess();
					}
					
					if (BookStore.instance != null) {
						BookStore.instance.booksM4View.RefreshCoins(true);
					}

					UserPreferences.instance.MadePurchase = true;
					ProcessingDone();
				} else {
					UserPreferences.instance.metricEvents.BuyCoinsLog(product.definition.id, "ProcessPurchasedProductFailure");
					// A checked but rejected receipt is reported as SignatureInvalid and an
					// unchecked one as PurchasingUnavailable, and both reach onPurchaseFail.
					if (isChecked)
						OnPurchaseFailed(product, PurchaseFailureReason.SignatureInvalid);
					else
						OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
				}

				// The purchase is confirmed whether the check succeeded or failed.
				this.controller.ConfirmPendingPurchase(product);
			}, true, false);
		}

		public Product GetProduct(string purchasableId) {
			if (!initialized || this.processing)
				return null;
			
			Product product = controller.products.WithID(purchasableId);
			return product;
		}

		public void Purchase(string purchasableId, System.Action onSuccess, System.Action onFail, System.Action onCancel) {
			NDebug.Log(new object[]{ "Purchase: " + purchasableId});
			NDebug.Log(new object[]{ "initialized: " + initialized + " / processing: " + processing});
			// Fails immediately while the store is uninitialized or another purchase is still
			// processing.
			if (!initialized || this.processing) {
				if (onFail != null) {
					onFail();
				}
				return;
			}
			
			UserPreferences.instance.metricEvents.BuyCoinsLog(purchasableId, "beginPurchase");
			Product product = controller.products.WithID(purchasableId);
			NDebug.Log(new object[]{ "===>" + (product != null ? product.transactionID : null)});
			NDebug.Log(new object[]{ "===>product.definition.id : " + (product != null ? product.definition.id : null)});
			if (product != null && product.availableToPurchase) {
				this.processing = true;
				ScenesManager.instance.processingScreen.Show();
				// On Android, a non-consumable that already has a receipt is re-validated through
				// ProcessPurchasedProduct instead of starting a new store purchase.
				if (product.hasReceipt && product.definition.type == ProductType.NonConsumable) {
					NDebug.Log(new object[]{ "Purchase: " + product.metadata.localizedTitle, product.receipt, product.transactionID });
					if (Application.platform == RuntimePlatform.Android) {
						ProcessPurchasedProduct(product);
						return;
					}
				}
				this.controller.InitiatePurchase(product);
				this.onPurchaseSuccess = onSuccess;	
				this.onPurchaseFail = onFail;
				this.onPurchaseCancel = onCancel;
				// In the editor, success is reported and the processing state cleared right after
				// the purchase starts.
				if (Application.isEditor) {
					if (onSuccess != null) {
						onSuccess();
					}
					ProcessingDone();
				}
			} else {
				if (onFail != null) {
					onFail();
				}
				UserPreferences.instance.metricEvents.BuyCoinsLog(purchasableId, "beginPurchaseFail");
			}
		}
		
		public void RestorePurchases(System.Action<bool> onComplete = null)
		{
			// Checks the controller and extensions rather than the initialized flag.
			if (!IsInitialized())
			{
				if (onComplete != null) {
					onComplete(false);
				}
				return;
			}

			// Only Apple platforms restore transactions and pass on the store's result, while
			// every other platform reports false.
			if (Application.platform == RuntimePlatform.IPhonePlayer ||
			    Application.platform == RuntimePlatform.OSXPlayer)
			{
				var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions> ();

				apple.RestoreTransactions ((result) => {
					if (onComplete != null) {
						onComplete(result);
					}
				});
			}
			else 
			{
				if (onComplete != null) {
					onComplete(false);
				}
			}
		}

		/// <summary>
		/// Clears the success and fail callbacks, unblocks purchases and fades the processing
		/// screen out over 0.25 seconds with no delay.
		/// </summary>
		private void ProcessingDone() {
			onPurchaseSuccess = null;	
			onPurchaseFail = null;
			processing = false;
			ScenesManager.instance.processingScreen.Hide(0.25f, 0);
		}

		private bool IsInitialized()
		{
			return controller != null && m_StoreExtensionProvider != null;
		}
	}
}
