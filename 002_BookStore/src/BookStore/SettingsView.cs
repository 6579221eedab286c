/*
 * Settings screen that slides in and out horizontally, with handlers for restoring purchases,
 * storage and download options, delete mode and external links. Show places it off-screen,
 * activates it and slides it in; Hide slides it out and deactivates it in the tween's callback.
 * While a slide runs, the blocker object is active. OnEnable resets the scroll, hides the banner
 * and, on Android or in the editor, fills the two toggles from Preferences and subscribes to them;
 * OnDisable unsubscribes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using BookStore.EVMETOR;
using Store.Profile;

namespace BookStore
{
    public class SettingsView : MonoBehaviour
    {
        public CustomScrollRect scroll;
        public Banner banner;
        public Toggle useExternalStorageToggle;
        public Toggle useNativeDownload;
        public GameObject blocker;

        Vector3 hidePosition = new Vector3(-2732, 0, 0);
        Vector3 showPosition = Vector3.zero;

        public bool BlockBooks
        {
            set
            {
                // The value is inverted: true turns the blocker off and false turns it on.
                blocker.SetActive(!value);
            }

            get
            {
                return blocker.gameObject.activeSelf;
            }
        }

        public void Show(Action onComplete = null)
        {
            // The position is set before activation, so the screen starts off-screen when the
            // slide begins.
            transform.localPosition = hidePosition;
            gameObject.SetActive(true);
            MoveView(hidePosition, showPosition, onComplete);
        }

        public void Hide(Action onComplete = null)
        {
            MoveView(showPosition, hidePosition, () =>
                {
                    gameObject.SetActive(false);
                    if (onComplete != null)
                        onComplete();
                });
        }

        public void RestorePurchases()
        {
            if (!EVMETOR.Misc.InternetAvailable())
            {
                WindowsController.ShowConnectionError(null);
                return;
            }

            ScenesManager.instance.processingScreen.Show();
            // On success the Apple receipt check runs before the processing screen is hidden and
            // books and coins refresh; on failure the screen is only hidden.
            Billing.instance.RestorePurchases( success =>
                {
                    if (success)
                    {
                        Billing.instance.CheckAppleReceipt(() =>
                            {
                                ScenesManager.instance.processingScreen.Hide(0.25f, 0);
                                BookStore.instance.booksM4View.RefreshBooks();
                                BookStore.instance.booksM4View.RefreshCoins(false);
                            });
                    }
                    else
                    {
                        ScenesManager.instance.processingScreen.Hide(0.25f, 0);
                    }
                });
        }

        public void UseExternalStorageChange(bool value)
        {
            // The change is reported as a "saveonsdcard" event with an isOn entry before the
            // preference is stored.
            UserPreferences.instance.SendEvent("saveonsdcard", new Hashtable().AddValue("isOn", value));

            Preferences.instance.UseExternalStorage = value;
        }

        public void UseNativeDownload(bool value)
        {
            Preferences.instance.AndroidNativeDownload = value;
        }

        void OnEnable()
        {
            scroll.ScrollTo(0, 0, 0);
            BannerCheck();

            if (Application.platform == RuntimePlatform.Android || Application.isEditor)
            {
                // Each toggle gets its stored value before its listener is added, so setting isOn
                // here does not call the handlers.
                useNativeDownload.isOn = Preferences.instance.AndroidNativeDownload;
                useNativeDownload.onValueChanged.AddListener(UseNativeDownload);

                useExternalStorageToggle.isOn = Preferences.instance.UseExternalStorage;
                useExternalStorageToggle.onValueChanged.AddListener(UseExternalStorageChange);

                // The storage toggle is shown only when more than one file path is reported.
                useExternalStorageToggle.gameObject.SetActive( DiskUtils2.GetFilesPaths().Length > 1);
            }
            else
            {
                // On other platforms both toggles are hidden and no listeners are added.
                useExternalStorageToggle.gameObject.SetActive(false);
                useNativeDownload.gameObject.SetActive(false);
            }
        }

        void OnDisable()
        {
            // The listeners added on enable are removed, so each enable adds them once.
            useExternalStorageToggle.onValueChanged.RemoveAllListeners();
            useNativeDownload.onValueChanged.RemoveListener(UseNativeDownload);
        }

        void MoveView(Vector3 from, Vector3 to, Action onComplete)
        {
            // The blocker stays active for the whole slide and is turned off when the move
            // completes, before onComplete runs.
            BlockBooks = false;
            Tween.Move(this, 0.8f, 0)
                .From(from)
                .To(to)
                .OnComplete(() =>
                    {
                        BlockBooks = true;
                        if (onComplete != null)
                            onComplete();
                    })
                .Start();
        }

        public void DeleteBooks()
        {
            BookStore.instance.booksM4View.DeleteMode = true;
        }

        public void OpenURL(string url)
        {
            // Surrounding whitespace is trimmed from the URL before it is opened.
            Application.OpenURL(url.Trim());
        }

        public void PrivacyPolicyClicked()
        {
            // The user's language is appended as a query parameter.
            Application.OpenURL("https://books.example/privacy-policy?lang=" + UserPreferences.instance.Language);
        }

        public void SendEmail()
        {
            string email = "support@books.example";
            Application.OpenURL("mailto:" + email);
        }

        void BannerCheck()
        {
            // The banner is hidden on every enable.
            banner.gameObject.SetActive(false);
        }
    }

}
