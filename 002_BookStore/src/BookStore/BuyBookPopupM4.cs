/*
 * Shows one book in a popup, loads its screenshots one after another into placeholder images, and
 * picks which action buttons to show from the book's access, download and queue state. While the
 * popup is enabled it listens to the download manager's progress, start, finish and button-refresh
 * events. Each handler acts only for the shown book or its trial version. Show must run before the
 * buttons or downloads are used, because they read the stored book. Hide clears that book and
 * destroys the loaded textures once the close finishes. Buying spends coins and then starts the
 * download, and a finished download of a non-coloring book opens it in the player.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BookStore.Structure;
using BookStore.EVMETOR;
using System.IO;

namespace BookStore
{
    public class BuyBookPopupM4 : BasePopupM4
    {
        public GameObject buttonsGo;
        public GameObject progressGo;
        public Slider progressSlider;
        public Text progressText;

        public Text buyText;
        public Text buyTextOffline;
        public Text downloadText;
        public Text titleText;
        public Text loadingText;

        public GameObject buyButton;
        public GameObject downloadButton;
        public GameObject readButton;
        public GameObject continueButton;
        public GameObject arButton;
        public GameObject cancelBtn;

        public UnityEngine.UI.CustomScrollRect screensScrollRect;
        public Transform screensTransform;
        public Transform screenDotsTransform;

        /// <summary>
        /// The book currently shown. It is null once Hide has completed, and then UpdateButtons and
        /// the download event handlers do nothing.
        /// </summary>
        Book bookData;

        /// <summary>
        /// Textures loaded for the current book, one slot per preview, kept so Hide can destroy
        /// them.
        /// </summary>
        Texture2D[] screens;
        public ShareImage shareToPrint;
        /// <summary>
        /// Used as the minimum layout width and height of each placeholder screenshot.
        /// </summary>
        public int previewWidth = 1955;
        public int previewHeight = 1096;

        void OnEnable()
        {
            // Each of these four subscriptions is removed in OnDisable, so the pairs must be kept
            // in step when a handler is added or renamed.
            BooksDownloadManager.instance.onProgress += OnBookdownloadProgress;
            BooksDownloadManager.instance.onStartDownload += BooksDownloadManager_instance_onStartDownload;
            BooksDownloadManager.instance.OnBookDownloaded += BooksDownloadManager_instance_OnBookDownloaded;
            BooksDownloadManager.instance.onUpdateButtons += UpdateButtons;
        }

        void OnDisable()
        {
            BooksDownloadManager.instance.onProgress -= OnBookdownloadProgress;
            BooksDownloadManager.instance.onStartDownload -= BooksDownloadManager_instance_onStartDownload;
            BooksDownloadManager.instance.OnBookDownloaded -= BooksDownloadManager_instance_OnBookDownloaded;
            BooksDownloadManager.instance.onUpdateButtons -= UpdateButtons;
            // Stops the screenshot fade-ins started with Target(this), so their callbacks do not
            // write to images on a disabled popup.
            Tween.Stop(this);
        }

        public void Show(Book bookData)
        {
            this.bookData = bookData;

            screensScrollRect.ScrollTo(0f);
            progressSlider.value = 0f;
            // Resets the progress label to zero, formatted as a percentage with one decimal, like
            // the values written by the progress handler.
            progressText.text = 0.ToString("P1");
            RawImage[] images = new RawImage[bookData.screensCount];

            // Earlier fade-ins are stopped before the old placeholders they write to are
            // destroyed.
            Tween.Stop(this);
            foreach (Transform child in screensTransform) Destroy(child.gameObject);
            screens = new Texture2D[bookData.screensCount];
            for (int i = 0; i < bookData.screensCount; i++)
            {
                // Each placeholder starts fully transparent and ignores pointer events; it becomes
                // visible only when its texture arrives and fades in.
                GameObject screen = new GameObject("Screen-" + i);
                screen.transform.SetParent(screensTransform);
                screen.transform.localPosition = Vector3.zero;
                screen.transform.localScale = Vector3.one;
                var img = screen.AddComponent<RawImage>();
                img.color = new Color(0.5f, 0.5f, 0.5f, 0f);
                img.raycastTarget = false;
                var layout = screen.AddComponent<LayoutElement>();
                layout.minWidth = previewWidth;
                layout.minHeight = previewHeight;
                images[i] = img;
            }
            screenDotsTransform.gameObject.SetActive(true);

            if (titleText != null) titleText.text = bookData.title;
            // The price label shows the coin price the coins manager returns for the book's in-app
            // ID.
            buyText.text = ScenesManager.instance.data.coinsManager.GetPrice(bookData.inapp).ToString();

            loadingText.gameObject.SetActive(true);

            // Runs after bookData is set, because UpdateButtons returns at once while it is null.
            UpdateButtons();

            // When offline, the loading label explains that screenshots need internet and the coin
            // price label is hidden in favour of the offline text.
            if (!EVMETOR.Misc.InternetAvailable())
            {
                loadingText.text = I2.Loc.LocalizationManager.GetTermTranslation("offline_error_need_internet_screenshots");
                buyTextOffline.text = I2.Loc.LocalizationManager.GetTermTranslation("buy_coins");
                buyText.gameObject.SetActive(false);
            }
            else
            {
                loadingText.text = I2.Loc.LocalizationManager.GetTermTranslation("loading_text");
                buyTextOffline.text = string.Empty;
                buyText.gameObject.SetActive(true);
            }

            // Screenshot loading starts only in the completion callback of the base Show, and
            // always at index 0.
            Show(() =>
            {
                LoadScreens(images, 0);
            });
        }

        /// <summary>
        /// Loads screenshot index and, on success, chains to index + 1, so for three previews the
        /// order is 0, then 1, then 2, after which the loading label is hidden. The key is captured
        /// first so a texture arriving after the popup was hidden or reopened for another book is
        /// ignored. A null texture, one narrower than 20 pixels, or an inactive popup ends the
        /// chain, which leaves later slots empty and the loading label visible.
        /// </summary>
        void LoadScreens(RawImage[] images, int index)
        {
            string bookKey = bookData.key;
            // With no screenshot list nothing is loaded and the loading label stays on.
            if (bookData.screens == null || bookData.screens.Length == 0) return;
            AssetsManager.instance.Load(bookData.screens[index], bookData.imagesVersion, (Texture2D wwwTexture) =>
            {
                if (wwwTexture != null && bookData != null && bookData.key == bookKey)
                {
                    if (wwwTexture.width < 20) return;
                    if (gameObject.activeSelf)
                    {
                        images[index].texture = screens[index] = wwwTexture;
                        if (index < images.Length - 1) LoadScreens(images, index + 1);
                        else loadingText.gameObject.SetActive(false);
                        // Fades the placeholder from alpha 0 to 1. Target(this) lets Show and
                        // OnDisable cancel it.
                        Tween.Value(0.25f, 0f).From(0f).To(1f).OnUpdate((f) => { images[index].color = new Color(1f, 1f, 1f, f); }).Target(this).Start();
                    }
                }
            }, false);
        }

        public override void Hide(Action onComplete)
        {
            // Cleanup runs in the base close callback, after which the caller's onComplete is
            // invoked last.
            base.Hide(() =>
            {
                foreach (Transform child in screensTransform) Destroy(child.gameObject);
                bookData = null;
                screenDotsTransform.gameObject.SetActive(false);
                if (screens != null)
                {
                    foreach (Texture2D tex in screens)
                    {
                        // The loaded screenshot textures are destroyed here, since the popup kept
                        // them in the screens array.
                        if (tex != null) Destroy(tex);
                    }
                    screens = null;
                }

                if (onComplete != null) onComplete();
            });
        }

        public void OpenBook()
        {
            Hide();
            // Coloring books log a begin-coloring event with the title. The player is opened only
            // for a book the assets manager reports as downloaded.
            if (bookData.isColoring)
            {
                UserPreferences.instance.SetEvent("click/begin_coloring", bookData.key, null, null, new System.Collections.Hashtable().AddValue("book_title", bookData.title));
            }
            if (AssetsManager.instance.IsBookDownloaded(bookData))
            {
                ScenesManager.instance.SwitchToPlayer(bookData, false);
            }
        }

        public void UpdateButtons()
        {
            if (bookData == null) return;

            // Access means free, purchased, or temporarily free for a signed-in user. Downloaded
            // means fully downloaded, not partially.
            var hasAccess = bookData.IsFree || bookData.IsPurchased || (UserPreferences.instance.isSignedIn && bookData.IsTempFree);
            var isDownloaded = AssetsManager.instance.IsBookDownloaded(bookData) && !AssetsManager.instance.IsPartiallyDownloaded(bookData);
            var hasUpdate = isDownloaded && AssetsManager.instance.IsBookNeedToUpdate(bookData);

            var inQueue = false;
            var downloadPaused = false;
            BooksDownloadManager.instance.BookDownloadingStatus(bookData, out inQueue, out downloadPaused);
            var isDownloading = BooksDownloadManager.instance.IsDownloadingBook(bookData);


            // True only when the book can be opened now. For example, a purchased book that is
            // fully downloaded, has no update and is not downloading, queued or paused shows Read,
            // or AR for a coloring book.
            bool isProcessPurchased = isDownloaded && !hasUpdate && hasAccess && !isDownloading && !inQueue && !downloadPaused;

            // Download shows for a missing or outdated book the user has access to, while it is
            // neither downloading nor queued. A paid book without access shows Buy instead.
            downloadButton.SetActive((!isDownloaded || hasUpdate) && (!isDownloading && hasAccess) && (!inQueue));
            // The progress bar shows while downloading or queued, but not while paused.
            progressGo.SetActive((isDownloading || inQueue || downloadPaused) && !downloadPaused);
            buyButton.SetActive(!hasAccess);

            // The cancel button is shown again on every refresh after the progress handler hid it
            // near the end of a download.
            cancelBtn.SetActive(true);

            arButton.SetActive(bookData.isColoring && isProcessPurchased);
            readButton.SetActive(!bookData.isColoring && isProcessPurchased);
            // Continue shows only for a paused download of a book the user can access.
            continueButton.SetActive(downloadPaused && hasAccess);

        }

        /// <summary>
        /// Buying needs internet and an in-app ID; a book without one does nothing. If the price is
        /// above the current coins, the popup closes and an alert offers the coins window.
        /// Otherwise the coins manager buys the book. On success the book is marked purchased, the
        /// coins and book views and the buttons refresh, and the download starts. On failure a
        /// connection error is shown.
        /// </summary>
        public void Buy()
        {
            if (!EVMETOR.Misc.InternetAvailable())
            {
                WindowsController.ShowConnectionError2(I2.Loc.LocalizationManager.GetTermTranslation("alert_btn_okay"),
                                                       I2.Loc.LocalizationManager.GetTermTranslation("offline_error_need_internet"),
                                                       null,
                                                       I2.Loc.LocalizationManager.GetTermTranslation("alert_title_message"));
                return;
            }

            // The key and title are copied because the alert callback below runs after Hide, whose
            // cleanup sets bookData to null.
            var bookKey = bookData.key;
            var bookTitle = bookData.title;
            if(!string.IsNullOrEmpty(bookData.inapp))
            {
		        int price = BookStore.instance.data.coinsManager.GetPrice(bookData.inapp);
		        if (price > BookStore.instance.data.coinsManager.CurentCoins)
                {
                    Hide();

                    var title = I2.Loc.LocalizationManager.GetTermTranslation("alert_buy_book_no_coins_btn");
                    var msg = I2.Loc.LocalizationManager.GetTermTranslation("alert_buy_book_no_coins_text");
                    WindowsController.ShowConnectionError2(title, msg, () =>
                    {
                        UserPreferences.instance.SendEvent("click/notenough_coins", new System.Collections.Hashtable().AddValues(new object[]{
                        "source", "book", "id", bookKey, "title", bookTitle}));
                        // The alert's action logs a not-enough-coins event with the book's id and
                        // title, then opens the buy-coins window.
                        BookStore.instance.booksM4View.ShowBuyCoinsWindow();
                    });
                    return;
                }

                BookStore.instance.data.coinsManager.BuyBookByCoins(bookData.inapp, (bool res) =>
                {
                    if (res)
                    {
                        bookData.IsPurchased = true;

		                BookStore.instance.booksM4View.RefreshCoins();
                        BookStore.instance.booksM4View.RefreshBooks();
                        UpdateButtons();
		                // The download starts right after a successful purchase, with the buttons
		                // already refreshed to the purchased state.
		                Download();
                        UserPreferences.instance.SetEvent("book/buy_for_coins", bookKey, null, null, new System.Collections.Hashtable().AddValue("book_title", bookTitle));
		            }
                    else WindowsController.ShowConnectionError();
                });
            }
        }
        public void TryForFree()
        {
        }

        /// <summary>
        /// A queued download is resumed instead of restarted.
        /// </summary>
        public void Download()
        {
            // If the book is not queued, Download(bookData) runs, with its internet and state
            // checks.
            var inQueue = false;
            var downloadPaused = false;
            BooksDownloadManager.instance.BookDownloadingStatus(bookData, out inQueue, out downloadPaused);
            if (!inQueue) Download(bookData);
            else BooksDownloadManager.instance.ResumeDownloading(bookData);
        }

        public void Download(Book book)
        {
            if (!EVMETOR.Misc.InternetAvailable())
            {
                WindowsController.ShowConnectionError();
                return;
            }

            // A null argument falls back to the shown book.
            if (book == null) book = bookData;
            var isDownloaded = AssetsManager.instance.IsBookDownloaded(bookData) && !AssetsManager.instance.IsPartiallyDownloaded(bookData);
            var hasUpdate = isDownloaded && AssetsManager.instance.IsBookNeedToUpdate(bookData);
            // A book that is fully downloaded and needs no update is not downloaded again.
            if (isDownloaded && !hasUpdate) return;

            var inQueue = false;
            var downloadPaused = false;
            BooksDownloadManager.instance.BookDownloadingStatus(book, out inQueue, out downloadPaused);

            // A queued download that is not paused is left alone here.
            if (inQueue && !downloadPaused) return;

            // Reached for a book that is not queued, or that is queued but paused.
            BooksDownloadManager.instance.DownloadBook(book);
        }

        public void PauseDownload()
        {
            BooksDownloadManager.instance.PauseDownload(bookData);
        }

        public void RemoveFromDownloadQueue()
        {
            BooksDownloadManager.instance.RemoveFromDownloadQueue(bookData);
        }

        void OnBookdownloadProgress(Book book, float progress)
        {
            // Matches the shown book or its trial version by key.
            if (bookData != null && (bookData.key == book.key || bookData.HasTrial && bookData.GetTrialVersion.key == book.key))
            {
                // Once progress reaches 0.9, for example 0.93, the cancel button is hidden. The
                // slider takes the raw 0 to 1 value.
                if (progress >= 0.9f && cancelBtn.activeSelf) cancelBtn.gameObject.SetActive(false);
                progressSlider.value = progress;
                progressText.text = progress.ToString("P1");
            }
        }
        void BooksDownloadManager_instance_onStartDownload(Book book)
        {
            // A download start for the shown book or its trial refreshes the buttons so the
            // progress bar appears.
            if (bookData != null && (bookData.key == book.key || bookData.HasTrial && bookData.GetTrialVersion.key == book.key)) UpdateButtons();
        }

        void BooksDownloadManager_instance_OnBookDownloaded(Book book)
        {
            if (bookData != null && (bookData.key == book.key || bookData.HasTrial && bookData.GetTrialVersion.key == book.key))
            {
                UpdateButtons();
                // A non-coloring book opens in the player as soon as it finishes downloading; a
                // coloring book stays on the popup, which now shows the AR button.
                if (!bookData.isColoring) OpenBook();
            }
        }

        public void ShareColoring()
        {
            // Only coloring books can be shared, and only after the parent gate passes.
            if (!bookData.isColoring) return;
            WindowsController.ShowParenGate((bool res) =>
            {
                if (res)
                {
                    UserPreferences.instance.SendEvent("click/save_coloring", null);
                    // The mask image is stored as mask_<key>.png under the persistent data path.
                    // An existing file is reused; otherwise it is generated from the book's files.
                    // It is shared only when it exists or was generated.
                    var path = Application.persistentDataPath + "/mask_" + bookData.key + ".png";
                    bool maskExist = false;
                    if (File.Exists(path)) maskExist = true;
                    else maskExist = PlayerMisc.GetARColoringImage(AssetsManager.instance.GetBookPath(bookData), path);
                    if(maskExist)
                        shareToPrint.ShareScreenshotWithText(path);
                }
            });
        }
    }
}
