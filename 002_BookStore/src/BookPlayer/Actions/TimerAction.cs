/*
 * Waits for the action's time with a tween, then calls Complete. Restarting cancels a pending
 * wait, and a start in a paused scene begins paused.
 */
using UnityEngine;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Timer event
	/// </summary>
	public class TimerAction : BaseAction
	{
		private Tween.Base tween;
		
		public TimerAction() { }

		public override void Start()
		{
			StopPlaying();
			base.Start();
			tween = Tween.Delay(time, () => {
				tween = null;
				Complete();
			}).Tags(tweenSceneTag).Start();
			if(scene.IsPaused)
			{
				tween.Pause();
			}
		}

		public override void StopPlaying()
		{
			if(tween != null) {
				tween.Stop();
				tween = null;
			}
		}
	}
}
