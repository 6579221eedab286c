using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BookPlayer.Misc
{
	/// <summary>
	/// Picks the nodes of one scene under the pointer, from the camera on its object: the
	/// IPhysicsRaycastable nodes of the scene that show (VisibleInHierarchy; a tap zone, which draws
	/// nothing, while its collider is on) and whose collider the pointer's ray meets, topmost
	/// (highest GetSortingOrder) first. It picks nothing while touchesEnabled is off, while its
	/// camera is off (the HUD on the main menu), or while a popup shows over its scene: a popup
	/// takes every tap.
	/// </summary>
	public class PhysicsRaycaster2D : BaseRaycaster
	{
		/// <summary>
		/// Off while a store dialog is open over the book.
		/// </summary>
		public static bool touchesEnabled = true;

		public Scene scene;

		public override Camera eventCamera
		{
			get { return GetComponent<Camera>(); }
		}

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Camera camera = eventCamera;
			if (!touchesEnabled || scene == null || camera == null || !camera.isActiveAndEnabled)
			{
				return;
			}
			Scene popup = scene.player.GetCurrentPopup();
			if (popup != null && popup != scene)
			{
				return;
			}
			Ray ray = camera.ScreenPointToRay(eventData.position);
			var hits = new List<RaycastResult>();
			foreach (var collider in scene.GetComponentsInChildren<Collider>())
			{
				var target = collider.GetComponent<IPhysicsRaycastable>();
				RaycastHit hit;
				if (collider.enabled && target != null && target.GetScene() == scene && (target.VisibleInHierarchy || target is Components.TapZoneComponent) && collider.Raycast(ray, out hit, camera.farClipPlane))
				{
					hits.Add(new RaycastResult { gameObject = collider.gameObject, module = this, distance = hit.distance, sortingOrder = target.GetSortingOrder(), worldPosition = hit.point });
				}
			}
			resultAppendList.AddRange(hits.OrderByDescending(h => h.sortingOrder).ThenBy(h => h.distance));
		}
	}
}
