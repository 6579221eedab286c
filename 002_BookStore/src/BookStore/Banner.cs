/*
 * Shows one reward banner for its screen. It takes the first bonus type in the inspector order
 * that is still available and has a config for this placement, then fills in the text and coin
 * count. It downloads the banner image through the shared loader and cross-fades from the loading
 * group to the banner, after which a tap runs the action for the config's type. The loader's lists
 * must be filled before LoadBanners runs, or no config is found and the loading group stays shown.
 * Disabling clears the choice and releases the texture, so LoadBanners has to run again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace BookStore
{
	public class Banner : MonoBehaviour
	{
		/// <summary>
		/// Keep the same numbering as BannerConfig.BannerType, because SelectConfigByType converts
		/// between the two by number.
		/// </summary>
		public enum BannerType
		{
			Rate = 0,
			Login = 1,
			InstallM5 = 2,
			InstallSVL = 3,
		}

		public enum BannerPlacement
		{
			Settigs,
			BuyCoins,
			Shelf
		}

		[Serializable]
		public class BannerText
		{
			public BannerType type;
			public string textTerm;
		}

		/// <summary>
		/// Priority list: the first available type with a config wins. An empty or null array makes
		/// LoadBanners return at once.
		/// </summary>
		public BannerType[] order;
		public BannerPlacement placement;
		public RawImage imgNormal;
		public Text text;
		public Text coins;
		public CanvasGroup groupLoading;
		public CanvasGroup groupBanner;

		private Tween.Base animateTween;
		private Texture2D normal;

		private BannerConfig curentConfig;

		[HideInInspector]
		public BannerType curentBannerType;

		private List<BannerConfig> listConfigs;

		/// <summary>
		/// Set only when the banner image has arrived; OnClick ignores taps until then.
		/// </summary>
		private bool loaded;

		public bool RateAvailable {
			get {
				return BookStore.instance.data.bonusManager.CheckAvailable (BonusManager.BonusType.Rate);
			}
		}

		public bool InstallM5Available {
			get {
				return BookStore.instance.data.bonusManager.CheckAvailable (BonusManager.BonusType.InstallM5);
			}
		}

		public bool InstallSVLAvailable {
			get {
				if (!UserPreferences.instance.MadePurchase)
					return false;
				return BookStore.instance.data.bonusManager.CheckAvailable (BonusManager.BonusType.InstallSVL);
			}
		}

		public bool LoginAvailable {
			get {
				return BookStore.instance.data.bonusManager.CheckAvailable (BonusManager.BonusType.Register);
			}
		}

		public void LoadBanners ()
		{
			if (order == null || order.Length == 0)
				return;
			// Start in the loading state: loading group opaque, banner hidden and inactive, taps
			// blocked.
			groupLoading.alpha = 1f;
			groupBanner.alpha = 0f;
			groupLoading.gameObject.SetActive (true);
			groupBanner.gameObject.SetActive (false);
			loaded = false;

			BannerLoader loader = ScenesManager.instance.bannerLoader;

			if (placement == BannerPlacement.BuyCoins)
				listConfigs = loader.listBuyCoins;
			if (placement == BannerPlacement.Settigs)
				listConfigs = loader.listSettigs;
			if (placement == BannerPlacement.Shelf)
				listConfigs = loader.listShelf;
			
			BannerConfig config = null;
			// Only Rate, Login and InstallSVL are tested here. An available type without a config
			// does not stop the loop: with order {Rate, Login}, both available and only Login
			// configured, Login is shown.
			foreach (BannerType curentType in order) {
				if ((curentType == BannerType.Rate && RateAvailable) ||
					(curentType == BannerType.Login && LoginAvailable) ||
					((curentType == BannerType.InstallSVL && InstallSVLAvailable))) {
					config = SelectConfigByType (curentType);
					curentConfig = config;
					curentBannerType = curentType;
					if (curentConfig != null)
						break;
				}
			}
			if (curentConfig != null) {
				if (text != null)
					text.text = GetText (curentBannerType);
				if (coins != null)
					coins.text = GetCoinsCount (curentBannerType).ToString ();

				// The image arrives through a callback; on failure the loading group simply stays
				// visible.
				loader.LoadConfigImages (curentConfig, ((texture, success) => {
					if (success) {
						groupBanner.gameObject.SetActive (true);
						normal = texture;
						imgNormal.texture = normal;

						loaded = true;

						// The value f runs from 0 to 1 and the alphas move opposite ways, so at f
						// = 0.4 the loading group is at 0.6 and the banner at 0.4. The loading
						// group is deactivated only when the fade completes.
						animateTween = Tween.Value (0.5f, 0).From (0).To (1)
							.OnUpdate ((f) => {
								groupLoading.alpha = 1f - f;
								groupBanner.alpha = f;
							})
							.OnComplete (() => {
								groupLoading.gameObject.SetActive (false);
							})
							.Start ();
					}
				}));

			}
		}

		private BannerConfig SelectConfigByType (BannerType type)
		{
			// The numeric cast needs both enums to list Rate, Login, InstallM5, InstallSVL in that
			// order. Returns the first matching config, or null when the list is missing or has no
			// match.
			BannerConfig.BannerType findType = (BannerConfig.BannerType)type;
			if (listConfigs == null)
				return null;
			return listConfigs.Find ((config) => config.Type == findType);
		}

		private string GetText (BannerType type)
		{
			string term = string.Empty;
			if (type == BannerType.Rate) {
				term = "coins_baner_rate";
			} else if (type == BannerType.Login) {
				term = "coins_baner_login";
			} else if (type == BannerType.InstallM5) {
				term = "coins_baner_install_m5";
			} else if (type == BannerType.InstallSVL) {
				term = "task_install_SVL";
			}
			return LocalizationManager.GetTermTranslation (term);
		}

		private int GetCoinsCount (BannerType type)
		{
			// DailyBonus is only a starting value; every BannerType member replaces it.
			BonusManager.BonusType bonusType = BonusManager.BonusType.DailyBonus;
			if (type == BannerType.Rate) {
				bonusType = BonusManager.BonusType.Rate;
			} else if (type == BannerType.Login) {
				bonusType = BonusManager.BonusType.Register;
			} else if (type == BannerType.InstallM5) {
				bonusType = BonusManager.BonusType.InstallM5;
			} else if (type == BannerType.InstallSVL) {
				bonusType = BonusManager.BonusType.InstallSVL;
			}
			return BookStore.instance.data.bonusManager.GetCoins (bonusType);
		}

		private void OnDisable ()
		{
			// Clearing the config makes taps do nothing until LoadBanners runs again. The
			// downloaded texture is destroyed here so it is not kept after the banner hides.
			curentConfig = null;
			imgNormal.texture = null;
			if (normal != null) {
				Destroy (normal);
				normal = null;
			}
			if (animateTween != null) {
				animateTween.Stop ();
				animateTween = null;
			}
		}

		public void OnClick ()
		{
			// A tap counts only after a config is chosen and its image has loaded.
			if (curentConfig == null) {
				return;
			}
			if (!loaded) {
				return;
			}
			if (curentConfig.Type == BannerConfig.BannerType.Rate) {
				Rate ();
				return;
			}
			if (curentConfig.Type == BannerConfig.BannerType.InstallM5) {
				OpenM5Store ();
				return;
			}
			if (curentConfig.Type == BannerConfig.BannerType.InstallSVL) {
				OpenSVLStore ();
				return;
			}
			if (curentConfig.Type == BannerConfig.BannerType.Login) {
				Tween.Delay (0.5f, () => {
					Login ();
				}).Start ();
				return;
			}
		}

		private void Rate ()
		{
			// Claims the Rate bonus right after GoToStore; on success the coin display refreshes,
			// and after a 0.51 delay the reward popup is tried.
			ScenesManager.instance.GoToStore ();
			BookStore.instance.data.bonusManager.UseBonus (BonusManager.BonusType.Rate, (res) => {
				if (res) {
					BookStore.instance.booksM4View.RefreshCoins (true);
					Tween.Delay (0.51f, () => {
						BookStore.instance.TryShowReward ();
					}).Start ();
				}
			});
		}

		private void OpenM5Store ()
		{
			// OSXEditor opens the Android page too; other platforms open nothing.
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				Application.OpenURL ("https://itunes.apple.com/app/id1105917190");
			} else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.OSXEditor) {
				Application.OpenURL ("https://play.google.com/store/apps/details?id=com.alsanix.books");
			}
		}

		private void OpenSVLStore ()
		{
			if (Application.platform == RuntimePlatform.Android) {
				Application.OpenURL ("https://play.google.com/store/apps/details?id=com.alsanix.bookstorem4.ru");
			} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
				Application.OpenURL ("https://itunes.apple.com/app/id787132901");
			}
		}

		private void Login ()
		{
			BookStore.instance.booksM4View.ShowSettings (true);
		}
	}
}
