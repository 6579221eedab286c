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
		}

		/// <summary>
		/// Makes a child GameObject named after data["name"], adds T with this behaviour's player,
		/// project and scene (a new Project or Scene is its own), and initializes it while the
		/// child is inactive, so no component of the subtree wakes up half built. Scenes stay
		/// inactive until they are played; other children are activated.
		/// </summary>
		protected T CreateChild<T>(Hashtable data) where T : BaseBehaviour
		{
			var go = new GameObject(data.Get("name", typeof(T).Name));
			go.transform.SetParent(base.transform, false);
			go.SetActive(false);
			var child = go.AddComponent<T>();
			child.transform = go.transform;
			child.data = data;
			child.player = player;
			child.project = child is Project ? child as Project : project;
			child.scene = child is Scene ? child as Scene : scene;
			child.Initialize();
			go.SetActive(!(child is Scene));
			return child;
		}

		/// <summary>
		/// A copy of prefab's GameObject under this behaviour's transform.
		/// </summary>
		public T CreateInstance<T>(T prefab) where T : Component
		{
			return Instantiate(prefab.gameObject, base.transform).GetComponent<T>();
		}
	}
}
