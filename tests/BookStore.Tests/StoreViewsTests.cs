/*
 * Drives the store's views through taps and typed input and checks what they show. Each test opens
 * the store, types into or taps named controls, advances the engine with bounded waits, and then
 * compares screens, texts, opened links and the coins that the in-process service holds for the
 * account. The shared helpers Shown, Send, UseMemoryCard, CloseSettings and ReadAndComeBack wrap
 * the steps that several tests repeat. When a test stops the service, swaps its clock or resets
 * the engine, the view objects it already holds are stale, so it fetches them again afterwards.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using BookStore.EVMETOR;
using BookStore.Structure;
using Start;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace BookStore.Tests
{
    /// <summary>Sign-in, settings, bonuses, banners, the login reminder and the partner glow.</summary>
    public class StoreViewsTests : StoreTest
    {
        /// <summary>
        /// Exactly one RegistrationView is active at a time (sign up, sign in, forgot password,
        /// registered); Single throws if none or several are active.
        /// </summary>
        static RegistrationView Shown(Registration r)
        {
            // The view's name is what the tests compare to tell the sign-up, sign-in and
            // registered screens apart.
            return r.views.Single(v => v.gameObject.activeSelf);
        }

        /// <summary>Types into the shown view and presses its button; returns the error shown.</summary>
        static string Send(Registration r, string email, string password, string button)
        {
            // The view is taken before the button is pressed, because a success switches to
            // another view and the wait must watch the alert of the view that was sent.
            RegistrationView v = Shown(r);
            // Trim drops the trailing space when the email is empty, so the command "set Email "
            // becomes "set Email" with no value.
            Type(("set Email " + email).Trim());
            // A null password skips the field, as the forgot-password view is sent only an email.
            if (password != null) Type(("set Password " + password).Trim());
            Type("tap " + button);
            // The wait ends once loading has closed and an inline error shows, or when the bound
            // of 5 runs out; a success never shows the error, so it always waits the full bound.
            EngineLoop.StepUntil(() => !Windows.loading.gameObject.activeSelf && v.alertError.gameObject.activeSelf, 5);
            // Null means no inline error appeared; an error that comes as a separate window also
            // yields null.
            return v.alertError.gameObject.activeSelf ? v.alertError.text.text : null;
        }

        [Fact]
        public void SignInAndPasswordRecoveryShowEachErrorAndTheAccount()
        {
            // A second device creates the account, so the address already exists when this device
            // later tries to sign up with it.
            string key = (string)Rpc("user/device", new JsonObject { ["device_id"] = "other" })["user_key"];
            // The returned user_id is kept to match the Registered view's textID at the end.
            string id = (string)Rpc("user/signup", new JsonObject { ["email"] = "mum@home.example", ["password"] = "secret" }, key)["user_id"];
            Registration r = OpenSettings(OpenStore()).GetComponentInChildren<Registration>();
            Assert.Equal("SignUp", Shown(r).name);
            // Each wrong input gets its own error text, checked in order: empty email, invalid
            // address, existing address.
            Assert.Equal(T("error_empty_email_and_password"), Send(r, "", "secret", "BtnRegistration"));
            Assert.Equal(T("error_notvalid_email"), Send(r, "mum", "secret", "BtnRegistration"));
            Assert.Equal(T("error_email_exists"), Send(r, "mum@home.example", "secret", "BtnRegistration"));
            Type("tap BtnShowLogin");
            Assert.Equal("SignIn", Shown(r).name);
            // Switching to sign in carries over the email typed on the sign-up view.
            Assert.Equal("mum@home.example", Shown(r).inputEmail.text);
            Assert.Equal(T("error_wrong_password"), Send(r, "mum@home.example", "guess", "BtnLogin"));
            Assert.Equal(T("error_user_not_found"), Send(r, "dad@home.example", "secret", "BtnLogin"));

            Type("tap BtnShowLoginForgotPassword");
            Assert.Equal(T("error_user_not_found"), Send(r, "dad@home.example", null, "BtnForgotPassword"));
            // A known address gets no inline error; the outcome is the recovery alert checked
            // next, and OK returns to sign in.
            Assert.Null(Send(r, "mum@home.example", null, "BtnForgotPassword"));
            Assert.Equal(T("alert_recovery_password"), Windows.alertMeassage.lblTitle.text);
            Type("tap BtnOk");
            Assert.Equal("SignIn", Shown(r).name);

            Assert.Null(Send(r, "mum@home.example", "secret", "BtnLogin"));
            RegistrationView registered = Shown(r);
            Assert.Equal("Registered", registered.name);
            Assert.Equal("mum@home.example", registered.textEmail.text);
            Assert.Equal(id, registered.textID.text);
            // The final sign-in uses the right password and must leave the preferences marked as
            // signed in.
            Assert.True(UserPreferences.instance.isSignedIn);
        }

        [Fact]
        public void SignInTellsOfAnAccountTheServiceLostAndOfNoConnection()
        {
            Registration r = OpenSettings(OpenStore()).GetComponentInChildren<Registration>();
            Type("tap BtnShowLogin");
            // The service no longer knows the device's account: the reader is asked to sign up.
            lock (service.State) service.State.Users.Remove(UserPreferences.instance.userKey);
            // No inline error: the service's answer comes as the connection-error window checked
            // below.
            Assert.Null(Send(r, "mum@home.example", "secret", "BtnLogin"));
            WindowAlert alert = Windows.connetionError;
            Assert.True(alert.gameObject.activeSelf);
            Assert.Equal(T("alert_need_auth"), alert.lblWindowTitle.text);
            // The alert gets a second before OK is tapped, as CloseSettings waits out Settings'
            // slide in.
            EngineLoop.StepSeconds(1);
            Type("tap BtnOk");
            Assert.Equal("SignUp", Shown(r).name);

            // With the service stopped the same sign-in reaches no one, and the error shows
            // inline.
            StopService();
            Type("tap BtnShowLogin");
            Assert.Equal(T("error_login_connection"), Send(r, "mum@home.example", "secret", "BtnLogin"));
        }

        [Fact]
        public void SettingsOpenThroughTheGateMoveBooksAndKeepTheVolumesAfterARestart()
        {
            BooksM4 books = OpenStore();
            SettingsView settings = books.settingsView;
            Type("tap BtnSettings");
            // A wrong answer at the gate keeps Settings closed; the second attempt goes through
            // OpenSettings.
            AnswerGate(false);
            Assert.False(settings.gameObject.activeSelf);
            OpenSettings(books);
            Type("tap BtnPrivacy");
            Type("tap BtnEmail");
            Type("tap BtnSite");
            // The links are recorded in the order of the taps; the privacy link carries the app's
            // language.
            Assert.Equal(new[] { "https://books.example/privacy-policy?lang=ru", "mailto:support@books.example", StoreScene.SiteUrl }, Application.OpenedURLs);
            Type("set MusicVolume 0.25");
            Type("set SoundVolume 0.5");
            // On the phone both storage switches show, with the stored choices.
            Assert.True(settings.useNativeDownload.gameObject.activeSelf && settings.useNativeDownload.isOn);
            Assert.True(settings.useExternalStorageToggle.gameObject.activeSelf && !settings.useExternalStorageToggle.isOn);
            CloseSettings(books);

            // The memory card takes the downloaded book, then the next download; the phone's memory takes both back.
            Book farm = Cover("1003").bookData, fox = Cover("1001").bookData;
            DownloadBehindThePopup("1003");
            Assert.True(EngineLoop.StepUntil(() => AssetsManager.instance.IsBookDownloaded(farm) && !BooksDownloadManager.instance.InDownloadQueue(farm), 10));
            // Index 0 is the phone's memory root and index 1 the memory card's, as UseMemoryCard
            // reads them.
            string[] paths = DiskUtils2.GetFilesPaths();
            // The switch starts off (checked above), so this first call moves farm onto the card.
            UseMemoryCard(books, paths, farm);
            DownloadBehindThePopup("1001");
            Assert.True(EngineLoop.StepUntil(() => AssetsManager.instance.IsBookDownloaded(fox) && !BooksDownloadManager.instance.InDownloadQueue(fox), 10));
            // With the card chosen, a new download lands under the card root as well.
            Assert.StartsWith(paths[1], AssetsManager.instance.GetBookPath(fox));
            // The switch is now on, so this call moves both books back to the phone's root.
            UseMemoryCard(books, paths, farm, fox);

            // Closed and started again, the app keeps the volumes.
            EngineLoop.Reset();
            OpenSettings(OpenStore());
            // The newlines around the two slider lines make the check match whole lines, music
            // before sound, rather than values inside longer text.
            Assert.Contains("\nslider MusicVolume 0.25\nslider SoundVolume 0.5\n", Phone.Type("look"));
            Assert.Equal(new[] { 0.25f, 0.5f }, new[] { Preferences.instance.MusicVolume, Preferences.instance.SoundFXVolume });
        }

        /// <summary>Taps the memory-card switch in Settings and checks that the books moved.</summary>
        static void UseMemoryCard(BooksM4 books, string[] paths, params Book[] moved)
        {
            SettingsView settings = OpenSettings(books);
            // The direction is read before the tap: off means the tap moves the books onto the
            // card (paths[1]), on means back to the phone (paths[0]).
            bool card = !settings.useExternalStorageToggle.isOn;
            Type("tap ExternalStorage");
            var processing = ScenesManager.instance.processingScreen;
            Assert.True(processing.gameObject.activeSelf);
            // The processing screen must show at once and then close within the bound once the
            // move has ended.
            Assert.True(EngineLoop.StepUntil(() => !processing.gameObject.activeSelf, 10, true));
            foreach (Book book in moved)
            {
                string path = AssetsManager.instance.GetBookPath(book);
                Assert.StartsWith(paths[card ? 1 : 0], path);
                // The same path under the other root must be gone, so a move leaves no copy
                // behind; for example, a book under paths[1] after the move must not still exist
                // under paths[0].
                Assert.False(Directory.Exists(path.Replace(paths[card ? 1 : 0], paths[card ? 0 : 1])));
                Assert.True(AssetsManager.instance.IsBookDownloaded(book));
            }
            CloseSettings(books);
        }

        /// <summary>Leaves Settings once its slide in has ended, and waits for the slide out.</summary>
        static void CloseSettings(BooksM4 books)
        {
            // The second before Back lets the slide in end; the second after lets the slide out
            // finish before the next step.
            EngineLoop.StepSeconds(1);
            Type("tap BtnBack");
            EngineLoop.StepSeconds(1);
        }

        [Fact]
        public void TheFirstReturnFromThePlayerCreditsTheInstallBonus()
        {
            OpenStore();
            BookStoreService.User user = Account();
            EngineLoop.StepSeconds(1);
            // No bonus is credited while the store is only open.
            Assert.Equal(0, user.Coins);
            Type("tap BtnArCamera");
            // The AR camera opens the player and unloads the store, so Windows is checked for null
            // in the wait further down.
            Assert.True(EngineLoop.StepUntil(() => BookPlayer.Player.instance != null && !BootScene.StoreLoaded(), 10));
            EngineLoop.StepSeconds(1);
            Assert.Equal("back", Phone.Type("back"));
            // Only the first return from the player brings the first-award window, with 50 shown
            // and 50 credited.
            Assert.True(EngineLoop.StepUntil(() => Windows != null && Windows.coinsAwardFirst.gameObject.activeSelf, 10));
            Assert.Equal("50", Windows.coinsAwardFirst.lblTitle.text);
            Assert.Equal(50, user.Coins);
        }

        [Fact]
        public void TheDailyGiftCreditsItsCoinsOncePerDay()
        {
            // The device's date is two days ahead of the service's: after one gift it thinks the
            // next is due at once.
            service.Clock = () => System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 2 * 86400;
            BooksM4 books = OpenStore();
            BookStoreService.User user = Account();
            Gift gift = books.contentContainer.GetComponentInChildren<Gift>();
            Type("tap Gift(Clone)");
            Assert.True(EngineLoop.StepUntil(() => gift.canvasGroup.gameObject.activeSelf, 5));
            Assert.Equal("10", gift.coinsText.text);
            Assert.Equal(10, user.Coins);
            Assert.Equal("10", books.coinsText.text);
            // After its display the gift removes itself; a destroyed Unity object compares equal
            // to null.
            Assert.True(EngineLoop.StepUntil(() => gift == null, 6));

            // Changing the language rebuilds the content, so the new Gift is fetched again before
            // the second tap.
            Type("tap BtnLanguage");
            Type("tap Lang-en");
            Type("tap BtnClose");
            gift = books.contentContainer.GetComponentInChildren<Gift>();
            Type("tap Gift(Clone)");
            // The service refuses the second gift on the same day; the app shows the wrong-date
            // alert and the coins stay at 10.
            Assert.True(EngineLoop.StepUntil(() => Windows.alertMeassage.gameObject.activeSelf, 5));
            Assert.Equal(T("alert_dailybonus_wrongdate_title"), Windows.alertMeassage.lblWindowTitle.text);
            Assert.Equal(10, user.Coins);
        }

        [Fact]
        public void BannersFollowTheServiceConfigAndDoTheirTypesAction()
        {
            BooksM4 books = OpenStore();
            BookStoreService.User user = Account();
            BannerLoader loader = ScenesManager.instance.bannerLoader;
            // Each place has its own list from the service config: Settings only "login", the coin
            // shop and the shelf "rate" then "login".
            Assert.Equal(new[] { "login" }, loader.listSettigs.Select(c => c.Id));
            Assert.Equal(new[] { "rate", "login" }, loader.listBuyCoins.Select(c => c.Id));
            Assert.Equal(new[] { "rate", "login" }, loader.listShelf.Select(c => c.Id));
            Type("tap BtnCoins");
            Banner shop = Windows.buyCoinsPopup.banner;
            Assert.True(EngineLoop.StepUntil(() => shop.imgNormal.texture != null, 5));
            // The first entry of the list, rate, shows first.
            Assert.Equal(Banner.BannerType.Rate, shop.curentBannerType);
            Type("tap BtnClose");

            Banner shelf = books.bonusBanner;
            Assert.True(EngineLoop.StepUntil(() => shelf.imgNormal.texture != null, 5));
            Assert.Equal(Banner.BannerType.Rate, shelf.curentBannerType);
            // The check on width confirms that the served image itself was loaded into the banner.
            Assert.Equal(128, shelf.imgNormal.texture.width);
            Type("tap ShelfBanner");
            AnswerGate(true);
            // After the gate, the rate banner opens the store page; its link carries the language.
            Assert.Equal(new[] { "https://bookstore-service.example/s/gizdm?lang=ru" }, Application.OpenedURLs);
            // The app is back from the store page: the reward shows.
            Assert.True(EngineLoop.StepUntil(() => books.coinsText.text == "30", 5));
            EngineLoop.StepSeconds(1);
            // The 30-coin reward is credited first; its window shows only once the app is paused
            // and resumed. Phone.Type echoes each command back.
            Assert.Equal("pause", Phone.Type("pause"));
            Assert.Equal("resume", Phone.Type("resume"));
            Assert.True(Windows.coinsAward.gameObject.activeSelf);
            Assert.Equal("30", Windows.coinsAward.lblTitle.text);
            Assert.Equal(30, user.Coins);
            Type("tap BtnOk");
            Type("tap BtnCoins");
            Assert.True(EngineLoop.StepUntil(() => shop.imgNormal.texture != null, 5));
            // With rate done, the coin shop moves to the next entry, login.
            Assert.Equal(Banner.BannerType.Login, shop.curentBannerType);
            Type("tap BtnClose");

            // When the app starts again, the shelf offers the sign-in bonus.
            EngineLoop.Reset();
            books = OpenStore();
            shelf = books.bonusBanner;
            Assert.True(EngineLoop.StepUntil(() => shelf.imgNormal.texture != null, 5));
            // After a restart the shelf starts at login too.
            Assert.Equal(Banner.BannerType.Login, shelf.curentBannerType);
            Type("tap ShelfBanner");
            AnswerGate(true);
            // The login banner asks at the gate twice, with time between for the second gate to
            // show, and then opens Settings with Settings' own banner hidden.
            EngineLoop.StepSeconds(0.6f);
            AnswerGate(true);
            Assert.True(books.settingsView.gameObject.activeSelf);
            Assert.False(books.settingsView.banner.gameObject.activeSelf);
        }

        /// <summary>Waits for the book's first page, then goes back to the store.</summary>
        static void ReadAndComeBack()
        {
            GameObject loading = ScenesManager.instance.loadingScreen.gameObject;
            // Loading a book gets the longer bound of 20; the player must exist, report Loaded and
            // have the loading screen gone.
            Assert.True(EngineLoop.StepUntil(() => BookPlayer.Player.instance != null && BookPlayer.Player.instance.Loaded && !loading.activeSelf, 20, true));
            Assert.Equal("back", Phone.Type("back"));
            // Back in the store, covers exist again once the store has been rebuilt.
            Assert.True(EngineLoop.StepUntil(() => Covers().Length > 0 && !loading.activeSelf, 10));
        }

        [Fact]
        public void TheLoginReminderFollowsTheSecondBookReadAndThePartnersArBookGlowsUntilTapped()
        {
            // Installed from the link of the partner whose users see the AR book glow (the start's --referrer).
            AndroidJavaClass.InstallReferrer = "p=213404";
            BooksM4 books = OpenStore();
            ArBook arBook = books.contentContainer.GetComponentInChildren<ArBook>();
            Assert.True(EngineLoop.StepUntil(() => arBook.glow.glowImage.gameObject.activeSelf, 3));
            Type("tap ArBook");
            // A single tap turns the glow off at once.
            Assert.False(arBook.glow.glowImage.gameObject.activeSelf);

            // The first book read (downloaded, it opens by itself) ends offline: no install bonus yet, no reminder.
            Book fox = Cover("1001").bookData;
            OpenPopup("1001");
            Type("tap BtnDownload");
            Assert.True(EngineLoop.StepUntil(() => AssetsManager.instance.IsBookDownloaded(fox), 10));
            // The service is stopped before the player opens, so the return happens offline.
            StopService();
            ReadAndComeBack();
            EngineLoop.StepSeconds(2);
            // Offline, neither the first-award window nor the login reminder shows.
            Assert.False(Windows.coinsAwardFirst.gameObject.activeSelf || Windows.alertMeassageLogin.gameObject.activeSelf);
            StartService();
            // Tapped once, the AR book glows no more.
            Assert.False(BookStore.instance.booksM4View.contentContainer.GetComponentInChildren<ArBook>().glow.glowImage.gameObject.activeSelf);

            // Back from the second book read, the signed-out reader is asked to sign in: OK leads to Settings.
            Type("tap " + Cover("1001").bookData.title);
            ReadAndComeBack();
            Assert.True(EngineLoop.StepUntil(() => Windows.alertMeassageLogin.gameObject.activeSelf, 3));
            Assert.Equal(T("alert_message_login_text"), Windows.alertMeassageLogin.lblTitle.text);
            // Once the reminder has shown, CanShowAlertLogin turns false, so it shows only once.
            Assert.False(UserPreferences.instance.CanShowAlertLogin);
            EngineLoop.StepSeconds(1);
            Type("tap BtnOk");
            // Back from the home button, the install bonus waiting behind the reminder shows over the gate: OK takes the bonus's.
            EngineLoop.StepSeconds(1);
            // The install bonus, credited once the service is back, waits behind the reminder and
            // shows on resume.
            Type("pause");
            Type("resume");
            Assert.True(Windows.coinsAwardFirst.gameObject.activeSelf);
            Assert.Equal("50", Windows.coinsAwardFirst.lblTitle.text);
            Type("tap BtnOk");
            // OK on the bonus leads through the gate to Settings.
            AnswerGate(true);
            Assert.True(BookStore.instance.booksM4View.settingsView.gameObject.activeSelf);
        }

        [Theory]
        [InlineData("p=213403", true)]
        [InlineData(null, false)]
        public void AnInstallReferrerOfThePartnerGivesItsFlowAtFirstStart(string referrer, bool partner)
        {
            // What the start's --referrer hands the phone.
            AndroidJavaClass.InstallReferrer = referrer;
            OpenStore();
            ArPartnersManager partners = ArPartnersManager.instance;
            // A partner referrer sets referrerId to CALRELIA_PARTNER_ID; no referrer leaves 0,
            // with no AR canvas and no camera glow.
            Assert.Equal(partner ? UserPreferences.CALRELIA_PARTNER_ID : 0, UserPreferences.instance.referrerId);
            Assert.Equal(partner, partners.arCanvas.activeSelf && partners.partners[0].activeSelf);
            Assert.Equal(partner, EngineLoop.StepUntil(() => partners.cameraGlow.glowImage.gameObject.activeSelf, 3));
            if (!partner) return;
            // A second shading keeps the button's one canvas above the overlay.
            partners.StartShadingWithPartner(UserPreferences.CALRELIA_PARTNER_ID);
            Assert.Single(partners.ARButton.GetComponents<Canvas>());
            Assert.Equal(59, partners.ARButton.GetComponent<Canvas>().sortingOrder);
        }

        [Fact]
        public void AGlowsNewParticlesTakeTheSortingOrder()
        {
            // global:: makes BookStore name the namespace here, since in this file the bare
            // BookStore also resolves to a type that has an instance member.
            var glow = new GameObject("Glow").AddComponent<global::BookStore.UI.BookGlow>();
            glow.glowImage = new GameObject("GlowImage").AddComponent<Image>();
            glow.particlePrefab = new GameObject("Sparks").AddComponent<ParticleSystem>();
            // The prefab gets a Renderer so each spawned particle system has one for the sorting
            // order check.
            glow.particlePrefab.gameObject.AddComponent<Renderer>();
            glow.StartAll();
            glow.SetParticleSortingOrder(5);
            // StopAll and one engine step end the first particles, so the second StartAll makes
            // new ones, and those must take the later order 7, not the earlier 5.
            glow.StopAll();
            EngineLoop.Step();
            glow.StartAll();
            glow.SetParticleSortingOrder(7);
            Assert.Equal(7, glow.GetComponentInChildren<Renderer>().sortingOrder);
        }

        [Fact]
        public void TabsShowATabAtOnceWithItsEventsOnceAndOpaque()
        {
            OpenStore();
            // OpenStore runs first so EventSystem.current exists; the test checks that tab changes
            // leave input enabled.
            EventSystem input = EventSystem.current;
            var tabs = new GameObject("Tabs").AddComponent<Tabs>();
            tabs.group = tabs.gameObject.AddComponent<ToggleGroup>();
            int[] shows = new int[2];
            tabs.tabs = new Tabs.Tab[2];
            for (int i = 0; i < 2; i++)
            {
                // n copies i so each listener counts its own tab instead of the loop's last value.
                int n = i;
                var content = new GameObject("Content" + i).AddComponent<RectTransform>();
                var t = tabs.tabs[i] = new Tabs.Tab { button = new GameObject("Tab" + i).AddComponent<Toggle>(), content = content, canvasGroup = content.gameObject.AddComponent<CanvasGroup>() };
                t.button.group = tabs.group;
                t.beginShow = new UnityEngine.Events.UnityEvent();
                t.beginShow.AddListener(() => shows[n]++);
            }
            // Start shows the default tab at once.
            EngineLoop.StepSeconds(1);
            // Start shows tab 0 once and leaves tab 1 unshown.
            Assert.Equal(new[] { 1, 0 }, shows);
            Assert.True(input.enabled);
            tabs.SetActiveTab(1);
            EngineLoop.StepSeconds(1);
            // After the animated switch to tab 1, tab 0 is fully faded out.
            Assert.Equal(0f, tabs.tabs[0].canvasGroup.alpha);
            tabs.SetTabNow(0);
            // SetTabNow shows tab 0 at once: its beginShow fires again (1 to 2), tab 1 keeps the
            // one show from SetActiveTab, and the content is active and opaque without any engine
            // step.
            Assert.Equal(new[] { 2, 1 }, shows);
            Assert.True(tabs.tabs[0].content.gameObject.activeSelf);
            Assert.Equal(1f, tabs.tabs[0].canvasGroup.alpha);
            Assert.True(input.enabled);
        }

        [Fact]
        public void SigningUpRegistersTheAccountAndRewardsIt()
        {
            BooksM4 books = OpenStore();
            Registration r = OpenSettings(books).GetComponentInChildren<Registration>();
            // A fresh address signs up with no inline error and lands on the registered view.
            Assert.Null(Send(r, "kid@home.example", "secret", "BtnRegistration"));
            Assert.Equal("kid@home.example", Shown(r).textEmail.text);
            BookStoreService.User user = Account();
            Assert.Equal("kid@home.example", user.Email);
            // The 100-coin sign-up reward reaches the service account and the store's coin text.
            Assert.True(EngineLoop.StepUntil(() => books.coinsText.text == "100", 5));
            Assert.Equal(100, user.Coins);
            // The reward waits while the loading window closes; it shows when the app comes back.
            EngineLoop.StepSeconds(1);
            Assert.Equal("pause", Phone.Type("pause"));
            Assert.Equal("resume", Phone.Type("resume"));
            Assert.True(Windows.coinsAward.gameObject.activeSelf);
            Assert.Equal("100", Windows.coinsAward.lblTitle.text);
        }
    }
}
