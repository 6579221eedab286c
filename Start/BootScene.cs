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
	/// delayed catalogue load calls), with the fields the inspector would wire on the boot path.
	/// </summary>
	public static class BootScene
	{
		public const string StoreName = "store";

		/// <summary>
		/// Registers the store and player scenes and builds the boot scene against the service at
		/// serviceUrl ("http://127.0.0.1:port"). Awake has run when it returns.
		/// </summary>
		public static ScenesManager Build(string serviceUrl)
		{
			Resources.rootPath = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources");
			StoreScene.Register();
			PlayerScene.Register();
			ScenesManager scenes = null;
			EngineLoop.Build(delegate
			{
				Add<Preferences>("Preferences", null);
				scenes = Add<ScenesManager>("ScenesManager", null);
				scenes.serviceUrl = serviceUrl;
				scenes.storeName = StoreName;
				scenes.defaultLanguage = ScenesManager.StoreLocale.ru;
				scenes.assetManager = Add<AssetsManager>("AssetsManager", null);
				scenes.assetManager.streamingBookKeys = new int[0];
				var user = Add<UserPreferences>("UserPreferences", null);
				Add<Billing>("Billing", null);
				Add<BooksDownloadManager>("BooksDownloadManager", null);
				var account = Add<AccountManager>("AccountManager", null);
				account.userPreferences = user;
				account.platform = "desktop";
				scenes.bannerLoader = Add<BannerLoader>("BannerLoader", null);
				scenes.bannerLoader.server = serviceUrl + "/";
				scenes.arHelper = Add<ARHelper>("ARHelper", null);
				Add<LocalNotificationsManager>("LocalNotificationsManager", null);

				Transform canvas = Add<Canvas>("Canvas", null).transform;
				scenes.loadingScreen = Add<LoadingScreen>("LoadingScreen", canvas);
				scenes.loadingScreen.canvasGroup = scenes.loadingScreen.gameObject.AddComponent<CanvasGroup>();
				scenes.loadingScreen.particle = Add<ParticleSystem>("Particle", scenes.loadingScreen.transform);
				scenes.loadingScreen.gameObject.SetActive(false);
				scenes.processingScreen = Add<global::BookStore.Misc.LoadingScreen>("ProcessingScreen", canvas);
				scenes.processingScreen.canvasGroup = scenes.processingScreen.gameObject.AddComponent<CanvasGroup>();
				scenes.processingScreen.dots = new Image[0];
				scenes.processingScreen.gameObject.SetActive(false);
				scenes.alertInfo = Alert("AlertInfo", canvas);
				scenes.alertQuestion = Alert("AlertQuestion", canvas);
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

		/// <summary>
		/// A hidden alert: fade screen, content, labels, and OK and cancel buttons that call
		/// BtnOkClick and BtnCancelClick.
		/// </summary>
		static WindowAlert Alert(string name, Transform parent)
		{
			var alert = Add<WindowAlert>(name, parent);
			alert.fadeScreen = Add<CanvasGroup>("Fade", alert.transform);
			alert.content = Add<CanvasGroup>("Content", alert.transform);
			alert.lblWindowTitle = Add<Text>("WindowTitle", alert.content.transform);
			alert.lblTitle = Add<Text>("Title", alert.content.transform);
			var ok = Add<Button>("BtnOk", alert.content.transform);
			ok.onClick.AddListener(alert.BtnOkClick);
			alert.lblOk = Add<Text>("Text", ok.transform);
			var cancel = Add<Button>("BtnCancel", alert.content.transform);
			cancel.onClick.AddListener(alert.BtnCancelClick);
			alert.lblCancel = Add<Text>("Text", cancel.transform);
			alert.gameObject.SetActive(false);
			return alert;
		}

		static T Add<T>(string name, Transform parent) where T : Component
		{
			var go = new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent, false);
			return go.AddComponent<T>();
		}
	}
}
