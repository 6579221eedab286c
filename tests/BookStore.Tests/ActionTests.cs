using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BookPlayer;
using BookPlayer.Actions;
using BookPlayer.Actions.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace BookStore.Tests
{
    /// <summary>
    /// A test with the player built as the player scene would build it and the sample book 1001
    /// (converted from the service's data) open at one of its pages.
    /// </summary>
    public abstract class ActionTest : EngineTest
    {
        protected Player player;

        protected ActionTest()
        {
            ChangeLocaleAction.Locale = null;
            BookPlayer.Misc.PhysicsRaycaster2D.touchesEnabled = true;
        }

        public override void Dispose()
        {
            Assert.DoesNotContain(Debug.GetRecentLines(), l => l.Contains("[Exception]"));
            base.Dispose();
        }

        /// <summary>Loads the sample book at page index page (paid pages open) and plays it.</summary>
        protected Scene Open(int page)
        {
            string book = Path.Combine(root, "book");
            BookStoreService.BookConverter.Build(Path.Combine(AppContext.BaseDirectory, "data/books/1001"), book);
            EngineLoop.Build(() =>
            {
                new GameObject("EventSystem").AddComponent<EventSystem>();
                var go = new GameObject("Player");
                player = go.AddComponent<Player>();
                player.materialPool = go.AddComponent<MaterialPool>();
                player.fonts = new[] { new Font("Default") };
                player.hud = go.AddComponent<HUD>();
                player.hud.popupButtons = go.AddComponent<PopupButtons>();
                var canvas = new GameObject("PopupCanvas");
                var fade = new GameObject("Fade");
                canvas.transform.SetParent(go.transform);
                fade.transform.SetParent(go.transform);
                player.popupCanvas = canvas.AddComponent<PopupCanvas>();
                player.popupCanvas.canvas = canvas.AddComponent<Canvas>();
                player.popupCanvas.fadeCanvas = fade.AddComponent<Canvas>();
                canvas.SetActive(false);
                fade.SetActive(false);
                player.playerStoreBinding = go.AddComponent<PlayerStoreBinding>();
                player.playerStoreBinding.player = player;
                player.playerStoreBinding.isBookPurchased = () => true;
            });
            bool loaded = false;
            player.Load("1001", book, () => loaded = true, null, new Hashtable { { "uuid", "1001-1" }, { "current-page-index", page } });
            Assert.True(EngineLoop.StepUntil(() => loaded && !player.busy, 10));
            return player.GetCurrentScene();
        }

        protected T Get<T>(int id) where T : class
        {
            return (T)player.project.references[id];
        }

        /// <summary>The exits of action, as they fire from now on.</summary>
        protected List<string> Watch(BaseAction action, params string[] exits)
        {
            var log = new List<string>();
            foreach (string exit in exits)
            {
                int id = -1000 - player.project.references.Count;
                player.project.references[id] = new Probe { log = log, exit = exit };
                action.relations = action.relations.Append(new Relation { exitPoint = exit, actionId = id, inPoint = "In" }).ToArray();
            }
            return log;
        }

        class Probe : BaseAction
        {
            public List<string> log;
            public string exit;
            public override void In() { log.Add(exit); }
        }
    }

    /// <summary>Actions that wait for the reader: taps, swipes, drags, dials, text panels.</summary>
    public class InputActionTests : ActionTest
    {
        [Fact]
        public void TapBouncesItsTargetShowsTextPlaysAudioAndFiresStartThenComplete()
        {
            Scene page = Open(0);
            var tap = Get<TapAction>(4151);
            var star = Get<Node>(4101);
            var log = Watch(tap, "Start", "Complete");
            Assert.NotNull(PointerInput.Click(star.gameObject));
            Assert.Equal(new[] { "Start" }, log);
            EngineLoop.Step(3);
            Assert.True(star.transform.localScale.x < 0.9f);
            Assert.Equal("Hi!", page.GetComponentInChildren<TextMesh>().text);
            Assert.True(page.GetComponentsInChildren<AudioSource>().Any(a => a.name == "audio" && a.isPlaying && a.clip != null));
            EngineLoop.StepSeconds(0.4f);
            Assert.Equal(new[] { "Start", "Complete" }, log);
            Assert.Equal(Vector3.one, star.transform.localScale);
        }
    }
}
