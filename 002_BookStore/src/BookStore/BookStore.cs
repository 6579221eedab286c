/*
 * Unity component for the store scene. On Awake it publishes itself as the static instance and
 * takes preferences and the parsed Data from other singletons. It starts the music and schedules
 * two chained half-second delays: the first preloads the M4 books view, the second checks bonuses,
 * shows any pending coin reward and shows the login alert. On a first run with a user key it sends
 * one install event with device info, then sets first_start so the event is not sent again.
 * Pausing saves Prefs; resuming repeats the bonus check and the reward display.
 */
using System.Collections;
using BookStore.EVMETOR;
using UnityEngine;
using BookStore.Misc;
using I2.Loc;
using BookStore.Structure;
using System;
using BookStore.M5;
using System.Net.Mail;

namespace BookStore
{
  public class BookStore : MonoBehaviour
  {
	  /// <summary>
	  /// Set in Awake and cleared in OnDestroy, so it is null while no store scene is alive; the
	  /// login alert callback reaches the books view through it.
	  /// </summary>
	  public static BookStore instance;
	 
    public CoversData coversData;
    public Canvas canvas;
	  public Canvas canvasPopups;
	  public Tabs tabs;
	  public BooksM4 booksM4View;

    [HideInInspector]
		public Preferences preferences;

		public BackgroundMusic backgroundMusic;
    public Canvas storeCanvas;
		public RateUs[] rateUs;

		[NonSerialized]
		public Data data;

		[NonSerialized]
		public Book currentBook;

		bool deleteMode;


		void Awake()
		{
      instance = this;
			preferences = Preferences.instance;
			data = ScenesManager.instance.data;

			if (backgroundMusic != null)
			{
				backgroundMusic.Play();
			}

			// The nested delays fix the order: preload runs at 0.5 s, and the bonus and message
			// steps run at about 1 s, after data has been taken above.
			Tween.Delay(0.5f, () =>
				{
		      booksM4View.Preload();
					
					Tween.Delay(0.5f, () =>
						{
							CheckBonuses();
							TryShowReward();
							ShowMessage();				
						}
					).Start();
				}
			).Start();

			// Both conditions are required: without a user key the event is skipped and the flag
			// stays unset, so sending is tried again on a later start.
			if (!Prefs.HasKey("first_start") && !string.IsNullOrEmpty(UserPreferences.instance.userKey))
			{
				var systemInfo = new Hashtable();
				systemInfo.AddValues(
					"Screen.width", Screen.width,
					"Screen.height", Screen.height,
					"systemMemorySize", SystemInfo.systemMemorySize,
					"graphicsMemorySize", SystemInfo.graphicsMemorySize,
					"deviceModel", SystemInfo.deviceModel,
					"operatingSystem", SystemInfo.operatingSystem);

				UserPreferences.instance.SendEvent("app/install", new Hashtable().AddValues(
					"version", Application.version,
					"bundleId", Application.bundleIdentifier,
					"systemInfo", systemInfo,
					"currentVersion", AppVersions.CurrentAppVersion,
					"minVersion", AppVersions.instance.GetMinVersion())
				);

				Prefs.Set("first_start", true);
			}
		}

		void OnDestroy()
		{
			instance = null;
		}

		void OnApplicationQuit()
		{
			Prefs.Save();
		}

	    void OnApplicationPause(bool pauseStatus)
		{
		  if (pauseStatus)
		  {
		    Prefs.Save();
		  }
		  else
		  {
				CheckBonuses();
				TryShowReward();
		  }
		}

		public void CheckBonuses()
		{
			if (!global::BookStore.EVMETOR.Misc.InternetAvailable())
			{
				return;
			}

			// The FirstTime bonus is only claimed while a book player instance exists. The
			// callback marks its window for display and calls TryShowReward, so the award appears
			// once the claim succeeds.
			if(BookPlayer.Player.instance != null && data.bonusManager.CheckAvailable(BonusManager.BonusType.FirstTime))
			{
				data.bonusManager.UseBonus(BonusManager.BonusType.FirstTime, (val) =>
				{
					if(val)
					{
						data.bonusManager.SetWindowToShow(BonusManager.BonusType.FirstTime);
						booksM4View.RefreshCoins(true);
						TryShowReward();
					}
				});
			}
		}

		void ShowMessage()
		{
			if(UserPreferences.instance.CanShowAlertLogin)
			{
				UserPreferences.instance.UseLoginAlert();
				WindowsController.instance.alertMeassageLogin.Show(
					LocalizationManager.GetTermTranslation("alert_message_login_ok"), 
					LocalizationManager.GetTermTranslation("alert_message_login_cancel"), 
					LocalizationManager.GetTermTranslation("alert_message_login_text"), 
					LocalizationManager.GetTermTranslation("alert_message_login_title"), () =>
					{
						WindowsController.instance.buyCoinsPopup.Hide();
						instance.booksM4View.ShowSettings(true);
					});
			}
		}

		/// <summary>
		/// Shows at most one award per call, and only while no window or M4 popup is open. The
		/// reward is marked as shown before its window opens, so a repeat call does not show it
		/// twice.
		/// </summary>
		public void TryShowReward()
		{
			BonusManager.BonusType bonusType;
			var coins = data.bonusManager.GetBonusRewardToShow(out bonusType);

			if(coins > 0 && !WindowBase.windowIsActive && !BasePopupM4.windowIsActive)
			{
				data.bonusManager.SetWindowShowed(bonusType);

				if(bonusType == BonusManager.BonusType.FirstTime)
				{
					WindowsController.ShowCoinsAwardFirst(coins);
				}
				else
				{
					WindowsController.ShowCoinsAward(coins);
				}
			}
		}
  }
}
