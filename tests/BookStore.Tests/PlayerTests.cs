/*
 * Drives the book player end to end. Each test boots to the store, gets a sample book downloaded
 * and opened, then acts on its pages through taps and typed commands. It then checks the player,
 * the saved preferences and the events that reach the service. The helpers chain in a fixed order:
 * the store must be idle with covers shown before the book's data is looked up, the download must
 * finish on its own threads before the player is waited on, and every return to the store is
 * waited for before the next cover is tapped. Reads, resumes, purchases, popups, locale reloads,
 * volumes and asset registrations are each checked against the state the player keeps between
 * scenes.
 */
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
    /// opened through ScenesManager, as the store's read button, a downloaded book's cover or the
    /// start's --open does.
    /// </summary>
    public class PlayerTests : PlayerBookTest
    {
        /// <summary>
        /// Both shortcuts read the live singletons on every use, so after the player scene reloads
        /// P names the new instance, and it is null while no player exists, which the waits check
        /// first.
        /// </summary>
        static ScenesManager Scenes { get { return ScenesManager.instance; } }

        static Player P { get { return Player.instance; } }

        /// <summary>
        /// Looks the sample book up by key in the current language's data; First throws if the
        /// catalogue has no "1001", and the data must already be loaded, which WaitStore ensures
        /// before ReadBook reads this.
        /// </summary>
        static Book Book1001 { get { return Scenes.data.CurrentLanguageData.books.First(b => b.key == "1001"); } }

        /// <summary>Boots to the store and opens the sample book the way the start's --open does.</summary>
        Book OpenAsStartDoes()
        {
            BootToStore();
            return ReadBook();
        }

        /// <summary>
        /// Opens book 1001 by key once the store is idle, then waits for its download, which runs
        /// on its own threads, before waiting on the player.
        /// </summary>
        Book ReadBook()
        {
            WaitStore();
            // Read only after the store wait, since the lookup needs the loaded language data.
            Book book = Book1001;
            PlayerScene.Open("1001");
            Downloaded(book);
            WaitOpen();
            return book;
        }

        /// <summary>Back on the shelf for the first time, a downloaded book opens from its cover.</summary>
        static void OpenFromCover(string key)
        {
            ReopenFromCover(key);
            // P can be null while the player scene is still loading, so it is checked before
            // Loaded and projectId; the key check keeps a previously loaded book from passing the
            // wait.
            Assert.True(EngineLoop.StepUntil(() => P != null && P.Loaded && P.projectId == key, 15));
            WaitOpen();
        }

        /// <summary>Waits in real time for the download's HTTP and unzip threads.</summary>
        static void Downloaded(Book book)
        {
            // The wait ends only when the book counts as downloaded and is no longer being
            // downloaded; either one alone does not pass.
            Assert.True(EngineLoop.StepUntil(() => StoreAssets.instance.IsBookDownloaded(book) && !BooksDownloadManager.instance.IsDownloadingBook(book), 30, true));
        }

        static void WaitStore()
        {
            // The store counts as ready only when its scene is loaded, the loading screen is gone
            // and at least one cover is on the shelves.
            Assert.True(EngineLoop.StepUntil(() => BootScene.StoreLoaded() && !Scenes.loadingScreen.gameObject.activeSelf && Covers().Length > 0, 20));
        }

        bool Sent(string name)
        {
            // An event may still sit in the preferences waiting to be synced, or may already have
            // reached the service's account; either one counts as sent.
            if (UserPreferences.instance.prefsToSync.GetData().Values.OfType<Hashtable>().Any(e => (string)e["event"] == name))
                return true;
            // The account's events are read under service.State's lock, the same lock the tests
            // take wherever they read the service's state.
            lock (service.State)
                return Account().Events.Values.Any(e => (string)e["event"] == name);
        }

        [Fact]
        public void OpeningFromTheStoreLoadsThePlayerSceneAndCountsTheRead()
        {
            Book book = OpenAsStartDoes();
            // While a book is open the store scene is unloaded, and the scenes manager holds the
            // same player and binding that the player scene made.
            Assert.False(BootScene.StoreLoaded());
            Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName(PlayerScene.Name).isLoaded);
            Assert.Same(P, Scenes.player);
            Assert.Same(P.playerStoreBinding, Scenes.playerStoreBinding);
            Assert.Equal("1001", P.projectId);
            // ru is the store's default language, so the book opens in it.
            Assert.Equal("ru", P.locale);
            Assert.Equal("main_menu", Current());
            Assert.True(P.project.hudScene.gameObject.activeInHierarchy);
            Assert.False(P.hud.Loading);
            Assert.IsType<BookPlayer.SceneSwitchEffects.ScreenFadeEffect>(P.defaultSceneSwitchEffect);
            Assert.True(P.playerStoreBinding.IsBookPurchased());
            Assert.True(book.IsReadBook);
            Assert.True(Sent("book/open"));
            // One open counts once in the book, in the scenes manager and in the preferences
            // alike; the reopen from the cover below raises all three to 2.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { book.ReadsCount, Scenes.ReadsBookCount, UserPreferences.instance.BooksReadCount });
            Assert.Contains("player shows main_menu", Debug.GetRecentLines());

            Type("tap exit");
            WaitStore();
            OpenFromCover("1001");
            Assert.Equal(new[] { 2, 2, 2 }, new[] { book.ReadsCount, Scenes.ReadsBookCount, UserPreferences.instance.BooksReadCount });
        }

        [Fact]
        public void AFolderWithoutDataOrPagesFailsAndTheStoreReturns()
        {
            Book book = OpenAsStartDoes();
            Type("tap exit");
            WaitStore();
            // The first return's coin award has to be closed before a cover can be tapped.
            CloseFirstReturnAward();
            string folder = StoreAssets.instance.GetBookPath(book, string.Empty);
            // With both data files gone the book folder has neither data nor pages, so opening it
            // fails.
            File.Delete(Path.Combine(folder, "out.data"));
            File.Delete(Path.Combine(folder, "out.datalzf"));
            OpenAndFail(book);
            // A data file encoded the way the service encodes it, with a uuid and a converter
            // version but an empty files list, still gives the book no pages and so fails too.
            File.WriteAllBytes(Path.Combine(folder, "out.data"), BookStoreService.Bor.Encode(new Hashtable { { "uuid", "1001-1" }, { "converter_version", 2 }, { "files", new ArrayList() } }));
            // The second book opened brings the sign-in reminder: later.
            Assert.True(EngineLoop.StepUntil(() => Windows.alertMeassageLogin.gameObject.activeSelf, 5));
            Type("tap BtnCancel");
            OpenAndFail(book);
        }

        void OpenAndFail(Book book)
        {
            // The cover is tapped by its title; the store is left briefly, so the wait first sees
            // it unloaded and WaitStore then waits for it to come back.
            Type("tap " + book.title);
            Assert.True(EngineLoop.StepUntil(() => !BootScene.StoreLoaded(), 10));
            WaitStore();
            // The failed open leaves no project in the player, and a store instance is in place
            // again.
            Assert.Null(P.project);
            Assert.False(P.Loaded);
            Assert.NotNull(global::BookStore.BookStore.instance);
        }

        [Fact]
        public void HudButtonsTurnPagesAndTheMainMenuAndContentsOpenScenes()
        {
            ReadTo(0);
            Assert.Equal("page1", Current());
            Assert.Equal(0, P.GetCurrentPageIndex());
            Assert.True(P.project.hudScene.sceneCamera.renderCamera.enabled);
            // On the first page prev is hidden; on the last page, page3, next is hidden, as
            // checked below.
            Assert.False(Node("hud", "prev").Visible);
            Assert.False(Node("main_menu", "background").gameObject.activeInHierarchy);

            Tap("next");
            Assert.Equal("page2", Current());
            // Only the current page's objects stay active: after next, page1's background is
            // inactive.
            Assert.False(Node("page1", "background").gameObject.activeInHierarchy);
            Tap("prev");
            Assert.Equal("page1", Current());
            Tap("next");
            Tap("next");
            Assert.Equal("page3", Current());
            Assert.False(Node("hud", "next").Visible);

            Tap("main_menu");
            Assert.Equal("main_menu", Current());
            // The main menu turns off the HUD camera, so the HUD is not drawn over it.
            Assert.False(P.project.hudScene.sceneCamera.renderCamera.enabled);
            // contents leads to the cover scene, whose page2 button jumps straight to page2.
            Tap("contents");
            Assert.Equal("cover", Current());
            Tap("page2");
            Assert.Equal("page2", Current());
        }

        [Fact]
        public void ATrialStopsAtItsPaidPageUntilItsFullVersionIsBoughtWithCoins()
        {
            BootToStore();
            PlayerScene.Open("1006");
            // The trial is opened by key, as --open does, and waited for in real time, like the
            // download waits.
            Assert.True(EngineLoop.StepUntil(() => P != null && P.Loaded && P.projectId == "1006", 30, true));
            WaitOpen();
            // read starts the book, and two nexts reach moon, the paid page, where the purchase
            // popup shows.
            Tap("read");
            Tap("next");
            Tap("next");
            Assert.Equal("moon", Current());
            Assert.Equal("purchase_popup", NameOf(P.GetCurrentPopup()));
            // The popup's coins button goes to the store's purchase of the full version, whose in-app
            // the store answers unpaid.
            Assert.False(Sent("coins/buy_log"));
            Tap("coins");
            // The popup closes but the page stays on moon, the purchase having gone unpaid.
            Assert.Null(P.GetCurrentPopup());
            Assert.Equal("moon", Current());
            Assert.True(Sent("coins/buy_log"));

            // The first return to the store credits the install bonus: the full version's price.
            Type("tap exit");
            WaitStore();
            // The award makes the balance 50, the price the store's popup shows for 1002, so
            // buying it leaves 0.
            Assert.True(EngineLoop.StepUntil(() => BookStore.instance.booksM4View.coinsText.text == "50", 5));
            CloseFirstReturnAward();
            Book full = Cover("1002").bookData;
            OpenPopup("1002");
            Type("tap BtnBuy");
            Assert.True(EngineLoop.StepUntil(() => full.IsPurchased, 5));
            Assert.Equal(0, Account().Coins);
            // Bought, the full version downloads and opens.
            Assert.True(EngineLoop.StepUntil(() => P != null && P.Loaded && P.projectId == "1002", 30, true));
            WaitOpen();
            // The back key leaves the book for the store as exit does.
            Type("back");
            WaitStore();

            // The second book read brings the sign-in reminder: later. The trial, reopened where it
            // was left, goes on to its paid page.
            Assert.True(EngineLoop.StepUntil(() => Windows.alertMeassageLogin.gameObject.activeSelf, 5));
            Type("tap BtnCancel");
            Type("tap " + Cover("1006").bookData.title);
            Assert.True(EngineLoop.StepUntil(() => P != null && P.Loaded && P.projectId == "1006", 15));
            WaitOpen();
            // With the full version owned, the paid page no longer stops the trial: next leads on
            // to stars with no popup.
            Assert.Equal("moon", Current());
            Tap("next");
            Assert.Null(P.GetCurrentPopup());
            Assert.Equal("stars", Current());
        }

        [Fact]
        public void APopupShowsOverThePageAndClosesWithItsButtons()
        {
            ReadTo(0);
            Tap("hint");
            // The popup appears after the tap has been handled, so the wait needs the player idle
            // as well as a popup present.
            Assert.True(EngineLoop.StepUntil(() => Idle() && P.GetCurrentPopup() != null, 5));
            Assert.Equal("hint_popup", NameOf(P.GetCurrentPopup()));
            // A popup pauses the scene under it and shows the popup canvas with its fade layer.
            Assert.True(P.GetCurrentScene().IsPaused);
            Assert.True(P.popupCanvas.gameObject.activeSelf && P.popupCanvas.fadeCanvas.gameObject.activeSelf);

            Tap("close");
            Assert.Null(P.GetCurrentPopup());
            Assert.False(P.GetCurrentScene().IsPaused);
            Assert.False(P.popupCanvas.gameObject.activeSelf);
            // close dismisses the popup without recording its id; only ok adds 700 to the HUD's
            // passedIds, as checked below.
            Assert.DoesNotContain(700, P.hud.popupButtons.passedIds);

            Tap("hint");
            Assert.True(EngineLoop.StepUntil(() => Idle() && P.GetCurrentPopup() != null, 5));
            Tap("ok");
            Assert.Null(P.GetCurrentPopup());
            Assert.Contains(700, P.hud.popupButtons.passedIds);
            Assert.Equal("page1", Current());
        }

        [Fact]
        public void BackToTheStoreSavesThePageAndTheBookResumesThere()
        {
            ReadTo(1);
            Type("tap exit");
            WaitStore();
            Assert.Null(P.project);
            Assert.False(P.Loaded);
            // ReadTo(1) leaves the book at index 1; leaving stores that index in the preferences
            // under book-state-1001, and reopening resumes at page2, the page at index 1.
            Assert.Equal(1, UserPreferences.instance.prefs.Get<Hashtable>("book-state-1001")["current-page-index"]);
            Assert.True(Sent("book/close"));

            OpenFromCover("1001");
            Assert.Equal("page2", Current());
            // The back key leaves the book as exit does, and it also sends back/click.
            Type("back");
            WaitStore();
            Assert.Null(P.project);
            Assert.True(Sent("back/click"));
        }

        [Fact]
        public void TheRateButtonShowsTheGateAndOnlyTheRightAnswerOpensTheStorePage()
        {
            OpenBook();
            Tap("c-rate");
            // While the gate shows, touches on the book are off; any answer turns them back on.
            Assert.False(BookPlayer.Misc.PhysicsRaycaster2D.touchesEnabled);
            AnswerGate(false);
            Assert.True(BookPlayer.Misc.PhysicsRaycaster2D.touchesEnabled);
            // A wrong answer opens no page and leaves RateUs unset.
            Assert.Empty(Application.OpenedURLs);
            Assert.False(Preferences.instance.RateUs);
            EngineLoop.StepSeconds(1);
            Tap("c-rate");
            AnswerGate(true);
            // Only the right answer opens the rate page, with the book's locale ru in its query,
            // and sets RateUs.
            Assert.Equal(new[] { "https://bookstore-service.example/s/gizdm?lang=ru" }, Application.OpenedURLs);
            Assert.True(Preferences.instance.RateUs);
        }

        [Fact]
        public void TheBookAndTheStoreButtonsPlayAtTheVolumesSetInSettings()
        {
            BooksM4 books = OpenStore();
            SettingsView settings = OpenSettings(books);
            Type("set MusicVolume 0.25");
            Type("set SoundVolume 0.5");
            Type("tap BtnBack");
            // The settings' Back button plays its click at the sound volume, 0.5, not at the music
            // volume.
            AudioSource click = books.topSettings.GetComponentInChildren<AudioSource>();
            Assert.True(click.isPlaying);
            Assert.Equal(0.5f, click.volume);

            ReadBook();
            // The book's player takes both volumes from the store's settings.
            Assert.Equal(new[] { 0.25f, 0.5f }, new[] { P.audioManager.MusicVolume, P.audioManager.SoundFXVolume });
            Type("tap read");
            var narration = Node("page1", "narration").GetComponent<BookPlayer.Components.AudioComponent>().audioSource;
            Assert.True(EngineLoop.StepUntil(() => narration.isPlaying, 5));
            // Narration plays near the sound volume, at most 0.05 below 0.5.
            Assert.InRange(narration.volume, 0.45f, 0.5f);
            StepIdle();
            Type("tap a-star");
            // The tapped star's audio plays at the sound volume.
            Assert.Equal(0.5f, P.GetCurrentScene().GetComponentsInChildren<AudioSource>().Single(a => a.name == "audio" && a.isPlaying).volume);
            // The book's buttons scale the binding's sound volume by the player's own.
            Type("tap next");
            // The HUD click is played by the player's own AudioSource that holds its click clip.
            AudioSource hudClick = P.GetComponents<AudioSource>().Single(a => a.clip == P.clickSound);
            Assert.True(hudClick.isPlaying);
            Assert.Equal(0.25f, hudClick.volume);

            // A tag is switched off whatever its case and spaces, once.
            int changes = 0;
            P.audioManager.onChange += (tag, on) => changes++;
            // The second call finds music already off, so onChange fires only for the first.
            P.audioManager.Set(" Music", false);
            P.audioManager.Set(" Music", false);
            Assert.False(P.audioManager.Get("music"));
            Assert.Equal(1, changes);
        }

        [Fact]
        public void ChangeLocaleReloadsTheBookInTheOtherLocale()
        {
            // As written, the English line is 45 characters and the Russian 35, so after the
            // reload the text should gain 10 glyph quads.
            const string russian = "На краю леса жил маленький лисёнок.", english = "A little fox lived at the edge of the forest.";
            OpenBook();
            Assert.Equal("ru", P.locale);
            Tap("read");
            int glyphs = Glyphs();
            Tap("main_menu");
            Tap("english");
            // Tapping english only records the locale to switch to; the reload happens on the next
            // read tap, after which the static Locale is cleared to null.
            Assert.Equal("en", BookPlayer.Actions.ChangeLocaleAction.Locale);
            Type("tap read");
            Assert.True(EngineLoop.StepUntil(() => P.Loaded && Idle() && P.locale == "en" && Current() == "page1", 10));
            Assert.Null(BookPlayer.Actions.ChangeLocaleAction.Locale);
            // The same book reloads; only its locale changes.
            Assert.Equal("1001", P.projectId);
            // The page's text is laid out again, a glyph for each letter more of the English line.
            Assert.Equal(english.Length - russian.Length, Glyphs() - glyphs);
        }

        [Fact]
        public void APagesPictureStaysLoadedWhileItsSceneStillRegistersItsKey()
        {
            ReadTo(0);
            BookPlayer.AssetsManager assets = P.assetsManager;
            Material picture = Get<MeshRenderer>("page1", "background").sharedMaterial;
            Texture texture = picture.mainTexture;
            // Two components of page1 register for the same background key that page1's own
            // picture uses.
            Component first = Get<BookPlayer.Components.MeshComponent>("page1", "a-star"), second = Get<BookPlayer.Components.MeshComponent>("page1", "c-quad");
            object callback = assets.Register<Texture2D>(first, "background", t => { });
            assets.Register<Texture2D>(second, "background", t => { });
            // Unregistered twice, alone and then with its component, and the other component twice.
            assets.UnRegister(callback);
            assets.UnRegister(callback);
            assets.UnRegister(first);
            assets.UnRegister(second);
            assets.UnRegister(second);
            Assert.NotNull(texture);
            // The material still holds the same texture object, so nothing was unloaded and loaded
            // again.
            Assert.Same(texture, picture.mainTexture);
            bool unloaded = false;
            // Unload calls its callback before returning, so the flag is already set on the next
            // line.
            assets.Unload(P.project, () => unloaded = true);
            Assert.True(unloaded);
        }

        /// <summary>The glyph quads of page1's laid-out text (its font's submesh).</summary>
        static int Glyphs()
        {
            // Each glyph is a quad of two triangles, six indices, so submesh 1's index count
            // divided by 6 is the glyph count; for example, 60 indices are 10 glyphs.
            return Node("page1", "text").GetComponent<MeshFilter>().sharedMesh.GetTriangles(1).Length / 6;
        }
    }
}
