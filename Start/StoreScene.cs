using System.Linq;
using BookStore;
using BookStore.EVMETOR;
using BookStore.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using StoreRoot = BookStore.BookStore;

namespace Start
{
	/// <summary>
	/// The store scene, "EVMETOR_Store", made in code: the store's objects with the fields its jobs
	/// read, BookStore first (the others' Awake reads BookStore.instance). The windows and popups
	/// (WindowsController) are made by the boot scene, as they serve the player too; they start
	/// hidden. Buttons are named "Btn..." and call what the inspector would, with the click sound.
	/// Other parts add their views in the partial methods AddViews and AddUserViews.
	/// </summary>
	public static partial class StoreScene
	{
		public const string Name = "EVMETOR_Store";

		/// <summary>
		/// What one build of the scene made, for the parts that add to it.
		/// </summary>
		internal class Parts
		{
			public StoreRoot store;
			public BooksM4 books;
			public Transform canvas;
			public Transform popups;
		}

		/// <summary>
		/// Hooks for other parts of the builder, run at the end of each build (inside
		/// EngineLoop.Build, so before Awake): each has at most one implementation.
		/// </summary>
		static partial void AddViews(Parts s);
		static partial void AddUserViews(Parts s);

		internal static void Build()
		{
			var s = new Parts();
			s.store = Add<StoreRoot>("BookStore", null);
			s.store.coversData = s.store.gameObject.AddComponent<CoversData>();
			s.store.canvas = Add<Canvas>("Canvas", null);
			s.canvas = s.store.canvas.transform;
			s.popups = Add<Canvas>("PopupsCanvas", null).transform;
			s.books = s.store.booksM4View = Shelves(s.canvas);
			CatalogueItems(WindowsController.instance);
			AddViews(s);
			AddUserViews(s);
			Debug.Log("store scene opened");
		}

		static BooksM4 Shelves(Transform canvas)
		{
			var books = Add<BooksM4>("Books", canvas);
			Prefabs.Set(books);
			books.contentContainer = Node("Content", books.transform).transform;
			books.searchField = Add<InputField>("Search", books.transform);
			books.searchField.onValueChanged.AddListener(delegate { books.Search(); });
			books.deleteText = Hidden(Label("DeleteText", books.transform));

			books.topMenu = Add<TopMenu>("TopMenu", books.transform);
			Transform top = books.topMenu.transform;
			books.coinsText = Label("Coins", Button("BtnCoins", top, books.ShowBuyCoinsWindow).transform);
			books.languageText = Label("Language", Button("BtnLanguage", top, books.ShowLanguageWindow).transform);
			Button("BtnSettings", top, () => books.ShowSettings(true));
			books.buttonBuyAll = Button("BtnBuyAll", top, null);

			books.topSettings = Hidden(Add<TopMenu>("TopSettings", books.transform));
			Button("BtnBack", books.topSettings.transform, books.HideSettings);
			books.deleteMenu = Hidden(Add<TopMenu>("DeleteMenu", books.transform));
			Button("BtnDelete", books.deleteMenu.transform, books.DeleteBooks);
			Button("BtnCancel", books.deleteMenu.transform, () => books.SetDeleteMode(false));

			var settings = books.settingsView = Add<SettingsView>("Settings", canvas);
			settings.scroll = Add<CustomScrollRect>("Scroll", settings.transform);
			Transform list = Node("Content", settings.scroll.transform).transform;
			settings.banner = BannerView("Banner", list, Banner.BannerPlacement.Settigs);
			settings.useExternalStorageToggle = Add<Toggle>("ExternalStorage", list);
			settings.useNativeDownload = Add<Toggle>("NativeDownload", list);
			Button("BtnRestore", list, settings.RestorePurchases);
			Button("BtnDeleteBooks", list, settings.DeleteBooks);
			Button("BtnPrivacy", list, settings.PrivacyPolicyClicked);
			Button("BtnEmail", list, settings.SendEmail);
			settings.blocker = Hidden(Node("Blocker", canvas));
			Hidden(settings);
			return books;
		}

		/// <summary>
		/// The windows and popups, under popups (a canvas of the boot scene). The language list
		/// and the coin packs come from the catalogue: CatalogueItems adds them, once, when the
		/// store first opens.
		/// </summary>
		internal static WindowsController Windows(Transform popups)
		{
			var windows = Add<WindowsController>("Windows", popups);
			windows.connetionError = Alert("ConnectionError", popups);
			windows.coinsAward = Alert("CoinsAward", popups);
			windows.coinsAwardFirst = Alert("CoinsAwardFirst", popups);
			windows.alertMeassage = Alert("AlertMessage", popups);
			windows.alertMeassageLogin = Alert("AlertMessageLogin", popups);
			var accountErrors = new[] { "email_exists", "user_not_found", "wrong_password" }.Select(e => new WindowsController.ErrorTerm { findText = e, term = e });
			windows.errorTerms = new[] { new WindowsController.ErrorTerm { findText = "connection_error", term = "no_internet_connection_popup_text" } }.Concat(accountErrors).ToArray();

			var gate = windows.parentGate = Window<ParentGate>("ParentGate", popups);
			gate.questionText = Label("Question", gate.content.transform);
			gate.answerField = Add<InputField>("Answer", gate.content.transform);
			Button("BtnOk", gate.content.transform, gate.BtnOkClick);
			Button("BtnCancel", gate.content.transform, gate.BtnCancelClick);
			var loading = windows.loading = Window<Loading>("Loading", popups);
			loading.spinner = Node("Spinner", loading.content.transform).transform;

			windows.buyBookWindow = BookPopup(popups);
			windows.buyCoinsPopup = CoinsPopup(popups);
			windows.languagesPopup = Popup<LanguagePopup>("LanguagePopup", popups);
			return windows;
		}

		static void CatalogueItems(WindowsController windows)
		{
			LanguagePopup languages = windows.languagesPopup;
			if (languages.languages != null) return;
			languages.languages = ScenesManager.instance.data.languages.Keys.OrderBy(code => code).Select(code =>
			{
				var img = Add<Image>("Lang-" + code, languages.content);
				img.gameObject.AddComponent<Button>().onClick.AddListener(() => languages.SelectLanguage(code));
				return new LanguagePopup.Language { code = code, img = img };
			}).ToArray();
			BuyCoinsPopup p = windows.buyCoinsPopup;
			p.purchasableItems = ScenesManager.instance.data.inApps.Values.Where(i => i.type == "consumable").OrderBy(i => i.coins).Select(i =>
			{
				var item = Add<PurchasableItem>("Pack-" + i.id, p.rectWindow);
				item.inapID = item.inapID_b = i.id;
				item.goPopular = Node("Popular", item.transform);
				item.goProfitably = Node("Profitably", item.transform);
				item.coinsText = Label("Coins", item.transform);
				item.priceText = Label("Price", item.transform);
				item.gameObject.AddComponent<Button>().onClick.AddListener(item.BuyCoins);
				return item;
			}).ToArray();
		}

		/// <summary>
		/// The book popup: title, price, screenshots, and the buttons of each book state; the
		/// progress row has pause and cancel (cancel takes the book out of the queue). The share
		/// button sits on the AR button, so it shows for a downloaded colouring book.
		/// </summary>
		static BuyBookPopupM4 BookPopup(Transform popups)
		{
			var p = Popup<BuyBookPopupM4>("BuyBookPopup", popups);
			Transform c = p.content;
			p.titleText = Label("Title", c);
			p.loadingText = Label("Loading", c);
			p.screensScrollRect = Add<CustomScrollRect>("Screens", c);
			p.screensTransform = Node("Content", p.screensScrollRect.transform).transform;
			p.screenDotsTransform = Node("Dots", c).transform;
			Transform b = Node("Buttons", c).transform;
			p.buyButton = Button("BtnBuy", b, p.Buy).gameObject;
			p.buyText = Label("Price", p.buyButton.transform);
			p.buyTextOffline = Label("Offline", p.buyButton.transform);
			p.downloadButton = Button("BtnDownload", b, p.Download).gameObject;
			p.readButton = Button("BtnRead", b, p.OpenBook).gameObject;
			p.arButton = Button("BtnAr", b, p.OpenBook).gameObject;
			p.shareToPrint = p.gameObject.AddComponent<ShareImage>();
			Button("BtnShare", p.arButton.transform, p.ShareColoring);
			p.continueButton = Button("BtnContinue", b, p.Download).gameObject;
			p.progressGo = Node("Progress", c);
			p.progressSlider = Add<Slider>("Slider", p.progressGo.transform);
			p.progressText = Label("Text", p.progressGo.transform);
			Button("BtnPause", p.progressGo.transform, p.PauseDownload);
			p.cancelBtn = Button("BtnCancel", p.progressGo.transform, p.RemoveFromDownloadQueue).gameObject;
			return p;
		}

		/// <summary>
		/// The coin shop and its banner; CatalogueItems adds one PurchasableItem per consumable
		/// in-app of the catalogue (both A/B ids are the catalogue id).
		/// </summary>
		static BuyCoinsPopup CoinsPopup(Transform popups)
		{
			var p = Popup<BuyCoinsPopup>("BuyCoinsPopup", popups);
			p.rectWindow = Node("Window", p.content).GetComponent<RectTransform>();
			p.backgroundLow = Node("BackgroundLow", p.rectWindow);
			p.background = Node("Background", p.rectWindow);
			p.banner = BannerView("Banner", p.rectWindow, Banner.BannerPlacement.BuyCoins);
			p.banner.gameObject.AddComponent<Button>().onClick.AddListener(p.BannerClick);
			return p;
		}

		internal static Banner BannerView(string name, Transform parent, Banner.BannerPlacement placement)
		{
			var banner = Add<Banner>(name, parent);
			banner.placement = placement;
			banner.order = new[] { Banner.BannerType.Rate, Banner.BannerType.Login, Banner.BannerType.InstallSVL };
			banner.groupLoading = Add<CanvasGroup>("Loading", banner.transform);
			banner.groupBanner = Add<CanvasGroup>("Banner", banner.transform);
			banner.imgNormal = Add<RawImage>("Image", banner.groupBanner.transform);
			banner.text = Label("Text", banner.groupBanner.transform);
			banner.coins = Label("Coins", banner.groupBanner.transform);
			return banner;
		}

		/// <summary>
		/// A hidden alert with labels and OK and cancel buttons (BtnOk, BtnCancel).
		/// </summary>
		internal static WindowAlert Alert(string name, Transform parent)
		{
			var alert = Window<WindowAlert>(name, parent);
			Transform c = alert.content.transform;
			alert.lblWindowTitle = Label("WindowTitle", c);
			alert.lblTitle = Label("Title", c);
			alert.lblOk = Label("Text", Button("BtnOk", c, alert.BtnOkClick).transform);
			alert.lblCancel = Label("Text", Button("BtnCancel", c, alert.BtnCancelClick).transform);
			return alert;
		}

		internal static T Window<T>(string name, Transform parent) where T : WindowBase
		{
			var window = Add<T>(name, parent);
			window.fadeScreen = Add<CanvasGroup>("Fade", window.transform);
			window.content = Add<CanvasGroup>("Content", window.transform);
			return Hidden(window);
		}

		/// <summary>
		/// A hidden popup with a fade screen, a content and a close button (BtnClose).
		/// </summary>
		internal static T Popup<T>(string name, Transform parent) where T : BasePopupM4
		{
			var popup = Add<T>(name, parent);
			popup.fadeScreen = Add<CanvasGroup>("Fade", popup.transform);
			popup.content = Node("Content", popup.transform).transform;
			Button("BtnClose", popup.content, popup.Hide);
			return Hidden(popup);
		}

		internal static Button Button(string name, Transform parent, UnityAction onClick)
		{
			var button = Add<Button>(name, parent);
			if (onClick != null) button.onClick.AddListener(onClick);
			button.gameObject.AddComponent<global::BookStore.Misc.ButtonSound>().audioClip = PlayerScene.Clip("click");
			return button;
		}

		internal static Text Label(string name, Transform parent)
		{
			return Add<Text>(name, parent);
		}

		internal static T Hidden<T>(T component) where T : Component
		{
			component.gameObject.SetActive(false);
			return component;
		}

		internal static GameObject Hidden(GameObject go)
		{
			go.SetActive(false);
			return go;
		}

		internal static T Add<T>(string name, Transform parent) where T : Component
		{
			return Node(name, parent).AddComponent<T>();
		}

		/// <summary>
		/// A UI object (with a RectTransform) under parent.
		/// </summary>
		internal static GameObject Node(string name, Transform parent)
		{
			var go = new GameObject(name, typeof(RectTransform));
			if (parent != null)
				go.transform.SetParent(parent, false);
			return go;
		}
	}
}
