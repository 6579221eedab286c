using System.Linq;
using BookPlayer;
using BookPlayer.Actions;
using BookPlayer.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static BookStore.Tests.BookPages;

namespace BookStore.Tests
{
    /// <summary>The sample book's actions, seen through what they do on its pages as a reader reads them.</summary>
    public abstract class ActionTest : PlayerBookTest
    {
        /// <summary>The book's action or node of that id.</summary>
        protected static T Get<T>(int id) where T : class
        {
            return (T)Player.instance.project.references[id];
        }

        /// <summary>
        /// Reads on to page index page and returns as it starts playing (its fade-in still runs),
        /// so that its actions' time counts from here.
        /// </summary>
        protected Scene StartPage(int page)
        {
            if (page == 0) OpenBook(); else ReadTo(page - 1);
            Scene scene = Player.instance.project.pages[page];
            Type(page == 0 ? "tap read" : "tap next");
            Assert.True(EngineLoop.StepUntil(() => Player.instance.GetCurrentScene() == scene, 5));
            return scene;
        }
    }

    /// <summary>Actions that wait for the reader: taps, swipes, drags, dials, text panels.</summary>
    public class InputActionTests : ActionTest
    {
        [Fact]
        public void TapBouncesTheStarWithTextAndSoundThenStartsTheSequenceOfColoursAndTheTune()
        {
            Scene page = ReadTo(0);
            Node star = Get<Node>(4101);
            AudioComponent tune = Get<AudioComponent>("page1", "c-sound");
            // The tune's audio takes the book's "default" key (no "ru" one), its volume and pitch.
            Assert.Equal("c-tune", tune.audioSource.clip.name);
            Assert.Equal(0.5f, tune.audioSource.volume, 3);
            Assert.Equal(2, tune.audioSource.pitch);
            Assert.False(tune.IsPlaying);

            Type("tap a-star");
            EngineLoop.Step(3);
            Assert.True(star.transform.localScale.x < 0.9f);
            Assert.Equal("Hi!", page.GetComponentInChildren<TextMesh>().text);
            Assert.Contains(page.GetComponentsInChildren<AudioSource>(), a => a.name == "audio" && a.isPlaying && a.clip.name == "silence");
            Assert.False(tune.IsPlaying);
            // The bounce over, Complete starts the looping sequence's first colour and the tune.
            EngineLoop.StepSeconds(0.4f);
            Assert.Equal(Vector3.one, star.transform.localScale);
            Assert.Equal(new Color32(255, 0, 0, 255), SetColorAction.selectedColor);
            Assert.True(tune.IsPlaying);
            // At pitch 2 the one-second tune runs twice as fast and ends in half a second.
            float played = tune.GetTime();
            EngineLoop.StepSeconds(0.1f);
            Assert.Equal(played + 0.2f, tune.GetTime(), 2);
            Assert.True(EngineLoop.StepUntil(() => !tune.IsPlaying, 0.5f));

            var colours = new[] { new Color32(0, 0, 255, 255), new Color32(255, 0, 0, 255) };
            foreach (Color32 colour in colours)
            {
                Type("tap a-star");
                EngineLoop.StepSeconds(0.5f);
                Assert.Equal(colour, SetColorAction.selectedColor);
            }
        }

        [Fact]
        public void SwipeLeftDrawsEachTunnelOncePerRoundAndOneReachesTheVideoThroughTheSender()
        {
            ReadTo(0);
            var swipe = Get<SwipeAction>(4152);
            var video = Get<VideoAction>(4164);
            // A quick drag across more than a quarter of the screen is a swipe, seen once the finger
            // has lifted; one with no relation of its direction leaves the swipe waiting.
            Type("drag 300,400 900,400");
            EngineLoop.Step();
            Assert.True(swipe.IsActive);
            // Started last on the page, it stops both of the page's other swipes.
            Assert.False(Get<SwipeAction>(4168).IsActive || Get<SwipeAction>(4169).IsActive);
            Assert.False(video.isActive);

            // Each left swipe draws one of the three tunnels; the page is entered again for the next.
            for (int round = 0; round < 2; round++)
            {
                int videos = 0;
                for (int i = 0; i < 3; i++)
                {
                    Type("drag 900,400 300,400");
                    Assert.True(EngineLoop.StepUntil(() => !swipe.IsActive, 1));
                    if (video.isActive) videos++;
                    Tap("next");
                    Tap("prev");
                    Assert.True(swipe.IsActive);
                }
                Assert.Equal(1, videos);
            }
        }

        [Fact]
        public void DragEndsAtItsAreasEdgeSlidesBackAndADropRunsTheScenarioWhosePagesSurviveAReopen()
        {
            ReadTo(2);
            Node block = Get<Node>(6101);
            // Out of its area (a tap zone) the drag ends at its edge: the finger going on to above the drop zone drops nothing.
            Type("drag a-block " + At(new Vector3(10, 14, 0)));
            EngineLoop.StepSeconds(0.4f);
            Assert.Equal(new Vector3(-10, 0, 0), block.transform.position);
            // Let go off the drop zone, the block slides back.
            Type("drag a-block a-dial");
            EngineLoop.StepSeconds(0.4f);
            Assert.Equal(new Vector3(-10, 0, 0), block.transform.position);
            Assert.Equal(new[] { "page1", "page2", "page3" }, Player.project.pages.Select(NameOf));

            // Dropped, the scenario leaves only its pages.
            Type("drag a-block a-drop");
            Assert.Equal(new[] { "page1", "page3" }, Player.project.pages.Select(NameOf));
            Assert.Equal(1, Player.GetCurrentPageIndex());

            Type("tap exit");
            Assert.True(EngineLoop.StepUntil(() => Covers().Length > 0 && !ScenesManager.instance.loadingScreen.gameObject.activeSelf, 15));
            ReopenFromCover("1001");
            WaitOpen();
            Assert.Equal("page3", Current());
            Assert.Equal(new[] { "page1", "page3" }, Player.project.pages.Select(NameOf));
            Tap("prev");
            Assert.Equal("page1", Current());
        }

        [Fact]
        public void InfluenceDialTurnsWithTheDragAndSpinsOnUntilItSettles()
        {
            ReadTo(2);
            Node dial = Get<Node>(6104);
            var influence = Get<InfluenceAction>(6152);
            // The finger goes a quarter turn round the dial; the drag begins at its first move, a
            // quarter of the way (at 18°): the dial turns with it from there, then spins on.
            Vector3 c = dial.transform.position;
            Type("drag " + At(c + Vector3.right) + " " + At(c + Vector3.up));
            Assert.InRange(dial.transform.localEulerAngles.z, 90 - 18.5f, 90);
            EngineLoop.StepSeconds(3);
            float angle = dial.transform.localEulerAngles.z;
            Assert.InRange(angle, 120, 300);
            Assert.Equal(Mathf.Min(angle, 360 - angle) / 180, influence.progress, 0.01f);
            EngineLoop.StepSeconds(1);
            Assert.Equal(angle, dial.transform.localEulerAngles.z);
        }

        [Fact]
        public void TextPanelExpandsAndCollapsesWithItsButtonsAndItsStateActionStopsTheMoveThenPlaysTheTimelines()
        {
            ReadTo(1);
            Node box = Get<Node>(5104), target = Get<Node>(5910);
            var swf = Get<Node>(5911).GetComponent<TimelineComponent>();
            BoxCollider touch = Get<BoxCollider>("page2", "c-text");
            EngineLoop.StepSeconds(0.5f);
            Assert.NotEqual(new Vector3(-20, -5, 0), box.transform.localPosition);
            Assert.True(Node("page2", "c-expand").Visible);
            Assert.False(Node("page2", "c-collapse").Visible);
            Assert.Equal(new Vector3(1, 0, 0), Node("page2", "7").transform.localPosition);
            Assert.False(Get<MeshRenderer>("page2", "7_1").enabled);

            // Expanded, the touch area is expand_size (pixels × 0.041), centred at expand_position +
            // expand_size / 2, and the text stops the box's move, which puts the box back.
            Tap("c-expand");
            EngineLoop.StepSeconds(0.3f);
            Assert.False(Node("page2", "c-expand").Visible);
            Assert.True(Node("page2", "c-collapse").Visible);
            Assert.Equal(800 * 0.041f, touch.size.x, 3);
            Assert.Equal(-4.1f, touch.center.y, 3);
            Assert.Equal(new Vector3(-20, -5, 0), box.transform.localPosition);
            Assert.Equal(0, target.transform.localPosition.x);
            Assert.Equal(-1, swf.CurrentFrame);

            // Collapsed, it plays the swf nodes' two frames and the timeline that moves and fades its target.
            Tap("c-collapse");
            Assert.True(EngineLoop.StepUntil(() => target.transform.localPosition.x >= 2.5f, 1));
            Assert.True(Node("page2", "c-expand").Visible);
            Assert.True(touch.size.x < 800 * 0.041f);
            Assert.Equal(1, swf.CurrentFrame);
            Assert.Equal(new Vector3(2, 0, 0), Node("page2", "7").transform.localPosition);
            Assert.Equal(-2, Get<MeshFilter>("page2", "7").sharedMesh.vertices[0].x, 3);
            Assert.True(Get<MeshRenderer>("page2", "7_1").enabled);
            var second = Get<MeshComponent>("page2", "7_1");
            Assert.Equal(2 - 1 + second.hieraryIndexParent + 1, second.hierarchyIndexOverride);
            Assert.Equal(255, Get<MeshFilter>("page2", "c-timeline-target").sharedMesh.colors32[0].a);
            EngineLoop.StepSeconds(1);
            Assert.Equal(7.5f, target.transform.localPosition.x, 0.2f);
            Assert.Equal(-10, target.transform.localPosition.y);
            Assert.Equal(127, Get<MeshFilter>("page2", "c-timeline-target").sharedMesh.colors32[0].a);
        }
    }

    /// <summary>Actions that lead the flow and animate nodes: scene triggers, timers, transforms, timelines, volumes.</summary>
    public class FlowActionTests : ActionTest
    {
        [Fact]
        public void SceneActionsStartTheirActionsOnEnteringTheirSceneOrAnySceneWithMinusOne()
        {
            OpenBook();
            Tap("contents");
            Tap("page2");
            Assert.Equal("page2", Current());
            // The HUD's trigger of page1 leaves page1's swipe alone on page2.
            Assert.False(Get<SwipeAction>(4152).IsActive);
            Tap("prev");
            Assert.True(Get<SwipeAction>(4152).IsActive);
            Assert.True(Get<AudioComponent>("page1", "narration").IsPlaying);
        }

        [Fact]
        public void TimerThenTransformsRotateInALoopScaleThereAndBackAndMoveToAndByTheirVectors()
        {
            // The fox's move names no ease (linear); the wheel's and the box's also name a node the book lacks.
            StartPage(1);
            Node wheel = Get<Node>(5102), ball = Get<Node>(5103), box = Get<Node>(5104), fox = Get<Node>(503);
            EngineLoop.StepSeconds(0.5f);
            Assert.Equal(45f, wheel.localRotation.z, 1f);
            Assert.Equal(1.25f, ball.transform.localScale.x, 0.02f);
            // The timer holds the fox for its second.
            EngineLoop.StepSeconds(0.4f);
            Assert.Equal(new Vector3(-10, -4, 0), fox.transform.localPosition);
            EngineLoop.StepSeconds(0.1f);
            Assert.Equal(-11.25f, box.transform.localPosition.x, 0.05f);
            EngineLoop.StepSeconds(0.1f);
            Assert.Equal(9f, wheel.localRotation.z, 1f);
            Assert.NotEqual(-10, fox.transform.localPosition.x);
            EngineLoop.StepSeconds(0.4f);
            Assert.Equal(1.25f, ball.transform.localScale.x, 0.02f);
            EngineLoop.StepSeconds(0.7f);
            Assert.Equal(new Vector3(-10, 5, 0), box.transform.localPosition);
            Assert.Equal(Vector3.one, ball.transform.localScale);
            EngineLoop.StepSeconds(1);
            Assert.Equal(new Vector3(10, -4, 0), fox.transform.localPosition);
            Assert.Equal(Vector3.one, ball.transform.localScale);
        }

        [Fact]
        public void TimelinePlaysItsRangeAtItsSpeedThenAnotherLoopsBackAndForth()
        {
            StartPage(1);
            Node clock = Get<Node>(5101);
            EngineLoop.StepSeconds(0.5f);
            Assert.Equal(4f, clock.transform.localPosition.x, 0.1f);
            // Done at 6, the second one starts over from 0.
            Assert.True(EngineLoop.StepUntil(() => clock.transform.localPosition.x < 1, 1));
            EngineLoop.StepSeconds(1.25f);
            Assert.Equal(6f, clock.transform.localPosition.x, 0.3f);
            EngineLoop.StepSeconds(1f);
            Assert.Equal(2f, clock.transform.localPosition.x, 0.3f);
        }

        [Fact]
        public void VolumeFadesTheNarrationWhichEndsAndBothHoldUnderAPopup()
        {
            StartPage(0);
            AudioSource narration = Get<AudioComponent>("page1", "narration").audioSource;
            float start = narration.volume;
            Assert.True(narration.isPlaying);
            EngineLoop.StepSeconds(1);
            Assert.Equal((start + 0.2f) / 2, narration.volume, 0.05f);
            EngineLoop.StepSeconds(1.5f);
            Assert.Equal(0.2f, narration.volume, 0.001f);
            Assert.True(EngineLoop.StepUntil(() => !narration.isPlaying, 5));

            // On the page again, the hint's popup pauses it: the fade and the sound hold.
            Tap("next");
            Tap("prev");
            Assert.True(narration.isPlaying);
            Type("tap hint");
            Assert.True(EngineLoop.StepUntil(() => Player.GetCurrentPopup() != null, 5));
            float held = narration.volume;
            Assert.InRange(held, 0.21f, start - 0.01f);
            EngineLoop.StepSeconds(1);
            Assert.Equal(held, narration.volume);
            Assert.False(narration.isPlaying);
            Type("tap close");
            Assert.True(narration.isPlaying);
            EngineLoop.StepSeconds(2);
            Assert.Equal(0.2f, narration.volume, 0.001f);
        }
    }
}
