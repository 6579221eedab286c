/*
 * Root of the parsed store data. Parse decodes a byte payload into a Hashtable and builds one
 * Language per locale, the in-app purchase table and the Profile. It then creates the coin and
 * bonus managers with the finished object. CurrentLanguageData selects a language by
 * LanguageSuffix, which has to be assigned before it can return anything. UpdateBooksData copies
 * per-book server state into book preferences and reorders the current language's first category
 * for books that carry an expiry.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BookStore.EVMETOR;
using I2.Loc;
using UnityEngine;

namespace BookStore.Structure
{
	public class Data
	{
		public Dictionary<string, global::BookStore.Structure.Language> languages;
		public global::BookStore.Structure.Profile profile;
		public Dictionary<string, global::BookStore.Structure.InAppPurchase> inApps;
		public global::BookStore.BonusManager bonusManager;
		public global::BookStore.CoinsManager coinsManager;
		string _langSuffix;

		/// <summary>
		/// Computed on first read and cached for the rest of the process, so a later change in
		/// screen size does not update it.
		/// </summary>
		private static string retinaSuffix = null;

		public static string RetinaSuffix
		{
			get
			{
				if (retinaSuffix == null)
				{ 
					// Example: a 1080x1920 screen has a larger side of 1920, above 1200, so paths
					// get @2x; 720x1280 also gets it (1280 > 1200); 800x1200 gets no suffix.
					if (Mathf.Max(Screen.width, Screen.height) > 1200)
					{
						retinaSuffix = "@2x";
					}
					else
					{
						retinaSuffix = string.Empty;
					}
				}

				return retinaSuffix;
			}
		}

		public static global::BookStore.Structure.Data Parse(byte[] bytes)
		{
			// Returns null when the payload is not a map, has no locales map, or has any locale
			// with a non-string key or non-map value; the partly built object is then discarded.
			var hashTable = BOR.Decode(bytes) as Hashtable;

			if (hashTable == null)
			{
				return null;
			}

			var locales = hashTable["locales"] as Hashtable;

			if (locales == null)
			{
				return null;
			}

			var data = new global::BookStore.Structure.Data();

			data.languages = new Dictionary<string, global::BookStore.Structure.Language>();

			foreach (DictionaryEntry locale in locales)
			{
				var key = locale.Key as string;
				var value = locale.Value as Hashtable;

        if (key == null || value == null)
        {
	        return null;
        }

				data.languages[key] = new global::BookStore.Structure.Language(value);
			}

			var inApps = hashTable["inapps"] as Hashtable;

			if (inApps != null)
			{
				data.inApps = new Dictionary<string, global::BookStore.Structure.InAppPurchase>();

				foreach (DictionaryEntry inApp in inApps)
				{
					var purchase = new global::BookStore.Structure.InAppPurchase(inApp.Key as string, inApp.Value as Hashtable);

					// Ids are the Hashtable keys, so they do not repeat within one payload.
					data.inApps.Add(purchase.id, purchase);
				}
			}

			// The managers are built last because they receive this data object.
			data.profile = new global::BookStore.Structure.Profile(hashTable["Profile"] as Hashtable);
			data.coinsManager = new global::BookStore.CoinsManager(data);
			data.bonusManager = new global::BookStore.BonusManager(data);

			// Reached only when parsing succeeds.
			UserPreferences.instance.FirsTimeBooksLoaded = true;
			return data;
		}

		public void UpdateBooksData(ArrayList dataList)
		{
			// Null or empty input changes nothing, and entries without a key are skipped below.
			if (dataList == null || dataList.Count == 0)
			{
				return;
			}

			List<string> expiringBooks = new List<string>();
			for (int i = 0; i < dataList.Count; i++)
			{
				var hashTable = dataList[i] as Hashtable;
				var key = hashTable.Get<string>("key", null);

				if (string.IsNullOrEmpty(key))
				{
					continue;
				}

				if (hashTable.ContainsKey("rate"))
				{
					var rate = hashTable.GetFloat("rate");
					UserPreferences.instance.bookPrefs.Set("book-rate-" + key, rate);
				}

				if (hashTable.ContainsKey("user_rate"))
				{
					// Stored as a float next to book-rate; -1 is the fallback passed to GetInt.
					var userRate = hashTable.GetInt("user_rate", -1);
					UserPreferences.instance.bookPrefs.Set("book-user-rate-" + key, (float)userRate);
				}

				if (hashTable.ContainsKey("purchased"))
				{
					var isPurchased = hashTable.Get<bool>("purchased");
					UserPreferences.instance.bookPrefs.Set("is-purchased-" + key, isPurchased);
				}

				if (hashTable.ContainsKey("favorite"))
				{
					var isLiked = hashTable.Get<bool>("favorite");
					UserPreferences.instance.bookPrefs.Set("is-liked-" + key, isLiked);
				}

				if (hashTable.ContainsKey("expires_at"))
				{
					// Each book that has expires_at is queued, in list order, for the reordering
					// below.
					var expiresAt = hashTable.GetInt("expires_at");
					UserPreferences.instance.bookPrefs.Set("expires-at-" + key, expiresAt);
					expiringBooks.Add(key);
				}

				if (hashTable.ContainsKey("free"))
				{
					var isFree = hashTable.Get<bool>("free");
					UserPreferences.instance.bookPrefs.Set("book-is-free-" + key, isFree);
				}
			}

			// Repeats the Language constructor's placement: each listed book is moved to index 2,
			// 3, and so on, in server order. Example: [a,b,c,d] with x gives [a,b,x,c,d]. A list
			// shorter than the target index takes the book at its end; a category without books
			// is left as it is.
			if (expiringBooks.Count > 0 && CurrentLanguageData.categories[0].booksID != null)
			{
				var books = CurrentLanguageData.categories[0].booksID.ToList();
				for (int i = 0; i < expiringBooks.Count; i++)
				{
					books.Remove(expiringBooks[i]);
					books.Insert(Mathf.Min(2 + i, books.Count), expiringBooks[i]);
				}

				CurrentLanguageData.categories[0].booksID = books.ToArray();
				CurrentLanguageData.FillCategory(CurrentLanguageData.categories[0]);
			}
		}

		public string LanguageSuffix
		{
			get
			{
				return _langSuffix;
			}

			set
			{
				_langSuffix = value;
			}
		}

		public global::BookStore.Structure.Language CurrentLanguageData
		{
			get
			{
				// Null when languages is unset or has no entry for the current suffix.
				if (languages == null || languages.ContainsKey(LanguageSuffix) == false)
				{
					return null;
				}

				return languages[LanguageSuffix];
			}
		}

		/// <summary>
		/// False when there is no in-app table, no entry for the id, or the entry reports not
		/// purchased; consumable and subscription entries always report false.
		/// </summary>
		public bool GetIsPurchased(string purchasable)
		{
			global::BookStore.Structure.InAppPurchase purchase;
			if (inApps != null && inApps.TryGetValue(purchasable, out purchase) && purchase != null)
				return purchase.IsPurchased;
			return false;
		}
	}
}
