using System;
using System.Collections;
using BookStore.Structure;

namespace BookStore
{
	/// <summary>
	/// The store's analytics events. Each goes through UserPreferences.SetEvent: to the analytics
	/// services and into the queue that AccountManager sends to the server.
	/// </summary>
	public class MetricEvents
	{
		public void StartBookStore()
		{
			UserPreferences.instance.SetEvent("store/start");
		}

		public void BookClick(Book book)
		{
			UserPreferences.instance.SetEvent("book/click", book.key);
		}

		public void BuyCoins(string productId)
		{
			UserPreferences.instance.SetEvent("coins/buy", null, null, productId);
		}

		/// <summary>
		/// stage names the step of the purchase, e.g. "beginPurchase".
		/// </summary>
		public void BuyCoinsLog(string productId, string stage)
		{
			UserPreferences.instance.SetEvent("coins/buy_log", null, null, productId, new Hashtable().AddValue("stage", stage));
		}
	}
}
