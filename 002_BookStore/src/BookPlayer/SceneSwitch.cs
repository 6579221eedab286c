using System;
using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// Switches from one scene to another, and shows and hides popups: it loads the new scene's
	/// assets and releases the old one's (AssetsManager.SwitchScene), stops the old scene and
	/// plays the new one, through the player's defaultSceneSwitchEffect unless the new scene's
	/// transition is None.
	/// </summary>
	public class SceneSwitch : MonoBehaviour
	{
		public enum Direction
		{
			Forward,
			Backward,
		}

		/// <summary>
		/// Base of the switch effects (see SceneSwitchEffects): PreProcess runs before the switch,
		/// Process at its moment and PostProcess after it. newScene is the scene a switch that
		/// reloads the book (a locale change) lands on. This base does nothing.
		/// </summary>
		public class Effect : MonoBehaviour
		{
			[NonSerialized]
			public Scene newScene;

			public virtual void PreProcess(Action onComplete)
			{
				onComplete();
			}

			public virtual void Process(Action onComplete)
			{
				onComplete();
			}

			public virtual void PostProcess(Action onComplete)
			{
				onComplete();
			}
		}

		[NonSerialized]
		public Player player;

		/// <summary>
		/// Called for each loaded book once its project exists. A 2D switch keeps no state between
		/// books, and 3D page turns (direction) are not driven here, so there is nothing to set.
		/// </summary>
		public void Initialize()
		{
		}

		/// <summary>
		/// onSwitched runs just before to plays (or from has stopped, when to is null), onComplete when
		/// the effect has finished too. The HUD's SceneActions and the addons hear of the switch.
		/// </summary>
		public void Switch(Scene from, Scene to, Direction direction, Action onSwitched, Action onComplete)
		{
			// The first switch of a load (while busy) runs under the loading indicator, without effect.
			var effect = to != null && to.transition != Scene.Transition.None && !player.busy ? player.defaultSceneSwitchEffect : null;
			Action run = () =>
			{
				player.hud.Loading = true;
				player.assetsManager.SwitchScene(from, to, () =>
				{
					player.hud.Loading = false;
					if (from != null)
					{
						from.StopPlaying();
					}
					onSwitched();
					if (to != null)
					{
						player.screenOrientationManager.Orientation = to.sceneCamera.screenOrientation;
						Play(to);
						var hudScene = player.project.hudScene;
						if (hudScene != null && hudScene != to)
						{
							hudScene.OnSceneChange(to);
						}
						foreach (var addon in new List<BaseAddon>(player.addons))
						{
							addon.SceneInitialize(to);
						}
					}
					if (effect != null)
					{
						effect.PostProcess(onComplete);
					}
					else
					{
						onComplete();
					}
				});
			};
			if (effect != null)
			{
				effect.PreProcess(() => effect.Process(run));
			}
			else
			{
				run();
			}
		}

		void Play(Scene scene)
		{
			scene.PreparePlaying();
			scene.gameObject.SetActive(true);
			scene.StartPlaying();
			player.SetGlobalRaycasterScene(scene);
		}

		/// <summary>
		/// Loads the popup's assets, then onBeforeShow, then shows it on the popup canvas over the
		/// dimmed page, then onShown.
		/// </summary>
		public void ShowPopup(Scene popup, Action onBeforeShow, Action onShown)
		{
			player.assetsManager.SwitchScene(null, popup, () =>
			{
				onBeforeShow();
				var canvas = player.popupCanvas;
				canvas.canvas.worldCamera = popup.sceneCamera.renderCamera;
				canvas.gameObject.SetActive(true);
				canvas.fadeCanvas.gameObject.SetActive(true);
				Play(popup);
				onShown();
			});
		}

		/// <summary>
		/// Stops and hides the popup, then onHidden, then releases its assets and onComplete.
		/// </summary>
		public void HidePopup(Scene popup, Action onHidden, Action onComplete)
		{
			popup.StopPlaying();
			var canvas = player.popupCanvas;
			canvas.canvas.worldCamera = null;
			canvas.gameObject.SetActive(false);
			canvas.fadeCanvas.gameObject.SetActive(false);
			onHidden();
			player.assetsManager.SwitchScene(popup, null, onComplete);
		}

		public T GetEffect<T>() where T : Effect
		{
			var effect = GetComponent<T>();
			if (effect == null)
			{
				effect = gameObject.AddComponent<T>();
			}
			return effect;
		}
	}
}
