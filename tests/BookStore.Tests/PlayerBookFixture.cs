using System.Globalization;
using System.Linq;
using BookPlayer;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static BookStore.Tests.BookPages;

namespace BookStore.Tests
{
    /// <summary>
    /// A test with the sample book 1001 as a reader gets it: the store booted from the start, the
    /// book downloaded from its cover's popup and opened with the read button into the start's own
    /// player scene, bound to the store. The store speaks Russian, its default, so the book does too.
    /// </summary>
    public abstract class PlayerBookTest : PlayerFromStoreTest
    {
        /// <summary>Downloads 1001 from its popup; done, it opens by itself: its main menu shows.</summary>
        protected void OpenBook()
        {
            Download("1001");
            WaitOpen();
            Assert.Equal("main_menu", Current());
        }

        /// <summary>Opens the book and reads on to page index page: read on the main menu, then the HUD's next.</summary>
        protected Scene ReadTo(int page)
        {
            OpenBook();
            Tap("read");
            for (int i = 0; i < page; i++) Tap("next");
            return Player.GetCurrentScene();
        }

        /// <summary>Waits until the player shows a scene of a loaded book.</summary>
        protected static void WaitOpen()
        {
            Assert.True(EngineLoop.StepUntil(() => Player.instance != null && Player.instance.Loaded && Idle() && Player.instance.GetCurrentScene() != null, 30), "the book did not open");
        }

        /// <summary>A reader's tap on the shown node called name, typed as the console's line; steps until the player is idle.</summary>
        protected static void Tap(string name)
        {
            Type("tap " + name);
            StepIdle();
        }

        /// <summary>The screen point "x,y" where the shown scene's camera shows a point of its world, as drag takes it.</summary>
        protected static string At(Vector3 world)
        {
            Vector3 p = Player.instance.GetCurrentScene().sceneCamera.renderCamera.WorldToScreenPoint(world);
            return p.x.ToString(CultureInfo.InvariantCulture) + "," + p.y.ToString(CultureInfo.InvariantCulture);
        }

        protected static T Get<T>(string scene, string name) { return Node(scene, name).GetComponent<T>(); }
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
