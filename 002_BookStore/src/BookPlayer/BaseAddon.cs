using System;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// Base of a book addon: a behaviour in an additive "&lt;name&gt;-addon" Unity scene that
	/// works with the book's scenes.
	/// </summary>
	public class BaseAddon : MonoBehaviour
	{
		public virtual void SceneInitialize(Scene scene)
		{
			throw new NotImplementedException();
		}
	}
}
