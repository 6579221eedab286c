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

        [Fact]
        public void AFreeBookDownloadsThroughThePhoneAndOpensInThePlayer()
        {
            OpenStore();
            Book fox = Cover("1001").bookData;
            BuyBookPopupM4 popup = OpenPopup("1001");
            Click(popup, "BtnDownload");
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
            Assert.NotNull(PointerInput.Click(Cover("1001").gameObject));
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
                Click(OpenSettings(books), "NativeDownload");
                Click(books.topSettings, "BtnBack");
            }
            var manager = BooksDownloadManager.instance;
            var done = new List<string>();
            manager.OnBookDownloaded += b => done.Add(b.key);
            Book farm = Cover("1003").bookData;
            BuyBookPopupM4 popup = OpenPopup("1003");
            Click(popup, "BtnDownload");
            Assert.True(EngineLoop.StepUntil(() => manager.InDownloadQueue(farm), 5));
            OpenPopup("1001");
            Click(popup, "BtnDownload");
            Assert.True(manager.InDownloadQueue(Cover("1001").bookData) && !manager.IsDownloadingBook(Cover("1001").bookData));

            // Paused, the farm waits with a Continue button while the queued book goes on.
            OpenPopup("1003");
            Click(popup, "BtnPause");
            Assert.True(EngineLoop.StepUntil(() => !manager.IsDownloadingBook(farm), 5));
            Assert.True(popup.continueButton.activeSelf);
            Assert.False(Downloaded("1003"));
            Click(popup, "BtnContinue");
            OpenPopup("1006");
            Click(popup, "BtnDownload");
            Click(popup, "BtnCancel");
            Assert.False(manager.InDownloadQueue(Cover("1006").bookData));

            Assert.True(EngineLoop.StepUntil(() => done.Count == 2, 20, true));
            Assert.Equal(new[] { "1001", "1003" }, done);
            // One link each for the farm, the queued book and the farm's rest: the pause started the queue once.
            lock (service.State) Assert.Equal(3, service.State.Links.Count);
            string path = AssetsManager.instance.GetBookPath(farm);
            Assert.EndsWith("files/1003-ru", path);
            Assert.NotEmpty(Directory.GetFiles(path, "*", SearchOption.AllDirectories));
            Assert.False(File.Exists(path + ".zip"));
            Assert.True(Downloaded("1001"));
            Assert.False(Downloaded("1006"));
            Assert.Equal(native, Debug.GetRecentLines().Any(l => l.StartsWith("[notification]")));
        }

        [Fact]
        public void DownloadStopsWithTheAlertWhenTheCardHasNoFreeSpace()
        {
            // The memory card is chosen in Settings, then taken out: its free space reads as none.
            BooksM4 books = OpenStore();
            Click(OpenSettings(books), "ExternalStorage");
            Assert.True(EngineLoop.StepUntil(() => !ScenesManager.instance.processingScreen.gameObject.activeSelf, 10, true));
            Click(books.topSettings, "BtnBack");
            Directory.Delete(Path.Combine(root, "sdcard"), true);
            Click(OpenPopup("1001"), "BtnDownload");
            var alert = ScenesManager.instance.alertInfo;
            Assert.True(EngineLoop.StepUntil(() => alert.gameObject.activeSelf, 5));
            Assert.Equal(T("alert_no_free_space_msg"), alert.lblWindowTitle.text);
            EngineLoop.StepSeconds(1);
            Assert.False(BooksDownloadManager.instance.IsDownloadingBook(Cover("1001").bookData));
            Assert.False(Downloaded("1001"));
        }

        [Fact]
        public void DeleteModeDeletesTheChosenBooksAndTheirFiles()
        {
            BooksM4 books = OpenStore();
            Click(OpenPopup("1001"), "BtnDownload");
            Click(OpenPopup("1003"), "BtnDownload");
            Assert.True(EngineLoop.StepUntil(() => Downloaded("1001") && Downloaded("1003"), 20, true));
            string path = AssetsManager.instance.GetBookPath(Cover("1001").bookData);

            Click(OpenSettings(books), "BtnDeleteBooks");
            Assert.True(books.DeleteMode);
            Assert.All(Covers(), c => Assert.Equal(Downloaded(c.bookData.key), c.checkBox.transform.parent.gameObject.activeSelf));
            Click(Cover("1001"), "CheckBox");
            Click(books.deleteMenu, "BtnDelete");
            Assert.False(books.DeleteMode);
            Assert.False(Directory.Exists(path));
            Assert.False(Downloaded("1001"));
            Assert.True(Downloaded("1003"));
        }
    }
}
