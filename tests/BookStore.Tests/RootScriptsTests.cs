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
    /// <summary>The misc root scripts: loading animation, frame animators, language, reminders, mail, plugin pieces.</summary>
    public class RootScriptsTests : AppTest
    {
        readonly string resources = Resources.rootPath;

        public override void Dispose()
        {
            Resources.rootPath = resources;
            base.Dispose();
        }

        string WritePng(string relative, int width, int height)
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new Texture2D(width, height).EncodeToPNG());
            return path;
        }

        /// <summary>Steps the loop, noting each change of what read() gives.</summary>
        static List<string> Changes(Func<string> read, int frames)
        {
            var seen = new List<string>();
            for (int i = 0; i < frames; i++, EngineLoop.Step())
                if (seen.Count == 0 || seen[seen.Count - 1] != read()) seen.Add(read());
            return seen;
        }

        [Fact]
        public void SwfPlaysTheLoadingAnimationFromResources()
        {
            Resources.rootPath = Path.Combine(AppContext.BaseDirectory, "Resources");
            var events = Add<EventSystem>("EventSystem");
            SWF swf = null;
            Transform parent = null;
            EngineLoop.Build(delegate
            {
                swf = Add<SWF>("SWF");
                swf.canvasGroup = swf.gameObject.AddComponent<CanvasGroup>();
                swf.animations = new[] { 4 };
                typeof(SWF).GetField("swfParent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(swf, parent = Add<RectTransform>("Parent", swf.transform));
            });
            Transform quad = parent.GetChild(0);
            swf.Play(0);
            Assert.False(events.enabled);
            EngineLoop.StepSeconds(0.6f);
            Assert.Equal(1f, swf.canvasGroup.alpha);
            // data.bor slides mesh 1 by 10 a frame over 4 frames at 4 fps, then loops.
            Assert.Equal(new[] { "0", "10", "20", "30", "0" }, Changes(() => Mathf.RoundToInt(quad.localPosition.x).ToString(), 45).Take(5));
            swf.Stop();
            Assert.True(events.enabled);
            EngineLoop.StepSeconds(1.2f);
            Assert.False(swf.gameObject.activeSelf);
        }

        [Fact]
        public void ResourceLoaderFillsImagesOnEnableAndEmptiesThemOnDisable()
        {
            Boot();
            Resources.rootPath = Path.Combine(root, "res");
            WritePng("res/ui/a@2x.png", 4, 4);
            WritePng("res/ui/b.png", 2, 2);
            ScenesManager.instance.retinaSuffix = "@2x";
            var loader = Add<ResourceLoader>("Loader", null, false);
            RawImage a = Add<RawImage>("A", loader.transform), b = Add<RawImage>("B", loader.transform);
            loader.images = new[] { new ResourceLoader.LoadImage { rawImage = a, path = "ui/a" }, new ResourceLoader.LoadImage { rawImage = b, path = "ui/b" } };
            loader.onEnableLoad = loader.onDisableUnload = true;
            loader.gameObject.SetActive(true);
            Assert.Equal("a@2x", a.texture.name);
            Assert.Equal("b", b.texture.name);
            loader.gameObject.SetActive(false);
            Assert.Null(a.texture);
            Assert.Null(b.texture);
        }

        [Fact]
        public void ResourceImageAnimatorCyclesNumberedImages()
        {
            Boot();
            Resources.rootPath = Path.Combine(root, "res");
            for (int i = 1; i <= 3; i++) WritePng("res/anim/f" + i + ".png", i, i);
            var animator = Add<ResourceImageAnimator>("Animator", null, false);
            animator.image = animator.gameObject.AddComponent<RawImage>();
            animator.path = "anim/";
            animator.imageName = "f";
            animator.fromIndex = 1;
            animator.toIndex = 3;
            animator.pinpong = false;
            animator.animationSpeed = 0.1f;
            animator.playOnEnable = true;
            animator.gameObject.SetActive(true);
            Assert.Equal(new[] { "f1", "f2", "f3", "f1" }, Changes(() => animator.image.texture.name, 12).Take(4));
            animator.gameObject.SetActive(false);
            Assert.Null(animator.image.texture);
        }

        [Fact]
        public void DragonPingPongsItsSprites()
        {
            var dragon = Add<Dragon>("Dragon", null, false);
            dragon.image = dragon.gameObject.AddComponent<Image>();
            dragon.sprites = Enumerable.Range(0, 4).Select(i => new Sprite { name = "s" + i }).ToArray();
            dragon.animationSpeed = 0.1f;
            dragon.gameObject.SetActive(true);
            Assert.Equal("s0 s1 s2 s3 s2 s1 s0 s1", string.Join(" ", Changes(() => dragon.image.sprite.name, 32).Take(8)));
            dragon.gameObject.SetActive(false);
            Sprite shown = dragon.image.sprite;
            EngineLoop.StepSeconds(0.5f);
            Assert.Same(shown, dragon.image.sprite);
        }

        [Fact]
        public void LocalizedObjectsAndFontsFollowTheLanguage()
        {
            Boot();
            var go = new GameObject("Localized");
            var objects = go.AddComponent<LocalizeGameObject>();
            GameObject en = new GameObject("en"), ru = new GameObject("ru");
            objects.objects = new[] { new LocalizeGameObject.LangObject { go = en, code = "en" }, new LocalizeGameObject.LangObject { go = ru, code = "ru" } };
            var label = go.AddComponent<LocalizeLabelFont>();
            var text = go.AddComponent<Text>();
            Font enFont = new Font(), ruFont = new Font();
            label.langTexts = new[] { new LocalizeLabelFont.LangText { text = text, font = enFont, code = "en" }, new LocalizeLabelFont.LangText { text = text, font = ruFont, code = "ru" } };
            EngineLoop.Step();
            Assert.True(ru.activeSelf && !en.activeSelf);
            Assert.Same(ruFont, text.font);
            UserPreferences.instance.Language = "en";
            Assert.True(en.activeSelf && !ru.activeSelf);
            Assert.Same(enFont, text.font);
        }

        [Fact]
        public void LeavingTheAppSchedulesThreeRemindersAndComingBackClearsThem()
        {
            // A reminder of the last run is cleared at start.
            var manager = UTNotifications.Manager.Instance;
            manager.ScheduleNotification(DateTime.Now.AddHours(1), "t", "x", 1, null, null, 1);
            BootToStore();
            Assert.Empty(manager.Scheduled);
            EngineLoop.SendApplicationPause(true);
            Assert.Equal(new[] { 24, 48, 72 }, manager.Scheduled.OrderBy(id => id));
            EngineLoop.SendApplicationPause(false);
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
