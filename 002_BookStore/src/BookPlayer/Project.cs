using System;
using System.Collections;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// A loaded book: its scenes, its pages and every scene, node and action by id.
	/// </summary>
	public class Project : BaseBehaviour
	{
		public int id;
		public Scene[] scenes;
		public Scene[] pages;
		/// <summary>
		/// Scenes, nodes and actions by id; an unknown id gives null.
		/// </summary>
		public Hashtable references = new Hashtable();
		public Scene hudScene;
		public Scene mainMenuScene;
		public Scene purchasePopup;

		public bool Is3D { get; set; }
		public bool IsAugmentedReality { get; set; }

		public void UpdatePages()
		{
			throw new NotImplementedException();
		}
	}
}
