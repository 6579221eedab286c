/*
 * Shows one coin pack in the shop, with its coin count and its localized store price. It chooses
 * its in-app product from the user's A/B test group. Buying is logged first, then needs internet,
 * a non-empty product ID and a passed parent gate before the billing purchase starts. Only a
 * successful purchase records a metric event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using BookStore.EVMETOR;
using System.Collections;

namespace BookStore
{
    public class PurchasableItem : MonoBehaviour
    {
        public GameObject goPopular;
        public GameObject goProfitably;
        public Text coinsText;
        public Text priceText;
        public string inapID;
        public string inapID_b;
        public bool isPopular;
        public bool isProfitably;

        /// <summary>
        /// Group "a" uses inapID; any other group value uses inapID_b.
        /// </summary>
        public string InapID
        {
		    get{ 
			    bool is_a = UserPreferences.instance.InAppAbTest == "a";
			    return is_a? inapID : inapID_b;
		    }
	    }

        void OnEnable()
        {
            goPopular.gameObject.SetActive(isPopular);
            goProfitably.gameObject.SetActive(isProfitably);
            
            RefreshCost();
        }

        public void RefreshCost()
        {
		    // The coin count comes from the app's in-app table keyed by the chosen ID.
		    coinsText.text = BookStore.instance.data.inApps[InapID].coins.ToString();

            Product product = Billing.instance.GetProduct(InapID);
            // The price label shows the "buy_coins" text until the store product is found. Then it
            // shows the localized price with ",00" removed, so "4,00 €" becomes "4 €".
            priceText.text = I2.Loc.LocalizationManager.GetTermTranslation("buy_coins");
            if (product != null)
            {
                priceText.text = product.metadata.localizedPriceString.Replace(",00", string.Empty);
            }
        }

        public void BuyCoins()
        {
		    // The click is logged before the internet check, so offline attempts are recorded too.
		    UserPreferences.instance.SetEvent("inap/click", null, null, null, new Hashtable().AddValue("InapID", InapID));
            if (!EVMETOR.Misc.InternetAvailable())
            {
                WindowsController.ShowConnectionError(()=>{}, ()=>{});
                return;
            }

            // An empty product ID ends here without any prompt.
            if (String.IsNullOrEmpty(InapID)) return;
            WindowsController.ShowParenGate((bool res) =>
            {
                if (res)
                {
                    // Success logs and records a coin-purchase metric; failure and cancel are only
                    // logged.
                    Billing.instance.Purchase(InapID, ()=>{
					    NDebug.Log("inapp: SUCCESS");
                        UserPreferences.instance.metricEvents.BuyCoins(InapID);
				    }, ()=>{
					    NDebug.Log("inapp: FAILED");
				    }, ()=>{
				        NDebug.Log("inapp: CANCELED");
				    });
                }
            });
        }
    }
}
