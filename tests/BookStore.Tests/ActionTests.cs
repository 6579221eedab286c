using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BookPlayer;
using BookPlayer.Actions;
using BookPlayer.Actions.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static BookStore.Tests.BookPages;

namespace BookStore.Tests
{
    /// <summary>The sample book open at a page (paid pages open too), with its actions' exits watched.</summary>
    public abstract class ActionTest : PlayerBookTest
    {
        protected ActionTest()
        {
            SetColorAction.selectedColor = new Color32(255, 255, 255, 255);
        }

        protected Scene Open(int page)
        {
            binding.isBookPurchased = () => true;
            Load("en", page);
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
            Node star = Get<Node>(4101);
            var log = Watch(Get<TapAction>(4151), "Start", "Complete");
            Assert.NotNull(PointerInput.Click(star.gameObject));
            Assert.Equal(new[] { "Start" }, log);
            EngineLoop.Step(3);
            Assert.True(star.transform.localScale.x < 0.9f);
            Assert.Equal("Hi!", page.GetComponentInChildren<TextMesh>().text);
            Assert.Contains(page.GetComponentsInChildren<AudioSource>(), a => a.name == "audio" && a.isPlaying && a.clip != null);
            EngineLoop.StepSeconds(0.4f);
            Assert.Equal(new[] { "Start", "Complete" }, log);
            Assert.Equal(Vector3.one, star.transform.localScale);
        }

        [Fact]
        public void SwipeFiresTheRelationOfItsDirection()
        {
            Open(0);
            var swipe = Get<SwipeAction>(4152);
            var log = Watch(swipe, "Left", "Right");
            Input.SetMouseButton(0, true);
            for (int x = 900; x >= 300; x -= 150)
            {
                Input.SetMousePosition(new Vector3(x, 400));
                EngineLoop.Step();
            }
            Input.SetMouseButton(0, false);
            EngineLoop.Step();
            Assert.Equal(new[] { "Left" }, log);
            Assert.False(swipe.IsActive);
        }

        [Fact]
        public void DragSlidesBackFromAWrongPlaceAndDropsOnTheDropZone()
        {
            Scene page = Open(2);
            Node block = Get<Node>(6101);
            var log = Watch(Get<DragAction>(6151), "DragStart", "Cancel", "Drop", "Complete");
            Drag(page, block.gameObject, new Vector3(0, 8, 0));
            Assert.Equal(new[] { "DragStart", "Cancel" }, log);
            EngineLoop.StepSeconds(0.4f);
            Assert.Equal(new Vector3(-10, 0, 0), block.transform.position);
            Drag(page, block.gameObject, Get<Node>(6103).transform.position);
            Assert.Equal(new[] { "DragStart", "Cancel", "DragStart", "Drop", "Complete" }, log);
        }

        [Fact]
        public void InfluenceDialTurnsWithTheDragSpinsOnAndFiresStop()
        {
            Scene page = Open(2);
            Node dial = Get<Node>(6104);
            var influence = Get<InfluenceAction>(6152);
            var log = Watch(influence, "Start", "Stop");
            Vector3 c = dial.transform.position;
            PointerInput.Down(dial.gameObject, At(page, dial.gameObject, c + Vector3.right));
            PointerInput.BeginDrag(dial.gameObject, At(page, dial.gameObject, c + Vector3.right));
            for (int a = 0; a <= 90; a += 30)
            {
                EngineLoop.Step();
                PointerInput.Drag(dial.gameObject, At(page, dial.gameObject, c + Quaternion.Euler(0, 0, a) * Vector3.right));
            }
            PointerInput.EndDrag(dial.gameObject, At(page, dial.gameObject, c + Vector3.up));
            PointerInput.Up(dial.gameObject, At(page, dial.gameObject, c + Vector3.up));
            Assert.Equal(90f, dial.transform.localEulerAngles.z, 1f);
            Assert.Equal(new[] { "Start" }, log);
            Assert.True(EngineLoop.StepUntil(() => log.Count == 2, 3));
            Assert.Equal("Stop", log[1]);
            float angle = dial.transform.localEulerAngles.z;
            Assert.InRange(angle, 120, 300);
            Assert.Equal(Mathf.Min(angle, 360 - angle) / 180, influence.progress, 0.01f);
        }

        [Fact]
        public void UITextStateStopsTheMoveOnExpandAndPlaysTheTimelinesOnCollapse()
        {
            Load("en", 1);
            Node box = Get<Node>(5104);
            var swf = Get<Node>(5911).GetComponent<BookPlayer.Components.TimelineComponent>();
            EngineLoop.StepSeconds(0.5f);
            Assert.NotEqual(new Vector3(-20, -5, 0), box.transform.localPosition);
            // Expanded, the text stops the box's move, which puts the box back; collapsed, it plays
            // the timeline and the swf nodes.
            PointerInput.Click(Get<Node>(5902).gameObject);
            EngineLoop.StepSeconds(0.3f);
            Assert.Equal(new Vector3(-20, -5, 0), box.transform.localPosition);
            Assert.Equal(0, Get<Node>(5910).transform.localPosition.x);
            Assert.Equal(-1, swf.CurrentFrame);

            PointerInput.Click(Get<Node>(5903).gameObject);
            EngineLoop.StepSeconds(0.3f);
            Assert.Equal(1, swf.CurrentFrame);
            Assert.True(Get<Node>(5910).transform.localPosition.x > 0);
        }

        static PointerEventData At(Scene page, GameObject go, Vector3 world)
        {
            Camera camera = page.sceneCamera.renderCamera;
            Vector3 v = camera.WorldToViewportPoint(world);
            return new PointerEventData(EventSystem.current)
            {
                pressEventCamera = camera,
                position = new Vector2(v.x * Screen.width, v.y * Screen.height),
                pointerCurrentRaycast = new RaycastResult { gameObject = go, worldPosition = world },
            };
        }

        internal static void Drag(Scene page, GameObject go, Vector3 to)
        {
            PointerInput.Down(go, At(page, go, go.transform.position));
            PointerInput.BeginDrag(go, At(page, go, go.transform.position));
            PointerInput.Drag(go, At(page, go, to));
            PointerInput.EndDrag(go, At(page, go, to));
            PointerInput.Up(go, At(page, go, to));
        }
    }

    /// <summary>Actions that lead the flow: scene triggers, timers, sequences, draws, scenarios, senders.</summary>
    public class FlowActionTests : ActionTest
    {
        [Fact]
        public void SceneActionFiresOnEnteringItsSceneOrAnySceneWithMinusOne()
        {
            Scene page2 = Open(1);
            var any = Watch(Get<SceneAction>(451), "Start");
            var page1Only = Watch(Get<SceneAction>(1150), "Start");
            Assert.False(Get<SwipeAction>(4152).IsActive);
            Get<SceneAction>(451).OnSceneChange(page2);
            Get<SceneAction>(1150).OnSceneChange(page2);
            Assert.Single(any);
            Assert.Empty(page1Only);
            player.SwitchToPage(0);
            StepIdle();
            Assert.Equal(2, any.Count);
            Assert.Single(page1Only);
            Assert.True(Get<SwipeAction>(4152).IsActive);
        }

        [Fact]
        public void TimerCompletesAfterItsTimeAndWaitsWhileItsSceneIsPaused()
        {
            Scene page = Open(1);
            var log = Watch(Get<TimerAction>(552), "Complete");
            EngineLoop.StepSeconds(0.5f);
            page.IsPaused = true;
            EngineLoop.StepSeconds(1f);
            page.IsPaused = false;
            EngineLoop.StepSeconds(0.4f);
            Assert.Empty(log);
            EngineLoop.StepSeconds(0.2f);
            Assert.Single(log);
        }

        [Fact]
        public void SequenceStartsItsSetColorStepsInOrderAndLoops()
        {
            Open(0);
            var colors = new List<Color32>();
            for (int i = 0; i < 3; i++)
            {
                Get<SequenceAction>(4154).Start();
                colors.Add(SetColorAction.selectedColor);
            }
            var red = new Color32(255, 0, 0, 255);
            Assert.Equal(new[] { red, new Color32(0, 0, 255, 255), red }, colors);
        }

        [Fact]
        public void RandomUniqueStartsEachTunnelOncePerRound()
        {
            Open(0);
            var logs = new[] { 4158, 4159, 4160 }.Select(id => Watch(Get<BaseAction>(id), "Complete")).ToArray();
            var random = Get<RandomAction>(4157);
            for (int round = 1; round <= 2; round++)
            {
                for (int i = 0; i < 3; i++) random.Start();
                Assert.All(logs, l => Assert.Equal(round, l.Count));
            }
        }

        [Fact]
        public void ScenarioEnablesOnlyItsScenesAndRebuildsThePages()
        {
            Open(2);
            Get<ScenarioAction>(6153).Start();
            Assert.Equal(new[] { 400, 600 }, player.project.pages.Select(s => s.id));
            Assert.Equal(1, player.GetCurrentPageIndex());
        }

        [Fact]
        public void SenderDispatchesToAutoStartDispatchersWhichStartTheVideo()
        {
            Open(0);
            var auto = Watch(Get<DispatcherAction>(4162), "Complete");
            var manual = Watch(Get<DispatcherAction>(4163), "Complete");
            var video = Get<VideoAction>(4164);
            var stops = Watch(video, "Stop");
            Get<SenderAction>(4161).In();
            Assert.Single(auto);
            Assert.Empty(manual);
            Assert.True(video.isActive);
            video.Stop();
            Assert.False(video.isActive);
            Assert.Single(stops);
        }
    }

    /// <summary>Actions that animate nodes: transforms and timelines.</summary>
    public class AnimationActionTests : ActionTest
    {
        [Fact]
        public void TransformRotationLoopsFromItsStart()
        {
            Open(1);
            Node wheel = Get<Node>(5102);
            var log = Watch(Get<TransformAction>(5151), "Repeat", "Complete");
            EngineLoop.StepSeconds(0.5f);
            Assert.Equal(45f, wheel.localRotation.z, 1f);
            EngineLoop.StepSeconds(0.6f);
            Assert.Equal(9f, wheel.localRotation.z, 1f);
            Assert.Equal(new[] { "Repeat" }, log);
        }

        [Fact]
        public void TransformScalePingPongsAndCompletes()
        {
            Open(1);
            Node ball = Get<Node>(5103);
            var log = Watch(Get<TransformAction>(5152), "Reverse", "Complete");
            EngineLoop.StepSeconds(0.5f);
            Assert.Equal(1.25f, ball.transform.localScale.x, 0.02f);
            EngineLoop.StepSeconds(0.6f);
            Assert.Equal(new[] { "Reverse" }, log);
            EngineLoop.StepSeconds(1f);
            Assert.Equal(new[] { "Reverse", "Complete" }, log);
            Assert.Equal(Vector3.one, ball.transform.localScale);
        }

        [Fact]
        public void TransformPositionByOffsetAndResetOnStop()
        {
            Open(1);
            Node box = Get<Node>(5104);
            var move = Get<TransformAction>(5153);
            var log = Watch(move, "Stop");
            EngineLoop.StepSeconds(1f);
            Assert.Equal(-11.25f, box.transform.localPosition.x, 0.05f);
            move.Stop();
            Assert.Equal(new Vector3(-20, -5, 0), box.transform.localPosition);
            Assert.Single(log);
            EngineLoop.StepSeconds(2.2f);
            Assert.Equal(new Vector3(10, -4, 0), Get<Node>(503).transform.localPosition);
        }

        [Fact]
        public void TransformEasesByTypeAndFunction()
        {
            Scene page = Open(1);
            Node box = Get<Node>(5104);
            Get<TransformAction>(5153).StopPlaying();
            var cases = new[] { ("easeNone", "Bounce", 0.5f), ("easeIn", "Power0", 0.5f), ("easeIn", "Power3", 0.0625f), ("easeInOut", "Sine", 0.5f), ("easeOut", "Bounce", 0.765625f), ("easeIn", "Expo", 0.03125f), ("easeOut", "Circ", 0.866f) };
            foreach (var (type, function, half) in cases)
            {
                box.transform.localPosition = Vector3.zero;
                var data = (Hashtable)Get<TransformAction>(5153).data.Clone();
                data["id"] = 5199;
                data["target_vector"] = new Vector3(10, 0, 0);
                data["ease_type"] = type;
                data["ease_function"] = function;
                var move = new TransformAction { data = data, player = player, project = player.project, scene = page };
                move.Initialize();
                move.Start();
                EngineLoop.StepSeconds(1f);
                Assert.Equal(10 * half, box.transform.localPosition.x, 0.05f);
                move.StopPlaying();
            }
        }

        [Fact]
        public void TimelinePlaysItsRangeAtItsSpeedThenAnotherLoopsBackAndForth()
        {
            Open(1);
            Node clock = Get<Node>(5101);
            var log = Watch(Get<TimelineAction>(5154), "Complete");
            var loopLog = Watch(Get<TimelineAction>(5155), "Complete");
            EngineLoop.StepSeconds(0.5f);
            Assert.Equal(4f, clock.transform.localPosition.x, 0.1f);
            Assert.True(EngineLoop.StepUntil(() => log.Count == 1, 1));
            Assert.Equal(0, clock.transform.localPosition.x);
            EngineLoop.StepSeconds(1.25f);
            Assert.Equal(6f, clock.transform.localPosition.x, 0.3f);
            EngineLoop.StepSeconds(1f);
            Assert.Equal(2f, clock.transform.localPosition.x, 0.3f);
            Assert.Empty(loopLog);
        }
    }

    /// <summary>Media actions, and the interaction helpers that have no action of their own.</summary>
    public class MediaAndHelperActionTests : ActionTest
    {
        [Fact]
        public void VolumeFadesTheAudioActionWhichCompletesWhenTheSoundEnds()
        {
            Open(0);
            var narration = Get<Node>(403).GetComponent<BookPlayer.Components.AudioComponent>();
            var audioLog = Watch(Get<AudioAction>(452), "Complete");
            var volumeLog = Watch(Get<VolumeAction>(4165), "Complete");
            float start = narration.audioSource.volume;
            Assert.True(narration.audioSource.isPlaying);
            EngineLoop.StepSeconds(0.5f);
            Assert.Equal((start + 0.2f) / 2, narration.audioSource.volume, 0.05f);
            Assert.Empty(audioLog);
            EngineLoop.StepSeconds(0.6f);
            Assert.Equal(0.2f, narration.audioSource.volume, 0.001f);
            Assert.Single(volumeLog);
            Assert.Single(audioLog);
        }

        [Fact]
        public void HintSlidesInWithItsTextAndHidesAfterItsTime()
        {
            Open(0);
            Hint hint = null;
            EngineLoop.Build(() =>
            {
                var canvas = new GameObject("HintCanvas", typeof(RectTransform));
                ((RectTransform)canvas.transform).sizeDelta = new Vector2(1600, 900);
                var go = new GameObject("Hint", typeof(RectTransform), typeof(CanvasGroup));
                go.transform.SetParent(canvas.transform, false);
                hint = go.AddComponent<Hint>();
                hint.text = new GameObject("Text", typeof(RectTransform)).AddComponent<UnityEngine.UI.Text>();
                hint.border = new GameObject("Border");
                hint.fonts = player.fonts;
                go.SetActive(false);
            });
            bool hidden = false;
            hint.SetOptions(50, 0, Color.white, "default", 20, false);
            hint.Show(Hint.Position.Top, "Tap the fox", 1f, () => hidden = true);
            EngineLoop.StepSeconds(0.6f);
            var rect = (RectTransform)hint.transform;
            Assert.Equal(new Vector2(1600, 180), rect.rect.size);
            Assert.Equal(-100f, rect.anchoredPosition.y, 2);
            Assert.Equal(1f, hint.GetComponent<CanvasGroup>().alpha);
            Assert.Equal("Tap the fox", hint.text.text);
            Assert.Same(player.fonts[0], hint.text.font);
            Assert.False(hint.border.activeSelf);
            EngineLoop.StepSeconds(0.8f);
            Assert.True(hidden);
            Assert.False(hint.gameObject.activeSelf);
        }
    }
}
