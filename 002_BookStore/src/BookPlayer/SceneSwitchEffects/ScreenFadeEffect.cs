using System;
using UnityEngine;

namespace BookPlayer.SceneSwitchEffects
{
	/// <summary>
	/// Fades the screen out and in around a switch to newScene.
	/// </summary>
	public class ScreenFadeEffect : SceneSwitch.Effect
	{
		public Scene newScene;

		public void PreProcess(Action onComplete)
		{
			throw new NotImplementedException();
		}

		public void Process(Action onComplete)
		{
			throw new NotImplementedException();
		}

		public void PostProcess(Action onComplete)
		{
			throw new NotImplementedException();
		}
	}
}
