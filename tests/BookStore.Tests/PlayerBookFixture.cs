using System;
using System.Collections;
using System.IO;
using System.Linq;
using BookPlayer;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static BookStore.Tests.BookPages;

namespace BookStore.Tests
{
    /// <summary>
    /// A test with the book player built as /tmp/team/PLAYER_API.md shows (no store) and the sample
    /// book 1001 converted into the test's data root, ready for Player.Load.
    /// </summary>
    public abstract class PlayerBookTest : EngineTest
    {
        protected Player player;
        protected PlayerStoreBinding binding;
        protected readonly string book;

        protected PlayerBookTest()
        {
            BookPlayer.Actions.ChangeLocaleAction.Locale = null;
            BookPlayer.Misc.PhysicsRaycaster2D.touchesEnabled = true;
            book = Path.Combine(root, "book");
            BookStoreService.BookConverter.Build(Path.Combine(AppContext.BaseDirectory, "data", "books", "1001"), book);
            EngineLoop.Build(() =>
            {
                // The store's objects that the player's binding reads: the saved volumes.
                new GameObject("Preferences").AddComponent<Preferences>();
                new GameObject("BooksDownloadManager").AddComponent<BooksDownloadManager>();
                new GameObject("EventSystem").AddComponent<EventSystem>();
                var go = new GameObject("Player");
                player = go.AddComponent<Player>();
                player.materialPool = go.AddComponent<MaterialPool>();
                player.fonts = new[] { new Font("Default") };
                player.hud = go.AddComponent<HUD>();
                player.hud.popupButtons = go.AddComponent<PopupButtons>();
                var canvasGo = new GameObject("PopupCanvas");
                canvasGo.transform.SetParent(go.transform);
                player.popupCanvas = canvasGo.AddComponent<PopupCanvas>();
                player.popupCanvas.canvas = canvasGo.AddComponent<Canvas>();
                var fadeGo = new GameObject("Fade");
                fadeGo.transform.SetParent(go.transform);
                player.popupCanvas.fadeCanvas = fadeGo.AddComponent<Canvas>();
                canvasGo.SetActive(false);
                fadeGo.SetActive(false);
                player.defaultSceneSwitchEffect = go.AddComponent<BookPlayer.SceneSwitchEffects.ScreenFadeEffect>();
                binding = go.AddComponent<PlayerStoreBinding>();
                binding.player = player;
                player.playerStoreBinding = binding;
            });
        }

        public override void Dispose()
        {
            BookPlayer.Actions.ChangeLocaleAction.Locale = null;
            BookPlayer.Misc.PhysicsRaycaster2D.touchesEnabled = true;
            base.Dispose();
        }

        /// <summary>
        /// Loads the book in locale (null keeps the player's "default") at page index page (-1: the
        /// main menu, where a book without a saved page opens) and steps until the player is idle.
        /// </summary>
        protected void Load(string locale = "en", int page = -1)
        {
            if (locale != null) player.locale = locale;
            bool loaded = false;
            Player.Error? error = null;
            var state = page < 0 ? null : new Hashtable { { "uuid", "1001-1" }, { "current-page-index", page } };
            player.Load("1001", book, () => loaded = true, e => error = e, state);
            Assert.True(EngineLoop.StepUntil(() => (loaded || error != null) && Idle(), 10), "the book did not load: " + string.Join("\n", Debug.GetRecentLines()));
            Assert.Null(error);
        }

        protected T Get<T>(string scene, string name) { return Node(scene, name).GetComponent<T>(); }

        protected void Click(string scene, string name) { PointerInput.Click(Node(scene, name).gameObject); }
    }

    /// <summary>The book open in Player.instance: its scenes and nodes by name, and whether the player is idle.</summary>
    public static class BookPages
    {
        public static string NameOf(Scene scene) { return scene == null ? null : scene.data.Get<string>("name"); }

        /// <summary>The name of the scene shown.</summary>
        public static string Current() { return NameOf(Player.instance.GetCurrentScene()); }

        /// <summary>The node named name in the scene named scene.</summary>
        public static Node Node(string scene, string name)
        {
            return Player.instance.project.scenes.First(s => NameOf(s) == scene).GetComponentsInChildren<Node>(true).First(n => n.name == name);
        }

        /// <summary>Not loading, switching or turning a page.</summary>
        public static bool Idle()
        {
            Player p = Player.instance;
            return !p.loading && !p.busy && (p.flipBook == null || !p.flipBook.processing);
        }

        /// <summary>Steps until the player is idle (a switch, a popup, a page turn).</summary>
        public static void StepIdle() { Assert.True(EngineLoop.StepUntil(Idle, 5), "the player stays busy"); }
    }
}
