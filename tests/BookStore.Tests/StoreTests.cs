/*
 * Exercises the store scene as a user would. A base class boots to the store and offers helpers
 * that tap covers, open popups and settings, answer the parental gate by reading its question off
 * the screen, and close the first-return coin award. The tests built on it check the shelves and
 * search, language switching, the book popup's buttons, colouring sharing, the quit question,
 * buying with coins, the coin shop, buy-all and restore. Most steps are typed commands followed by
 * waits on the live singletons, so each check runs only once the screen reaches the awaited state.
 * Purchases also check the coins and receipts kept in the service's state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BookStore.EVMETOR;
using BookStore.Structure;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using Start;
using UnityEngine.UI;
using Xunit;

namespace BookStore.Tests
{
    /// <summary>A test that opens the store scene built by the start and uses it as a user would.</summary>
    public abstract class StoreTest : AppTest
    {
        /// <summary>
        /// Read from the singleton on every use, so it follows the controller of the current store
        /// scene.
        /// </summary>
        protected static WindowsController Windows { get { return WindowsController.instance; } }

        /// <summary>Boots to the store and waits until the shelves hold their covers.</summary>
        protected BooksM4 OpenStore()
        {
            BootToStore();
            // The shelves fill after the scene loads, so a finished boot alone does not mean that
            // any covers exist yet.
            Assert.True(EngineLoop.StepUntil(() => Covers().Length > 0, 10));
            return BookStore.instance.booksM4View;
        }

        /// <summary>Opens Settings through the parental gate.</summary>
        protected static SettingsView OpenSettings(BooksM4 books)
        {
            Type("tap BtnSettings");
            // Settings open only after a right gate answer.
            AnswerGate(true);
            Assert.True(books.settingsView.gameObject.activeSelf);
            return books.settingsView;
        }

        protected static BookM4[] Covers()
        {
            // The empty array while no store exists lets the waits poll Covers across scene
            // switches without a null reference; true includes inactive covers.
            return BookStore.instance == null ? new BookM4[0] : BookStore.instance.booksM4View.contentContainer.GetComponentsInChildren<BookM4>(true);
        }

        protected static BookM4 Cover(string key)
        {
            // First takes the first cover with the key and throws if there is none; a book on more
            // than one shelf has several covers with the same data.
            return Covers().First(c => c.bookData.key == key);
        }

        /// <summary>Taps a cover by its title and waits for the book popup.</summary>
        protected static BuyBookPopupM4 OpenPopup(string key, bool realTime = false)
        {
            // realTime goes to both the tap and the wait, so the popup can be awaited while a
            // download runs.
            Type("tap " + Cover(key).bookData.title, realTime);
            Assert.True(EngineLoop.StepUntil(() => Windows.buyBookWindow.gameObject.activeSelf, 3, realTime));
            return Windows.buyBookWindow;
        }

        /// <summary>
        /// Downloads the book from its popup, closed while the book comes at the phone's pace (a book
        /// that arrives while its popup shows opens by itself).
        /// </summary>
        protected void DownloadBehindThePopup(string key)
        {
            OpenPopup(key);
            // PhonePace slows the service so the close tap lands before the book arrives; the pace
            // is set back to 0 afterwards so later steps are not slowed.
            service.Pace = BookStoreService.Service.PhonePace;
            Type("tap BtnDownload", true);
            Type("tap BtnClose", true);
            Assert.True(EngineLoop.StepUntil(() => !Windows.buyBookWindow.gameObject.activeSelf, 3, true));
            service.Pace = 0;
        }

        /// <summary>Answers the parental gate's question, as the screen shows it, rightly or not.</summary>
        protected static void AnswerGate(bool right)
        {
            // The question is read from the look output. With "7 x 8 = ?" the right answer is 56
            // and the wrong one 57, which is always one more.
            Match q = Regex.Match(Phone.Type("look"), @"text ""(\d+) x (\d+) = \?""");
            Assert.True(q.Success, "no gate shows");
            Type("set Answer " + (int.Parse(q.Groups[1].Value) * int.Parse(q.Groups[2].Value) + (right ? 0 : 1)));
            Type("tap BtnOk");
        }

        /// <summary>Back in the store for the first time: closes the coin award that the first return shows over the shelves.</summary>
        protected static void CloseFirstReturnAward()
        {
            Assert.True(EngineLoop.StepUntil(() => Windows.coinsAwardFirst.gameObject.activeSelf, 10), "no coin award");
            // OK here is the award's button, tapped only after the wait has seen the award shown.
            Type("tap BtnOk");
        }

        /// <summary>The titles of the covers on the screen.</summary>
        protected static string[] ShownCovers()
        {
            // Matches each shown cover button's quoted label in screen order; covers hidden by a
            // search do not appear here, unlike in Covers(), which includes inactive ones.
            return Regex.Matches(Phone.Type("look"), @"button Book\(Clone\) ""(.*)""").Select(m => m.Groups[1].Value).ToArray();
        }
    }

    public class StoreTests : StoreTest
    {
        [Fact]
        public void ShelvesShowTheCatalogueAndSearchFilters()
        {
            BooksM4 books = OpenStore();
            Language ru = ScenesManager.instance.data.CurrentLanguageData;
            var categories = books.contentContainer.GetComponentsInChildren<Category>();
            // The container holds one Category more than the language has, and the shelf for
            // ru.categories[i] sits at i + 1, so the first Category is not one of them.
            Assert.Equal(ru.categories.Length + 1, categories.Length);
            for (int i = 0; i < ru.categories.Length; i++)
                Assert.Equal(ru.categories[i].books.Select(b => b.key), categories[i + 1].booksGridLayout.GetComponentsInChildren<BookM4>().Select(c => c.bookData.key));
            // By the same offset, the second category's label is on the third Category object.
            Assert.Equal(ru.categories[1].title, categories[2].categoryLabel.text);
            Assert.True(EngineLoop.StepUntil(() => Covers().All(c => c.coverImage.texture != null), 5));
            // Cover textures are 64 pixels wide, half the 128 of the popup's screenshots.
            Assert.Equal(64, Covers()[0].coverImage.texture.width);

            Type("set Search полёт в космос");
            // The lowercase query matches titles whatever their case; the two matching books are
            // each shown twice, so four covers remain.
            Assert.Equal(new[] { "Полёт в космос", "Полёт в космос (пробная)", "Полёт в космос", "Полёт в космос (пробная)" }, ShownCovers());
            Type("set Search");
            // An empty search shows every cover again, in Covers() order.
            Assert.Equal(Covers().Select(c => c.bookData.title), ShownCovers());
        }

        [Fact]
        public void BookPopupShowsTheBookAndButtonsFollowItsState()
        {
            OpenStore();
            Book paid = Cover("1002").bookData;
            BuyBookPopupM4 popup = OpenPopup("1002");
            Assert.Equal(paid.title, popup.titleText.text);
            Assert.Equal("50", popup.buyText.text);
            // Two screenshots load into the popup, each 128 pixels wide.
            Assert.True(EngineLoop.StepUntil(() => popup.screensTransform.GetComponentsInChildren<RawImage>().Count(i => i.texture != null) == 2, 5));
            Assert.Equal(128, popup.screensTransform.GetComponentInChildren<RawImage>().texture.width);
            // For a book not yet bought only the buy button shows.
            Assert.Equal("BtnBuy", Shown(popup));

            Type("tap BtnClose");
            OpenPopup("1003");
            // 1003 offers a download rather than a buy. Its progress shows next, then the colour
            // button once the download finishes in real time.
            Assert.Equal("BtnDownload", Shown(popup));
            Type("tap BtnDownload");
            Assert.True(EngineLoop.StepUntil(() => Shown(popup) == "Progress", 5));
            Assert.True(EngineLoop.StepUntil(() => Shown(popup) == "BtnAr", 10, true));
        }

        [Fact]
        public void ChoosingAnotherLanguageSwitchesTermsAndShelvesUntilTheNextStart()
        {
            BooksM4 books = OpenStore();
            Type("tap BtnLanguage");
            Assert.True(Windows.languagesPopup.gameObject.activeSelf);
            Type("tap Lang-en");
            // One frame lets the store apply the language before the texts are read.
            EngineLoop.Step();
            Assert.Equal("en", UserPreferences.instance.Language);
            Assert.Equal("en", books.languageText.text);
            Assert.Equal("Yes", T("alert_btn_yes"));
            Language en = ScenesManager.instance.data.CurrentLanguageData;
            // Titles are compared as sorted distinct sets, since a book on several shelves has
            // several covers.
            Assert.Equal(en.books.Select(b => b.title).OrderBy(t => t), Covers().Select(c => c.bookData.title).Distinct().OrderBy(t => t));
            Assert.True(EngineLoop.StepUntil(() => Covers().All(c => c.coverImage.texture != null), 5));

            // The app starts again in its default language, terms and shelves alike.
            EngineLoop.Reset();
            books = OpenStore();
            Assert.Equal("ru", UserPreferences.instance.Language);
            // After the restart the terms are back in Russian along with the language.
            Assert.Equal("Да", T("alert_btn_yes"));
            Language ru = ScenesManager.instance.data.CurrentLanguageData;
            Assert.Equal(ru.books.Select(b => b.title).OrderBy(t => t), Covers().Select(c => c.bookData.title).Distinct().OrderBy(t => t));
        }

        [Fact]
        public void ADownloadedColouringBookSharesItsColouringThroughTheGate()
        {
            OpenStore();
            // Downloaded, and opened with the popup's colour button.
            BuyBookPopupM4 popup = OpenPopup("1003");
            Type("tap BtnDownload");
            // The download runs in real time, and the colour button appears when it is done.
            Assert.True(EngineLoop.StepUntil(() => popup.arButton.activeSelf, 20, true));
            Type("tap BtnAr");
            GameObject loading = ScenesManager.instance.loadingScreen.gameObject;
            // The colouring opens in the player with augmented reality, and the wait lasts until
            // the loading screen is gone.
            Assert.True(EngineLoop.StepUntil(() => BookPlayer.Player.instance != null && BookPlayer.Player.instance.augmentedReality != null && !loading.activeSelf, 30, true));
            Assert.Equal("back", Phone.Type("back"));
            Assert.True(EngineLoop.StepUntil(() => Covers().Length > 0 && !loading.activeSelf, 15));
            // The first return's coin award covers the shelves until its OK.
            CloseFirstReturnAward();
            popup = OpenPopup("1003");
            Type("tap BtnShare");
            // A wrong answer shares nothing; a second later a right answer shares the mask.
            AnswerGate(false);
            Assert.Empty(ShareImage.Shared);
            EngineLoop.StepSeconds(1);
            Type("tap BtnShare");
            AnswerGate(true);
            // The shared file is the colouring's mask, written under persistentDataPath with the
            // book key in its name.
            string mask = Application.persistentDataPath + "/mask_1003.png";
            Assert.Equal(new[] { mask }, ShareImage.Shared);
            var written = new Texture2D(1, 1);
            Assert.True(written.LoadImage(File.ReadAllBytes(mask)));
            var painted = new Texture2D(1, 1);
            painted.LoadImage(File.ReadAllBytes(Path.Combine(AssetsManager.instance.GetBookPath(Cover("1003").bookData), "400-ar-paint.png")));
            // Both images are loaded only to compare sizes: the mask has the size of the book's
            // 400-ar-paint.png.
            Assert.Equal(new[] { painted.width, painted.height }, new[] { written.width, written.height });
        }

        [Fact]
        public void BackKeyAsksToQuitCancelStaysAndYesQuits()
        {
            OpenStore();
            WindowAlert ask = ScenesManager.instance.alertQuestion;
            Assert.Equal("back", Phone.Type("back"));
            // Two frames are stepped before the question is active.
            EngineLoop.Step(2);
            Assert.True(ask.gameObject.activeSelf);
            Assert.Equal(T("are_you_sure_to_exit"), ask.lblTitle.text);
            Assert.Equal(T("alert_btn_yes"), ask.lblOk.text);
            Assert.Equal(T("alert_btn_cancel"), ask.lblCancel.text);
            // It fades and grows in.
            EngineLoop.StepSeconds(0.2f);
            // Partway through, the content's alpha lies between 0.01 and 0.99; after animationTime
            // it is fully shown at scale one.
            Assert.InRange(ask.content.alpha, 0.01f, 0.99f);
            EngineLoop.StepSeconds(ask.animationTime);
            Assert.Equal(1f, ask.content.alpha);
            Assert.Equal(Vector3.one, ask.content.transform.localScale);

            Type("tap BtnCancel");
            // Cancel animates out over animationTime, with 0.2 seconds to spare, and leaves the
            // store loaded with no quit requested.
            EngineLoop.StepSeconds(ask.animationTime + 0.2f);
            Assert.False(ask.gameObject.activeSelf);
            Assert.False(EngineLoop.QuitRequested);
            Assert.True(BootScene.StoreLoaded());

            Assert.Equal("back", Phone.Type("back"));
            EngineLoop.Step(2);
            // The second time, OK asks the engine to quit.
            Type("tap BtnOk");
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void BuyingABookTakesItsCoinsOrLeadsToTheCoinShopWhereAPaidPackAddsThem()
        {
            BooksM4 books = OpenStore();
            BookStoreService.User user = Account();
            Book book = Cover("1002").bookData;
            OpenPopup("1002");
            Type("tap BtnBuy");
            // With 0 coins the book cannot be bought, and the alert reuses the connetionError
            // window with the no-coins text.
            WindowAlert alert = Windows.connetionError;
            Assert.True(alert.gameObject.activeSelf);
            Assert.Equal(T("alert_buy_book_no_coins_text"), alert.lblWindowTitle.text);
            // OK on that alert opens the coin shop instead of buying.
            Type("tap BtnOk");
            BuyCoinsPopup shop = Windows.buyCoinsPopup;
            Assert.True(shop.gameObject.activeSelf);
            Assert.False(book.IsPurchased);
            Assert.Empty(user.Purchased);

            // The store delivers the pack of 100 (this test's own call), the service checks its receipt and adds the coins.
            StandInStore.PayNext(shop.purchasableItems[0].InapID);
            Type("tap " + shop.purchasableItems[0].name);
            AnswerGate(true);
            Assert.True(EngineLoop.StepUntil(() => books.coinsText.text == "100", 5));
            Assert.Equal(100, user.Coins);
            // The purchase is confirmed once, and the service keeps exactly one receipt.
            Assert.Single(StandInStore.Confirmed);
            lock (service.State) Assert.Single(service.State.Receipts);

            Type("tap BtnClose");
            OpenPopup("1002");
            Type("tap BtnBuy");
            // Now the 100 coins cover the price of 50, leaving 50, and the bought book starts
            // downloading.
            Assert.True(EngineLoop.StepUntil(() => book.IsPurchased, 5));
            Assert.Equal(50, user.Coins);
            Assert.Contains("1002", user.Purchased);
            Assert.Equal("50", books.coinsText.text);
            Assert.True(EngineLoop.StepUntil(() => BooksDownloadManager.instance.IsDownloadingBook(book), 5));
        }

        [Fact]
        public void CoinShopOpensOnlineAndAPackGoesThroughTheGateToTheStore()
        {
            BooksM4 books = OpenStore();
            StopService();
            Type("tap BtnCoins");
            // With the service down the shop does not open, and a connection error shows instead.
            Assert.True(Windows.connetionError.gameObject.activeSelf);
            Assert.False(Windows.buyCoinsPopup.gameObject.activeSelf);
            Type("tap BtnOk");
            StartService();
            Type("tap BtnCoins");
            BuyCoinsPopup shop = Windows.buyCoinsPopup;
            Assert.True(shop.gameObject.activeSelf);
            // The three packs show 100, 300 and 1000 coins.
            Assert.Equal(new[] { "100", "300", "1000" }, shop.purchasableItems.Select(i => i.coinsText.text));

            // The store answers unpaid: no receipt, no coins.
            var processing = ScenesManager.instance.processingScreen;
            Type("tap " + shop.purchasableItems[1].name);
            AnswerGate(false);
            // A wrong gate answer starts no purchase, so the processing screen stays hidden.
            Assert.False(processing.gameObject.activeSelf);
            Type("tap " + shop.purchasableItems[1].name);
            AnswerGate(true);
            Assert.True(processing.gameObject.activeSelf);
            // Processing shows until the store answers; the unpaid answer leaves 0 coins both in
            // the app and in the account.
            Assert.True(EngineLoop.StepUntil(() => !processing.gameObject.activeSelf, 5));
            Assert.Equal(0, UserPreferences.instance.Coins);
            Assert.Equal(0, Account().Coins);
            Assert.Empty(StandInStore.Confirmed);
            lock (service.State) Assert.Empty(service.State.Receipts);
        }

        [Fact]
        public void BuyAllGoesThroughTheGateToTheStoreAndChangesNothing()
        {
            BooksM4 books = OpenStore();
            Type("tap BtnBuyAll");
            AnswerGate(false);
            // The click is logged only after a right gate answer.
            Assert.DoesNotContain(Debug.GetRecentLines(), l => l.Contains("buy_all/clicked"));
            Type("tap BtnBuyAll");
            AnswerGate(true);
            Assert.Contains(Debug.GetRecentLines(), l => l.Contains("buy_all/clicked"));
            EngineLoop.StepSeconds(1);
            Assert.False(UserPreferences.instance.BuyAllUsed);
            Assert.All(Covers(), c => Assert.False(c.bookData.IsPurchased));
            Assert.Equal(0, UserPreferences.instance.Coins);
        }

        [Fact]
        public void RestorePurchasesShowsProcessingAndKeepsTheState()
        {
            BooksM4 books = OpenStore();
            var processing = ScenesManager.instance.processingScreen;
            OpenSettings(books);
            Type("tap BtnRestore");
            Assert.True(processing.gameObject.activeSelf);
            Assert.True(EngineLoop.StepUntil(() => !processing.gameObject.activeSelf, 3));
            Assert.All(Covers(), c => Assert.False(c.bookData.IsPurchased));
            Assert.Equal("0", books.coinsText.text);
            // Shown again while it fades out, the screen stays.
            processing.Show();
            processing.Hide();
            EngineLoop.Step();
            processing.Show();
            EngineLoop.StepSeconds(1);
            Assert.True(processing.gameObject.activeSelf);
            Assert.Equal(1f, processing.canvasGroup.alpha);
            processing.Hide();
            // The last Hide must both deactivate the screen and leave an EventSystem in place.
            Assert.True(EngineLoop.StepUntil(() => !processing.gameObject.activeSelf && EventSystem.current != null, 3));
        }

        static string Shown(BuyBookPopupM4 p)
        {
            // Gives the names of the active state objects in buy, download, progress, continue,
            // read, colour order; two active ones would read, for example, "BtnBuy BtnDownload".
            return string.Join(" ", new[] { p.buyButton, p.downloadButton, p.progressGo, p.continueButton, p.readButton, p.arButton }.Where(g => g.activeSelf).Select(g => g.name));
        }
    }
}
