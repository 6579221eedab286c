using System.Collections.Generic;
using System.Linq;
using BookPlayer;
using FlipBook;
using UnityEngine;
using UnityEngine.EventSystems;
using Start;
using Vuforia;
using BookPlayer.Addons;
using RS = BookPlayer.AugmentedReality.RecognitionState;
using Xunit;
using static BookStore.Tests.BookPages;

namespace BookStore.Tests
{
    /// <summary>Books opened from the store into the start's player scene.</summary>
    public abstract class PlayerFromStoreTest : StoreTest
    {
        protected Player Player { get { return Player.instance; } }

        /// <summary>Downloads the book from its popup; returns the popup.</summary>
        protected BuyBookPopupM4 Download(string key)
        {
            OpenStore();
            BuyBookPopupM4 popup = OpenPopup(key);
            Type("tap BtnDownload");
            Assert.True(EngineLoop.StepUntil(() => popup.readButton.activeSelf || popup.arButton.activeSelf, 20, true), "not downloaded");
            return popup;
        }

        /// <summary>Back in the store for the first time: closes the coin award, then taps the cover of the downloaded book.</summary>
        protected static void ReopenFromCover(string key)
        {
            CloseFirstReturnAward();
            Type("tap " + Cover(key).bookData.title);
        }

        /// <summary>Steps until the camera waits for a page: the AR data sets are loaded.</summary>
        protected AugmentedReality ArCamera()
        {
            Assert.True(EngineLoop.StepUntil(() => TrackerManager.Instance.GetStateManager().GetTrackableBehaviours().Any(), 10), "no AR targets");
            return Player.augmentedReality;
        }

        /// <summary>Shows the printed page target to the camera and waits (in real time, for the colouring's thread) for its scene.</summary>
        protected void ShowPage(string target, string scene)
        {
            Type("show " + target);
            Assert.True(EngineLoop.StepUntil(() => Current() == scene && Idle(), 10, true), "the page did not open");
        }
    }

    public class ThreeDBookTests : PlayerFromStoreTest
    {
        [Fact]
        public void ThreeDBookOpensInTheFlipBookTurnsPagesBothWaysTheCameraFollowsAndAReopenResumes()
        {
            Download("1006");
            Assert.True(EngineLoop.StepUntil(() => Player != null && Player.Loaded && Idle(), 15), "the book did not open");
            Book book = Player.flipBook;
            Assert.NotNull(book);
            CameraControl camera = book.cameraControl;
            FlipBook.Cover cover = camera.cover;
            Assert.Equal("main_menu", Current());
            Assert.Equal(1f, cover.progress);
            Assert.Equal(CameraView.Top, camera.cameraView);

            // Read, tapped through the flip book's camera: the cover opens on the 3D page, seen from the front.
            Type("tap read");
            Assert.True(EngineLoop.StepUntil(() => book.processing, 5));
            StepIdle();
            Assert.Equal("rocket", Current());
            Assert.Equal(0f, cover.progress);
            Assert.Equal(CameraView.Front, camera.cameraView);
            Assert.Same(Player.GetCurrentScene().RightPage, cover.pagesMaterialsInstance[2]);

            // Hand movement turns the view in the front view.
            EngineLoop.StepSeconds(1.5f);
            Vector3 rest = camera.rotator.localEulerAngles;
            Type("drag 500,300 800,300");
            Assert.True(camera.rotator.localEulerAngles.y - rest.y > 5f);

            void Turn(string button, FlipBook.Cover.FlipSide side, string scene, float bookProgress, CameraView view)
            {
                Type("tap " + button);
                Assert.True(EngineLoop.StepUntil(() => book.processing && cover.pagesProgress > 0.3f, 5));
                Assert.Equal(side, cover.flipSide);
                StepIdle();
                Assert.Equal(scene, Current());
                Assert.Equal(bookProgress, cover.bookProgress);
                Assert.Equal(view, camera.cameraView);
            }
            // Next: the right page turns over to the left; back: the left page turns over to the right.
            Turn("next", FlipBook.Cover.FlipSide.right2left, "moon", 0.5f, CameraView.Top);
            Turn("prev", FlipBook.Cover.FlipSide.left2right, "rocket", 0f, CameraView.Front);

            // Main menu: the cover closes.
            Type("tap main_menu");
            StepIdle();
            Assert.Equal("main_menu", Current());
            Assert.Equal(1f, cover.progress);

            // The third page is paid: the purchase popup shows over the second.
            Type("tap read");
            StepIdle();
            Turn("next", FlipBook.Cover.FlipSide.right2left, "moon", 0.5f, CameraView.Top);
            Type("tap next");
            StepIdle();
            Assert.Equal("moon", Current());
            Assert.Equal("purchase_popup", NameOf(Player.GetCurrentPopup()));

            // Back to the store; reopened from its cover, the book resumes there and its main menu takes taps again.
            Type("back");
            Assert.True(EngineLoop.StepUntil(() => Covers().Length > 0 && !ScenesManager.instance.loadingScreen.gameObject.activeSelf, 15));
            ReopenFromCover("1006");
            Assert.True(EngineLoop.StepUntil(() => Player.project != null && Player.Loaded && Idle() && Current() == "moon", 15), "the book did not resume");
            Type("tap main_menu");
            StepIdle();
            Assert.Equal("main_menu", Current());
            Type("tap read");
            StepIdle();
            Assert.Equal("rocket", Current());
        }
    }

    public class AugmentedRealityTests : PlayerFromStoreTest
    {
        [Fact]
        public void CameraModeFindsTheDownloadedBooksPagesLosesAndFindsThemAgain()
        {
            // The store's camera button: the camera mode looks for the pages of every open colouring
            // book, after the camera check and the camera permission pass.
            Download("1003");
            Type("tap BtnClose");
            Type("tap BtnArCamera");
            AugmentedReality ar = ArCamera();
            var states = new List<RS>();
            ar.onRecognitionState += states.Add;
            ARHelper helper = ScenesManager.instance.arHelper;
            Assert.True(helper.gameObject.activeSelf && helper.isColoring);
            ShowPage("cow-1", "cow");
            Assert.Equal(new[] { RS.TargetFound, RS.SceneLoaded }, states);
            Assert.Equal(RS.SceneLoaded, helper.state);
            Assert.Contains("scene cow\n", Phone.Type("look"));

            states.Clear();
            // The page goes at once (the switch to no scene takes no frame), then the loss is told.
            Type("hide cow-1");
            Assert.Equal(RS.TargetLost, helper.state);
            Assert.DoesNotContain("scene cow", Phone.Type("look"));
            ShowPage("cow-1", "cow");
            Assert.Equal(new[] { RS.SceneUnloaded, RS.TargetLost, RS.TargetFound, RS.SceneLoaded }, states);
            Type("hide cow-1");

            // A colouring page opens once its colours are read from the camera's picture.
            states.Clear();
            ShowPage("pig-1", "pig");
            Assert.Equal(new[] { RS.TargetFound, RS.RecognitionReady, RS.RecognitionStarted, RS.RecognitionComplete, RS.SceneLoaded }, states.Distinct());
            Assert.Contains("scene pig\n", Phone.Type("look"));
            Type("hide pig-1");
            Assert.DoesNotContain("scene pig", Phone.Type("look"));
            ShowPage("AR_Boot", "AR_Boot");
            Assert.Contains("scene AR_Boot", Phone.Type("look"));
            Type("hide AR_Boot");
            Assert.DoesNotContain("scene AR_Boot", Phone.Type("look"));
        }

        [Fact]
        public void WithoutTheCameraPermissionTheArBookAndCameraModeDeclineInTheStore()
        {
            Phone.Camera("denied");
            Download("1003");
            foreach (string button in new[] { "BtnAr", "BtnArCamera" })
            {
                Debug.ClearRecentLines();
                Type("tap " + button);
                EngineLoop.Step(10);
                Assert.Contains(Debug.GetRecentLines(), l => l.Contains("[ShareImage] alert: Камера недоступна"));
                Assert.True(BootScene.StoreLoaded());
                Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName(PlayerScene.Name).isLoaded);
            }
        }

        [Fact]
        public void PauseHoldsTheColouringUntilResume()
        {
            Download("1003");
            Type("tap BtnAr");
            AugmentedReality ar = ArCamera();
            var states = new List<RS>();
            ar.onRecognitionState += states.Add;
            Type("show pig-1");
            Assert.True(EngineLoop.StepUntil(() => states.Contains(RS.RecognitionReady), 5, true));
            Type("pause");
            EngineLoop.StepSeconds(2);
            Assert.DoesNotContain(RS.RecognitionStarted, states);
            Assert.Null(Player.GetCurrentScene());
            Type("resume");
            Assert.True(EngineLoop.StepUntil(() => Current() == "pig" && Idle(), 10, true), "the colouring did not go on");
        }

        [Fact]
        public void ArBookOpensItsPagesAndTheLaceTutorialNarratesTurnsTheModelAndReturnsToTheCamera()
        {
            Download("1003");
            Type("tap BtnAr");
            AugmentedReality ar = ArCamera();
            ShowPage("cow-1", "cow");
            Type("hide cow-1");
            Assert.Null(Player.GetCurrentScene());
            // A colouring page opens coloured as the camera sees it: a blank sheet, all white.
            ShowPage("pig-1", "pig");
            Assert.Equal(new byte[] { 255, 255, 255, 255 }, ((Texture2D)ar.GetColorsTexture()).GetRawTextureData().Take(4));
            // The pig's mesh draws those colours, its second uvs in its region of the page's (32 x 36 at 16, 0 of 64 x 36).
            Assert.Same(ar.GetColorsTexture(), Node("pig", "pig").GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_ARColors"));
            Assert.Equal(new Vector2(47 / 64f, 1), Node("pig", "pig").GetComponent<MeshFilter>().sharedMesh.uv2[2]);
            Type("hide pig-1");
            ShowPage("AR_Boot", "AR_Boot");
            Assert.True(EngineLoop.StepUntil(() => Player.addons.Count == 1, 5));
            var addon = (LaceTutorialAddon)Player.addons.Single();
            Assert.True(addon.bootGo.activeSelf);
            Assert.False(addon.shipGo.activeSelf);

            // The HUD's instruction button opens the window with the visible boot's texture.
            Type("tap InstructionOpen");
            Assert.True(EngineLoop.StepUntil(() => addon.window.activeSelf, 5));
            Assert.Equal("boot2", addon.bootMaterial.mainTexture.name);
            Assert.Null(Player.GetCurrentScene());
            Assert.DoesNotContain("scene AR_Boot", Phone.Type("look"));
            Assert.True(EngineLoop.StepUntil(() => addon.audioSource.clip == addon.stepsAudio && addon.audioSource.isPlaying, 1));
            Assert.True(EngineLoop.StepUntil(() => addon.audioSource.clip == addon.lookAudio, 10));
            Assert.True(EngineLoop.StepUntil(() => addon.viewer.hand.gameObject.activeSelf, 2));
            Assert.True(EngineLoop.StepUntil(() => !addon.viewer.hand.gameObject.activeSelf, 6));
            Assert.Equal(0f, addon.viewer.target.localEulerAngles.y, 1);

            // A tap on forward plays the lacing animation while the finger is down, and it stops; backward the same.
            Animator animator = addon.animator.animator;
            Type("tap BtnForward");
            Assert.True(animator.GetFloat("play_speed") > 0);
            EngineLoop.StepSeconds(0.6f);
            Assert.Equal(0f, animator.GetFloat("play_speed"));
            Type("tap BtnBackward");
            Assert.True(animator.GetFloat("play_speed") < 0);
            EngineLoop.StepSeconds(0.6f);
            Assert.Equal(0f, animator.GetFloat("play_speed"));

            // Dragging over the viewer turns the model, the other way round (a fifth of the screen, about 47°).
            Type("drag Viewer 200,0");
            EngineLoop.StepSeconds(1);
            Assert.InRange(addon.viewer.target.localEulerAngles.y, 280f, 320f);

            // Closing returns to the camera.
            var states = new List<RS>();
            ar.onRecognitionState += states.Add;
            Type("tap BtnClose");
            Assert.True(EngineLoop.StepUntil(() => !addon.fadeScreen.gameObject.activeSelf, 3));
            Assert.False(addon.window.activeSelf);
            Assert.Equal(new[] { RS.SceneUnloaded }, states);
            Assert.False(ar.IsPaused);
        }
    }
}
