using System;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// Switches from one scene to another, and shows and hides popups, through an effect.
	/// </summary>
	public class SceneSwitch : MonoBehaviour
	{
		public enum Direction
		{
			Forward,
			Backward,
		}

		/// <summary>
		/// Base of the switch effects (see SceneSwitchEffects).
		/// </summary>
		public class Effect
		{
		}

		[NonSerialized]
		public Player player;

		public void Initialize()
		{
			throw new NotImplementedException();
		}

		public void Switch(Scene from, Scene to, Direction direction, Action onSwitched, Action onComplete)
		{
			throw new NotImplementedException();
		}

		public void ShowPopup(Scene popup, Action onBeforeShow, Action onShown)
		{
			throw new NotImplementedException();
		}

		public void HidePopup(Scene popup, Action onHidden, Action onComplete)
		{
			throw new NotImplementedException();
		}

		public T GetEffect<T>() where T : Effect
		{
			throw new NotImplementedException();
		}
	}
}
