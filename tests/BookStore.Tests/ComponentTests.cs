/*
 * Checks the book player's node components and services on pages of the sample book 1001, as a
 * reader reaches them. Each test opens the book or reads to a page, then taps nodes, types drag
 * commands or steps EngineLoop. It then reads back what the components left on engine objects:
 * mesh vertices, colours and submeshes, renderer materials and sorting orders, node positions,
 * Screen's orientation flags, audio clips and settings values. MeshOf and MaterialOf find a node
 * by scene and name and return its shared mesh or first shared material.
 */
using System.Linq;
using BookPlayer;
using BookPlayer.Components;
using Start;
using UnityEngine;
using Xunit;
using static BookStore.Tests.BookPages;

namespace BookStore.Tests
{
    /// <summary>
    /// The player's node components and services, each on a page of the sample book 1001 (nodes
    /// named "c-...") as a reader reaches it.
    /// </summary>
    public class ComponentTests : PlayerBookTest
    {
        /// <summary>
        /// Reads sharedMesh rather than mesh, so a node without a mesh gives null instead of being
        /// handed an empty one.
        /// </summary>
        static Mesh MeshOf(string scene, string name) { return Get<MeshFilter>(scene, name).sharedMesh; }

        /// <summary>
        /// The first of the renderer's shared materials, or null when it has none.
        /// </summary>
        static Material MaterialOf(string scene, string name) { return Get<MeshRenderer>(scene, name).sharedMaterial; }

        // ---- Components ----

        [Fact]
        public void MeshBuildsAQuadOrItsMeshDataWithColorAndOpacity()
        {
            ReadTo(0);
            Mesh quad = MeshOf("page1", "c-quad");
            Assert.Equal(new Vector3(-1, -0.5f, 0), quad.vertices[0]);
            Assert.Equal(new Vector3(3, 1.5f, 0), quad.vertices[2]);
            // Red with alpha 127: the opacity travels in the vertex colours.
            Assert.Equal(new Color32(255, 0, 0, 127), quad.colors32[0]);
            Assert.Equal("BookPlayer/Default", MaterialOf("page1", "c-quad").shader.name);
            // A plain quad has no texture, unlike the picture below, which has a 64-pixel-wide one
            // and a second UV set.
            Assert.Null(MaterialOf("page1", "c-quad").mainTexture);

            Mesh picture = MeshOf("page1", "c-picture");
            Assert.Equal(4, picture.vertexCount);
            Assert.Equal(new Vector2(1, 1), picture.uv2[2]);
            Assert.Equal(64, MaterialOf("page1", "c-picture").mainTexture.width);
        }

        [Fact]
        public void PanelToggleAndSettingsButtonsMoveShowSwitchAndCloseOnASwitch()
        {
            ReadTo(0);
            Node panel = Node("hud", "c-panel"), item = Node("hud", "c-panel-item"), toggled = Node("hud", "c-toggle-item");
            Vector3 closed = panel.transform.localPosition;
            // Every switch closes the HUD's panels: the toggle's children start hidden.
            Assert.False(toggled.Visible);
            Tap("c-panel");
            Tap("c-toggle");
            EngineLoop.StepSeconds(0.4f);
            // After 0.4 s the panel has moved 6 units right, to x -16, so it started at -22.
            Assert.Equal(closed + new Vector3(6, 0, 0), panel.transform.localPosition);
            Assert.Equal(-16, panel.transform.localPosition.x, 3);
            Assert.True(item.Visible);
            // The toggle shows its hidden children, and a second tap hides them again.
            Assert.True(toggled.Visible);
            Tap("c-toggle");
            Assert.False(toggled.Visible);

            Tap("c-settings");
            // The settings button mutes both music and sfx and saves the music tag as false; the
            // next tap turns both back on.
            Assert.False(Player.audioManager.Get("music") || Player.audioManager.Get("sfx"));
            Assert.Equal(false, Player.settings.values["audio-manager-tag-music"]);
            Tap("c-settings");
            Assert.True(Player.audioManager.Get("music") && Player.audioManager.Get("sfx"));

            Tap("c-toggle");
            // With the toggle's children showing, turning the page closes everything: the panel
            // returns to where it started and both items hide.
            Tap("next");
            EngineLoop.StepSeconds(0.4f);
            Assert.Equal(closed, panel.transform.localPosition);
            Assert.False(item.Visible);
            Assert.False(toggled.Visible);
        }

        [Fact]
        public void UrlAndSocialButtonsOpenTheirPagesOnlyPastTheParentalGate()
        {
            OpenBook();
            Tap("c-url");
            // A right answer passes the parental gate, and the button's URL opens once.
            AnswerGate(true);
            Assert.Equal(new[] { "https://example.org/little-fox" }, Application.OpenedURLs);
            EngineLoop.StepSeconds(1);

            // Touches wait while the gate shows, whatever its answer.
            Tap("c-social");
            // Touches are off while the gate shows; a wrong answer turns them back on and opens
            // nothing, so the list still holds one URL.
            Assert.False(BookPlayer.Misc.PhysicsRaycaster2D.touchesEnabled);
            AnswerGate(false);
            Assert.True(BookPlayer.Misc.PhysicsRaycaster2D.touchesEnabled);
            Assert.Single(Application.OpenedURLs);
            EngineLoop.StepSeconds(1);
            Tap("c-social");
            AnswerGate(true);
            Assert.Equal("https://example.org/little-fox/friends", Application.OpenedURLs.Last());
            // Opening these pages leaves the reader on main_menu.
            Assert.Equal("main_menu", Current());
        }

        [Fact]
        public void ReadMyselfAndReadToMeButtonsSetTheChannelsAndOpenAPage()
        {
            // Taps a reading button and checks its effects. Reading alone turns tips on and
            // narration off, and being read to does the reverse. Either way the tips setting is
            // saved and the first page opens.
            void Read(string button, bool myself)
            {
                Tap(button);
                Assert.Equal(myself, Player.readMyself);
                Assert.Equal(myself, Player.audioManager.Get("tips"));
                Assert.Equal(!myself, Player.audioManager.Get("narration"));
                Assert.Equal(myself, Player.settings.values["audio-manager-tag-tips"]);
                Assert.Equal(0, Player.GetCurrentPageIndex());
            }
            OpenBook();
            Read("c-read-myself", true);
            // Back to main_menu to reach the other button.
            Tap("main_menu");
            Read("c-read-to-me", false);
        }

        [Fact]
        public void ScrollDragsItsTextAndSpringsBackFromOverscroll()
        {
            ReadTo(1);
            var scroll = Get<ScrollComponent>("page2", "c-scroll");
            Material material = MaterialOf("page2", "c-scroll");
            // Before any drag the text sits at -6, one end of its -6 to 6 range, and it clips to x
            // -5..5 and y -3..3.
            Assert.Equal(-6, material.GetFloat("_Scroll"));
            Assert.Equal(new Vector4(-5, -3, 5, 3), material.GetVector("_ScrollTextClipRect"));

            // A quick drag up: the text follows the finger from the drag's begin (its first move, a
            // quarter of the way), 3 of its 12 units, and flies on past its end, where overscroll
            // counts half, then springs back.
            Vector3 at = scroll.transform.position;
            Type("drag c-scroll " + At(at + 4 * Vector3.up));
            // 3 units of a 12-unit range is 0.25; the upper bound leaves room for frames the fling
            // has already moved.
            Assert.InRange(scroll.progress, 0.25f, 0.35f);
            Assert.True(EngineLoop.StepUntil(() => scroll.progress > 1, 1));
            // Past the end, each unit of progress adds 6 to _Scroll, half of the range's 12: at
            // progress 1.1 it reads 6.6.
            Assert.Equal(6 + 6 * (scroll.progress - 1), material.GetFloat("_Scroll"), 3);
            EngineLoop.StepSeconds(2);
            Assert.Equal(1, scroll.progress, 2);
            // Back at progress 1, the scroll button rests at y -3.
            Assert.Equal(-3, Node("page2", "c-scroll-button").transform.localPosition.y, 2);
        }

        [Fact]
        public void ScrollButtonDragsItsScroll()
        {
            ReadTo(1);
            var handle = Get<ScrollButtonComponent>("page2", "c-scroll-button");
            Assert.Same(Get<ScrollComponent>("page2", "c-scroll"), handle.parentScroll);
            Assert.Same(Get<ScrollComponent>("page2", "c-scroll-panel"), handle.scrollPanel);

            // Dragged 3 units down from the drag's begin (a quarter of the way), half its panel.
            Type("drag c-scroll-button " + At(handle.transform.position - 4 * Vector3.up));
            // Half of its panel gives progress 0.5, and so _Scroll is -6 + 12 × 0.5 = 0.
            Assert.Equal(0.5f, handle.parentScroll.progress, 3);
            Assert.Equal(0, MaterialOf("page2", "c-scroll").GetFloat("_Scroll"), 3);
            Assert.Equal(0, handle.transform.localPosition.y, 3);
        }

        [Fact]
        public void VideoShowsItsQuad()
        {
            ReadTo(1);
            Node video = Node("page2", "c-video");
            Assert.IsType<VideoComponent>(video.meshComponent);
            // The corner at (4, 2.25) keeps the quad at 16:9, as 4 / 2.25 = 16 / 9.
            Assert.Equal(new Vector3(4, 2.25f, 0), MeshOf("page2", "c-video").vertices[2]);
            Assert.True(Get<MeshRenderer>("page2", "c-video").enabled);
        }

        [Fact]
        public void TapZoneDrawsNothingYetTakesATap()
        {
            ReadTo(1);
            // With no MeshRenderer at all, the tap zone draws nothing.
            Assert.Null(Get<MeshRenderer>("page2", "c-tapzone"));
            // Its tap's text names no font.
            Tap("c-tapzone");
            // The tap put its text, Boo!, on a TextMesh in the current scene.
            Assert.Equal("Boo!", Player.GetCurrentScene().GetComponentInChildren<TextMesh>().text);
        }

        [Fact]
        public void UITextLaysOutItsTextAndItsButtonsChangeTheFontSize()
        {
            ReadTo(1);
            // One glyph quad is the font size × 0.5 pixels × 0.041 units wide.
            float Glyph() { var v = MeshOf("page2", "c-text").vertices; return v[1].x - v[0].x; }
            var text = Get<UITextComponent>("page2", "c-text");
            // Font size 20 gives 20 × 0.0205 = 0.41 units per glyph.
            Assert.Equal(20 * 0.0205f, Glyph(), 2);
            Mesh mesh = MeshOf("page2", "c-text");
            // Two submeshes, the second drawn with the BookPlayer/Font material.
            Assert.Equal(2, mesh.subMeshCount);
            Assert.NotEmpty(mesh.GetTriangles(0));
            Assert.Equal("BookPlayer/Font", Get<MeshRenderer>("page2", "c-text").sharedMaterials[1].shader.name);

            Tap("c-bigger");
            // Each bigger tap adds 4: 20 becomes 24, and two more taps stop at 28.
            Assert.Equal(24 * 0.0205f, Glyph(), 2);
            Tap("c-bigger");
            Tap("c-bigger");
            Assert.Equal(28 * 0.0205f, Glyph(), 2);
            // Five smaller taps from 28 pass 24, 20, 16 and 12, and the size stays at 12.
            for (int i = 0; i < 5; i++) Tap("c-smaller");
            Assert.Equal(12 * 0.0205f, Glyph(), 2);
            // The text uses the player's first font.
            Assert.Same(text.GetFont(), Player.fonts[0]);
            // A text whose font the player lacks (page3's) gets its materials all the same.
            Assert.Equal(2, Get<MeshRenderer>("page3", "text").sharedMaterials.Length);
        }

        [Fact]
        public void TimelinePlaysItsSwfFramesInALoop()
        {
            ReadTo(1);
            var swf = Get<TimelineComponent>("page2", "c-swf");
            swf.Play();
            // The timeline reaches frame 1 and then frame 0 again, within half a second each, so
            // it wraps round.
            Assert.True(EngineLoop.StepUntil(() => swf.CurrentFrame == 1, 0.5f));
            Assert.True(EngineLoop.StepUntil(() => swf.CurrentFrame == 0, 0.5f));
        }

        [Fact]
        public void ThePortraitContentsPageTurnsTheScreenAndShiftsItsAnchorThenALandscapePageTurnsItBack()
        {
            OpenBook();
            // The book opens in landscape.
            Assert.True(Screen.width > Screen.height);
            // 1024 x 768 is 4:3: 26 × (1 - (4/3) / (16/9)) = 6.5 units from 16:9, across in landscape
            // for a left anchor, up in portrait for a bottom one (by its zoom, 0.5).
            Tap("contents");
            Assert.Equal("cover", Current());
            Assert.True(Screen.height > Screen.width);
            // The contents page turns the screen to portrait, with both landscape autorotations
            // off and both portrait ones on.
            Assert.False(Screen.autorotateToLandscapeLeft || Screen.autorotateToLandscapeRight);
            Assert.True(Screen.autorotateToPortrait && Screen.autorotateToPortraitUpsideDown);
            // Once turned, the phone may rotate again, on the locked axis only.
            Assert.Equal(ScreenOrientation.AutoRotation, Screen.orientation);
            // The bottom anchor ends at -12 + 6.5 × 0.5 = -8.75.
            Assert.Equal(-12 + 6.5f * 0.5f, Node("cover", "c-anchor-bottom").transform.position.y, 3);
            // Under a parent of scale 2 a bottom anchor mirrors a top one, as a right one does a left one.
            Assert.Equal(-Node("cover", "c-anchor-top").transform.position.y, Node("cover", "c-anchor-bottom-scaled").transform.position.y, 3);

            Tap("page2");
            // page2 turns the screen back to landscape, with portrait autorotation off.
            Assert.True(Screen.width > Screen.height);
            Assert.True(Screen.autorotateToLandscapeLeft && Screen.autorotateToLandscapeRight && !Screen.autorotateToPortrait);
            Assert.Equal(ScreenOrientation.AutoRotation, Screen.orientation);
            Assert.Equal(-13.5f, Node("page2", "c-anchor-left").transform.position.x, 3);
            // The right anchor mirrors the scaled left one across x = 0.
            Assert.Equal(-Node("page2", "c-anchor-left-scaled").transform.position.x, Node("page2", "c-anchor-right").transform.position.x, 3);
        }

        // ---- Services ----

        [Fact]
        public void RenderOrderManagerPacksPagesUnderTheHudByRenderOrderAndPlace()
        {
            ReadTo(0);
            EngineLoop.Step();
            int Order(string scene, string name) { return Get<MeshRenderer>(scene, name).sortingOrder; }
            // Page nodes go background, picture, leaf, quad, all below the HUD, whose prev comes
            // before next.
            Assert.True(Order("page1", "background") < Order("page1", "c-picture"));
            Assert.True(Order("page1", "c-picture") < Order("page1", "c-leaf"));
            Assert.True(Order("page1", "c-leaf") < Order("page1", "c-quad"));
            Assert.True(Order("page1", "c-quad") < Order("hud", "prev"));
            Assert.True(Order("hud", "prev") < Order("hud", "next"));
            Assert.True(Order("page1", "c-quad") < Order("hud", "c-settings"));
        }

        [Fact]
        public void MaterialPoolSharesAMaterialPerShaderAndKeyUntilTheBookCloses()
        {
            ReadTo(0);
            Material next = MaterialOf("hud", "next");
            // The HUD buttons and the page's hint share one material, whose texture is 32 pixels
            // wide.
            Assert.Same(next, MaterialOf("hud", "prev"));
            Assert.Same(next, MaterialOf("page1", "hint"));
            Assert.Equal(32, next.mainTexture.width);
            Tap("hint");
            // Waits until the player is idle with a popup open.
            Assert.True(EngineLoop.StepUntil(() => Idle() && Player.GetCurrentPopup() != null, 5));
            Material popup = MaterialOf("hint_popup", "close");
            Assert.Equal("BookPlayer/DefaultPopup", popup.shader.name);
            // The popup's DefaultPopup shader gets a material of its own that shares the texture,
            // and its close and ok buttons share that material.
            Assert.NotSame(next, popup);
            Assert.Same(next.mainTexture, popup.mainTexture);
            Assert.Same(popup, MaterialOf("hint_popup", "ok"));

            Tap("close");
            // Back leaves the book; once the project is gone and the store has loaded, the pool
            // holds no materials.
            Type("back");
            Assert.True(EngineLoop.StepUntil(() => Player.project == null && BootScene.StoreLoaded(), 15));
            Assert.Empty(Player.materialPool.materials);
        }

        [Fact]
        public void AssetsManagerLoadsEveryAssetTypeOfAPageAndReleasesThemOnLeaving()
        {
            ReadTo(0);
            // png, and webp through ImageLoader (size from the header, format from the key's marker)
            Material picture = MaterialOf("page1", "c-picture");
            Assert.Equal(64, picture.mainTexture.width);
            // The webp's 16 × 8 size comes from its header, and its Alpha8 format from the key's
            // marker.
            var webp = (Texture2D)picture.GetTexture("_SecondTex");
            Assert.Equal(16, webp.width);
            Assert.Equal(8, webp.height);
            Assert.Equal(TextureFormat.Alpha8, webp.format);
            // a png inside the bundle c-pack
            Assert.Equal(4, MaterialOf("page1", "c-leaf").mainTexture.width);
            // opus (the "default" locale's key)
            AudioClip tune = Get<AudioComponent>("page1", "c-sound").audioSource.clip;
            Assert.Equal("c-tune", tune.name);
            // The opus clip is named c-tune and lasts 1 s.
            Assert.Equal(1, tune.length, 3);
            // wav
            Assert.Equal("silence", Get<AudioComponent>("page1", "narration").audioSource.clip.name);

            // Leaving the page releases its assets: its nodes hear null.
            Tap("next");
            Assert.Null(MaterialOf("page1", "c-leaf").mainTexture);
            Assert.Null(Get<AudioComponent>("page1", "c-sound").audioSource.clip);
        }
    }
}
