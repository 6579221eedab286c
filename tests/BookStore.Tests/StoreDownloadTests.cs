using System.Collections.Generic;
using System.IO;
using System.Linq;
using BookStore.Structure;
using UnityEngine;
using Xunit;

namespace BookStore.Tests
{
    /// <summary>Downloads with Settings' native download off, as on a desktop.</summary>
    public class StoreDownloadTests : StoreTest
    {
        static bool Downloaded(string key)
        {
            return AssetsManager.instance.IsBookDownloaded(Cover(key).bookData);
        }

        [Fact]
        public void DownloadPausesResumesQueuesAndUnzips()
        {
            OpenStoreForDownloads();
            var manager = BooksDownloadManager.instance;
            int progress = 0;
            var done = new List<string>();
            manager.onProgress += (b, f) => progress++;
            manager.OnBookDownloaded += b => done.Add(b.key);
            Book farm = Cover("1003").bookData;
            BuyBookPopupM4 popup = OpenPopup("1003");
            Click(popup, "BtnDownload");
            Assert.True(EngineLoop.StepUntil(() => manager.InDownloadQueue(farm), 5));
            Click(popup, "BtnPause");
            Assert.True(EngineLoop.StepUntil(() => !manager.IsDownloadingBook(farm), 5));
            Assert.True(popup.continueButton.activeSelf);
            Assert.False(Downloaded("1003"));

            Click(popup, "BtnContinue");
            OpenPopup("1001");
            Click(popup, "BtnDownload");
            Assert.True(manager.InDownloadQueue(Cover("1001").bookData) && !manager.IsDownloadingBook(Cover("1001").bookData));
            Assert.True(popup.progressGo.activeSelf);
            OpenPopup("1006");
            Click(popup, "BtnDownload");
            Click(popup, "BtnCancel");
            Assert.False(manager.InDownloadQueue(Cover("1006").bookData));

            Assert.True(EngineLoop.StepUntil(() => done.Count == 2, 20, true));
            Assert.Equal(new[] { "1003", "1001" }, done);
            Assert.True(progress > 0);
            string path = AssetsManager.instance.GetBookPath(farm);
            Assert.EndsWith("files/1003-ru", path);
            Assert.NotEmpty(Directory.GetFiles(path, "*", SearchOption.AllDirectories));
            Assert.False(File.Exists(path + ".zip"));
            Assert.True(Downloaded("1001"));
            Assert.False(Downloaded("1006"));
        }

        [Fact]
        public void DownloadStopsWithTheAlertWhenTheCardHasNoFreeSpace()
        {
            // The memory card was chosen in Settings, then taken out: its free space reads as none.
            Prefs.Set("use_external_storage", true);
            OpenStoreForDownloads();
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
            BooksM4 books = OpenStoreForDownloads();
            BooksDownloadManager.instance.DownloadBook(Cover("1001").bookData);
            BooksDownloadManager.instance.DownloadBook(Cover("1003").bookData);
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
