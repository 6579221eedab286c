using System;
using System.Collections;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// Base of a book addon: a behaviour in an additive "&lt;name&gt;-addon" Unity scene that
	/// works with the book's scenes. It joins Player.addons when it starts, and SceneInitialize
	/// runs for the scene it came with and for every later scene.
	/// </summary>
	public class BaseAddon : MonoBehaviour
	{
		protected virtual void Start()
		{
			var player = Player.instance;
			player.addons.Add(this);
			StartCoroutine(InitializeAfterSwitch(player, player.GetCurrentScene()));
		}

		/// <summary>
		/// A switch initializes the addons it knows when its new scene plays. When the scene that
		/// loaded this addon already plays as this starts (it is still the current scene once the
		/// switch is over), the switch went by without this addon, so it is initialized here.
		/// </summary>
		private IEnumerator InitializeAfterSwitch(Player player, Scene scene)
		{
			while (player.loading)
			{
				yield return null;
			}
			if (scene != null && scene == player.GetCurrentScene())
			{
				SceneInitialize(scene);
			}
		}

		public virtual void SceneInitialize(Scene scene)
		{
		}
	}
}
