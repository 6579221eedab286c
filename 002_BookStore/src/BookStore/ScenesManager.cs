/*
 * Keeps one persistent controller that loads the catalog data at startup and then swaps between a
 * store scene and a player scene, both loaded additively. Awake sets locale and display settings
 * and schedules LoadData, and Start waits on the shared init flag before the first forced switch
 * to the store. SwitchToPlayer and SwitchBackToStore are gated by the loading and isPlayerLoaded
 * flags, show the loading screen, and raise and lower DownloadsInProgress in pairs. While the
 * player scene is up, this object lends it callbacks through PlayerStoreBinding for rating,
 * purchases, links and returning to the store. In AR mode it registers AR projects and loads a
 * recognized project as a normal book.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using UnityEngine.UI;

using I2.Loc;

using BookStore.Structure;
using BookStore.Misc;
using BookPlayer;

namespace BookStore
{
	/// <summary>
	/// Acts as a singleton: Awake stores itself in the static instance that other code reads.
	/// </summary>
	public class ScenesManager : MonoBehaviour
	{

		/// <summary>
		/// Awake passes these names through ToString as localization language codes, so each name
		/// must match a code the localization data knows.
		/// </summary>
		public enum StoreLocale
		{
			ru,
			en,
			tr,
			ch
		}
		
		/// <summary>
		/// In developer mode this returns a fixed local address; otherwise it returns serviceUrl.
		/// </summary>
		public string Url
		{
			get
			{
				if (developerMode)
					return "http://192.168.110.21:8000";
				return serviceUrl;
			}
		}

		public StoreLocale defaultLanguage = StoreLocale.ru;
		public static ScenesManager instance;

		public LoadingScreen loadingScreen;
		public ARHelper arHelper;

		static string BookstoreScene = "EVMETOR_Store";
		static string PlayerScene = "EVMETOR_Player";

		public Player player;
		public PlayerStoreBinding playerStoreBinding;
		
		public global::BookStore.Misc.LoadingScreen processingScreen;
		public global::BookStore.EVMETOR.WindowAlert alertInfo;
		public global::BookStore.EVMETOR.WindowAlert alertQuestion;
		public AssetsManager assetManager;
		public BannerLoader bannerLoader;
		/// <summary>
		/// Besides switching Url, Awake copies this flag into NDebug.debugMode to turn logging on.
		/// </summary>
		public bool developerMode;
		
		/// <summary>
		/// Empty unless Awake decides the device counts as high resolution.
		/// </summary>
		[HideInInspector]
		public string retinaSuffix = string.Empty;
		public string storeName;
		public string serviceUrl = "https://bookstore-service.example";

		/// <summary>
		/// Set only when LoadData receives non-null data; SwitchToPlayerByKey, StartAugment and
		/// LoadAugmentProject read it directly, so they must run after loading has succeeded.
		/// </summary>
		[NonSerialized]
		public Data data;
		[NonSerialized]
		public Book currentBook;
		/// <summary>
		/// Values of 0 or below open the book at its default page; LoadPlayer jumps only when the
		/// value is above 0 and then resets it to -1.
		/// </summary>
		[NonSerialized]
		public int currentBookStartSceneIndex;
		[NonSerialized]
		public AugmentedReality augmentedReality;
		
		private static Action<float> _onProgress;
		private static Action _onComplete;
		private static Action<Player.Error> _onFail;

        public static readonly int AndroidVersion = 1;
        public static readonly int iOSVersion = 1;

        /// <summary>
        /// True while the loading screen plays; the Android back key and unforced switches are
        /// ignored while it is set.
        /// </summary>
        bool loading = false;
		/// <summary>
		/// Cleared by the Android back key so the next SwitchBackToStore skips the "book/close"
		/// event; that method then sets it back to true.
		/// </summary>
		bool switchBackToStore_fromPlayer = true;
		/// <summary>
		/// Start polls this flag every frame, so nothing past the first wait runs until data (or
		/// the account) has been initialized.
		/// </summary>
		bool init = false;
		/// <summary>
		/// Set by SwitchToPlayer and cleared in SwitchBackToStore(bool) when a binding exists;
		/// while it is set, SwitchToPlayer returns at once.
		/// </summary>
		bool isPlayerLoaded = false;
		
		void Awake()
		{
			NDebug.debugMode = developerMode;
			
			// A repeated camera decline must leave the player, and the switch is forced because
			// loading is still set from SwitchToPlayer.
			AndroidCheckPermission.instance.onRepeateCameraDecline = delegate
			{
				// Balances SwitchToPlayer's increment, which the forced switch skips.
				assetManager.DownloadsInProgress--;
				SwitchBackToStore (true);
			};
			
			// The language is set before any UI text is shown, from the default locale; LoadData
			// later applies the user's own language to the data.
			LocalizationManager.CurrentLanguageCode = defaultLanguage.ToString();
			LocalizationManager.CurrentLanguage = LocalizationManager.GetLanguageFromCode(defaultLanguage.ToString());

			DontDestroyOnLoad(this);
			instance = this;
			NDebug.Log("SystemInfo:", Screen.width, Screen.height, SystemInfo.systemMemorySize, SystemInfo.graphicsMemorySize, SystemInfo.deviceModel);

			// SystemInfo.systemMemorySize is in megabytes. Example: a 1920x1080 screen with 2048
			// MB gives "@2x"; a 1280x720 screen stays without a suffix whatever its memory.
			if (Mathf.Max (Screen.width, Screen.height) > 1300 && SystemInfo.systemMemorySize > 1000)
				retinaSuffix = "@2x";

			Application.targetFrameRate = 60;
			Input.multiTouchEnabled = false;

			// The asset manager is initialized here, before the delayed LoadData call uses it.
			assetManager.Initialize();
			
			Tween.Delay(0.2f,
				delegate 
				{
					LoadData();
				}
			).Start();
		}
		
		/// <summary>
		/// Asks the asset manager for data. If the data was not updated, init is set at once and,
		/// when offline, a coroutine retries later. AccountManager initialization then sets init
		/// again and starts metrics. When the data is null, a no-internet alert is shown, and its
		/// button calls LoadData again after 0.5 s, which repeats until data arrives.
		/// </summary>
		void LoadData ()
		{
			assetManager.LoadData(delegate(Data data, bool updated) 
			{
				if(data != null)
				{
					this.data = data;

					NDebug.Log("updated: " + updated);

					// Keeps data.LanguageSuffix following language changes made after startup.
					UserPreferences.instance.onLanguageChange += OnLanguageChange;

					data.LanguageSuffix = UserPreferences.instance.Language;

					Billing.instance.Init ();
					if(!updated)
					{
						init = true;
						if(!EVMETOR.Misc.InternetAvailable())
							StartCoroutine(ReloadWhenOnline());
					}
					
					AccountManager.instance.Initialize (delegate(bool success) 
                    {
                        init = true;
                        UserPreferences.instance.metricEvents.StartBookStore();
                    });

				}
				else
				{
					alertInfo.Show (
						LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_btn"), 
						null, 
						LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_title"), 
						LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_text"), 
	                    delegate
	                    {
							Tween.Delay (0.5f, delegate 
							{
								LoadData ();
							}).Start ();
	                    }
					);
				}
			});
		}
		
		/// <summary>
		/// Polls the connection every 2 seconds and reloads once it is back.
		/// </summary>
		IEnumerator ReloadWhenOnline ()
		{
			while(!EVMETOR.Misc.InternetAvailable())
				yield return new WaitForSeconds (2.0f);

			LoadData ();
		}
		
		/// <summary>
		/// Unity runs this Start as a coroutine. It plays the loading screen without disabling the
		/// event system and waits for init. The store switch is forced because loading is already
		/// true.
		/// </summary>
		IEnumerator Start ()
		{
			StartLoading(2, false);
			while(!init)
				yield return new WaitForEndOfFrame();

			bool isLoadedPlayer = false;

			if(!isLoadedPlayer)
			{
				SwitchBackToStore (true);
			}

			if(UserPreferences.instance.NeedToUpdateApp)
				StartCoroutine(ShowNeedToUpdateAlert());

			// Subscribed only after the first store switch, so storage changes are not handled
			// during startup.
			Preferences.instance.onUseExternalStorageChange += OnUseExternalStorageChange;
		}
		
		/// <summary>
		/// Pauses all downloads, points the data path at the new location, and moves the existing
		/// files there behind a processing screen. On any failure, onFail flips the preference back
		/// and restores the old path.
		/// </summary>
		void OnUseExternalStorageChange (bool value)
		{
			BooksDownloadManager.instance.PauseAll(true);
			
			AssetsManager.instance.ResetDataPath();
			
			processingScreen.Show(null);
			
			Action onComplete = () => 
			{
				processingScreen.Hide(0.25f);
			};

			Action onFail = () => 
			{
				// The handler is detached around the flip so that, if the setter raises the change
				// event, this method is not entered again.
				Preferences.instance.onUseExternalStorageChange -= OnUseExternalStorageChange;
				Preferences.instance.UseExternalStorage = !Preferences.instance.UseExternalStorage;
				Preferences.instance.onUseExternalStorageChange += OnUseExternalStorageChange;
				
				AssetsManager.instance.ResetDataPath();
				
				onComplete();
			};

			Action onCancel;
			AssetsManager.instance.MoveDataToDataPath(onComplete, delegate(AssetsManager.Error error) 
			{
				switch (error) 
				{
					case AssetsManager.Error.NOT_ENOUGH_DISK_SPACE:
						break;
					case AssetsManager.Error.DISK_WRITE_ERROR:
						break;
				}

				onFail();
				
			}, delegate(float progress) 
			{
			}, onFail, out onCancel);
		}
		
		void OnLanguageChange ()
		{
			NDebug.Log("onLanguageChange : " + UserPreferences.instance.Language);
			data.LanguageSuffix = UserPreferences.instance.Language;
		}

		/// <summary>
		/// Android only. When no store instance exists the player is showing, so the back key
		/// returns to the store; in the store it asks before quitting.
		/// </summary>
		void Update()
		{
			if(Application.platform == RuntimePlatform.Android)
			{
				if(loading)
					return;

				if(Input.GetKeyUp(KeyCode.Escape))
				{
					if(BookStore.instance == null)
					{
						// Target is "home_ar" when there is no book or the book is an AR book,
						// otherwise "home_book".
						var evtParams = new Hashtable().AddValue("target", currentBook == null || currentBook.isAugment ? "home_ar" : "home_book");
						if(currentBook != null)
							evtParams.Add("book", currentBook.key);
						
						UserPreferences.instance.SendEvent("back/click", evtParams);
						
						switchBackToStore_fromPlayer = false;
						SwitchBackToStore ();
					}
					else
					{
						string msg = LocalizationManager.GetTermTranslation("are_you_sure_to_exit");
						string cancel = LocalizationManager.GetTermTranslation("alert_btn_cancel");
						string ok = LocalizationManager.GetTermTranslation("alert_btn_yes");
						alertQuestion.Show (
							ok, 
							cancel, 
							msg,
							delegate 
							{
								UserPreferences.instance.SendEvent("back/click", new Hashtable().AddValue("target", "exit"));
								Application.Quit();
							}
							);
					}
				}
			}
		}
		
		public void ShowWrongTimeError()
		{
		}
		
		/// <summary>
		/// Each dismissal starts the coroutine again, so the alert reappears one second after every
		/// close.
		/// </summary>
		public IEnumerator ShowNeedToUpdateAlert ()
		{
			yield return new WaitForSeconds(1);
			alertInfo.Show (
				"OK", 
				null, 
				LocalizationManager.GetTermTranslation("you_need_to_update_app"), 
                delegate
                {
					StartCoroutine(ShowNeedToUpdateAlert());
				});
		}
		
		public void StopLoading()
		{
			loadingScreen.Stop();
			loading = false;
		}
		
		/// <summary>
		/// Sets the loading flag, which blocks unforced scene switches and the back key until
		/// StopLoading.
		/// </summary>
		public void StartLoading(int i = -1, bool disableEventSystem = true)
		{
			loadingScreen.Play(disableEventSystem);
			loading = true;
		}
		
		public void SwitchToPlayerByKey(string bookKey)
		{
			SwitchToPlayerByKey(bookKey, -1);
		}
		
		/// <summary>
		/// Ignored while loading. An empty or null key opens AR mode. Otherwise the book is looked
		/// up by key in the current language's list. Nothing happens if the book is missing, not
		/// downloaded, needs an update or is not open. A loaded player is unloaded before the
		/// switch.
		/// </summary>
		public void SwitchToPlayerByKey(string bookKey, int sceneIndex)
		{
			if(loading)
				return;

			if(string.IsNullOrEmpty(bookKey))
			{
				SwitchToPlayer(null);
				return;
			}

			int projectIndex = -1;

			for(int i = 0; i < data.CurrentLanguageData.books.Length; ++i)
			{
				if(data.CurrentLanguageData.books[i].key == bookKey)
				{
					projectIndex = i;
					break;
				}
			}

			if(projectIndex != -1)
			{
				currentBookStartSceneIndex = sceneIndex;
				Book _book = data.CurrentLanguageData.books[projectIndex];

				if(assetManager.IsBookDownloaded(_book) && !assetManager.IsBookNeedToUpdate(_book) && _book.IsOpen)
				{
					if(player != null && player.Loaded)
					{
						player.Unload(()=> 
                        {
							SwitchToPlayer(_book);
						});
					}
					else
					{
						SwitchToPlayer(_book);
					}
				}
			}
		}

		/// <summary>
		/// A null or AR book needs the camera. A status of 0 shows a native settings alert and
		/// stops, and a negative status stops silently. The method then saves preferences, shows
		/// loading, and raises DownloadsInProgress, which SwitchBackToStore() lowers again, before
		/// loading the player scene.
		/// </summary>
		public void SwitchToPlayer(Book bookData = null, bool force = false)
		{
			if(isPlayerLoaded)
				return;

			if(bookData == null || bookData.isAugment)
			{
				int cameraAccess = ShareImage.hasCameraAccessStatus();
			
				if(cameraAccess == 0)
				{
					ShareImage.showAlertMessage("Камера недоступна","Не удалось включить камеру. Проверьте настройки вашего устройства","Настройки","Отмена");
					return;
				}
				else if(cameraAccess < 0)
					return;
			}
			
			isPlayerLoaded = true;

			if(loading && !force)
				return;
			
			Save ();

			currentBook = bookData;

			StartLoading (1);

			assetManager.DownloadsInProgress++;

			StartCoroutine(LoadPlayerScene ());
		}
		
		/// <summary>
		/// Entry point used by the player binding and the back key. It logs close events when a
		/// book is open, saves, lowers the download counter that SwitchToPlayer raised, and then
		/// requests an unforced switch.
		/// </summary>
		public void SwitchBackToStore ()
		{
			if(currentBook != null)
			{
				UserPreferences.instance.SetEvent("switchBackToStore", currentBook.key);
				UserPreferences.instance.isStartFromBook = true;
				if(switchBackToStore_fromPlayer)
				{
					UserPreferences.instance.SetEvent("book/close", currentBook.key);
				}
			}
			switchBackToStore_fromPlayer = true;

			Save ();

			assetManager.DownloadsInProgress--;

			SwitchBackToStore(false);

		}
		
		/// <summary>
		/// Detaches every binding delegate so the player no longer calls into this object. It
		/// clears the current book, shows loading if needed, and after 0.5 s unloads any player
		/// before loading the store scene.
		/// </summary>
		public void SwitchBackToStore (bool force)
		{
			if(loading && !force)
				return;

			if(playerStoreBinding != null)
			{
				playerStoreBinding.isRated = null;
				playerStoreBinding.isBookPurchased = null;
				playerStoreBinding.currentBookPrice = null;
				playerStoreBinding.onRate -= OnRate;
				playerStoreBinding.onOpenSocialPage -= OnOpenSocialPage;
				playerStoreBinding.onOpenUrl -= OnOpenUrl;
				playerStoreBinding.onPurchaseBook -= OnPurchaseBook;
				playerStoreBinding.onSwitchBackToStore -= SwitchBackToStore;
				isPlayerLoaded = false;
			}
			
			// Must run before currentBook is cleared, because the saved state is keyed by
			// currentBook.key.
			SaveBookState();

			currentBook = null;
			
			arHelper.Hide();

			if(!loading)
				StartLoading (UnityEngine.Random.Range(0,1) * 2);

			// Stopping earlier tagged tweens means a burst of calls schedules only one store load.
			Tween.Stop(this, "SwitchBackToStore");
			Tween.Delay(0.5f, () => 
            {
				if(player != null)
				{
					player.Unload(()=> 
                    {
						StartCoroutine(LoadBookStore ());
					});
				}
				else
				{
					StartCoroutine(LoadBookStore ());
				}

			}).Tags("SwitchBackToStore").Target(this).Start();


		}

		#region PlayerBinds

		/// <summary>
		/// Stored under "book-reads-count-total" and defaults to 0 when unset.
		/// </summary>
		public int ReadsBookCount
		{
			get
			{
				return UserPreferences.instance.prefs.Get<int>("book-reads-count-total", 0);
			}
			
			set
			{
				UserPreferences.instance.prefs.Set("book-reads-count-total", value);
			}
		}

		public bool IsRated ()
		{
			return Preferences.instance.RateUs;
		}
		
		/// <summary>
		/// A trial book is judged by its full version. currentBook must be set, because it is read
		/// without a check.
		/// </summary>
		public bool IsBookPurchased ()
		{
			Book _book = currentBook;

			if(_book.IsTrial)
				_book = _book.GetFullVersion;

			return _book.IsFree || _book.IsPurchased;
		}
		
		/// <summary>
		/// Returns empty when there is no book or no in-app id, and the plain buy label when the
		/// product is unknown. Otherwise it returns the "buy for" label plus the price with ",00"
		/// removed, for example "199,00 ₽" becomes "199 ₽".
		/// </summary>
		public string CurrentBookPrice ()
		{
			if(currentBook == null)
				return string.Empty;

			Book _book = currentBook;
			if(currentBook.IsTrial)
				_book = currentBook.GetFullVersion;

			if(_book.inapp != null)
			{
				var p = Billing.instance.GetProduct(_book.inapp);
				return p != null ? LocalizationManager.GetTermTranslation("book_btn_buy_for") + " " +p.metadata.localizedPriceString.Replace(",00", string.Empty) : LocalizationManager.GetTermTranslation("book_btn_buy");
			}
			else
			{
				return string.Empty;
			}
		}
		
		/// <summary>
		/// The parent gate must pass before the store page opens; onComplete runs in either case.
		/// </summary>
		public void OnRate (Action onComplete)
		{
			EVMETOR.WindowsController.instance.parentGate.Show (delegate(bool success) 
            {
				if(success)
					GoToStore ();

                if(onComplete != null)
                    onComplete();
			});
		}

		/// <summary>
		/// Marks the app as rated and saves before opening the page, and appends the current
		/// language as the lang query value.
		/// </summary>
		public void GoToStore ()
		{
			Preferences.instance.RateUs = true;
			Preferences.instance.Save ();

			Application.OpenURL("https://bookstore-service.example/s/gizdm?lang=" + UserPreferences.instance.Language);
		}
		
		/// <summary>
		/// Logs the page, the read-page count reported by the current book, and the total pages;
		/// currentBook must be set.
		/// </summary>
		public void OnOpenScene (string id, int page, int totalPages)
		{
			int readPagesCount = currentBook.GetReadPagesCount(page);
			UserPreferences.instance.SetEvent("book/scene", 
				currentBook.key, null, null,
				new Hashtable().AddValues(
					"page", page,
				    "read_pages", readPagesCount,
					"total_pages", totalPages)
			);
		}

		/// <summary>
		/// Same parent gate as OnRate; the URL is trimmed before opening, and onComplete runs
		/// whether or not the gate passed.
		/// </summary>
		public void OnOpenSocialPage (string url, Action onComplete)
		{
			EVMETOR.WindowsController.instance.parentGate.Show (delegate(bool success) 
            {
				if(success)
					Application.OpenURL(url.Trim());

                if(onComplete != null)
                    onComplete();
			});
		}

		public void OnOpenUrl (string url)
		{
			EVMETOR.WindowsController.instance.parentGate.Show (delegate(bool success) 
            {
				if(success)
					Application.OpenURL(url.Trim());
			});
		}

		/// <summary>
		/// Every path ends by calling onComplete when one is given: no book, no in-app id, success,
		/// failure and cancel. A trial is bought as its full version, and only success marks it
		/// purchased and logs the event.
		/// </summary>
		public void OnPurchaseBook (PlayerStoreBinding.PurchaseType purchaseType, Action onComplete)
		{
			if(currentBook == null)
			{
                if(onComplete != null)
                    onComplete();
				return;
			}

			Book _book = currentBook;
			if(currentBook.IsTrial)
				_book = currentBook.GetFullVersion;

			if(_book.inapp == null)
			{
                if(onComplete != null)
                    onComplete();
			}
			else
			{
				Billing.instance.Purchase (_book.inapp, 
				delegate
				{
					NDebug.Log("inapp: SUCCESS");
					
					UserPreferences.instance.SetEvent("book/purchase", _book.key, null, _book.inapp);
					_book.IsPurchased = true;

                    if(onComplete != null)
                        onComplete();
				},
				delegate
				{
					NDebug.Log("inapp: FAILED");

					if(onComplete != null)
						onComplete();
				},
				delegate
				{
					NDebug.Log("inapp: CANCELED");
					
					if(onComplete != null)
						onComplete();
				});
			}
		}

		#endregion
		
		/// <summary>
		/// Stores player.state under "book-state-" plus the book key; LoadPlayer passes it back so
		/// the book resumes where it was left.
		/// </summary>
		void SaveBookState()
		{
			if(player != null && currentBook != null && player.Loaded)
			{
				UserPreferences.instance.prefs.Set("book-state-" + currentBook.key, player.state);
			}
		}
		
		/// <summary>
		/// Unity calls this on pause and on resume, so the reading state is saved when the app goes
		/// to the background.
		/// </summary>
		void OnApplicationPause(bool paused)
		{
			SaveBookState();
		}

 #region LoadGameMode
		
		/// <summary>
		/// Waits 2 s behind the loading screen and unloads the store scene if it is present. The
		/// player scene is loaded only when its singletons are missing, and both are polled until
		/// set and then cached.
		/// </summary>
		IEnumerator LoadPlayerScene ()
		{
			yield return new WaitForSeconds(2);
				
			if(BookStore.instance != null)
			{
				BookStore.instance.gameObject.SetActive(false);
				SceneManager.UnloadScene(BookstoreScene);
			}
			
			if(Player.instance == null || PlayerStoreBinding.instance == null)
			{
				AsyncOperation asyncOp = SceneManager.LoadSceneAsync(PlayerScene, LoadSceneMode.Additive);
				while (!asyncOp.isDone)
					yield return new WaitForEndOfFrame();

                while(Player.instance == null || PlayerStoreBinding.instance == null)
                    yield return new WaitForEndOfFrame();

                player = Player.instance;
                playerStoreBinding = PlayerStoreBinding.instance;
			}

			LoadPlayer();
		}
		
		/// <summary>
		/// Waits 1 s, detaches the AR callbacks, and unloads the AR content while keeping the
		/// instance inactive for reuse. It then loads the store scene and waits for its singleton.
		/// When a player exists, the loading screen stays up 2.5 s more.
		/// </summary>
		IEnumerator LoadBookStore ()
		{
			yield return new WaitForSeconds(1);

			if(player != null && player.augmentedReality != null)
			{
				player.augmentedReality.onProjectLoadCallback -= OnAugmentProjectReady;
				player.augmentedReality.onRecognitionState -= OnRecognitionStateChanged;
				player.augmentedReality = null;
				
				augmentedReality.Unload(true, () => 
                {
					augmentedReality.ClearAll();
					augmentedReality.IsActive = false;
				});
			}

			AsyncOperation asyncOp = SceneManager.LoadSceneAsync(BookstoreScene, LoadSceneMode.Additive);
			
			while (!asyncOp.isDone)
				yield return new WaitForEndOfFrame();

			while(BookStore.instance == null)
				yield return new WaitForEndOfFrame();
			
			// Partner handling runs only on the first camera start, and the flag is cleared first
			// so it happens once.
			if(UserPreferences.instance.isCameraFirstStart)
			{
				UserPreferences.instance.isCameraFirstStart = false;
				
				int refId = UserPreferences.instance.referrerId;
				
				if(refId == UserPreferences.CALRELIA_PARTNER_ID)
					ArPartnersManager.instance.StartShadingWithPartner(refId);
				else if(refId == UserPreferences.ANDANTE_PARTNER_ID) 
				{
				}
			}
			
			if(player != null)
				yield return new WaitForSeconds(2.5f);

			StopLoading ();

		}
		
		/// <summary>
		/// Wires the binding delegates that SwitchBackToStore(bool) removes. A null or AR book goes
		/// to AR mode. Otherwise the book is loaded with its saved state, jumps to the start page
		/// if one was requested, is marked read, and hides loading. A load error returns to the
		/// store.
		/// </summary>
		void LoadPlayer ()
		{
			playerStoreBinding.isRated = IsRated;
			playerStoreBinding.isBookPurchased = IsBookPurchased;
			playerStoreBinding.currentBookPrice = CurrentBookPrice;
			playerStoreBinding.onRate += OnRate;
			playerStoreBinding.onOpenSocialPage += OnOpenSocialPage;
			playerStoreBinding.onOpenUrl += OnOpenUrl;
			playerStoreBinding.onPurchaseBook += OnPurchaseBook;
			playerStoreBinding.onSwitchBackToStore += SwitchBackToStore;

			player.locale = UserPreferences.instance.Language;

			UserPreferences.instance.BooksReadCount++;
			if(currentBook == null || currentBook.isAugment)
			{
				LoadArPlayer();
			}
			else
			{
				string path = AssetsManager.instance.GetBookPath(currentBook, string.Empty);

				UserPreferences.instance.SetEvent("book/open", currentBook.key);
				currentBook.ReadsCount++;
				ReadsBookCount++;
				Save ();

				player.Load (currentBook.key, path, delegate 
				{
					if(currentBookStartSceneIndex > 0)
					{
						player.SwitchToPage(currentBookStartSceneIndex, delegate 
                        {
							currentBookStartSceneIndex = -1;
							StopLoading ();
							currentBook.IsReadBook = true;
						});
					}
					else
					{
						StopLoading ();
						currentBook.IsReadBook = true;
					}
				}, delegate(Player.Error error) 
				{
					NDebug.Log("Player load book error: " + error.ToString());
					StopLoading ();
					SwitchBackToStore ();
				}, UserPreferences.instance.prefs.Get<Hashtable>("book-state-" + currentBook.key));
			}
		}
		
		/// <summary>
		/// If the permission dialog can still be shown, it registers a retry of this method on
		/// success and shows the dialog. Without permission it runs the decline path. With
		/// permission, it reuses or creates one AugmentedReality instance and starts StartAugment.
		/// </summary>
		void LoadArPlayer ()
		{
			if(AndroidPermissions.instance.CanShowPermissionRequest("CAMERA"))
			{
				AndroidPermissions.instance.AddSuccessCallback(delegate
				{
					LoadArPlayer();
				});
				AndroidCheckPermission.instance.OnCameraDialogWitchCallback("android.permission.CAMERA","OnCameraRequest");
			}
			else if(!AndroidPermissions.instance.HasPermission("CAMERA"))
			{
				AndroidCheckPermission.instance.OnCameraDecline();
			}
			else
			{
				if(currentBook != null && currentBook.isColoring)
				{
					UserPreferences.instance.SetEvent("player/begin_coloring", currentBook.key);
				}
				else
				{
					UserPreferences.instance.SendEvent("player/begin_ar");
				}
				
				if(player.augmentedReality == null)
				{
					if(augmentedReality == null)
					{
						augmentedReality = player.CreateInstance<AugmentedReality>(player.augmentedRealityPrefab);
					}
					else
					{
						augmentedReality.IsActive = true;
					}
					
					player.augmentedReality = augmentedReality;
					player.augmentedReality.player = player;
				}
				
				arHelper.Show();
				// A missing book counts as coloring mode, matching the project list StartAugment
				// builds for it.
				arHelper.isColoring = currentBook == null || currentBook.isColoring;
				
				StartCoroutine(StartAugment ());
			}
		}
		
		/// <summary>
		/// Refilled by StartAugment; OnAugmentProjectReady checks a recognized id against it.
		/// </summary>
		List<string> ColoringKeys = new List<string>();
		
		/// <summary>
		/// With no book or a coloring book, this registers every open coloring book that has AR
		/// files locally or in streaming assets. Books that are not downloaded use the "ar/" parent
		/// folder. An AR book registers only its own AR folder. The method then listens for
		/// recognition and hides loading after 0.5 s.
		/// </summary>
		IEnumerator StartAugment ()
		{
			ColoringKeys.Clear();
			
			Book[] projects = data.CurrentLanguageData.books;
			
			// player closed
			if(player.augmentedReality == null)
				yield break;
			
			yield return null;
			
			player.augmentedReality.ClearAll();
			
			if(currentBook == null || currentBook.isColoring)
			{
				foreach(Book project in projects)
				{
					if(!project.isColoring)
						continue;
					
					if(!project.IsOpen)
						continue;

					if(!assetManager.HasARFiles(project) && !assetManager.HasBookStreamingAssetsData(project.key))
						continue;
					
					NDebug.Log("Added AR project: " + project.key);
					
					if(project.isColoring)
						ColoringKeys.Add(project.key);

					string parentfolder = "ar/";
					if(assetManager.IsBookDownloaded(project))
						parentfolder = string.Empty;
					
					player.augmentedReality.AddProject (assetManager.GetBookPath(project, parentfolder) + "/ar", project.key);
				}
			}
			else
			{
				player.augmentedReality.AddProject(assetManager.GetBookPath(currentBook, "") + "/ar", currentBook.key);
			}
			
			player.augmentedReality.onProjectLoadCallback += OnAugmentProjectReady;
			player.augmentedReality.onRecognitionState += OnRecognitionStateChanged;
	
			yield return new WaitForSeconds(0.5f);
			StopLoading();
		}

		/// <summary>
		/// On recognition, the content currently in the player is unloaded before the recognized
		/// project is loaded.
		/// </summary>
		void OnAugmentProjectReady (string projectId, string sceneName)
		{
			player.Unload(delegate 
			{
				arHelper.isColoring = ColoringKeys.Contains(projectId);
				LoadAugmentProject(projectId);
			});
		}

		/// <summary>
		/// Finds the book by key; a missing or not downloaded book stops here, though currentBook
		/// is set before the download check. After a load, it records whether the book has a HUD
		/// and shows the found scene. Errors are only logged.
		/// </summary>
		void LoadAugmentProject (string projectId)
		{
			// Загружаем нормальную сцену проекта, не ар
			Book project = null;
			foreach(Book b in data.CurrentLanguageData.books)
			{
				if(b.key == projectId)
				{
					project = b;
					break;
				}
			}
			
			if(project == null)
			{
				return;
			}
			
			currentBook = project;
			
			if(!assetManager.IsBookDownloaded(project))
			{
				return;
			}

			player.Load(projectId, assetManager.GetBookPath(projectId), delegate {
				arHelper.hasHUD = player.hud != null ? true : false;
				player.augmentedReality.LoadFoundScene();
			}, delegate(Player.Error error) 
			{
				NDebug.Log("Player load book error: " + error.ToString());
			});
		}
		
		/// <summary>
		/// Logs an event only for SceneLoaded, and forwards every state to the AR helper.
		/// </summary>
		void OnRecognitionStateChanged (AugmentedReality.RecognitionState state)
		{
			NDebug.Log(state.ToString());
			
			if(state == AugmentedReality.RecognitionState.SceneLoaded)
			{
				UserPreferences.instance.SendEvent("click/recognized_ar", new Hashtable().AddValue("book", currentBook == null ? "null" : currentBook.key));
			}
			
			arHelper.OnRecognitionStateChanged(state);
		}
		
		#endregion
		
		/// <summary>
		/// Flushes all three preference stores.
		/// </summary>
		void Save()
		{
			Preferences.instance.Save();
			UserPreferences.instance.Save();
			Prefs.Save();
		}

	}
}
