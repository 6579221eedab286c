using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace BookStore
{
	/// <summary>
	/// The account and the calls to the book store's server: sign-in, receipts, bonuses, coins,
	/// book links, ratings and favourites. Each call is a JSON-RPC 2.0 batch posted with WWW to
	/// the store's "/api"; a failure is reported as "message (code)", or as "connection_error"
	/// when no answer came. The queued events are sent from Initialize on, every SyncInterval
	/// seconds.
	/// </summary>
	public class AccountManager : MonoBehaviour
	{
		const string ConnectionError = "connection_error";

		const float SyncInterval = 30f;

		public static AccountManager instance;

		public UserPreferences userPreferences;

		/// <summary>
		/// Sent as "platform" with the requests that need it.
		/// </summary>
		public string platform;

		bool syncing;

		void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// Restores the device's account (or gets a new one), then its coins and book state, and
		/// starts sending the queued events.
		/// </summary>
		public void Initialize(Action<bool> onComplete)
		{
			Call("user/device", DeviceParams(), delegate(Hashtable account) {
				SetAccount(account);
				if (!syncing)
					StartCoroutine(SyncEvents());
				GetAllData(onComplete);
			}, delegate(string error) {
				onComplete(false);
			});
		}

		/// <summary>
		/// onSuccess gets the decoded answer, a Hashtable with "result" (an ArrayList of them for
		/// more than one method); onError gets the error text of the first failed method.
		/// </summary>
		public void SendDataRequestToServer(string[] methods, Hashtable[] parameters, bool auth, Action<object> onSuccess, Action<string> onError)
		{
			StartCoroutine(Post(methods, parameters, auth, onSuccess, onError));
		}

		/// <summary>
		/// onComplete gets (isSuccess, isChecked, receiptId): isChecked is false when the server
		/// could not be asked. byCoins buys the books of productId for coins (receipt unused);
		/// otherwise the receipt payload credits the coins of the in-app productId. A purchase and a
		/// re-check of an old receipt go the same way: the server credits a transaction once.
		/// </summary>
		public void CheckReceipt(string receipt, string productId, Action<bool, bool, int> onComplete, bool isPurchase, bool byCoins)
		{
			Hashtable parameters = new Hashtable().AddValue("product", productId);
			if (!byCoins)
				parameters["receipt"] = receipt;
			Call(byCoins ? "purchases/coins" : "purchases/receipt", parameters, delegate(Hashtable result) {
				userPreferences.Coins = result.GetInt("coins", userPreferences.Coins);
				onComplete(true, true, result.GetInt("receipt_id", 0));
			}, delegate(string error) {
				onComplete(false, error != ConnectionError, 0);
			});
		}

		public void GetAllData(Action<bool> onComplete)
		{
			Call("user/data", null, delegate(Hashtable result) {
				ScenesManager.instance.data.UpdateBooksData(result["books"] as ArrayList);
				// The Coins setter also saves the book state written above.
				userPreferences.Coins = result.GetInt("coins", userPreferences.Coins);
				if (onComplete != null)
					onComplete(true);
			}, delegate(string error) {
				if (onComplete != null)
					onComplete(false);
			});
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
			ChangeAccount("user/signin", new Hashtable().AddValues("email", email, "password", password), onComplete);
		}

		public void SignUp(string email, string password, Action<string, bool> onComplete)
		{
			ChangeAccount("user/signup", new Hashtable().AddValues("email", email, "password", password), onComplete);
		}

		public void ForgotPassword(string email, Action<string, bool> onComplete)
		{
			Call("user/forgot", new Hashtable().AddValue("email", email), delegate(Hashtable result) {
				onComplete(JSON.JsonEncode(result), true);
			}, delegate(string error) {
				onComplete(error, false);
			});
		}

		/// <summary>
		/// onComplete gets (JSON text with "link", success).
		/// </summary>
		public void GetBookLink(string bookKey, Action<string, bool> onComplete)
		{
			Call("books/link", new Hashtable().AddValue("key", bookKey), delegate(Hashtable result) {
				onComplete(JSON.JsonEncode(result), true);
			}, delegate(string error) {
				onComplete(error, false);
			});
		}

		public void RateBook(string bookId, int rate)
		{
			Call("books/rate", new Hashtable().AddValues("key", bookId, "rate", rate), null, null);
		}

		public void SetFavorite(string bookKey, bool favorite)
		{
			Call("books/favorite", new Hashtable().AddValues("key", bookKey, "favorite", favorite), null, null);
		}

		/// <summary>
		/// Signs in or up; on success the new account's identity and book state are stored before
		/// onComplete gets the account as JSON.
		/// </summary>
		void ChangeAccount(string method, Hashtable parameters, Action<string, bool> onComplete)
		{
			Call(method, parameters, delegate(Hashtable account) {
				SetAccount(account);
				GetAllData(delegate(bool success) {
					onComplete(JSON.JsonEncode(account), true);
				});
			}, delegate(string error) {
				onComplete(error, false);
			});
		}

		Hashtable DeviceParams()
		{
			return new Hashtable().AddValue("device_id", userPreferences.GetDeviceID());
		}

		void SetAccount(Hashtable account)
		{
			userPreferences.userKey = account.Get<string>("user_key", null);
			userPreferences.UserID = account.Get<string>("user_id", string.Empty);
			userPreferences.isSignedIn = account.Get<bool>("signed_in", false);
			userPreferences.UserEmail = account.Get<string>("email", string.Empty);
			// The server assigns no A/B group: the account keeps its own ("a" until set), stored
			// once so that the group is reported.
			userPreferences.InAppAbTest = userPreferences.InAppAbTest;
			AppVersions.instance.SetVersions(account["app_versions"] as ArrayList);
			userPreferences.NeedToUpdateApp = AppVersions.CurrentAppVersion < AppVersions.instance.GetMinVersion();
			userPreferences.Coins = account.GetInt("coins", 0);
		}

		/// <summary>
		/// One method's call; onResult gets its "result".
		/// </summary>
		void Call(string method, Hashtable parameters, Action<Hashtable> onResult, Action<string> onError)
		{
			SendDataRequestToServer(new string[] { method }, new Hashtable[] { parameters }, method != "user/device", delegate(object answer) {
				if (onResult != null)
					onResult(((Hashtable)answer)["result"] as Hashtable);
			}, onError);
		}

		IEnumerator Post(string[] methods, Hashtable[] parameters, bool auth, Action<object> onSuccess, Action<string> onError)
		{
			string failure = null;
			// Calls made before Initialize got the key (the catalogue's managers ask at once) get
			// the device's account first.
			if (auth && string.IsNullOrEmpty(userPreferences.userKey))
			{
				yield return Post(new string[] { "user/device" }, new Hashtable[] { DeviceParams() }, false, delegate(object answer) {
					SetAccount(((Hashtable)answer)["result"] as Hashtable);
				}, delegate(string error) {
					failure = error;
				});
			}

			ArrayList answers = null;
			WWW www = null;
			if (failure == null)
			{
				ArrayList batch = new ArrayList();
				for (int i = 0; i < methods.Length; i++)
				{
					Hashtable request = new Hashtable().AddValues("jsonrpc", "2.0", "method", methods[i], "id", i + 1);
					request["params"] = parameters != null && parameters[i] != null ? parameters[i] : new Hashtable();
					batch.Add(request);
				}
				Dictionary<string, string> headers = new Dictionary<string, string>();
				headers["Content-Type"] = "application/json";
				if (auth)
					headers["Authorization"] = "Bearer " + userPreferences.userKey;

				www = new WWW(ScenesManager.instance.Url + "/" + ScenesManager.instance.storeName + "/api", Encoding.UTF8.GetBytes(JSON.JsonEncode(batch)), headers);
				yield return www;

				answers = string.IsNullOrEmpty(www.error) ? JSON.JsonDecode(www.text) as ArrayList : null;
				failure = answers == null ? ConnectionError : null;
				for (int i = 0; failure == null && i < answers.Count; i++)
				{
					Hashtable error = ((Hashtable)answers[i])["error"] as Hashtable;
					if (error != null)
						failure = error.Get<string>("message", string.Empty) + " (" + error.GetInt("code") + ")";
				}
			}

			if (failure != null)
			{
				NDebug.LogWarning(methods[0] + ": " + failure);
				if (onError != null)
					onError(failure);
				yield break;
			}

			DateTime serverTime;
			string date;
			if (www.responseHeaders.TryGetValue("DATE", out date) && DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out serverTime))
				userPreferences.ServerSyncTime = userPreferences.UnixTime(serverTime);

			if (onSuccess != null)
				onSuccess(answers.Count == 1 ? answers[0] : answers);
		}

		/// <summary>
		/// Sends the queued events and drops from the queue the ones the server acknowledged.
		/// </summary>
		IEnumerator SyncEvents()
		{
			syncing = true;
			while (true)
			{
				Hashtable events = userPreferences.GetSyncEvents();
				if (events.Count > 0)
				{
					yield return Post(new string[] { "events/sync" }, new Hashtable[] { new Hashtable().AddValue("events", events) }, true, delegate(object answer) {
						userPreferences.RemoveSyncedEvents((((Hashtable)answer)["result"] as Hashtable)["synced"] as Hashtable);
					}, null);
				}
				yield return new WaitForSeconds(SyncInterval);
			}
		}
	}
}
