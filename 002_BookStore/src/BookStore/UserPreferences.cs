/*
 * Keeps per-user settings and an analytics event queue, reachable through the static instance set
 * in Awake. Init loads four stores: prefs for account and UI values, bookPrefs for the per-book
 * state Book reads, prefsToSync as a queue of event records keyed by GUID, and tmpPrefs as the
 * batch handed to server sync. SetEvent writes each event into prefsToSync and reports most of
 * them to Unity Analytics and AppMetrica. GetSyncEvents copies a bounded batch into tmpPrefs, and
 * RemoveSyncedEvents deletes the events the server accepted. Lifecycle handlers log open, pause,
 * resume and close events, count sessions and flush the stores to disk.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using UnityEngine;
using UnityEngine.Analytics;

using I2.Loc;

namespace BookStore
{
	/// <summary>
	/// Пользовательские настройки. Синхронизируются с сервером
	/// </summary>

	public class UserPreferences : MonoBehaviour
	{
		public event System.Action onLanguageChange;

		/// <summary>
		/// Assigned in Awake, so Book and other callers must not use it before then.
		/// </summary>
		public static UserPreferences instance;

		public MetricEvents metricEvents;
		/* Текущий язык */
		private string curLanguage = string.Empty;

		/// <summary>
		/// Marks the first OnApplicationPause call, which is logged as "open" instead of "pause" or
		/// "resume".
		/// </summary>
		private bool isFirst = true;

		public bool isStartFromBook;

		public static int ANDANTE_PARTNER_ID = 213404;
		public static int CALRELIA_PARTNER_ID = 213403;

		public string Language
		{
			get
			{
				// An empty value falls back to the scene manager's default language.
				return string.IsNullOrEmpty(curLanguage) ? ScenesManager.instance.defaultLanguage.ToString() : curLanguage;
			}
			set
			{
				if (curLanguage != value)
				{
					curLanguage = value;
					// Saved through the static Prefs store, not prefs. I2 Localization switches
					// only when it has the language, but onLanguageChange fires either way.
					Prefs.Set("language", curLanguage);
					string languageName = LocalizationManager.GetLanguageFromCode(curLanguage);
					if(LocalizationManager.HasLanguage(languageName))
						LocalizationManager.CurrentLanguageCode = curLanguage;

					if (onLanguageChange != null)
						onLanguageChange();
				}
			}
		}

		[NonSerialized]
		public Prefs.Data prefs;

		[NonSerialized]
		public Prefs.Data bookPrefs;

		/* Синхронизирует с сервером */
		[NonSerialized]
		public Prefs.Data prefsToSync;

		/* Синхронизирует с сервером */
		[NonSerialized]
		public Prefs.Data tmpPrefs;

		/// <summary>
		/// Unix time of the last OnDisable; it stays 0 until the first one.
		/// </summary>
		private int timeStamp;

		public bool FirsTimeBooksLoaded
		{
			get { return prefs.Get<bool>("firs_time_books_loaded", false); }
			set
			{
				prefs.Set("firs_time_books_loaded", value);
			}
		}

		public int Coins
		{
			get { return prefs.Get<int>("coins", 0); }
			set
			{
				prefs.Set("coins", value);
				// Unlike several setters here, coins are saved at once.
				Save();
			}
		}
		
		public string Avatar
		{
			get { return prefs.Get<string>("avatar","avatars/avatars_3.png"); }

			set
			{
				if (Avatar != value)
				{
					prefs.Set("avatar", value);
					Save();
				}
			}
		}

		public string userKey
		{
			get { return prefs.Get<string>("user_key", null); }
			set
			{
				prefs.Set("user_key", value);
				Save();
			}
		}

		public string UserID
		{
			get { return prefs.Get<string>("user_id", string.Empty); }
			set
			{
				prefs.Set("user_id", value);
				// Also tags Unity Analytics with the id; the value is not saved until the next
				// Save.
				Analytics.SetUserId (value);
			}
		}

		public string OperationSystemInfo
		{
			get { return SystemInfo.operatingSystem; }
		}

		public bool isSignedIn
		{
			get { return prefs.Get<bool>("user_sign_in", false); }
			set { prefs.Set("user_sign_in", value); }
		}

		public string UserEmail
		{
			get { return prefs.Get<string>("user_email", string.Empty); }
			set { prefs.Set("user_email", value); }
		}
		
		public bool isSignedWithSocialNetwork
		{
			get{ return prefs.Get<bool>("signed_with_social_network", false); }
			set{ prefs.Set("signed_with_social_network", value); }
		}

		/* This is kinda app open counter (defined somehow) (synced with server) - how ofter user open our app*/
		public int Session
		{
			get
			{
				return prefs.Get<int>("app-session",0);
			}
			set
			{
				prefs.Set("app-session",value);
				// Each change is logged as a "session" event and saved at once.
				SendEvent("session", new Hashtable().AddValue("session",value));
				Save();
			}
		}

		private void Awake()
		{
			instance = this;
			// Init must run before onReferrerCatched, which reads referrerId from prefs, and
			// before OnEnable, which reads Session.
			Init();
			metricEvents = new MetricEvents ();

			onReferrerCatched(string.Empty);
		}

		void OnDisable()
		{
			Save();
			Prefs.Save();
			timeStamp = UnixTimeNow();
		}

		void OnEnable()
		{
			// Counts a new session when more than 300 seconds have passed since OnDisable.
			// Disabled at 1000 and re-enabled at 1200 is not a new session, but re-enabled at 1400
			// is; the first enable after launch sees timeStamp 0 and always counts.
			if (Math.Abs(UnixTimeNow() - timeStamp) > 300) Session++;
		}

		public void onReferrerCatched(string referrer){
			// The first nonzero partner id is kept, and later referrers are ignored.
			if (referrerId != 0) return;
			if (Application.platform == RuntimePlatform.Android) {
				if (string.IsNullOrEmpty (referrer)) {
					// With no referrer passed in, the referrer field of the Android activity is
					// read instead.
					var activityClass = new AndroidJavaClass("com.alsanix.activity.AlsaNixActivity");
					referrer = activityClass.GetStatic<string>("referrer");
				}
				if(!string.IsNullOrEmpty(referrer)){
					// Lowercasing first means upper-case escapes are decoded too, but only '=' and
					// '&': "p%3D42%26utm_source%3D7" becomes "p=42&utm_source=7".
					referrer = referrer.ToLower().Replace("%3d","=").Replace("%26","&");
					var data = new Hashtable();
					var refEntries = referrer.Split("&".ToCharArray());
					foreach(var e in refEntries){
						var entry = e.Split("=".ToCharArray());
						// Pieces without exactly one '=' are skipped; a repeated parameter name
						// makes Hashtable.Add throw.
						if (entry.Length == 2) {
							data.Add(entry[0], entry[1]);
						}
					}
					int partner_id = 0;

					// The p parameter wins, so the example above yields 42; utm_source is tried
					// only if p is missing, non-numeric or zero.
					if(int.TryParse(data.Get<string>("p",string.Empty), out partner_id))
						referrerId = partner_id;

					if(referrerId==0 &&int.TryParse(data.Get<string>("utm_source",string.Empty), out partner_id))
						referrerId = partner_id;

					if (partner_id != 0) NDebug.Log ("Partner catched by activity:" + referrerId);
				}
			}
		}

		public int referrerId
		{
			get { return prefs.Get<int>("referrerId",0);}
			set { prefs.Set("referrerId", value);}
		}

		public bool isCameraFirstStart
		{
			get { return prefs.Get<bool>("isCameraFirstStart", true); }
			set { prefs.Set("isCameraFirstStart", value); }
		}

		public void Save()
		{
			// Each store is written only when dirty; tmpPrefs is not saved here.
			if (prefs.dirty) prefs.Save();

	        if (prefsToSync.dirty) prefsToSync.Save();

	        if (bookPrefs.dirty) bookPrefs.Save();
		}

		public void Init()
		{
			// The null check keeps repeated calls from reloading stores that are already loaded.
			if (prefs == null) 
			{
				prefs = Prefs.Load("user-prefs");
				prefsToSync = Prefs.Load("user-prefs-sync");
				bookPrefs = Prefs.Load("user-book-prefs");
				tmpPrefs = Prefs.Load("user-prefs-tmp",true);
			}
		}

		void OnApplicationQuit()
		{
			SetEvent ("close");
			Save();
			Prefs.Save();
		}

		void OnApplicationPause(bool paused)
		{
			// The first call logs "open" whatever the flag; later calls log "pause" or "resume".
			if (isFirst)
				SetEvent("open");
			else
				SetEvent(paused?"pause":"resume");

			isFirst = false;

			// Only entering pause flushes to disk.
			if (paused)
			{
				Save();
				Prefs.Save();
			}
		}

		public void RateBook(string bookId, float rate)
		{
			if (EVMETOR.Misc.InternetAvailable())
			{
				// The rating is truncated, so 4.7 is sent as 4; offline ratings are not sent here,
				// though Book has already stored them.
				AccountManager.instance.RateBook(bookId, (int)rate);
			}
		}

		private void PrepareToSync()
		{
			// The batch is rebuilt from scratch on each call.
			tmpPrefs.DeleteAll();
			var dataHashtable = prefsToSync.GetData();
			int i = 0;
			foreach(DictionaryEntry entry in dataHashtable)
			{
				// The check runs before copying, so at most 901 entries (i from 0 to 900) are
				// copied, in the Hashtable's unordered enumeration order.
				if(i > 900) break;

				tmpPrefs.Set(entry.Key as string,entry.Value);
				i++;
			}
		}

		public Hashtable GetSyncEvents()
		{
			PrepareToSync();
			return tmpPrefs.GetData();
		}
		
		public void RemoveSyncedEvents(Hashtable syncedData)
		{
			foreach(DictionaryEntry entry in syncedData)
			{
				// Only keys echoed back are removed, so events queued after GetSyncEvents stay for
				// the next round.
				prefsToSync.DeleteKey(entry.Key as string);
			}	
			Save();
		}

		public void SendEvent(string eventName, Hashtable eventParams = null)
		{
			SetEvent (eventName, null, null, null, eventParams);
		}

		public void SetEvent(string eventName, string bookKey = null, string collectionKey = null, string purchasableKey = null,Hashtable eventParams = null)
		{
	        NDebug.Log(eventName + ": " + (eventParams != null ? JSON.JsonEncode(eventParams) : string.Empty));

	        Hashtable data = new Hashtable();
			data.Add ("event", eventName);
			data.Add ("timestamp", UnixTimeNow ());
			data.Add ("userID", UserID);

			/* Optional params*/
			if(!string.IsNullOrEmpty(bookKey)) data.Add ("book", bookKey);
			if(!string.IsNullOrEmpty(collectionKey)) data.Add ("collection", collectionKey);
			if(!string.IsNullOrEmpty(purchasableKey)) data.Add ("purchasable", purchasableKey);

			// Taken before params are added, so Unity Analytics gets only the base fields while
			// AppMetrica also gets params.
			Dictionary<string,object> unityAnalyticsData = data.ToDictionary ();


			if (eventParams != null)
			{
	            data.Add("params", eventParams);
			}

			// Every event is queued for server sync under a fresh GUID key, including the ones
			// skipped below.
			prefsToSync.Set(Guid.NewGuid().ToString(), data);
			var skippableEvents = new []{"pause", "resume", "close"};
			// Pause, resume and close go only to the sync queue, not to the analytics services.
			if (skippableEvents.Contains(eventName))
			{
				return;
			}
			
	        Analytics.CustomEvent(eventName,unityAnalyticsData);
			AppMetrica.Instance.ReportEvent(eventName, data);
		}

		public string GetDeviceID()
		{
			var deviceId = SystemInfo.deviceUniqueIdentifier;
			// On Android, the ANDROID_ID from Settings.Secure replaces Unity's identifier.
			if (Application.platform == RuntimePlatform.Android)
			{  
				using(AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				{
					AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
					AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
					AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
					deviceId = secure.CallStatic<string>("getString", contentResolver, "android_id");
				}
			}

			return deviceId;
		}

		public int UnixTimeNow()
		{
			return UnixTime(DateTime.UtcNow);
		}

		public int UnixTime(DateTime date)
		{
			// Whole seconds since the Unix epoch, truncated to int; one hour after the epoch gives
			// 3600.
			return (int)(date.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalSeconds;
		}

		public string DateString(int seconds)
		{
			DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			time = time.AddSeconds(seconds);
			// Builds "day month year года", using the Russian genitive month name for the month.
			string s = (time.Day + " ");
			switch (time.Month)
			{
			case 1: s += "Января "; break;
			case 2: s += "Февраля "; break;
			case 3: s += "Марта "; break;
			case 4: s += "Апреля "; break;
			case 5: s += "Мая "; break;
			case 6: s += "Июня "; break;
			case 7: s += "Июля "; break;
			case 8: s += "Августа "; break;
			case 9: s += "Сентября "; break;
			case 10: s += "Октября "; break;
			case 11: s += "Ноября "; break;
			case 12: s += "Декабря "; break;

			}
			s += (time.Year + " года");
			return s;
		}

		public int ServerSyncTime
		{
			get { return prefs.Get<int>("server_time", 0); }
			set
			{
				prefs.Set("server_time", value);
				Save();
			}
		}

		public int AppVersion
		{
			// A constant; no stored or build value is read.
			get { return 1; }
		}

		public bool NeedToUpdateApp
		{
			get { return prefs.Get<bool>("need_to_update_app", false); }
			set
			{
				prefs.Set("need_to_update_app", value);
				Save();
			}
		}

		public bool UserM4Updated
		{
			get { return prefs.Get<bool>("user_m4_updated", false);}
			set
			{
				prefs.Set("user_m4_updated", value);
				Save();
			}
		}

		public bool UserM4UpdatedAwardShowed
		{
			get { return prefs.Get<bool>("user_m4_updated_award_showed", false);}
			set
			{
				prefs.Set("user_m4_updated_award_showed", value);
				Save();
			}
		}

		public bool MadePurchase
		{
			get { return prefs.Get<bool>("made_purchase", false);}
			set
			{
				prefs.Set("made_purchase", value);
				Save();
			}
		}

		public bool BuyAllUsed
		{
			get { return prefs.Get<bool>("buy_all_used", false);}
			set
			{
				prefs.Set("buy_all_used", value);
				Save();
			}
		}

		public int BooksReadCount
		{
			get { return prefs.Get<int>("books_read_count",0);}
			set
			{
				// Not saved here; the count reaches disk on the next Save.
				prefs.Set("books_read_count",value);
			}
		}
		
		public string InAppAbTest
	    {
			// Defaults to "a" and is lowercased on every read.
			get { return prefs.Get<string>("in_app_ab_test", "a").ToLower();}
			set
			{
				// Writes the variant and logs an "ABTestSet" event when no variant is stored yet
				// or it differs from the stored one.
				if (!prefs.HasKey ("in_app_ab_test") || InAppAbTest != value) {
					prefs.Set ("in_app_ab_test",value);
					SendEvent ("ABTestSet", new Hashtable ().AddValue ("variant", value));
				}
	        }
	    }

	    public bool CanShowAlertLogin
	    {
	        get
	        {
	            // The local day-of-year check limits the alert to once a day, and the default date
	            // -1 never matches. It also needs fewer than 3 earlier shows, a signed-out user
	            // who started from a book, and more than one book read.
	            if (DateTime.Now.DayOfYear != AlertLoginShowDate
	                && AlertLoginShowCount < 3
	                && !isSignedIn
	                && isStartFromBook
	                && BooksReadCount > 1) return true;
	            return false;
	        }
	    }

	    public void UseLoginAlert()
	    {
	        // Call this after showing the alert; both values are saved immediately.
	        AlertLoginShowCount++;
	        AlertLoginShowDate = DateTime.Now.DayOfYear;
	    }
	    public int AlertLoginShowCount
	    {
	        get
	        {
	            return prefs.Get<int>("alert_login_show_count", 0);
	        }
	        set
	        {
	            prefs.Set("alert_login_show_count", value);
	            Save();
	        }
	    }
	    public int AlertLoginShowDate
	    {
	        get
	        {
	            return prefs.Get<int>("alert_login_show_date", -1);
	        }
	        set
	        {
	            prefs.Set("alert_login_show_date", value);
	            Save();
	        }
	    }
	}
}
