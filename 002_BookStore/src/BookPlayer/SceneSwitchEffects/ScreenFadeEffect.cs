using System;
using UnityEngine;

namespace BookPlayer.SceneSwitchEffects
{
	/// <summary>
	/// Fades the screen out (PreProcess) and back in (PostProcess) around a switch, with a
	/// full-screen canvas of its own.
	/// </summary>
	public class ScreenFadeEffect : SceneSwitch.Effect
	{
		public float time = 0.25f;
		CanvasGroup screen;

		void Awake()
		{
			var go = new GameObject("ScreenFade");
			go.transform.SetParent(transform, false);
			go.AddComponent<Canvas>();
			screen = go.AddComponent<CanvasGroup>();
			go.SetActive(false);
		}

		public override void PreProcess(Action onComplete)
		{
			Fade(0f, 1f, onComplete);
		}

		public override void PostProcess(Action onComplete)
		{
			Fade(1f, 0f, () =>
			{
				screen.gameObject.SetActive(false);
				onComplete();
			});
		}

		void Fade(float from, float to, Action onComplete)
		{
			screen.gameObject.SetActive(true);
			Tween.Value(time).From(from).To(to).OnUpdate(a => screen.alpha = a).Target(this).OnComplete(onComplete).Start();
		}
	}
}
