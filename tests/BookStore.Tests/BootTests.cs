/*
 * Boots the store app against the test service and checks what reaches disk, the parsed catalogue,
 * the account and the alerts. The service can be stopped and started mid-test, to boot offline
 * from cached data.bor and data.time files and to retry a failed load through an alert's OK.
 * Expected values come from data/catalogue.json beside the test binaries, from the files the
 * service serves and from its account state, read under service.State's lock. Time moves only
 * through EngineLoop, whose StepUntil steps game time until a condition holds or a limit in
 * seconds passes, and reports which.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using BookStore.Structure;
using Start;
using UnityEngine;
using Xunit;

namespace BookStore.Tests
{
    public class BootTests : AppTest
    {
        static JsonNode Catalogue(string language)
        {
            // Reads the whole file and returns locales[language]; a language that is missing gives
            // null, so the caller's next index throws.
            string path = Path.Combine(AppContext.BaseDirectory, "data", "catalogue.json");
            return JsonNode.Parse(File.ReadAllText(path))["locales"][language];
        }

        static string DataPath
        {
            // The app's data folder is the first path DiskUtils2 lists; the tests read and seed
            // data.bor and data.time there.
            get { return DiskUtils2.GetFilesPaths()[0]; }
        }

        /// <summary>The phone's android_id, as its Settings$Secure answers it.</summary>
        static string AndroidId()
        {
            // Goes the JNI way: UnityPlayer's static currentActivity, then its content resolver,
            // then Settings$Secure.getString(resolver, "android_id").
            AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            return new AndroidJavaClass("android.provider.Settings$Secure").CallStatic<string>("getString", activity.Call<AndroidJavaObject>("getContentResolver"), "android_id");
        }

        int LinesWith(string text)
        {
            // Counts the matching recent log lines, so a message logged on two load attempts
            // counts 2.
            return Debug.GetRecentLines().Count(l => l.Contains(text));
        }

        [Fact]
        public void BootsOnline()
        {
            // The device's account on the service already took the install bonus (50 coins).
            string userKey = (string)Rpc("user/device", new JsonObject { ["device_id"] = AndroidId() })["user_key"];
            Rpc("bonuses/action", new JsonObject { ["action"] = "install", ["time"] = 0 }, userKey);

            // The boot comes only after the account exists, so the app meets a device the service
            // already knows.
            ScenesManager scenes = BootToStore();

            // Both cache files hold exactly what the service serves: data.time as UTF-8 text and
            // data.bor byte for byte.
            Assert.Equal(Encoding.UTF8.GetString(Get("/store/data.time")), File.ReadAllText(DataPath + "/data.time"));
            Assert.Equal(Get("/store/data.bor"), File.ReadAllBytes(DataPath + "/data.bor"));
            Data data = scenes.data;
            JsonNode catalogue = Catalogue("ru");
            // Sequences are compared in order, so the books and categories must keep the ru
            // locale's order, not just its members.
            Assert.Equal(catalogue["books"].AsArray().Select(b => (string)b["key"]), data.CurrentLanguageData.books.Select(b => b.key));
            Assert.Equal(catalogue["books"].AsArray().Select(b => (string)b["title"]), data.CurrentLanguageData.books.Select(b => b.title));
            Assert.Equal(catalogue["categories"].AsArray().Select(c => (string)c["title"]), data.CurrentLanguageData.categories.Select(c => c.title));
            // A document whose locales value is just the string "ru" parses to null instead of
            // throwing.
            Assert.Null(Data.Parse(BookStoreService.Bor.Encode(new Hashtable { { "locales", "ru" } })));

            Assert.Equal(userKey, UserPreferences.instance.userKey);
            BookStoreService.User user = Account();
            Assert.NotNull(user);
            Assert.Equal(AndroidId(), user.Device);
            // The 50 coins are the install bonus taken before the boot.
            Assert.Equal(50, UserPreferences.instance.Coins);
            BonusManager bonuses = scenes.data.bonusManager;
            // Rate's 30 coins may only show after the bonuses load, hence the wait; after that
            // FirstTime is no longer on offer and Rate is.
            Assert.True(EngineLoop.StepUntil(() => bonuses.GetCoins(BonusManager.BonusType.Rate) == 30, 5));
            Assert.False(bonuses.CheckAvailable(BonusManager.BonusType.FirstTime));
            Assert.True(bonuses.CheckAvailable(BonusManager.BonusType.Rate));
            Assert.Equal("android", user.Platform);
            // The banner server is the service too.
            Assert.True(EngineLoop.StepUntil(() => scenes.bannerLoader.listShelf.Count == 2, 5));
            Assert.Contains(Debug.GetRecentLines(), l => l.Contains("store scene opened"));
            // The sample data accepts this version: no update alert.
            EngineLoop.StepSeconds(2);
            Assert.False(scenes.alertInfo.gameObject.activeSelf);
        }

        [Fact]
        public void AnAppBelowTheAndroidMinimumAsksToBeUpdatedAgainAfterEachOk()
        {
            // The service accepts android apps from version 2 on; this app is version 1.
            service.AppVersions = JsonNode.Parse("[{\"platform\": \"android\", \"version\": \"2\"}, {\"platform\": \"desktop\", \"version\": \"1\"}]");
            var alert = BootToStore().alertInfo;
            Assert.True(EngineLoop.StepUntil(() => alert.gameObject.activeSelf, 5));
            Assert.Equal(T("you_need_to_update_app"), alert.lblTitle.text);
            // OK hides the alert, but it shows again within 5 s with the same title, so OK does
            // not clear the requirement.
            Type("tap BtnOk");
            Assert.True(EngineLoop.StepUntil(() => !alert.gameObject.activeSelf, 2));
            Assert.True(EngineLoop.StepUntil(() => alert.gameObject.activeSelf, 5));
            Assert.Equal(T("you_need_to_update_app"), alert.lblTitle.text);

            // The install event reports the android minimum.
            Func<JsonNode> install = () => { lock (service.State) return Account().Events.Values.FirstOrDefault(e => (string)e["event"] == "app/install"); };
            Assert.True(EngineLoop.StepUntil(() => install() != null, 40));
            Assert.Equal(2, (int)install()["params"]["minVersion"]);
        }

        [Fact]
        public void TheAccountKeepsThePhonesAndroidIdAcrossRestarts()
        {
            BootToStore();
            BookStoreService.User user = Account();
            Assert.Equal(AndroidId(), user.Device);
            // The account's device is the android_id, not Unity's deviceUniqueIdentifier.
            Assert.NotEqual(SystemInfo.deviceUniqueIdentifier, user.Device);

            // The app is closed and started again on the same phone.
            EngineLoop.Reset();
            BootToStore();
            Assert.Same(user, Account());
            lock (service.State) Assert.Single(service.State.Users);
        }

        [Fact]
        public void BootsOfflineFromCacheThenReloads()
        {
            // Seeds the cache with the service's real data.bor and a data.time reading "old", then
            // stops the service so that only the cache can feed the boot.
            byte[] bor = Get("/store/data.bor");
            Directory.CreateDirectory(DataPath);
            File.WriteAllBytes(DataPath + "/data.bor", bor);
            File.WriteAllText(DataPath + "/data.time", "old");
            StopService();

            ScenesManager scenes = Boot();
            Assert.True(EngineLoop.StepUntil(() => scenes.data != null, 10));
            Data cached = scenes.data;
            Assert.Equal(Catalogue("ru")["books"].AsArray().Count, cached.CurrentLanguageData.books.Length);
            // A reward window queued by an earlier run waits while the bonuses are not loaded.
            cached.bonusManager.SetWindowToShow(BonusManager.BonusType.FirstTime);
            Assert.True(EngineLoop.StepUntil(BootScene.StoreLoaded, 10));
            // For 5 s with the FirstTime window queued, no exception may be logged, the data must
            // stay the cached object and data.time must still read "old".
            EngineLoop.StepSeconds(5);
            Assert.DoesNotContain(Debug.GetRecentLines(), l => l.Contains("[Exception]"));
            Assert.Same(cached, scenes.data);
            Assert.Equal("old", File.ReadAllText(DataPath + "/data.time"));

            // Back online: the next poll (every 2 s) loads the catalogue from the service.
            StartService();
            Assert.True(EngineLoop.StepUntil(() => scenes.data != cached, 5));
            // The reload also rewrites data.time with the service's value.
            Assert.Equal(Encoding.UTF8.GetString(Get("/store/data.time")), File.ReadAllText(DataPath + "/data.time"));
            Assert.NotNull(scenes.data.CurrentLanguageData);
        }

        [Fact]
        public void BootWithoutCatalogueAlertsAndRetries()
        {
            StopService();
            ScenesManager scenes = Boot();
            var alert = scenes.alertInfo;
            // With no service and no cache, the no-internet alert shows and data stays null after
            // a single load attempt.
            Assert.True(EngineLoop.StepUntil(() => alert.gameObject.activeSelf, 10));
            Assert.Equal(T("error_no_internet_connection_popup_title"), alert.lblTitle.text);
            Assert.False(string.IsNullOrEmpty(alert.lblTitle.text));
            Assert.Null(scenes.data);
            Assert.Equal(1, LinesWith("Load streaming data"));

            // OK while still offline: the load runs again and fails again.
            Type("tap BtnOk");
            // Each OK starts another load, which shows as a second "Load streaming data" line.
            Assert.True(EngineLoop.StepUntil(() => LinesWith("Load streaming data") == 2, 5));
            Assert.True(EngineLoop.StepUntil(() => alert.gameObject.activeSelf, 5));
            Assert.Null(scenes.data);

            // OK with the service back: the catalogue loads.
            StartService();
            // This OK's load succeeds and writes data.bor into the data folder.
            Type("tap BtnOk");
            Assert.True(EngineLoop.StepUntil(() => scenes.data != null, 10));
            Assert.True(File.Exists(DataPath + "/data.bor"));
        }
    }
}
