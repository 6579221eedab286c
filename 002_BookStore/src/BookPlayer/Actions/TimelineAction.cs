/*
 * Plays a frame or time range of the target node's timeline component with a tween, with optional
 * loop or ping-pong, and calls Complete when the tween ends. Start stops its own tween and any
 * other playing TimelineAction on the same node, so only one range drives a timeline. SWF
 * timelines are driven by frame index and other timelines by time in seconds. StopPlaying stops
 * the tween and clears isPlaying.
 */
using UnityEngine;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Start timeline
	/// </summary>
	public class TimelineAction : BaseAction
	{
		private bool loop;
		private bool pingPong;
		private bool isPlaying;

		private int fromFrame;
		private int toFrame;
		private float speed;
		
		private Components.TimelineComponent timeline;

		private Tween.Base tween;
		
		public TimelineAction() { }

		public override void Initialize()
		{
			base.Initialize();
			loop = data.Get<bool>("loop", false);
			pingPong = data.Get<bool>("pingpong", false);
			fromFrame = Mathf.Max(data.Get<int>("from", 0), 0);
			toFrame = Mathf.Max(data.Get<int>("to", 0), 0);
			// Speed divides the tween duration and is clamped to 0.001..100, so it is never zero
			// or negative.
			speed = Mathf.Clamp(data.GetFloat("speed", 1f), 0.001f, 100f);
			isPlaying = false;
		}

		public override void ResetAction()
		{
			base.ResetAction();
		}

		public override void Start()
		{
			StopPlaying();
			base.Start();

			if(targetNode == null) return;
			timeline = targetNode.GetComponent<Components.TimelineComponent>();
			if(timeline == null || !timeline.HasData) return;

			// stop timelines on target
			scene.allSceneActions.ForEach(a => {
				if(a is TimelineAction && a.targetNode == targetNode && ((TimelineAction)a).isPlaying) a.StopPlaying();
			});

			isPlaying = true;
			var f = fromFrame;
			var t = toFrame;
			// Both bounds at 0 mean the whole timeline: up to the last frame for SWF, or up to the
			// total time rounded up otherwise.
			if(f == 0 && t == 0)
			{
				t = timeline.IsSWF ? timeline.FramesCount - 1 : Mathf.CeilToInt(timeline.TotalTime);
			}

			Tween.Stop(timeline, "timeline");
			if(timeline.IsSWF)
			{
				// Frames are counted inclusively. For example, frames 10 to 39 at 30 fps take
				// 30/30 = 1 s, or 0.5 s at speed 2.
				var duration = (Mathf.Abs(t - f) + 1) / timeline.FrameRate;
				var min = Mathf.Min(f, t);
				var max = Mathf.Max(f, t);
				timeline.SetFrame(f);

				// A reversed range runs progress from 1 down to 0, so the frames play from max
				// back to min.
				float start = f < t ? 0 : 1;
				tween = Tween.Value(duration / speed, 0f).From(start).To(1f - start)
					.OnUpdate(delegate(float progress) {
						// Progress 1 maps to max + 1 before clamping, which keeps the last frame
						// in range. For example, min 10, max 39 and progress 0.5 give frame 25.
						var frameIndex = Mathf.Clamp(Mathf.FloorToInt((max - min + 1) * progress + min), min, max);
						timeline.SetFrame(frameIndex);
					})
					.SetPingPong(pingPong)
					.SetLoop(loop)
					.OnComplete(Complete)
					.Target(timeline)
					.Tags("timeline", tweenSceneTag)
					.Start();
			}
			else
			{
				// Time playback always runs forward: a reversed range is swapped, and both ends
				// are clamped to 0..TotalTime.
				if(f > t)
				{
					var b = f;
					f = t;
					t = b;
				}

				var fromTime = Mathf.Clamp(f, 0, timeline.TotalTime);
				var toTime = Mathf.Clamp(t, 0, timeline.TotalTime);
				timeline.SetTime(fromTime);
				tween = Tween.Value((toTime - fromTime) / speed, 0f).From(fromTime).To(toTime)
					.OnUpdate(seconds => timeline.SetTime(seconds))
					.SetPingPong(pingPong)
					.SetLoop(loop)
					.OnComplete(Complete)
					.Target(timeline)
					.Tags("timeline", tweenSceneTag)
					.Start();
			}
			// A start while the scene is paused leaves the new tween paused.
			if(tween != null && scene.IsPaused)
			{
				tween.Pause();
			}
		}

		public override void StopPlaying()
		{
			isPlaying = false;
			if(tween != null) {
				tween.Stop();
				tween = null;
			}
			base.StopPlaying();
		}
	}
}
