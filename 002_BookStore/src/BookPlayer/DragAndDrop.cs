/*
 * Lets the pointer drag a node's object between a startPosition and an endPosition, picking the
 * drag depth from how close the pointer is to each end, and optionally confines it to a rectangle
 * around a tap zone. Several of these components can sit on one object, but only one drags at a
 * time, and on release the first whose dragAction accepts its node's position completes the drop.
 * While pressed or dragging, each component holds one count on the flip book camera's
 * freezeMoveByHand and releases it on pointer up, drop or destroy.
 */
using BookPlayer.Actions;
using BookPlayer.Components;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BookPlayer
{
	public class DragAndDrop : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerDownHandler, IPointerUpHandler
	{
		public int index;
		public Node node;
		public DragAction dragAction;
		public Vector3 startPosition;
		public Vector3 endPosition;
		public TapZoneComponent area;
		/// <summary>
		/// True while this component holds one freezeMoveByHand count, so freezing and unfreezing
		/// stay balanced.
		/// </summary>
		bool cameraMoveFrozen;
		Rect dragArea;

		public bool dragging
		{
			get;
			private set;
		}

		private void Start()
		{
			if (area != null)
			{
				var size = (Vector2) area.transform.lossyScale * 10f;
				// The rectangle is the area's scale times ten, centred on its position; e.g. scale
				// 0.2 by 0.1 at (1, 0) gives x from 0 to 2 and y from -0.5 to 0.5.
				dragArea = new Rect((Vector2) area.transform.position - size / 2, size);
			}
			dragging = false;
		}

		Vector3 deltaPosition;

		public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (node.scene.IsPaused)
			{
				return;
			}
			FreezeCamera();
			// Offset from the pivot to the grabbed point, so the object keeps that offset instead
			// of jumping its pivot under the pointer.
			deltaPosition = eventData.pointerCurrentRaycast.worldPosition - transform.position;
		}

		public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
		{
			UnFreezeCamera();
		}

		Vector3 downPosition;

		public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
		{
			foreach (var component in GetComponents<DragAndDrop>())
			{
				if (component != this && component.dragging)
				{
					return;
				}
			}

			dragging = true;
			dragAction.DragStart(this, node);
			// Stops tweens tagged drag-and-drop on the node, so none moves it while the pointer
			// does.
			Tween.Stop(node, "drag-and-drop");
		}

		public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (!dragging)
			{
				return;
			}

			var cameraPosition = eventData.pressEventCamera.transform.position;
			var inputRay = eventData.pressEventCamera.ScreenPointToRay(eventData.position);
			var startRay = new Ray(cameraPosition, ((startPosition + deltaPosition) - cameraPosition).normalized);
			var endRay = new Ray(cameraPosition, ((endPosition + deltaPosition) - cameraPosition).normalized);

			var p0 = inputRay.origin + inputRay.direction;
			var p1 = startRay.origin + startRay.direction;
			var p2 = endRay.origin + endRay.direction;

			// a is the pointer's distance to the start ray's point, divided by the sum of its
			// distances to the start and end rays' points, with all points one unit from the
			// camera: 0 at the start, 0.5 halfway, 1 at the end. It chooses the depth d between the
			// start and end depths.
			var a = (p1 - p0).magnitude / ((p1 - p0).magnitude + (p2 - p0).magnitude);

			// Camera distances to the grabbed point at the start and end positions.
			var d1 = (startRay.origin - (startPosition + deltaPosition)).magnitude;
			var d2 = (endRay.origin - (endPosition + deltaPosition)).magnitude;
			var d = Mathf.Lerp(d1, d2, a);
			// The clamp keeps the depth within the start and end depths.
			d = Mathf.Clamp(d, Mathf.Min(d1, d2), Mathf.Max(d1, d2));

			var worldPoint = inputRay.origin + inputRay.direction * d - deltaPosition;

			if (area != null)
			{
				if (dragArea.xMin > worldPoint.x || dragArea.xMax < worldPoint.x || dragArea.yMin > worldPoint.y || dragArea.yMax < worldPoint.y)
				{
					worldPoint = new Vector3(Mathf.Clamp(worldPoint.x, dragArea.xMin, dragArea.xMax), Mathf.Clamp(worldPoint.y, dragArea.yMin, dragArea.yMax), worldPoint.z);
					// Leaving the area clamps the point to its edge and ends the drag there.
					CompleteDragging();
				}
				else if (dragAction != null)
				{
					dragAction.InvokeRelations("OnDrag");
				}
			}
			else if (dragAction != null)
			{
				dragAction.InvokeRelations("OnDrag");
			}

			transform.position = worldPoint;
		}

		public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (dragging)
			{
				CompleteDragging();
			}
		}

		private void CompleteDragging()
		{
			if (dragging)
			{
				dragging = false;
				UnFreezeCamera();

				var components = GetComponents<DragAndDrop>();

				foreach (var component in components)
				{
					// Each component tests its own node at that node's current position; if none
					// accepts it, this component completes the drop.
					if (component.dragAction.IsValidDropPosition(component.node.transform.position))
					{
						component.dragAction.DragComplete(component, component.node, component.startPosition, component.node.transform.position);
						return;
					}
				}

				dragAction.DragComplete(this, node, startPosition, node.transform.position);
			}
		}

		private void OnDestroy()
		{
			UnFreezeCamera();
		}

		void FreezeCamera()
		{
			if (node.player.flipBook != null && !cameraMoveFrozen)
			{
				node.player.flipBook.cameraControl.freezeMoveByHand++;
				cameraMoveFrozen = true;
			}
		}

		void UnFreezeCamera()
		{
			if (cameraMoveFrozen && node.player.flipBook != null)
			{
				node.player.flipBook.cameraControl.freezeMoveByHand--;
				cameraMoveFrozen = false;
			}
		}


	}
}
