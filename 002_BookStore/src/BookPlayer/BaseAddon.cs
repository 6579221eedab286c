using System;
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
			if (!player.loading && player.GetCurrentScene() != null)
			{
				SceneInitialize(player.GetCurrentScene());
			}
		}

		public virtual void SceneInitialize(Scene scene)
		{
		}
	}
}
