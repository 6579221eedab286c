/*
 * Holds one bonus from the config: its coin reward, taken from the in-app entry named by
 * purchasable, and whether it can be claimed. A bonus is claimable either once per user, through a
 * stored flag, or again after an interval since a time set through SetTime. UseBonus reports the
 * claim to the server, and only on success logs an event and stores the used flag.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BookStore
{
	public class Bonus
	{
		string key;

		//------------PlayerPrefsKey---------//

		bool used;

		//------------end PlayerPrefsKey-----//

		//------------configs keys -------///

		int coins;

		bool once;

		string purchasable;

		int interval;

		int time;

		public Bonus (string key, Hashtable ht, global::BookStore.Structure.Data data)
		{
			this.key = key;
			if (ht != null) {
				// When the keys are absent, once defaults to true and interval to 0. Coins stay 0
				// unless purchasable names a known in-app.
				once = ht.Get<bool> ("once", true);
				purchasable = ht.Get<string> ("purchasable", string.Empty);

				interval = ht.Get<int> ("interval", 0);
				if (!string.IsNullOrEmpty (purchasable) && data.inApps.ContainsKey (purchasable))
					coins = data.inApps [purchasable].coins;
			}
		}

		public string Key {
			get { return key; }
		}

		public string PrefsKey {
			get { return string.Format ("bonus_{0}", key); }
		}

		public bool Used {
			get {
				// Read from preferences on every access, so a flag set elsewhere is seen at once.
				used = UserPreferences.instance.prefs.Get<bool> (PrefsKey, false);
				return used;
			}
		}

		public int Coins {
			get { return coins; }
		}

		public bool Available {
			get { 
				if (once)
					return !Used;
				else
					return UnixTime (DateTime.UtcNow) > time + interval;
			}
		}

		public void SetTime (int time)
		{
			this.time = time;
		}

		public void SetUsed ()
		{
			UserPreferences.instance.prefs.Set (PrefsKey, true);
			UserPreferences.instance.Save ();
		}

		public void UseBonus (Action<bool> onComplete)
		{
			NDebug.Log ("UseBonus");
			SendBonusToServer ((res) => {
				if (res) {
					Hashtable ht = new Hashtable ();
					ht.AddValue ("key", Key);
					ht.AddValue ("coins", Coins);
					UserPreferences.instance.SetEvent ("bonus/used", null, null, null, ht);
					SetUsed ();
				}
				if (onComplete != null)
					onComplete (res);
			});
		}

		private void SendBonusToServer (Action<bool> onComplete)
		{
			Hashtable data = new Hashtable ();
			data.Add ("platform", AccountManager.instance.platform);
			data.Add ("action", key);
			// Seconds since local midnight, not Unix time: 14:30:00 sends 52200.
			data.Add ("time", (int)DateTime.Now.TimeOfDay.TotalSeconds);

			AccountManager.instance.SendDataRequestToServer (new string[]{ "bonuses/action" }, new Hashtable[] { data }, true, (object objectData) => {
				if (onComplete != null)
					onComplete (true);
			}, (string error) => {
				if (onComplete != null)
					onComplete (false);
			});
		}

		public int UnixTimeNow ()
		{
			var timeSpan = (DateTime.UtcNow - new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
			return (int)timeSpan.TotalSeconds;
		}

		public int UnixTime (DateTime date)
		{
			var timeSpan = (date - new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
			return (int)timeSpan.TotalSeconds;
		}
	}
}
