/*
 * Stores a purchase for later processing. It reads the Payload from the product's JSON receipt and
 * pairs it with the product id. The pair is saved in preferences under products_process, keyed by
 * payload plus id, in a new table holding only this purchase.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using BookStore;

namespace BookStore
{
	public class BillingSaver : MonoBehaviour
	{
		public void PublicAdd (Product product)
		{
			Hashtable receipt = JSON.JsonDecode (product.receipt) as Hashtable;
			Hashtable receipt_dic = new Hashtable ();

			string key = receipt ["Payload"] as string;
			string inapp_key = product.definition.id;
			receipt_dic ["receipt"] = key;
			receipt_dic ["inapp_key"] = inapp_key;

			Hashtable products_process = new Hashtable ();
			var saveKey = key + inapp_key;
			products_process.AddValue (saveKey, receipt_dic);
			UserPreferences.instance.prefs.Set ("products_process", products_process);
			UserPreferences.instance.prefs.dirty = true;
			UserPreferences.instance.prefs.Save ();
		}
	}
}
