using System.Collections;
using System.Collections.Generic;
using BookPlayer;
using BookPlayer.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static BookStore.Tests.BookPages;

namespace BookStore.Tests
{
    /// <summary>
    /// The player's node components and services, each on a page of the sample book 1001 (nodes
    /// named "c-...") loaded by Player.Load.
    /// </summary>
    public class ComponentTests : PlayerBookTest
    {
        Mesh MeshOf(string scene, string name) { return Get<MeshFilter>(scene, name).sharedMesh; }

        Material MaterialOf(string scene, string name) { return Get<MeshRenderer>(scene, name).sharedMaterial; }

        /// <summary>A pointer event at a screen point.</summary>
        static PointerEventData At(float x, float y) { return new PointerEventData(EventSystem.current) { position = new Vector2(x, y) }; }

        /// <summary>Screen pixels per page unit, as the shown scene's camera sees it.</summary>
        static float Unit { get { return Screen.height / (2 * Player.instance.GetCurrentScene().sceneCamera.renderCamera.orthographicSize); } }

        static void Drag(GameObject go, float fromY, float toY)
        {
            PointerInput.BeginDrag(go, At(512, fromY));
            PointerInput.Drag(go, At(512, toY));
            PointerInput.EndDrag(go, At(512, toY));
        }

        // ---- Components ----

        [Fact]
        public void MeshBuildsAQuadOrItsMeshDataWithColorOpacityAndPoolMaterials()
        {
            Load("en", 0);
            Mesh quad = MeshOf("page1", "c-quad");
            Assert.Equal(new Vector3(-1, -0.5f, 0), quad.vertices[0]);
            Assert.Equal(new Vector3(3, 1.5f, 0), quad.vertices[2]);
            Assert.Equal(new Color32(255, 0, 0, 127), quad.colors32[0]);
            Assert.Equal("BookPlayer/Default", MaterialOf("page1", "c-quad").shader.name);
            Assert.Null(MaterialOf("page1", "c-quad").mainTexture);

            Mesh picture = MeshOf("page1", "c-picture");
            Assert.Equal(4, picture.vertexCount);
            Assert.Equal(new Vector2(1, 1), picture.uv2[2]);
            Assert.Equal(64, MaterialOf("page1", "c-picture").mainTexture.width);

            Node node = Node("page1", "c-quad");
            node.Opacity = 0.5f;
            Assert.Equal(63, MeshOf("page1", "c-quad").colors32[0].a);
            node.Opacity = 0;
            Assert.False(Get<MeshRenderer>("page1", "c-quad").enabled);
        }

        [Fact]
        public void PanelToggleAndSettingsButtonsMoveShowSwitchAndCloseOnASwitch()
        {
            Load("en", 0);
            Node panel = Node("hud", "c-panel"), item = Node("hud", "c-panel-item"), toggled = Node("hud", "c-toggle-item");
            Vector3 closed = panel.transform.localPosition;
            // Every switch closes the HUD's panels: the toggle's children start hidden.
            Assert.False(toggled.Visible);
            Click("hud", "c-panel");
            Click("hud", "c-toggle");
            EngineLoop.StepSeconds(0.4f);
            Assert.Equal(closed + new Vector3(6, 0, 0), panel.transform.localPosition);
            Assert.Equal(-16, panel.transform.localPosition.x, 3);
            Assert.True(item.Visible);
            Assert.True(toggled.Visible);
            Click("hud", "c-toggle");
            Assert.False(toggled.Visible);

            Click("hud", "c-settings");
            Assert.False(player.audioManager.Get("music"));
            Assert.Equal(false, player.settings.values["audio-manager-tag-music"]);
            Click("hud", "c-settings");
            Assert.True(player.audioManager.Get("music"));

            Click("hud", "c-toggle");
            player.NextPage();
            EngineLoop.StepSeconds(0.4f);
            Assert.Equal(closed, panel.transform.localPosition);
            Assert.False(item.Visible);
            Assert.False(toggled.Visible);
        }

        [Fact]
        public void UrlSocialAndRateButtonsGoThroughTheStoreBinding()
        {
            Load();
            var asked = new List<string>();
            System.Action pending = null;
            binding.onOpenUrl = url => asked.Add(url);
            binding.onOpenSocialPage = (url, done) => { asked.Add("social " + url); pending = done; };
            binding.onRate = done => { asked.Add("rate"); pending = done; };

            Click("main_menu", "c-url");
            Click("main_menu", "c-social");
            Assert.False(BookPlayer.Misc.PhysicsRaycaster2D.touchesEnabled);
            pending();
            Assert.True(BookPlayer.Misc.PhysicsRaycaster2D.touchesEnabled);
            Click("main_menu", "c-rate");
            Assert.False(BookPlayer.Misc.PhysicsRaycaster2D.touchesEnabled);
            pending();
            Assert.True(BookPlayer.Misc.PhysicsRaycaster2D.touchesEnabled);
            Assert.Equal(new[] { "https://example.org/little-fox", "social https://example.org/little-fox/friends", "rate" }, asked);
            Assert.Equal("main_menu", Current());
        }

        [Fact]
        public void CoinsRealAndSubscribeButtonsBuyThroughTheBindingAndClose()
        {
            Load("en", 1);
            var types = new List<PlayerStoreBinding.PurchaseType>();
            System.Action done = null;
            binding.onPurchaseBook = (type, onDone) => { types.Add(type); done = onDone; };
            foreach (string button in new[] { "coins", "real", "c-subscribe" })
            {
                player.ShowPopup(player.project.purchasePopup);
                StepIdle();
                Click("purchase_popup", button);
                Assert.True(player.loading);
                done();
                StepIdle();
                Assert.Null(player.GetCurrentPopup());
            }
            Assert.Equal(new[] { PlayerStoreBinding.PurchaseType.Coins, PlayerStoreBinding.PurchaseType.Money, PlayerStoreBinding.PurchaseType.Subscription }, types);
        }

        [Fact]
        public void ReadMyselfAndReadToMeButtonsSetTheChannelsAndOpenAPage()
        {
            void Read(string button, bool myself)
            {
                Click("main_menu", button);
                StepIdle();
                Assert.Equal(myself, player.readMyself);
                Assert.Equal(myself, player.audioManager.Get("tips"));
                Assert.Equal(!myself, player.audioManager.Get("narration"));
                Assert.Equal(0, player.GetCurrentPageIndex());
            }
            Load();
            Read("c-read-myself", true);
            player.SwitchToMainMenu();
            StepIdle();
            Read("c-read-to-me", false);
        }

        [Fact]
        public void ScrollDragsItsTextAndSpringsBackFromOverscroll()
        {
            Load("en", 1);
            var scroll = Get<ScrollComponent>("page2", "c-scroll");
            Material material = MaterialOf("page2", "c-scroll");
            Assert.Equal(-6, material.GetFloat("_Scroll"));
            Assert.Equal(new Vector4(-5, -3, 5, 3), material.GetVector("_ScrollTextClipRect"));

            Drag(scroll.gameObject, 384, 384 + 3 * Unit);
            Assert.Equal(0.25f, scroll.progress, 3);
            Assert.Equal(-3, material.GetFloat("_Scroll"), 3);
            Assert.Equal(1.5f, Node("page2", "c-scroll-button").transform.localPosition.y, 3);

            scroll.SetProgress(1.4f);
            // Overscroll counts half: 1.4 shows as 1.2.
            Assert.Equal(8.4f, material.GetFloat("_Scroll"), 3);
            EngineLoop.StepSeconds(2);
            Assert.Equal(1, scroll.progress, 2);
        }

        [Fact]
        public void ScrollButtonDragsItsScroll()
        {
            Load("en", 1);
            var handle = Get<ScrollButtonComponent>("page2", "c-scroll-button");
            Assert.Same(Get<ScrollComponent>("page2", "c-scroll"), handle.parentScroll);
            Assert.Same(Get<ScrollComponent>("page2", "c-scroll-panel"), handle.scrollPanel);

            Drag(handle.gameObject, 384, 384 - 3 * Unit);
            Assert.Equal(0.5f, handle.parentScroll.progress, 3);
            Assert.Equal(0, MaterialOf("page2", "c-scroll").GetFloat("_Scroll"), 3);
            Assert.Equal(0, handle.transform.localPosition.y, 3);
        }

        [Fact]
        public void TimelineTracksMoveAndFadeTheirTargetOverTime()
        {
            Load("en", 1);
            var timeline = Get<TimelineComponent>("page2", "c-timeline");
            Node target = Node("page2", "c-timeline-target");
            Assert.True(timeline.HasData && !timeline.IsSWF);
            Assert.Equal(2, timeline.TotalTime);

            timeline.SetTime(0.5f);
            Assert.Equal(2.5f, target.transform.localPosition.x, 3);
            Assert.Equal(1, target.Opacity);
            timeline.SetTime(1.5f);
            Assert.Equal(7.5f, target.transform.localPosition.x, 3);
            Assert.Equal(0.5f, target.Opacity);
            Assert.Equal(-10, target.transform.localPosition.y);
        }

        [Fact]
        public void TimelineSwfFramesPlaceShowAndOrderTheSprites()
        {
            Load("en", 1);
            var swf = Get<TimelineComponent>("page2", "c-swf");
            Assert.True(swf.IsSWF);
            Assert.Equal(2, swf.FramesCount);
            Assert.Equal(10, swf.FrameRate);
            Assert.Equal(new Vector3(1, 0, 0), Node("page2", "7").transform.localPosition);
            Assert.False(Get<MeshRenderer>("page2", "7_1").enabled);

            swf.SetTime(0.15f);
            Assert.Equal(1, swf.CurrentFrame);
            Assert.Equal(new Vector3(2, 0, 0), Node("page2", "7").transform.localPosition);
            Assert.Equal(-2, MeshOf("page2", "7").vertices[0].x, 3);
            Assert.True(Get<MeshRenderer>("page2", "7_1").enabled);
            var second = Get<MeshComponent>("page2", "7_1");
            Assert.Equal(2 - 1 + second.hieraryIndexParent + 1, second.hierarchyIndexOverride);
        }

        [Fact]
        public void VideoShowsItsQuad()
        {
            Load("en", 1);
            Node video = Node("page2", "c-video");
            Assert.IsType<VideoComponent>(video.meshComponent);
            Assert.Equal(new Vector3(4, 2.25f, 0), MeshOf("page2", "c-video").vertices[2]);
            Assert.True(Get<MeshRenderer>("page2", "c-video").enabled);
        }

        [Fact]
        public void UITextLaysOutItsTextAndItsButtonsChangeTheFontSize()
        {
            Load("en", 1);
            // One glyph quad is the font size × 0.5 pixels × 0.041 units wide.
            float Glyph() { var v = MeshOf("page2", "c-text").vertices; return v[1].x - v[0].x; }
            var text = Get<UITextComponent>("page2", "c-text");
            Assert.Equal(20 * 0.0205f, Glyph(), 2);
            Mesh mesh = MeshOf("page2", "c-text");
            Assert.Equal(2, mesh.subMeshCount);
            Assert.NotEmpty(mesh.GetTriangles(0));
            Assert.Equal("BookPlayer/Font", Get<MeshRenderer>("page2", "c-text").sharedMaterials[1].shader.name);

            Click("page2", "c-bigger");
            Assert.Equal(24 * 0.0205f, Glyph(), 2);
            Click("page2", "c-bigger");
            Click("page2", "c-bigger");
            Assert.Equal(28 * 0.0205f, Glyph(), 2);
            for (int i = 0; i < 5; i++) Click("page2", "c-smaller");
            Assert.Equal(12 * 0.0205f, Glyph(), 2);
            Assert.Same(text.GetFont(), player.fonts[0]);
        }

        [Fact]
        public void UITextExpandsAndCollapsesWithItsButtons()
        {
            Load("en", 1);
            var text = Get<UITextComponent>("page2", "c-text");
            var events = new List<string>();
            text.onExpand += () => events.Add("expand");
            text.onCollapse += () => events.Add("collapse");
            Assert.True(Node("page2", "c-expand").Visible);
            Assert.False(Node("page2", "c-collapse").Visible);

            Click("page2", "c-expand");
            EngineLoop.StepSeconds(0.3f);
            Assert.True(text.IsExpanded);
            Assert.False(Node("page2", "c-expand").Visible);
            Assert.True(Node("page2", "c-collapse").Visible);
            Assert.Equal(1, Node("page2", "c-text").Opacity);
            // Expanded, the touch area is expand_size (pixels × 0.041), centred at expand_position + expand_size / 2.
            Assert.Equal(800 * 0.041f, Get<BoxCollider>("page2", "c-text").size.x, 3);
            Assert.Equal(-4.1f, Get<BoxCollider>("page2", "c-text").center.y, 3);

            Click("page2", "c-collapse");
            EngineLoop.StepSeconds(0.3f);
            Assert.False(text.IsExpanded);
            Assert.True(Node("page2", "c-expand").Visible);
            Assert.Equal(new[] { "expand", "collapse" }, events);
        }

        [Fact]
        public void AnchorShiftsToItsSideByTheAspectRatioAndZoom()
        {
            Load("en", 1);
            // 1024 x 768 is 4:3: 26 × (1 - (4/3) / (16/9)) = 6.5 units from 16:9.
            Assert.Equal(-13.5f, Node("page2", "c-anchor-left").transform.position.x, 3);
            Assert.Equal(-12, Node("page2", "c-anchor-bottom").transform.position.y, 3);

            player.screenOrientationManager.Orientation = ScreenOrientationManager.ScreenOrientation.Portrait;
            Assert.Equal(-20, Node("page2", "c-anchor-left").transform.position.x, 3);
            Assert.Equal(-12 + 6.5f * 0.5f, Node("page2", "c-anchor-bottom").transform.position.y, 3);
        }

        [Fact]
        public void TapZoneIsAnInvisibleBoxColliderUsedOnlyWhileReferenced()
        {
            Load("en", 1);
            var zone = Get<TapZoneComponent>("page2", "c-tapzone");
            var box = Get<BoxCollider>("page2", "c-tapzone");
            Assert.Null(Get<MeshRenderer>("page2", "c-tapzone"));
            Assert.Equal(new Vector3(10, 10, 0.001f), box.size);
            Assert.False(box.enabled);
            zone.ColliderReferenceCount = 1;
            Assert.True(box.enabled);
            Node("page2", "c-tapzone").Visible = false;
            Assert.False(box.enabled);
        }

        [Fact]
        public void AudioTakesItsLocaleKeyVolumeAndPitch()
        {
            binding.SoundFXVolume = 0.8f;
            Load("en", 0);
            var audio = Get<AudioComponent>("page1", "c-sound");
            Assert.Equal("silence", audio.audioSource.clip.name);
            Assert.Equal(0.4f, audio.audioSource.volume, 3);
            Assert.Equal(2, audio.audioSource.pitch);

            audio.Play(false);
            EngineLoop.StepSeconds(0.2f);
            Assert.True(audio.IsPlaying);
            Assert.Equal(0.4f, audio.GetTime(), 1);
            EngineLoop.StepSeconds(audio.audioSource.clip.length / 2);
            Assert.False(audio.IsPlaying);
        }

        // ---- Services ----

        [Fact]
        public void AudioManagerTakesVolumesFromTheBindingAndKeepsOneReadingChannel()
        {
            binding.MusicVolume = 0.3f;
            Load("en", 0);
            Assert.Equal(0.3f, player.audioManager.VolumeByTag("music"));
            Assert.Equal(1, player.audioManager.VolumeByTag("narration"));
            int changes = 0;
            player.audioManager.onAudioVolumeChange += () => changes++;
            binding.MusicVolume = 0.6f;
            binding.SoundFXVolume = 0.5f;
            Assert.Equal(2, changes);
            Assert.Equal(0.6f, player.audioManager.MusicVolume);
            Assert.Equal(0.5f, player.audioManager.SoundFXVolume);

            player.audioManager.Set("tips", true);
            Assert.False(player.audioManager.Get("narration"));
            player.audioManager.Set("narration", true);
            Assert.False(player.audioManager.Get("tips"));
            Assert.Equal(true, player.settings.values["audio-manager-tag-narration"]);
            Assert.Equal(false, player.settings.values["audio-manager-tag-tips"]);
        }

        [Fact]
        public void RenderOrderManagerPacksPagesUnderTheHudByRenderOrderAndPlace()
        {
            Load("en", 0);
            EngineLoop.Step();
            int Order(string scene, string name) { return Get<MeshRenderer>(scene, name).sortingOrder; }
            Assert.True(Order("page1", "background") < Order("page1", "c-picture"));
            Assert.True(Order("page1", "c-picture") < Order("page1", "c-leaf"));
            Assert.True(Order("page1", "c-leaf") < Order("page1", "c-quad"));
            Assert.True(Order("page1", "c-quad") < Order("hud", "prev"));
            Assert.True(Order("hud", "prev") < Order("hud", "next"));
            Assert.True(Order("page1", "c-quad") < Order("hud", "c-settings"));
        }

        [Fact]
        public void MaterialPoolSharesAMaterialPerShaderAndKey()
        {
            Load("en", 1);
            Material next = MaterialOf("hud", "next");
            Assert.Same(next, MaterialOf("hud", "prev"));
            Assert.Same(next, MaterialOf("page2", "fox"));
            Assert.Equal(32, next.mainTexture.width);
            player.ShowPopup(player.project.purchasePopup);
            StepIdle();
            Material popup = MaterialOf("purchase_popup", "coins");
            Assert.Equal("BookPlayer/DefaultPopup", popup.shader.name);
            Assert.NotSame(next, popup);
            Assert.Same(next.mainTexture, popup.mainTexture);

            player.Unload();
            Assert.True(EngineLoop.StepUntil(() => player.project == null, 10));
            Assert.Empty(player.materialPool.materials);
        }

        [Fact]
        public void ScreenOrientationManagerLocksTheAxisThenGivesRotationBack()
        {
            var heard = new List<ScreenOrientationManager.ScreenOrientation>();
            player.screenOrientationManager.onOrientationChange += heard.Add;
            player.screenOrientationManager.Orientation = ScreenOrientationManager.ScreenOrientation.Portrait;
            Assert.Equal(UnityEngine.ScreenOrientation.Portrait, Screen.orientation);
            Assert.True(Screen.height > Screen.width);
            Assert.False(Screen.autorotateToLandscapeLeft);
            EngineLoop.Step();
            Assert.Equal(UnityEngine.ScreenOrientation.AutoRotation, Screen.orientation);

            Input.SetDeviceOrientation(DeviceOrientation.LandscapeLeft);
            player.screenOrientationManager.Orientation = ScreenOrientationManager.ScreenOrientation.Landscape;
            Assert.Equal(UnityEngine.ScreenOrientation.LandscapeLeft, Screen.orientation);
            Assert.True(Screen.autorotateToLandscapeRight && !Screen.autorotateToPortrait);
            Assert.Equal(new[] { ScreenOrientationManager.ScreenOrientation.Portrait, ScreenOrientationManager.ScreenOrientation.Landscape }, heard);
        }

        [Fact]
        public void AssetsManagerLoadsEveryAssetTypeOfAPage()
        {
            Load(null, 0);
            Scene page = player.GetCurrentScene();
            // png, and webp through ImageLoader (size from the header, format from the key's marker)
            Material picture = MaterialOf("page1", "c-picture");
            Assert.Equal(64, picture.mainTexture.width);
            var webp = (Texture2D)picture.GetTexture("_SecondTex");
            Assert.Equal(16, webp.width);
            Assert.Equal(8, webp.height);
            Assert.Equal(TextureFormat.Alpha8, webp.format);
            // a png inside the bundle c-pack
            Assert.Equal(4, MaterialOf("page1", "c-leaf").mainTexture.width);
            // opus (the "default" locale's key)
            AudioClip tune = Get<AudioComponent>("page1", "c-sound").audioSource.clip;
            Assert.Equal("c-tune", tune.name);
            Assert.Equal(1, tune.length, 3);

            byte[] bytes = null;
            Hashtable swf = null;
            player.assetsManager.Register<byte[]>(page, "c-data", b => bytes = b);
            player.assetsManager.Register<Hashtable>(page, "c-anim", h => swf = h);
            player.assetsManager.Load(new HashSet<string> { "c-data", "c-anim" });
            Assert.True(EngineLoop.StepUntil(() => bytes != null && swf != null, 5));
            Assert.Equal(42, BOR.Decode(bytes));
            Assert.Equal(2, swf.GetInt("frames"));

            // Switching away releases the page's assets: listeners hear null.
            player.SwitchToPage(1);
            StepIdle();
            Assert.Null(MaterialOf("page1", "c-leaf").mainTexture);
            Assert.Null(Get<AudioComponent>("page1", "c-sound").audioSource.clip);
        }
    }
}
