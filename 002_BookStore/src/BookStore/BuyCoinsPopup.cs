/*
 * Shows the coin shop popup. Each time it is enabled it decides whether to show a banner, and it
 * sizes the window and background to match. A banner click runs the banner's action and closes the
 * popup; every banner type except login must first pass the parent gate. Every close logs a close
 * event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BookStore.Structure;
using BookStore.EVMETOR;

namespace BookStore
{
    public class BuyCoinsPopup : BasePopupM4
    {
        public PurchasableItem[] purchasableItems;
        public CanvasGroup canvasGroup;
        public GameObject pagePrefab;

        public RectTransform rectWindow;
        public GameObject backgroundLow;
        public GameObject background;

        public Banner banner;

        void OnEnable()
        {
            RefreshBanner();
            banner.LoadBanners();
        }

        public void RefreshBanner()
        {
            var bannerLoader = ScenesManager.instance.bannerLoader;
            // The banner shows only when the banner loader has at least one buy-coins banner and
            // install, rate, or login-while-signed-out is available. For example, a signed-in user
            // with only login available gets no banner and a 1287-high window.
            bool showBanner = (banner.InstallSVLAvailable || banner.RateAvailable || (banner.LoginAvailable && !UserPreferences.instance.isSignedIn))
                               && (bannerLoader.listBuyCoins.Count > 0);
            banner.gameObject.SetActive(showBanner);
            backgroundLow.SetActive(!showBanner);
            background.SetActive(showBanner);
            rectWindow.SetHeight(showBanner ? 1752f : 1287f);
        }

        public void BannerClick()
        {
            // A login banner acts and closes without the parent gate.
            if (banner.curentBannerType == Banner.BannerType.Login)
            {
                banner.OnClick();
                Hide();
            }
            else
            {
                WindowsController.ShowParenGate((bool res) =>
                {
                    if (res)
                    {
                        banner.OnClick();
                        Hide();
                    }
                });
            }
        }

        public override void Hide(Action onComplete)
        {
            // The close event is sent before the base close, whatever triggered the close.
            UserPreferences.instance.SendEvent("buycoins/close", null);
            base.Hide(onComplete);
        }
       
    }
}
