using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;

namespace BookStore
{
	/// <summary>
	/// The account and the calls to the book store's server: sign-in, receipts, bonuses, coins,
	/// book links, ratings and favourites.
	/// </summary>
	public class AccountManager : MonoBehaviour
	{
		public static AccountManager instance;

		public UserPreferences userPreferences;

		/// <summary>
		/// Sent as "platform" with the requests that need it.
		/// </summary>
		public string platform;

		void Awake()
		{
			instance = this;
		}

		public void Initialize(Action<bool> onComplete)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// onSuccess gets the decoded answer, a Hashtable with "result"; onError gets the error text.
		/// </summary>
		public void SendDataRequestToServer(string[] methods, Hashtable[] parameters, bool auth, Action<object> onSuccess, Action<string> onError)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// onComplete gets (isSuccess, isChecked, receiptId).
		/// </summary>
		public void CheckReceipt(string receipt, string productId, Action<bool, bool, int> onComplete, bool isPurchase, bool byCoins)
		{
			throw new NotImplementedException();
		}

		public void GetAllData(Action<bool> onComplete)
		{
			throw new NotImplementedException();
		}

		public bool IsValidEmail(string email)
		{
			return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		/// <summary>
		/// onComplete gets (result, success); a failed result holds the error text.
		/// </summary>
		public void SignIn(string email, string password, Action<string, bool> onComplete)
		{
			throw new NotImplementedException();
		}

		public void SignUp(string email, string password, Action<string, bool> onComplete)
		{
			throw new NotImplementedException();
		}

		public void ForgotPassword(string email, Action<string, bool> onComplete)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// onComplete gets (JSON text with "link", success).
		/// </summary>
		public void GetBookLink(string bookKey, Action<string, bool> onComplete)
		{
			throw new NotImplementedException();
		}

		public void RateBook(string bookId, int rate)
		{
			throw new NotImplementedException();
		}

		public void SetFavorite(string bookKey, bool favorite)
		{
			throw new NotImplementedException();
		}
	}
}
