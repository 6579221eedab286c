using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BookPlayer.Actions;

namespace BookPlayer
{
	/// <summary>
	/// One scene of a book: a page, a popup, the HUD or a menu, with its nodes and actions.
	/// </summary>
	public class Scene : BaseBehaviour
	{
		public enum Type
		{
			Scene2D,
			Scene3D,
			HUD,
			HUDPopup,
			Popup,
			MainMenu,
			Contents,
			ReadPage,
		}

		public enum Filter
		{
			None,
			RateBefore,
			RateAfter,
		}

		public enum Transition
		{
			None,
		}

		public int id;
		public Type type;
		public Filter filter;
		public Transition transition;
		public bool isEnabled;
		public bool paidScene;
		/// <summary>
		/// Set on popup scenes only.
		/// </summary>
		public Hashtable popup;

		public SceneCamera sceneCamera;
		public List<HUDPanel> hudPanels;
		public List<BaseAction> allSceneActions;
		public Node[] children;

		public Material LeftPage { get; set; }
		public Material RightPage { get; set; }

		public bool IsPaused
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public void PreparePlaying()
		{
			throw new NotImplementedException();
		}

		public void StartPlaying()
		{
			throw new NotImplementedException();
		}

		public void StopPlaying()
		{
			throw new NotImplementedException();
		}

		public void HideHUDPanels()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Every node of the scene, children included.
		/// </summary>
		public IEnumerator ChildrenEnumerator()
		{
			throw new NotImplementedException();
		}
	}
}
