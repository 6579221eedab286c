using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BookStore.EVMETOR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace BookStore.Tests
{
    /// <summary>The misc root scripts: coloring share, notifications, mail, plugin pieces.</summary>
    public class RootScriptsTests : AppTest
    {
        string WritePng(string relative, int width, int height)
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new Texture2D(width, height).EncodeToPNG());
            return path;
        }

        [Fact]
        public void ShareColoringSharesTheColoringImageWrittenFromTheBook()
        {
            ScenesManager scenes = BootToStore();
            var book = scenes.data.CurrentLanguageData.books.First(b => b.key == "1003");
            string bookPath = AssetsManager.instance.GetBookPath(book);
            WritePng(Path.Combine(bookPath, "p1-ar-paint.png"), 6, 4);
            var index = new Hashtable { { "files", new ArrayList { "p1.png", "p1-ar-paint.png" } } };
            File.WriteAllBytes(Path.Combine(bookPath, "out.datalzf"), BookStoreService.BookConverter.Lzf(BookStoreService.Bor.Encode(index)));

            var windows = Add<WindowsController>("Windows");
            var gate = windows.parentGate = Add<ParentGate>("ParentGate", windows.transform, false);
            gate.fadeScreen = Add<CanvasGroup>("Fade", gate.transform);
            gate.content = Add<CanvasGroup>("Content", gate.transform);
            gate.questionText = Add<Text>("Question", gate.content.transform);
            gate.answerField = Add<InputField>("Answer", gate.content.transform);
            var popup = Add<BuyBookPopupM4>("BuyBookPopup");
            popup.shareToPrint = popup.gameObject.AddComponent<ShareImage>();
            typeof(BuyBookPopupM4).GetField("bookData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(popup, book);

            popup.ShareColoring();
            int[] ab = gate.questionText.text.Split(" x =?".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
            gate.answerField.text = (ab[0] * ab[1]).ToString();
            gate.BtnOkClick();
            string mask = Application.persistentDataPath + "/mask_1003.png";
            Assert.Equal(new[] { mask }, ShareImage.Shared);
            var written = new Texture2D(1, 1);
            Assert.True(written.LoadImage(File.ReadAllBytes(mask)));
            Assert.Equal(6, written.width);
            Assert.Equal(4, written.height);
        }

        [Fact]
        public void LocalNotificationsManagerInitialisesAndClears()
        {
            var manager = UTNotifications.Manager.Instance;
            manager.ScheduleNotification(DateTime.Now.AddHours(1), "t", "x", 1, null, null, 1);
            manager.SetBadge(1);
            Add<LocalNotificationsManager>("LocalNotificationsManager");
            EngineLoop.Step();
            Assert.True(manager.NotificationsEnabled());
            Assert.Empty(manager.Scheduled);
            Assert.Equal(0, manager.Badge);
        }

        [Fact]
        public void ContactUsOpensAMailtoAddressWithTheUsersDetails()
        {
            Boot();
            UserPreferences.instance.UserID = "u 42";
            Mail.OpenContactUs();
            string body = "ID пользователя: u 42\nПриложение: Магазин книг\nВерсия: " + Application.version + " (" + SystemInfo.operatingSystem + ")\n";
            Assert.Equal("mailto:info@support-contact.example?subject=" + Uri.EscapeDataString("Магазин книг") + "&body=" + Uri.EscapeDataString(body), Application.OpenedURLs.Last());
        }

        [Fact]
        public void UTNotificationsJsonParsesAValue()
        {
            Assert.Equal("5", UTNotifications.JSON.Parse("{\"a\":{\"b\":5}}")["a"]["b"].Value);
        }

        [Fact]
        public void AppMetricaCoordinatesAndPreloadInfoHoldTheirValues()
        {
            AndroidJavaObject location = new Coordinates { Latitude = 55.75, Longitude = 37.62 }.ToLocation();
            Assert.Equal(55.75, location.Call<double>("getLatitude"));
            Assert.Equal(37.62, location.Call<double>("getLongitude"));
            var preload = new YandexAppMetricaPreloadInfo("track-1");
            preload.AdditionalInfo["source"] = "test";
            Assert.Equal("track-1", preload.TrackingId);
            Assert.Single(preload.AdditionalInfo);
        }
    }
}
