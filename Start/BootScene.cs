using BookStore;
using BookStore.EVMETOR;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Start
{
	/// <summary>
	/// The boot scene, made in code: the objects that live for the whole run, in the Awake order the
	/// code needs (Preferences, ScenesManager, AssetsManager, UserPreferences, then the services the
	/// delayed catalogue load calls), with the fields the inspector would wire on the boot path:
	/// the reminders' terms, the EventSystem that takes the screen's touches, and the windows and
	/// popups (WindowsController, with the parental gate that the store and the books' rate, link
	/// and social buttons show), drawn over the store and the book, the alerts and loading screen
	/// over them.
	/// </summary>
	public static class BootScene
	{
		public const string StoreName = "store";

		/// <summary>
		/// Registers the builders of the store and player scenes and of the player's lace tutorial
		/// addon, and builds the boot scene against the service at serviceUrl
		/// ("http://127.0.0.1:port"). Awake has run when it returns.
		/// </summary>
		public static ScenesManager Build(string serviceUrl)
		{
			SceneManager.Register(StoreScene.Name, StoreScene.Build);
			SceneManager.Register(PlayerScene.Name, PlayerScene.Build);
			SceneManager.Register(PlayerScene.LaceTutorialAddon, PlayerScene.BuildLaceTutorial);
			ScenesManager scenes = null;
			EngineLoop.Build(delegate
			{
				StoreScene.Add<Preferences>("Preferences", null);
				scenes = StoreScene.Add<ScenesManager>("ScenesManager", null);
				scenes.serviceUrl = serviceUrl;
				scenes.storeName = StoreName;
				scenes.defaultLanguage = ScenesManager.StoreLocale.ru;
				scenes.assetManager = StoreScene.Add<AssetsManager>("AssetsManager", null);
				scenes.assetManager.streamingBookKeys = new int[0];
				var user = StoreScene.Add<UserPreferences>("UserPreferences", null);
				StoreScene.Add<Billing>("Billing", null);
				StoreScene.Add<BooksDownloadManager>("BooksDownloadManager", null);
				var account = StoreScene.Add<AccountManager>("AccountManager", null);
				account.userPreferences = user;
				account.platform = "android";
				scenes.bannerLoader = StoreScene.Add<BannerLoader>("BannerLoader", null);
				scenes.bannerLoader.server = serviceUrl + "/";
				scenes.arHelper = StoreScene.Add<ARHelper>("ARHelper", null);
				var reminders = StoreScene.Add<LocalNotificationsManager>("LocalNotificationsManager", null);
				reminders.m_Title24 = new[] { "notification_title_24" };
				reminders.m_Title48 = new[] { "notification_title_48" };
				reminders.m_Title72 = new[] { "notification_title_72" };
				reminders.m_Text24 = new[] { "notification_text_24" };
				reminders.m_Text48 = new[] { "notification_text_48" };
				reminders.m_Text72 = new[] { "notification_text_72" };

				new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
				Canvas top = StoreScene.Add<Canvas>("Canvas", null);
				top.sortingOrder = 20;
				Transform canvas = top.transform;
				scenes.loadingScreen = StoreScene.Add<LoadingScreen>("LoadingScreen", canvas);
				scenes.loadingScreen.canvasGroup = scenes.loadingScreen.gameObject.AddComponent<CanvasGroup>();
				scenes.loadingScreen.particle = StoreScene.Add<ParticleSystem>("Particle", scenes.loadingScreen.transform);
				scenes.loadingScreen.gameObject.SetActive(false);
				scenes.processingScreen = StoreScene.Add<global::BookStore.Misc.LoadingScreen>("ProcessingScreen", canvas);
				scenes.processingScreen.canvasGroup = scenes.processingScreen.gameObject.AddComponent<CanvasGroup>();
				scenes.processingScreen.dots = new Image[0];
				scenes.processingScreen.gameObject.SetActive(false);
				scenes.alertInfo = StoreScene.Alert("AlertInfo", canvas);
				scenes.alertQuestion = StoreScene.Alert("AlertQuestion", canvas);
				Canvas popups = StoreScene.Add<Canvas>("PopupsCanvas", null);
				popups.sortingOrder = 10;
				StoreScene.Windows(popups.transform);
			});
			return scenes;
		}

		/// <summary>
		/// The store scene is open.
		/// </summary>
		public static bool StoreLoaded()
		{
			return SceneManager.GetSceneByName(StoreScene.Name).isLoaded;
		}
	}
}
