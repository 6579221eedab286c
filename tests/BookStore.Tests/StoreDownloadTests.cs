using System.Collections.Generic;
using System.IO;
using System.Linq;
using BookStore.Structure;
using UnityEngine;
using UnityEngine.EventSystems;
using Start;
using Xunit;

namespace BookStore.Tests
{
    /// <summary>
    /// Downloads through the phone's own downloader (Settings' "native download", on by default) or,
    /// with that switched off in Settings, through the store's managed download.
    /// </summary>
    public class StoreDownloadTests : StoreTest
    {
        static bool Downloaded(string key)
        {
            Book book = Cover(key).bookData;
            return AssetsManager.instance.IsBookDownloaded(book) && !BooksDownloadManager.instance.InDownloadQueue(book);
        }

        static bool PlayerShown()
        {
            return BookPlayer.Player.instance != null && BookPlayer.Player.instance.Loaded && !ScenesManager.instance.loadingScreen.gameObject.activeSelf;
        }

        /// <summary>Settings' storage switch, tapped, with the books moved over.</summary>
        void SwitchStorage()
        {
            Type("tap ExternalStorage");
            Assert.True(EngineLoop.StepUntil(() => !ScenesManager.instance.processingScreen.gameObject.activeSelf, 10, true));
        }

        [Fact]
        public void AFreeBookDownloadsThroughThePhoneAndOpensInThePlayer()
        {
            OpenStore();
            Book fox = Cover("1001").bookData;
            BuyBookPopupM4 popup = OpenPopup("1001");
            Type("tap BtnDownload");
            Assert.True(EngineLoop.StepUntil(() => popup.progressGo.activeSelf, 5));
            Assert.True(EngineLoop.StepUntil(() => popup.progressSlider.value == 1f, 5));
            Assert.Equal(1f.ToString("P1"), popup.progressText.text);
            // Done, the book opens by itself; the phone's downloader tells it in a notification.
            Assert.True(EngineLoop.StepUntil(PlayerShown, 10));
            Assert.Contains("[notification] " + fox.title + ": " + T("download_completed"), Debug.GetRecentLines());
            string path = AssetsManager.instance.GetBookPath(fox);
            Assert.True(File.Exists(Path.Combine(path, "out.datalzf")));
            Assert.False(File.Exists(path + ".zip"));

            // Back on the shelf, the cover of the downloaded book opens it at once.
            Assert.Equal("back", Phone.Type("back"));
            Assert.True(EngineLoop.StepUntil(() => Covers().Length > 0 && !ScenesManager.instance.loadingScreen.gameObject.activeSelf, 10));
            // The first return's coin award covers the shelves until its OK.
            CloseFirstReturnAward();
            Type("tap " + Cover("1001").bookData.title);
            Assert.True(EngineLoop.StepUntil(PlayerShown, 10));
            Assert.Equal("1001", BookPlayer.Player.instance.projectId);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DownloadPausesResumesQueuesAndUnzips(bool native)
        {
            BooksM4 books = OpenStore();
            if (!native)
            {
                OpenSettings(books);
                Type("tap NativeDownload");
                Type("tap BtnBack");
            }
            var manager = BooksDownloadManager.instance;
            var done = new List<string>();
            manager.OnBookDownloaded += b => done.Add(b.key);
            // The books come at the phone's pace: the lines are typed, in real time, while the fox downloads.
            service.Pace = BookStoreService.Service.PhonePace;
            Book fox = Cover("1001").bookData, farm = Cover("1003").bookData;
            OpenPopup("1001");
            Type("tap BtnDownload", true);
            Assert.True(EngineLoop.StepUntil(() => manager.IsDownloadingBook(fox), 5, true));
            Type("tap BtnClose", true);
            OpenPopup("1003", true);
            Type("tap BtnDownload", true);
            Assert.True(manager.InDownloadQueue(farm) && !manager.IsDownloadingBook(farm));
            Type("tap BtnClose", true);

            // Paused, the fox waits with a Continue button while the queued farm goes on.
            OpenPopup("1001", true);
            Assert.Contains("\nbutton BtnPause", Phone.Type("look"));
            Type("tap BtnPause", true);
            Assert.True(EngineLoop.StepUntil(() => !manager.IsDownloadingBook(fox), 5, true));
            Assert.Contains("\nbutton BtnContinue", Phone.Type("look"));
            Assert.False(Downloaded("1001"));
            Type("tap BtnContinue", true);
            Type("tap BtnClose", true);
            OpenPopup("1006", true);
            Type("tap BtnDownload", true);
            Type("tap BtnCancel", true);
            Assert.False(manager.InDownloadQueue(Cover("1006").bookData));

            // The rest comes at once.
            service.Pace = 0;
            Assert.True(EngineLoop.StepUntil(() => done.Count == 2, 20, true));
            Assert.Equal(new[] { "1003", "1001" }, done);
            // One link each for the fox, the queued farm and the fox's rest: the pause started the queue once.
            lock (service.State) Assert.Equal(3, service.State.Links.Count);
            string path = AssetsManager.instance.GetBookPath(fox);
            Assert.EndsWith("files/1001-ru", path);
            Assert.NotEmpty(Directory.GetFiles(path, "*", SearchOption.AllDirectories));
            Assert.False(File.Exists(path + ".zip"));
            Assert.True(Downloaded("1003"));
            Assert.False(Downloaded("1006"));
            Assert.Equal(native, Debug.GetRecentLines().Any(l => l.StartsWith("[notification]")));
        }

        [Fact]
        public void DownloadStopsWithTheAlertWhenTheCardHasNoFreeSpace()
        {
            // The memory card is chosen in Settings, then taken out: its free space reads as none.
            BooksM4 books = OpenStore();
            OpenSettings(books);
            SwitchStorage();
            Type("tap BtnBack");
            Directory.Delete(Path.Combine(root, "sdcard"), true);
            OpenPopup("1001");
            Type("tap BtnDownload");
            var alert = ScenesManager.instance.alertInfo;
            Assert.True(EngineLoop.StepUntil(() => alert.gameObject.activeSelf, 5));
            Assert.Equal(T("alert_no_free_space_msg"), alert.lblWindowTitle.text);
            EngineLoop.StepSeconds(1);
            Assert.False(BooksDownloadManager.instance.IsDownloadingBook(Cover("1001").bookData));
            Assert.False(Downloaded("1001"));
        }

        [Fact]
        public void APauseOrADeleteHoldsWhileTheBooksLinkIsOnTheWay()
        {
            OpenStore();
            var manager = BooksDownloadManager.instance;
            Book fox = Cover("1001").bookData, farm = Cover("1003").bookData;
            // Each is deleted or paused in the frame its download starts, before its link arrives.
            manager.DownloadBook(farm);
            manager.RemoveFromDownloadQueue(farm);
            EngineLoop.StepSeconds(2);
            Assert.False(manager.InDownloadQueue(farm) || AssetsManager.instance.IsBookDownloaded(farm));
            manager.DownloadBook(fox);
            manager.PauseDownload(fox);
            EngineLoop.StepSeconds(2);
            Assert.False(manager.IsDownloadingBook(fox) || AssetsManager.instance.IsBookDownloaded(fox));
            OpenPopup("1001");
            Assert.Contains("\nbutton BtnContinue", Phone.Type("look"));
        }

        [Fact]
        public void StorageMovesBackWhenTheCardHasNoFilesFolder()
        {
            BooksM4 books = OpenStore();
            OpenSettings(books);
            SwitchStorage();
            // The card's files folder is cleared away; the phone's memory is chosen again.
            Directory.Delete(Path.Combine(root, "sdcard", "files", "files"), true);
            SwitchStorage();
            Assert.False(Preferences.instance.UseExternalStorage);
        }

        [Fact]
        public void DeleteModeDeletesTheChosenBooksAndTheirFiles()
        {
            BooksM4 books = OpenStore();
            DownloadBehindThePopup("1001");
            DownloadBehindThePopup("1003");
            Assert.True(EngineLoop.StepUntil(() => Downloaded("1001") && Downloaded("1003"), 20, true));
            string path = AssetsManager.instance.GetBookPath(Cover("1001").bookData);

            OpenSettings(books);
            Type("tap BtnDeleteBooks");
            Assert.True(books.DeleteMode);
            Assert.All(Covers(), c => Assert.Equal(Downloaded(c.bookData.key), c.checkBox.transform.parent.gameObject.activeSelf));
            Click(Cover("1001"), "CheckBox");
            Type("tap BtnDelete");
            Assert.False(books.DeleteMode);
            Assert.False(Directory.Exists(path));
            Assert.False(Downloaded("1001"));
            Assert.True(Downloaded("1003"));
        }
    }
}
