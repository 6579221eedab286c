using System;
using System.Collections;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// Base of the player's own behaviours (Player, Project, Scene, Node): the player, project,
	/// scene and data they belong to, and the creation of their children.
	/// </summary>
	public class BaseBehaviour : MonoBehaviour
	{
		[NonSerialized]
		public Player player;
		[NonSerialized]
		public Project project;
		[NonSerialized]
		public Scene scene;
		[NonSerialized]
		public Hashtable data;

		/// <summary>
		/// Cached transform; a field, so owners assign it themselves.
		/// </summary>
		[NonSerialized]
		public new Transform transform;

		protected virtual void Initialize()
		{
			throw new NotImplementedException();
		}

		protected T CreateChild<T>(Hashtable data) where T : BaseBehaviour
		{
			throw new NotImplementedException();
		}

		public T CreateInstance<T>(T prefab) where T : Component
		{
			throw new NotImplementedException();
		}
	}
}
