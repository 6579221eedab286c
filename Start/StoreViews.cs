using System.Linq;
using BookStore;
using BookStore.EVMETOR;
using BookStore.UI;
using Store.Profile;
using UnityEngine;
using UnityEngine.UI;
using ActionType = BookStore.RegistrationView.ActionType;
using Status = BookStore.Registration.Status;
using static Start.StoreScene;

namespace Start
{
	/// <summary>
	/// The store's views beside the shelves: sign-in in Settings with the volumes and the site
	/// link, the shelf banner and the glow of the AR camera button (StoreArCamera.cs makes the
	/// button). The AR category prefab gets the AR book.
	/// </summary>
	public static partial class StoreScene
	{
		/// <summary>The address Settings' site link opens (an inspector string).</summary>
		public const string SiteUrl = "https://books.example/";

		static partial void AddUserViews(Parts s)
		{
			SettingsView settings = s.books.settingsView;
			Transform list = settings.useNativeDownload.transform.parent;
			RegistrationPanel(list);
			Volume("MusicVolume", list, Preferences.instance.MusicVolume, v => Preferences.instance.MusicVolume = v);
			Volume("SoundVolume", list, Preferences.instance.SoundFXVolume, v => Preferences.instance.SoundFXVolume = v);
			Button("BtnSite", list, () => settings.OpenURL(SiteUrl));
			settings.banner.gameObject.AddComponent<SettingsBanner>().glow = Add<Image>("Glow", settings.banner.transform);

			var space = Add<BannerLayoutElement>("Banners", s.books.contentContainer);
			space.scrollContent = (RectTransform)s.books.contentContainer;
			space.bannersCanvas = Add<CanvasGroup>("Content", space.transform);
			space.bannersContent = (RectTransform)space.bannersCanvas.transform;
			Banner shelf = s.books.bonusBanner = BannerView("ShelfBanner", space.bannersContent, Banner.BannerPlacement.Shelf);
			var bannerBook = shelf.gameObject.AddComponent<BannerBook>();
			bannerBook.banner = shelf;
			shelf.gameObject.AddComponent<Button>().onClick.AddListener(bannerBook.OnClick);

			var partners = s.canvas.GetComponentInChildren<ArPartnersManager>();
			partners.cameraGlow = Glow(partners.ARButton.transform);
		}

		/// <summary>
		/// Sign-up (shown first), sign-in, password recovery and the signed-in view; each input
		/// view has its error line, and its buttons are named "Btn" + their action.
		/// </summary>
		static void RegistrationPanel(Transform parent)
		{
			var r = Add<Registration>("Registration", parent);
			r.gameObject.AddComponent<LayoutElement>();
			Transform t = r.transform;
			r.views = new[]
			{
				AuthView("SignUp", t, Status.Registration, true, ActionType.Registration, ActionType.ShowLogin),
				Hidden(AuthView("SignIn", t, Status.Login, true, ActionType.Login, ActionType.ShowLoginForgotPassword, ActionType.ShowRegistration)),
				Hidden(AuthView("Forgot", t, Status.ForgotPassword, false, ActionType.ForgotPassword, ActionType.ShowLogin)),
				Hidden(Add<RegistrationView>("Registered", t)),
			};
			RegistrationView signedIn = r.views[3];
			signedIn.viewType = Status.Registered;
			signedIn.textID = Label("Id", signedIn.transform);
			signedIn.textEmail = Label("Email", signedIn.transform);
		}

		static RegistrationView AuthView(string name, Transform parent, Status status, bool password, params ActionType[] actions)
		{
			var v = Add<RegistrationView>(name, parent);
			v.viewType = status;
			v.rectTransform = (RectTransform)v.transform;
			v.inputEmail = Add<InputField>("Email", v.transform);
			if (password) v.inputPassword = Add<InputField>("Password", v.transform);
			v.alertError = Hidden(Add<AlertError>("Error", v.transform));
			v.alertError.canvasGroup = v.alertError.gameObject.AddComponent<CanvasGroup>();
			v.alertError.text = Label("Text", v.alertError.transform);
			v.buttons = actions.Select(a =>
			{
				var b = Add<RegistrationViewButton>("Btn" + a, v.transform);
				b.gameObject.AddComponent<Button>();
				b.type = a;
				return b;
			}).ToArray();
			return v;
		}

		static void Volume(string name, Transform parent, float value, UnityEngine.Events.UnityAction<float> set)
		{
			var slider = Add<Slider>(name, parent);
			slider.value = value;
			slider.onValueChanged.AddListener(set);
		}

		internal static BookGlow Glow(Transform parent)
		{
			var glow = Add<BookGlow>("Glow", parent);
			glow.glowImage = Hidden(Add<Image>("GlowImage", glow.transform));
			return glow;
		}
	}

	static partial class Prefabs
	{
		/// <summary>
		/// The AR category shows the AR book: its button opens the book's AR scene.
		/// </summary>
		static partial void AddParts()
		{
			var book = Add<ArBook>("ArBook", arCategory.booksGridLayout.transform);
			book.glow = Glow(book.transform);
			book.gameObject.AddComponent<Button>();
			var click = book.gameObject.AddComponent<ArBookClick>();
			click.book = book;
			click.key = "1003";
		}
	}

	/// <summary>
	/// Stands in for the AR book button's On Click entry ShowBook(key), kept by prefab copies.
	/// </summary>
	public class ArBookClick : MonoBehaviour
	{
		public ArBook book;
		public string key;

		void Awake()
		{
			GetComponent<Button>().onClick.AddListener(() => book.ShowBook(key));
		}
	}
}
