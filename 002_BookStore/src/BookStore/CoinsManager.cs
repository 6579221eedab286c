/*
 * Gets the coin balance and in-app prices for book purchases. On construction it asks the server
 * for "user/info" and stores the returned coin count in UserPreferences, which CurentCoins reads
 * back. A purchase with coins goes through the account manager's receipt check and reports only
 * its success flag.
 */
using System;

#region Structure
using System.Collections;
#endregion


using BookStore.Structure;
using BookStore.EVMETOR;

namespace BookStore{
    public class CoinsManager {
		private global::BookStore.Structure.Data data;

		/// <summary>
		/// Reads the stored value and makes no server request, so it shows the last refreshed
		/// count.
		/// </summary>
		public int CurentCoins{
			get{
				return UserPreferences.instance.Coins;
			}
		}

		public int GetPrice(string id){
			// A null, empty or unknown in-app id costs 0 coins.
			if (!string.IsNullOrEmpty (id)&&data.inApps.ContainsKey (id)) {
				return data.inApps [id].coins;
			}
			return 0;
		}

		public CoinsManager(global::BookStore.Structure.Data data){
			this.data = data;
			RefreshCoinsCount (delegate(bool res) {
			});

		}

		public void RefreshCoinsCount(Action<bool> onComplete){
			AccountManager.instance.SendDataRequestToServer(new string[]{"user/info"}, null, true,
				delegate(object obj) {
					Hashtable json = obj as Hashtable;
					// A reply without "result" still reports true but leaves the stored coins
					// unchanged.
					if(json!=null&&json.ContainsKey("result")){
						Hashtable ht = json["result"] as Hashtable;
						// A missing "coins" field stores 0.
						int coins = ht.Get<int> ("coins", 0);
						NDebug.Log("RefreshCoinsCount : "+coins);
						UserPreferences.instance.Coins = coins;
						if (onComplete != null) {
							onComplete (true);
						}
					} else {
						if (onComplete != null) {
							onComplete (true);
						}
					}
				},
				delegate(string error) {
					NDebug.Log("RefreshCoinsCount false");
					if (onComplete != null) {
						onComplete (false);
					}
				}
			);
		}

		public void BuyBookByCoins (string inapID, Action<bool> onComplete){
			NDebug.Log("ByBookByCoins : "+inapID);
			AccountManager.instance.CheckReceipt (
				null,
				inapID ,
				delegate(bool isSuccess, bool isChecked, int receiptId) {
					if (onComplete != null) {
						// onComplete runs before the log line, so anything it does happens before
						// the purchase details are logged.
						onComplete (isSuccess);
					}
					NDebug.Log("isSuccess : "+isSuccess+" isChecked : "+isChecked+" receiptId : "+receiptId);
				},true,true
			);
		}
	}
}
