using System;
using BookStore.Structure;

namespace BookStore
{
	/// <summary>
	/// The store's analytics events.
	/// </summary>
	public class MetricEvents
	{
		public void StartBookStore()
		{
			throw new NotImplementedException();
		}

		public void BookClick(Book book)
		{
			throw new NotImplementedException();
		}

		public void BuyCoins(string productId)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// stage names the step of the purchase, e.g. "beginPurchase".
		/// </summary>
		public void BuyCoinsLog(string productId, string stage)
		{
			throw new NotImplementedException();
		}
	}
}
