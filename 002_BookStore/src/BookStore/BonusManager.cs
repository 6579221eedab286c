/*
 * Keeps a key-to-Bonus table filled from the server's "bonuses/all" reply and marks each bonus as
 * used or timed from the user's own bonus records. A persisted "win_to_show" queue of bonus keys
 * tracks reward windows still to show: UseBonus adds to it, GetBonusRewardToShow reads its head,
 * and SetWindowShowed removes an entry. The BonusType enum and the string keys convert both ways
 * through two mirror functions. Install checks for the companion apps ask the Android package
 * manager for a launch intent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Common.Json;
using BookStore.EVMETOR;

namespace BookStore {
	/// <summary>
	/// Bonus manager
	/// </summary>
	public class BonusManager{
		private global::BookStore.Structure.Data data;

		public Action<bool> checkUrlAction;

		
		//check for installed m5
		private bool m5Installed;

		private bool svlInstalled;

		/// <summary>
		/// Entries are only ever added, never removed or replaced, so a reload keeps the existing
		/// Bonus objects and only updates their used or time state.
		/// </summary>
		private Dictionary<string,Bonus> dictBonus = new Dictionary<string, Bonus>();
		
		public BonusManager(global::BookStore.Structure.Data data){
			this.data = data;

			// The constructor starts the first load at once, so the table can be empty until the
			// server replies.
			GetAllBonuses (delegate(bool res) {
				NDebug.Log("GetAllBonuses : "+res);
			});
		}
		~BonusManager(){
		}

		/// <summary>
		/// Gets all bonuses with State.
		/// </summary>
		/// <param name="onComplete">On complete.</param>
		public void GetAllBonuses(Action<bool> onComplete){
			// The platform is sent so the server returns bonuses for this platform.
			Hashtable parameters = new Hashtable ();
			parameters.Add ("platform", AccountManager.instance.platform);
			AccountManager.instance.SendDataRequestToServer(new string[]{"bonuses/all"}, new Hashtable[]{parameters}, true,
				delegate(object objectData) {
					Hashtable json = objectData as Hashtable;
					Hashtable result = json == null ? null : json["result"] as Hashtable;
					if(result!=null){
						Hashtable availableBonuses = result ["available_bonuses"] as Hashtable;
						if (availableBonuses != null) {
							// Each value is expected to be a list of configs. Only the first
							// config per key is kept: a key with two configs builds one Bonus from
							// the first, and later reloads add nothing for keys already present.
							foreach (KeyValuePair<string, object> entry in availableBonuses.ToDictionary()) {
								ArrayList bonuses = (ArrayList)entry.Value;
								foreach (Hashtable bonusConfig in bonuses) {
									if (!dictBonus.ContainsKey (entry.Key)) {
										dictBonus.Add (entry.Key, new Bonus (entry.Key, bonusConfig, data));
									}
								}
							}
						}
						Hashtable userBonuses = result ["user_bonuses"] as Hashtable;
						if (userBonuses != null) {
							foreach (KeyValuePair<string, object> entry in userBonuses.ToDictionary()) {
								// "dailybonus" carries a time used to set the bonus state, while
								// any other key in user_bonuses means that bonus was already
								// claimed.
								if (entry.Key == "dailybonus") {
									Hashtable info = entry.Value as Hashtable;
                                    if (dictBonus.ContainsKey(entry.Key))
									{
										Bonus bonus = dictBonus[entry.Key];
										if(info!=null){
											int time = info.Get<int>("time", 0);
											bonus.SetTime (time);
										}
									}

								} else {
									if (dictBonus.ContainsKey (entry.Key)) {
										dictBonus [entry.Key].SetUsed ();
									}
									// A claimed store rating also sets and saves the RateUs
									// preference, so the rest of the app sees it as done.
									if(entry.Key=="rateonstore"){
										Preferences.instance.RateUs = true;
										Preferences.instance.Save ();
									}
								}
							}
						}
					}

					// Success means the table holds at least one bonus, which includes entries
					// from earlier loads even if this reply had none.
					bool complete = dictBonus.Count>0;
					if (onComplete != null) {
						onComplete(complete);
					}
				},
				delegate(string error) {
					if (onComplete != null) {
						onComplete(false);
					}
				}
			);
		}

		public enum BonusType{
			Rate=0,
			InstallM5=1,			
			Register=2,			
			DailyBonus=3,		
			FirstTime=4,		
			InstallSVL=5
		}

		/// <summary>
		/// Any key not listed here, "dailybonus" included, maps to DailyBonus.
		/// </summary>
		BonusType GetBonusTypesByKey(string key){
			if (key == "register") {
				return BonusType.Register;
			}
			if (key == "installwowbook") {
				return BonusType.InstallM5;
			}
			if (key == "installsvl") {
				return BonusType.InstallSVL;
			}
			if (key == "rateonstore") {
				return BonusType.Rate;
			}
			if (key == "install") {
				return BonusType.FirstTime;
			}
			return BonusType.DailyBonus;
		}

		/// <summary>
		/// Mirror of GetBonusTypesByKey; DailyBonus and any other value give "dailybonus".
		/// </summary>
		string GetKey(BonusType type){
			if (type == BonusType.Register) {
				return "register";
			}
			if (type == BonusType.InstallM5) {
				return "installwowbook";
			}
			if (type == BonusType.InstallSVL) {
				return "installsvl";
			}
			if (type == BonusType.Rate) {
				return "rateonstore";
			}
			if (type == BonusType.FirstTime) {
				return "install";
			}
			return "dailybonus";
		}

		public void CheckInstalM5(Action<bool> onComplete){
			NDebug.Log("CheckInstalM5");
			// Only a true result is cached, so a false result repeats the Android check on every
			// call.
			if (m5Installed) {
				if (onComplete != null) {
					onComplete (m5Installed);
				}
				return;
			}
			// Reports whether the package has a launch intent on this device.
			bool installed = CheckAppInstalledAndroid("com.alsanix.books");
			m5Installed = installed;
			if (onComplete != null) {
				onComplete (installed);
			}
		}

		public void CheckInstalSVL(Action<bool> onComplete){
			NDebug.Log("CheckInstalM5");
			if (svlInstalled) {
				if (onComplete != null) {
					onComplete (svlInstalled);
				}
				return;
			}
			// Same check as CheckInstalM5, for a different package with its own cached flag.
			bool installed = CheckAppInstalledAndroid("com.alsanix.bookstorem4.ru");
			svlInstalled = installed;
			if (onComplete != null) {
				onComplete (installed);
			}
		}


		void 	CheckAppInstalledIOS(string customURL, Action<bool> onComplete){ 
			NDebug.Log("CheckAppInstalledIOS ");
		}

		

		/// <summary>
		/// Returns true only when the package manager gives a non-null launch intent for bundleID.
		/// An exception is logged and leaves the intent null, which gives false.
		/// </summary>
		public bool CheckAppInstalledAndroid(string bundleID){		
            // With startApps false the intent is only looked up and never started.
            bool startApps = false;
			 AndroidJavaClass unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			 AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
			 AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject> ("getPackageManager" ,new object[0]);
            NDebug.Log(" ********LaunchOtherApp ");

            AndroidJavaObject launchIntent = null;
			 try
	         {
	             launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", new object[1] { bundleID });
                if (startApps){
					currentActivity.Call("startActivity", new object[1]{launchIntent});
				}

			}
			catch (Exception ex)
			{
				NDebug.Log("exception" + ex.Message);
			}

			if (launchIntent == null) return false;

         return true;
		}

		/// <summary>
		///Check for special window to show after battle(coins bonus)
		/// </summary>
		public int GetBonusRewardToShow(out BonusType type ){
			// The queue is read in order, so the oldest pending window is reported first.
			ArrayList vals = UserPreferences.instance.prefs.Get<ArrayList>("win_to_show",new ArrayList());	
			if(vals.Count>0){
				string key = vals[0] as string;
				type = GetBonusTypesByKey(key);
				// A stored key not among the loaded bonuses (e.g. before the server reply arrives)
				// reports nothing yet and stays queued.
				return dictBonus.ContainsKey(key) ? dictBonus[key].Coins : 0;
			}
			// An empty queue reports DailyBonus with 0 coins, so callers must treat 0 as having
			// nothing to show.
			type = BonusType.DailyBonus;
			return 0;
		}

		public void SetWindowToShow(BonusType type){
			string key = GetKey(type);
			ArrayList vals = UserPreferences.instance.prefs.Get<ArrayList>("win_to_show",new ArrayList());					
			// Duplicate keys are ignored, so each bonus type is queued once until SetWindowShowed
			// removes it.
			foreach(string v in vals){
				if(v==key)return;
			}
			vals.Add(key);
			UserPreferences.instance.prefs.Set("win_to_show", vals);
			UserPreferences.instance.Save();
		}

		public void SetWindowShowed(BonusType type){
			string key = GetKey(type);
			ArrayList vals = UserPreferences.instance.prefs.Get<ArrayList>("win_to_show",new ArrayList());	
			// Only the first matching entry is removed. The list is saved even when nothing
			// matched.
			for(int i=0; i<vals.Count;i++){
				string v = vals[i] as string;
				if(v==key){
					vals.RemoveAt(i);
					break;
				}
			}			
			UserPreferences.instance.prefs.Set("win_to_show", vals);
			UserPreferences.instance.Save();

		}

		public bool CheckAvailable(BonusType type){
			// Without internet every bonus counts as unavailable, whatever the loaded state says.
			if (!EVMETOR.Misc.InternetAvailable ()) {
				return false;
			}
			string key = GetKey (type);
			if (dictBonus.ContainsKey (key)) {
				return dictBonus [key].Available;
			}
			return false;
		}

		public void UseBonus(BonusType type, Action<bool> onComplete){
			string key = GetKey(type);
			// Unavailable or unknown bonuses report false without contacting the Bonus.
			if (CheckAvailable (type)) {
				dictBonus [key].UseBonus (delegate(bool res) {
					if (res) {
						// Only these four types queue a reward window. A daily bonus logs an event
						// but never queues one.
						if (type == BonusType.InstallM5 || type == BonusType.InstallSVL || type == BonusType.Rate || type == BonusType.Register) {
							SetWindowToShow (type);
						}
						if (type == BonusType.Rate) {
							UserPreferences.instance.SetEvent ("bonus/rateonstore");
						}
						if (type == BonusType.Register) {
							UserPreferences.instance.SetEvent ("bonus/register");
						}
						if (type == BonusType.DailyBonus) {
							UserPreferences.instance.SetEvent ("bonus/daily");
						}
						// A successful use reloads all bonuses so the used and time states are
						// updated. The reload's own result is ignored.
						GetAllBonuses (delegate(bool val) {
							
						});
					}
					if (onComplete != null) {
						onComplete (res);
					}
				});
			} else {
				if (onComplete != null) {
					onComplete (false);
				}
			}
		}
		/// <summary>
		/// Gives 0 for a bonus type whose key has not been loaded.
		/// </summary>
		public int GetCoins(BonusType type){
			string key = GetKey(type);
			if (dictBonus.ContainsKey (key)) {
				return dictBonus [key].Coins;
			}
			return 0;
		}
	}
}
