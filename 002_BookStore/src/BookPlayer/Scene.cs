using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BookPlayer.Actions;

namespace BookPlayer
{
	/// <summary>
	/// One scene of a book: a page, a popup, the HUD or a menu, with its nodes and actions. A scene
	/// is inactive until it is played: PreparePlaying puts its nodes and actions back to their
	/// start, StartPlaying fires its SceneActions, StopPlaying stops its actions and hides it.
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
			/// <summary>
			/// Through the player's defaultSceneSwitchEffect.
			/// </summary>
			Default,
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
		public List<BaseAction> allSceneActions = new List<BaseAction>();
		public Node[] children;

		public Material LeftPage { get; set; }
		public Material RightPage { get; set; }

		[NonSerialized]
		internal int nodeCount;
		bool playing;
		bool paused;

		protected override void Initialize()
		{
			id = data.GetInt("id");
			project.references[id] = this;
			type = Parse(data.Get("type", "Scene2D"), Type.Scene2D);
			filter = Parse(data.Get("filter", "None"), Filter.None);
			transition = Parse(data.Get("transition", "Default"), Transition.Default);
			isEnabled = data.Get("enabled", true);
			paidScene = data.Get<bool>("paid");
			if (type == Type.Popup || type == Type.HUDPopup)
			{
				popup = data.Get("popup", new Hashtable());
			}
			LeftPage = new Material(Shader.Find("BookPlayer/Default"));
			RightPage = new Material(Shader.Find("BookPlayer/Default"));

			var cameraGo = new GameObject("Camera");
			cameraGo.transform.SetParent(transform, false);
			cameraGo.transform.localPosition = new Vector3(0, 0, -10);
			sceneCamera = cameraGo.AddComponent<SceneCamera>();
			sceneCamera.renderCamera = cameraGo.AddComponent<Camera>();
			sceneCamera.renderCamera.orthographic = type != Type.Scene3D;
			sceneCamera.Zoom = data.GetFloat("zoom", 1f);
			sceneCamera.screenOrientation = Parse(data.Get("orientation", "Landscape"), ScreenOrientationManager.ScreenOrientation.Landscape);
			// Flat scenes take taps through their own camera; the pages and popups of a 3D or AR
			// book through the flip book's or the AR camera (Player.SetGlobalRaycasterScene).
			if (type == Type.HUD || !(project.Is3D || project.IsAugmentedReality))
			{
				cameraGo.AddComponent<Misc.PhysicsRaycaster2D>().scene = this;
			}

			children = Array.ConvertAll(data.Get("children", new Hashtable[0]), CreateChild<Node>);
		}

		static T Parse<T>(string name, T def) where T : struct
		{
			T value;
			return Enum.TryParse(name, out value) ? value : def;
		}

		/// <summary>
		/// Creates the scene's actions; Project calls it once every scene has its nodes.
		/// </summary>
		internal void CreateActions()
		{
			foreach (Hashtable actionData in data.Get("actions", new ArrayList()))
			{
				var action = (BaseAction)Activator.CreateInstance(System.Type.GetType("BookPlayer.Actions." + actionData.Get<string>("type") + "Action", true));
				action.data = actionData;
				action.player = player;
				action.project = project;
				action.scene = this;
				action.Initialize();
				allSceneActions.Add(action);
			}
		}

		public bool IsPaused
		{
			get { return paused; }
			set
			{
				if (paused == value)
				{
					return;
				}
				paused = value;
				if (value)
				{
					Tween.Pause("scene-" + id);
				}
				else
				{
					Tween.Unpause("scene-" + id);
				}
				foreach (var action in allSceneActions.ToArray())
				{
					if (value)
					{
						action.Pause();
					}
					else
					{
						action.Unpause();
					}
				}
			}
		}

		/// <summary>
		/// Puts every node back to its authored state and every action back to its start.
		/// </summary>
		public void PreparePlaying()
		{
			paused = false;
			foreach (var node in children)
			{
				node.PreparePlaying();
				node.UpdateVisibility();
			}
			foreach (var action in allSceneActions)
			{
				action.ResetAction();
			}
		}

		public void StartPlaying()
		{
			playing = true;
			OnSceneChange(this);
		}

		/// <summary>
		/// Fires the scene's SceneActions for a switch to target.
		/// </summary>
		internal void OnSceneChange(Scene target)
		{
			foreach (var action in allSceneActions.ToArray())
			{
				if (action is SceneAction)
				{
					((SceneAction)action).OnSceneChange(target);
				}
			}
		}

		public void StopPlaying()
		{
			playing = false;
			foreach (var action in allSceneActions.ToArray())
			{
				action.StopPlaying();
			}
			Tween.Stop("scene-" + id);
			paused = false;
			gameObject.SetActive(false);
		}

		void Update()
		{
			for (int i = 0; playing && i < allSceneActions.Count; i++)
			{
				allSceneActions[i].Update();
			}
		}

		public void HideHUDPanels()
		{
			if (hudPanels != null)
			{
				foreach (var panel in hudPanels.ToArray())
				{
					panel.Hide();
				}
			}
		}

		/// <summary>
		/// Every node of the scene, children included, parents before their children.
		/// </summary>
		public IEnumerator ChildrenEnumerator()
		{
			return GetComponentsInChildren<Node>(true).GetEnumerator();
		}
	}
}
