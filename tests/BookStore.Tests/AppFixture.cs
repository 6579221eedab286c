using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Start;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace BookStore.Tests
{
    /// <summary>
    /// A test with the book store service running in-process on a free port; Boot builds the boot
    /// scene against it.
    /// </summary>
    public abstract class AppTest : EngineTest
    {
        protected readonly BookStoreService.Service service = new BookStoreService.Service();
        protected readonly string url;
        bool running;
        static readonly HttpClient http = new HttpClient();

        protected AppTest()
        {
            // Book zips come at once; a test of a download's buttons takes the phone's pace.
            service.Pace = 0;
            url = service.Start(0);
            running = true;
        }

        public override void Dispose()
        {
            try { base.Dispose(); }
            finally { StopService(); }
        }

        protected ScenesManager Boot()
        {
            return BootScene.Build(url);
        }

        /// <summary>Boots and steps until the store scene is open.</summary>
        protected ScenesManager BootToStore()
        {
            ScenesManager scenes = Boot();
            Assert.True(EngineLoop.StepUntil(BootScene.StoreLoaded, 30), "the store scene did not open");
            return scenes;
        }

        protected void StopService()
        {
            if (running) service.Stop();
            running = false;
        }

        /// <summary>Brings the stopped service back on the same address, with its accounts.</summary>
        protected void StartService()
        {
            service.Start(new Uri(url).Port);
            running = true;
        }

        /// <summary>The device's account on the service.</summary>
        protected BookStoreService.User Account()
        {
            return service.FindUser(UserPreferences.instance.UserID);
        }

        /// <summary>
        /// Types a console line that does what it says, once the screen takes touches (no window is
        /// sliding in or out), and steps until the finger has lifted (in real time while a book
        /// comes at the phone's pace).
        /// </summary>
        protected static void Type(string line, bool realTime = false)
        {
            EngineLoop.StepUntil(() => EventSystem.current != null, 3, realTime);
            string done = Phone.Type(line);
            Assert.True(done == line, done + "; the screen shows:\n" + Phone.Type("look"));
            Assert.True(EngineLoop.StepUntil(() => !Phone.Touching, 2, realTime), "the finger stays down");
        }

        protected static string T(string term) { return I2.Loc.LocalizationManager.GetTermTranslation(term); }

        /// <summary>Clicks the object called name under root (it must be shown).</summary>
        protected static void Click(Component root, string name)
        {
            Assert.NotNull(PointerInput.Click(root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject));
        }

        protected byte[] Get(string path)
        {
            return http.GetByteArrayAsync(url + path).Result;
        }

        /// <summary>One account call; returns its "result".</summary>
        protected JsonNode Rpc(string method, JsonObject parameters, string userKey = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url + "/store/api");
            var body = new JsonObject { ["jsonrpc"] = "2.0", ["method"] = method, ["params"] = parameters, ["id"] = 1 };
            request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            if (userKey != null) request.Headers.Add("Authorization", "Bearer " + userKey);
            JsonNode answer = JsonNode.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
            Assert.Null(answer["error"]);
            return answer["result"];
        }
    }
}
