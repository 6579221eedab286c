/*
 * In-app product parsed from a server Hashtable: a store id per platform under platforms, a type
 * string and a coin amount. The constructor leaves the localized price fields at their defaults.
 * The purchased flag is kept in Preferences under a key built from the id.
 */
using System.Collections;

namespace BookStore.Structure
{
  public class InAppPurchase
  {
    public string id;
    public string iosId;
    public string googleplayId;
    public string amazonId;
    public string localizedPriceString;
    public int coins;
    public decimal localizedPrice;
    public string type;

    public InAppPurchase(string key, Hashtable data)
    {
      id = key;

      var platforms = data["platforms"] as Hashtable;

      iosId = platforms.Get<string>("appstore");
      googleplayId = platforms.Get<string>("googleplay");
      amazonId = platforms.Get<string>("amazon");
      type = data.Get<string>("type");
      coins = data.Get<int>("coins", 0);
    }

    public override string ToString()
    {
       return "id:" + id + "\n" + 
              "iosID:" + iosId +"\n" +
              "googleplayId:" + googleplayId +"\n" +
              "type:" + type +"\n" +
              "localizedPrice:" + localizedPrice + "\n" + 
              "localizedPriceString:" + localizedPriceString;
    }

    public bool IsPurchased
    {
			get
			{
				//Consumable and Subscriptions InApps is never purchased
				if (type == "consumable" || type == "subscription")
					return false;


				return Preferences.instance.prefs.Get<bool>("is-purchased-purchasable-" + id, false);
			}

			// Writes only when the stored flag differs. Unlike Collection it records no purchase
			// time, and the getter ignores the stored flag for consumable and subscription types.
			set
			{
				if (Preferences.instance.prefs.Get<bool>("is-purchased-purchasable-" + id, false) != value)
				{
					Preferences.instance.prefs.Set("is-purchased-purchasable-" + id, value);
				}
			}
    }
  }
}
