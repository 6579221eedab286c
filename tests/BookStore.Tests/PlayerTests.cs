using System.Collections;
using System.IO;
using System.Linq;
using BookPlayer;
using BookStore.Structure;
using Start;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static BookStore.Tests.BookPages;
using StoreAssets = BookStore.AssetsManager;

namespace BookStore.Tests
{
    /// <summary>
    /// The player jobs: the sample books downloaded through the store's own download path and
    /// opened through ScenesManager, as the store's read button does.
    /// </summary>
    public class PlayerTests : StoreTest
    {
        ScenesManager scenes;

        static Player P { get { return Player.instance; } }

        Book Book1001 { get { return scenes.data.CurrentLanguageData.books.First(b => b.key == "1001"); } }

        /// <summary>Boots to the store and opens the sample book the way Program's --open does.</summary>
        Book OpenBook()
        {
            scenes = BootToStore();
            return ReadBook();
        }

        Book ReadBook()
        {
            WaitStore();
            Book book = Book1001;
            PlayerScene.Open("1001");
            Downloaded(book);
            WaitOpen();
            return book;
        }

        /// <summary>Opens the book and reads from its first page on to page index page.</summary>
        Book ReadToPage(int page)
        {
            Book book = OpenBook();
            Click("main_menu", "read");
            for (int i = 0; i < page; i++) Click("hud", "next");
            return book;
        }

        void Open(Book book)
        {
            scenes.SwitchToPlayer(book);
            WaitOpen();
        }

        static void WaitOpen()
        {
            Assert.True(EngineLoop.StepUntil(() => P != null && P.Loaded && Idle() && P.GetCurrentScene() != null, 30));
        }

        /// <summary>Waits in real time for the download's HTTP and unzip threads.</summary>
        static void Downloaded(Book book)
        {
            Assert.True(EngineLoop.StepUntil(() => StoreAssets.instance.IsBookDownloaded(book) && !BooksDownloadManager.instance.IsDownloadingBook(book), 30, true));
        }

        void WaitStore()
        {
            Assert.True(EngineLoop.StepUntil(() => BootScene.StoreLoaded() && !scenes.loadingScreen.gameObject.activeSelf, 20));
        }

        static void Click(string scene, string node)
        {
            PointerInput.Click(Node(scene, node).gameObject);
            StepIdle();
        }

        bool Sent(string name)
        {
            if (UserPreferences.instance.prefsToSync.GetData().Values.OfType<Hashtable>().Any(e => (string)e["event"] == name))
                return true;
            lock (service.State)
                return Account().Events.Values.Any(e => (string)e["event"] == name);
        }

        [Fact]
        public void OpeningFromTheStoreLoadsThePlayerSceneAndCountsTheRead()
        {
            Book book = OpenBook();
            Assert.False(BootScene.StoreLoaded());
            Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName(PlayerScene.Name).isLoaded);
            Assert.Same(P, scenes.player);
            Assert.Same(P.playerStoreBinding, scenes.playerStoreBinding);
            Assert.Equal("1001", P.projectId);
            Assert.Equal("ru", P.locale);
            Assert.Equal("main_menu", Current());
            Assert.True(P.project.hudScene.gameObject.activeInHierarchy);
            Assert.False(P.hud.Loading);
            Assert.IsType<BookPlayer.SceneSwitchEffects.ScreenFadeEffect>(P.defaultSceneSwitchEffect);
            Assert.True(P.playerStoreBinding.IsBookPurchased());
            Assert.True(book.IsReadBook);
            Assert.True(Sent("book/open"));
            Assert.Equal(new[] { 1, 1, 1 }, new[] { book.ReadsCount, scenes.ReadsBookCount, UserPreferences.instance.BooksReadCount });
            Assert.Contains("player shows main_menu", Debug.GetRecentLines());

            PointerInput.Click(Node("hud", "exit").gameObject);
            WaitStore();
            Open(book);
            Assert.Equal(new[] { 2, 2, 2 }, new[] { book.ReadsCount, scenes.ReadsBookCount, UserPreferences.instance.BooksReadCount });
        }

        [Fact]
        public void AFolderWithoutDataOrPagesFailsAndTheStoreReturns()
        {
            Book book = OpenBook();
            PointerInput.Click(Node("hud", "exit").gameObject);
            WaitStore();
            string folder = StoreAssets.instance.GetBookPath(book, string.Empty);
            File.Delete(Path.Combine(folder, "out.data"));
            File.Delete(Path.Combine(folder, "out.datalzf"));
            OpenAndFail(book, Player.Error.FailedToLoad);
            File.WriteAllBytes(Path.Combine(folder, "out.data"), BookStoreService.Bor.Encode(new Hashtable { { "uuid", "1001-1" }, { "converter_version", 2 }, { "files", new ArrayList() } }));
            OpenAndFail(book, Player.Error.InvalidProject);
            NDebug.debugMode = false;
        }

        void OpenAndFail(Book book, Player.Error error)
        {
            NDebug.debugMode = true;
            PlayerScene.Open(book.key);
            Assert.True(EngineLoop.StepUntil(() => Debug.GetRecentLines().Any(l => l.Contains("Player load book error: " + error)), 20));
            Assert.Null(P.project);
            WaitStore();
            Assert.NotNull(global::BookStore.BookStore.instance);
            Debug.ClearRecentLines();
        }

        [Fact]
        public void ButtonsAndSwitchToPageOpenPagesAndScenes()
        {
            ReadToPage(0);
            Assert.Equal("page1", Current());
            Assert.Equal(0, P.GetCurrentPageIndex());
            Assert.True(P.project.hudScene.sceneCamera.renderCamera.enabled);
            Assert.False(Node("hud", "prev").Visible);
            Assert.False(Node("main_menu", "background").gameObject.activeInHierarchy);

            Click("hud", "next");
            Assert.Equal("page2", Current());
            Assert.False(Node("page1", "background").gameObject.activeInHierarchy);
            Click("hud", "prev");
            Assert.Equal("page1", Current());
            P.SwitchToPage(2);
            StepIdle();
            Assert.Equal("page3", Current());
            Assert.False(Node("hud", "next").Visible);

            Click("hud", "main_menu");
            Assert.Equal("main_menu", Current());
            Assert.False(P.project.hudScene.sceneCamera.renderCamera.enabled);
            Click("main_menu", "contents");
            Assert.Equal("cover", Current());
            Click("cover", "page2");
            Assert.Equal("page2", Current());
        }

        [Fact]
        public void ATrialStopsAtItsPaidPageUntilItsFullVersionIsBoughtWithCoins()
        {
            OpenStore();
            scenes = ScenesManager.instance;
            PlayerScene.Open("1006");
            Assert.True(EngineLoop.StepUntil(() => P != null && P.Loaded && P.projectId == "1006", 30, true));
            WaitOpen();
            Click("main_menu", "read");
            Click("hud", "next");
            Click("hud", "next");
            Assert.Equal("moon", Current());
            Assert.Equal("purchase_popup", NameOf(P.GetCurrentPopup()));
            // The in-app store answers unpaid.
            Click("purchase_popup", "coins");
            Assert.Null(P.GetCurrentPopup());
            Assert.Equal("moon", Current());

            // The first return to the store credits the install bonus: the full version's price.
            PointerInput.Click(Node("hud", "exit").gameObject);
            WaitStore();
            Assert.True(EngineLoop.StepUntil(() => BookStore.instance.booksM4View.coinsText.text == "50", 5));
            EngineLoop.StepSeconds(1);
            Book full = Cover("1002").bookData;
            Click(OpenPopup("1002"), "BtnBuy");
            Assert.True(EngineLoop.StepUntil(() => full.IsPurchased, 5));
            Assert.Equal(0, Account().Coins);
            // Bought, the full version downloads and opens.
            Assert.True(EngineLoop.StepUntil(() => P != null && P.Loaded && P.projectId == "1002", 30, true));
            WaitOpen();
            PointerInput.Click(Node("hud", "exit").gameObject);
            WaitStore();

            // A downloaded book opens from its cover, at the page where it was left.
            PointerInput.Click(Cover("1006").gameObject);
            Assert.True(EngineLoop.StepUntil(() => P != null && P.Loaded && P.projectId == "1006", 10));
            WaitOpen();
            Assert.Equal("moon", Current());
            Click("hud", "next");
            Assert.Null(P.GetCurrentPopup());
            Assert.Equal("stars", Current());
        }

        [Fact]
        public void APopupShowsOverThePageAndClosesWithItsButtons()
        {
            ReadToPage(0);
            Click("page1", "hint");
            Assert.True(EngineLoop.StepUntil(() => Idle() && P.GetCurrentPopup() != null, 5));
            Assert.Equal("hint_popup", NameOf(P.GetCurrentPopup()));
            Assert.True(P.GetCurrentScene().IsPaused);
            Assert.True(P.popupCanvas.gameObject.activeSelf && P.popupCanvas.fadeCanvas.gameObject.activeSelf);

            Click("hint_popup", "close");
            Assert.Null(P.GetCurrentPopup());
            Assert.False(P.GetCurrentScene().IsPaused);
            Assert.False(P.popupCanvas.gameObject.activeSelf);
            Assert.DoesNotContain(700, P.hud.popupButtons.passedIds);

            Click("page1", "hint");
            Assert.True(EngineLoop.StepUntil(() => Idle() && P.GetCurrentPopup() != null, 5));
            Click("hint_popup", "ok");
            Assert.Null(P.GetCurrentPopup());
            Assert.Contains(700, P.hud.popupButtons.passedIds);
            Assert.Equal("page1", Current());
        }

        [Fact]
        public void BackToTheStoreSavesThePageAndTheBookResumesThere()
        {
            Book book = ReadToPage(1);
            PointerInput.Click(Node("hud", "exit").gameObject);
            WaitStore();
            Assert.Null(P.project);
            Assert.False(P.Loaded);
            Assert.NotNull(global::BookStore.BookStore.instance);
            Assert.Equal(1, UserPreferences.instance.prefs.Get<Hashtable>("book-state-1001")["current-page-index"]);
            Assert.True(Sent("book/close"));

            Open(book);
            Assert.Equal("page2", Current());
            Input.PressKey(KeyCode.Escape);
            WaitStore();
            Assert.Null(P.project);
            Assert.True(Sent("back/click"));
        }

        [Fact]
        public void PagesAScenarioLeavesSurviveExitAndReopen()
        {
            Book book = ReadToPage(2);
            InputActionTests.Drag(P.GetCurrentScene(), Node("page3", "a-block").gameObject, Node("page3", "a-drop").transform.position);
            Assert.Equal(new[] { "page1", "page3" }, P.project.pages.Select(NameOf));
            PointerInput.Click(Node("hud", "exit").gameObject);
            WaitStore();

            Open(book);
            Assert.Equal("page3", Current());
            Assert.Equal(new[] { "page1", "page3" }, P.project.pages.Select(NameOf));
            Click("hud", "prev");
            Assert.Equal("page1", Current());
        }

        [Fact]
        public void TheRateButtonShowsTheGateAndOnlyTheRightAnswerOpensTheStorePage()
        {
            OpenBook();
            PointerInput.Click(Node("main_menu", "c-rate").gameObject);
            AnswerGate(false);
            Assert.Empty(Application.OpenedURLs);
            Assert.False(Preferences.instance.RateUs);
            EngineLoop.StepSeconds(1);
            PointerInput.Click(Node("main_menu", "c-rate").gameObject);
            AnswerGate(true);
            Assert.Equal(new[] { "https://bookstore-service.example/s/gizdm?lang=ru" }, Application.OpenedURLs);
            Assert.True(Preferences.instance.RateUs);
        }

        [Fact]
        public void TheBookAndTheStoreButtonsPlayAtTheVolumesSetInSettings()
        {
            BooksM4 books = OpenStore();
            scenes = ScenesManager.instance;
            SettingsView settings = OpenSettings(books);
            settings.GetComponentsInChildren<Slider>().First(s => s.name == "MusicVolume").value = 0.25f;
            settings.GetComponentsInChildren<Slider>().First(s => s.name == "SoundVolume").value = 0.5f;
            Click(books.topSettings, "BtnBack");
            AudioSource click = books.topSettings.GetComponentInChildren<AudioSource>();
            Assert.True(click.isPlaying);
            Assert.Equal(0.5f, click.volume);

            ReadBook();
            Assert.Equal(new[] { 0.25f, 0.5f }, new[] { P.audioManager.MusicVolume, P.audioManager.SoundFXVolume });
            PointerInput.Click(Node("main_menu", "read").gameObject);
            var narration = Node("page1", "narration").GetComponent<BookPlayer.Components.AudioComponent>().audioSource;
            Assert.True(EngineLoop.StepUntil(() => narration.isPlaying, 5));
            Assert.InRange(narration.volume, 0.45f, 0.5f);
            StepIdle();
            PointerInput.Click(Node("page1", "a-star").gameObject);
            Assert.Equal(0.5f, P.GetCurrentScene().GetComponentsInChildren<AudioSource>().Single(a => a.name == "audio" && a.isPlaying).volume);
            // The book's buttons scale the binding's sound volume by the player's own.
            PointerInput.Click(Node("hud", "next").gameObject);
            AudioSource hudClick = P.GetComponents<AudioSource>().Single(a => a.clip == P.clickSound);
            Assert.True(hudClick.isPlaying);
            Assert.Equal(0.25f, hudClick.volume);
        }

        [Fact]
        public void ChangeLocaleReloadsTheBookInTheOtherLocale()
        {
            OpenBook();
            Assert.Equal("ru", P.locale);
            Assert.StartsWith("На краю", PageText());
            Click("main_menu", "english");
            Assert.Equal("en", BookPlayer.Actions.ChangeLocaleAction.Locale);
            PointerInput.Click(Node("main_menu", "read").gameObject);
            Assert.True(EngineLoop.StepUntil(() => P.Loaded && Idle() && P.locale == "en" && Current() == "page1", 10));
            Assert.Null(BookPlayer.Actions.ChangeLocaleAction.Locale);
            Assert.Equal("1001", P.projectId);
            Assert.StartsWith("A little fox", PageText());
        }

        static string PageText()
        {
            var text = typeof(BookPlayer.Components.UITextComponent).GetField("text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return (string)text.GetValue(Node("page1", "text").GetComponent<BookPlayer.Components.UITextComponent>());
        }
    }
}
