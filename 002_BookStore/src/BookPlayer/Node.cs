using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using BookPlayer.Components;

namespace BookPlayer
{
	/// <summary>
	/// One object of a scene, with the components that show and drive it. Visible and Opacity
	/// apply to the node and its children: a child shows when it and all its parents are visible,
	/// with the product of their opacities.
	/// </summary>
	public class Node : BaseBehaviour
	{
		public int id;
		public Node parent;
		public Node[] children;

		public MeshComponent meshComponent;
		public ButtonComponent buttonComponent;
		public KaraokeComponent karaokeComponent;
		public CameraComponent cameraComponent;

		bool visible = true;
		float opacity = 1f;
		int hierarchyIndex;

		protected override void Initialize()
		{
			id = data.GetInt("id");
			project.references[id] = this;
			parent = transform.parent.GetComponent<Node>();
			hierarchyIndex = scene.nodeCount++;

			// The mesh kind first, as the others set its collider count in their Reset; then by name,
			// the same order in every run.
			var components = data.Get("components", new Hashtable());
			foreach (string key in components.Keys.Cast<string>().OrderBy(k => typeof(MeshComponent).IsAssignableFrom(ComponentType(k)) ? "" : k, StringComparer.Ordinal))
			{
				var component = (BaseComponent)gameObject.AddComponent(ComponentType(key));
				component.node = this;
				component.data = (Hashtable)components[key];
				component.Initialize();
			}
			meshComponent = GetComponent<MeshComponent>();
			buttonComponent = GetComponent<ButtonComponent>();
			karaokeComponent = GetComponent<KaraokeComponent>();
			cameraComponent = GetComponent<CameraComponent>();
			if (meshComponent != null)
			{
				// Later nodes draw over earlier ones, and HUD, popup and HUD popup scenes over pages.
				meshComponent.hierarchyIndex = hierarchyIndex;
				meshComponent.hieraryIndexParent = parent != null ? parent.hierarchyIndex : 0;
				meshComponent.shiftSortingOrder = (Array.IndexOf(new[] { Scene.Type.HUD, Scene.Type.Popup, Scene.Type.HUDPopup }, scene.type) + 1) * 500;
			}

			children = Array.ConvertAll(data.Get("children", new Hashtable[0]), CreateChild<Node>);
		}

		static Type ComponentType(string key)
		{
			return Type.GetType("BookPlayer.Components." + key + "Component", true);
		}

		/// <summary>
		/// Back to the authored transform, visibility and opacity; components reset, the mesh's
		/// place in the draw order taken again, then the children.
		/// </summary>
		public void PreparePlaying()
		{
			transform.localPosition = data.Get("position", Vector3.zero);
			localRotation = data.Get("rotation", Vector3.zero) * Mathf.Rad2Deg;
			transform.localScale = data.Get("scale", Vector3.one);
			visible = data.Get("visible", true);
			opacity = data.GetFloat("opacity", 1f);
			foreach (var component in GetComponents<BaseComponent>())
			{
				component.Reset();
			}
			if (meshComponent != null)
			{
				player.renderOrderManager.UpdatePosition(meshComponent);
			}
			foreach (var child in children)
			{
				child.PreparePlaying();
			}
		}

		/// <summary>
		/// Shows the mesh of this node and its children as their own and their parents' visibility
		/// and opacity say.
		/// </summary>
		public void UpdateVisibility()
		{
			bool visibleInHierarchy = visible;
			float opacityInHierarchy = opacity;
			for (var ancestor = parent; ancestor != null; ancestor = ancestor.parent)
			{
				visibleInHierarchy &= ancestor.visible;
				opacityInHierarchy *= ancestor.opacity;
			}
			if (meshComponent != null)
			{
				meshComponent.UpdateVisibility(visibleInHierarchy, opacityInHierarchy);
			}
			foreach (var child in children)
			{
				child.UpdateVisibility();
			}
		}

		public bool Visible
		{
			get { return visible; }
			set
			{
				visible = value;
				UpdateVisibility();
			}
		}

		public float Opacity
		{
			get { return opacity; }
			set
			{
				opacity = value;
				UpdateVisibility();
			}
		}

		/// <summary>
		/// The mesh's own opacity, which Opacity multiplies.
		/// </summary>
		public float DefaultOpacity
		{
			set
			{
				if (meshComponent != null)
				{
					meshComponent.DefaultOpacity = value;
				}
			}
		}

		/// <summary>
		/// Local rotation as Euler angles in degrees.
		/// </summary>
		public Vector3 localRotation
		{
			get { return transform.localEulerAngles; }
			set { transform.localEulerAngles = value; }
		}
	}
}
