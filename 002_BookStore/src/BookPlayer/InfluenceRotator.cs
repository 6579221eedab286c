/*
 * Spins a node's object about its local z axis: dragging turns it with the pointer, and after
 * release it keeps the velocity measured during the drag, reduced by friction each frame. The
 * action gets Start on pointer down, Stop when a released spin slows below minForStop, and spin
 * progress on every unpaused frame. Pointer down and up hold and release a flip book camera freeze
 * count.
 */
using BookPlayer.Actions;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BookPlayer
{
	public class InfluenceRotator : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerDownHandler, IPointerUpHandler
	{
		public Node node;
		public float friction;
		public float angularVelocity;
		public float sleepVelocity;
		public float maxVelocity;
		public float minVelocity;
		public float minForStop;
		public InfluenceAction action;

		private bool dragging = false;
		private bool dragged = false;
		bool cameraMoveFrozen;

		private float startAngle;
		private float previousAngle;
		private Matrix4x4 worldMatrix;

		private void Start()
		{
			angularVelocity = sleepVelocity;
			dragging = dragged = false;
		}

		public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (node.scene.IsPaused)
			{
				return;
			}

			FreezeCamera();

			angularVelocity = 0;
			// -999 marks that there is no previous sample, so the first drag event sets no
			// velocity.
			previousAngle = -999;
			action.InvokeRelations("Start");
			dragging = true;
		}

		public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
		{
			UnFreezeCamera();
			dragging = false;
		}

		public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
		{
			// The matrix is captured at drag start, so turning the object during the drag does not
			// move the frame the angles are measured in.
			worldMatrix = transform.worldToLocalMatrix;

			var firstAngle = GetHitAngle(eventData);
			if (float.IsNaN(firstAngle))
			{
				firstAngle = 0f;
			}
			// Keeps the offset between the object's angle and the grabbed angle, so the object
			// does not snap at drag start.
			startAngle = transform.localEulerAngles.z - firstAngle;
			angularVelocity = 0;
		}

		public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
		{
			var newAngle = GetHitAngle(eventData);
			if (float.IsNaN(newAngle))
			{
				return;
			}

			Vector3 eulerAngles = transform.localEulerAngles;
			eulerAngles.z = newAngle + startAngle;
			transform.localEulerAngles = eulerAngles;

			var delta = previousAngle - newAngle;

			// Wraps the step into about -180 to 180; e.g. 350 becomes -10 and -350 becomes 10.
			if (delta < 180)
			{
				delta += 360f;
			}
			if (delta > 180)
			{
				delta -= 360f;
			}

			if (previousAngle != -999f)
			{
				// Velocity is in radians per frame, smoothed with the previous value; Update adds
				// it to z on each frame.
				angularVelocity = angularVelocity * 0.8f + 5f * -delta * Mathf.Deg2Rad / (UnityEngine.Time.deltaTime * 1000);
			}

			previousAngle = newAngle;
		}

		public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
		{
			dragged = true;
			dragging = false;
		}

		private float GetHitAngle(UnityEngine.EventSystems.PointerEventData eventData)
		{
			var ray = eventData.pressEventCamera.ScreenPointToRay(eventData.position);
			var plane = new Plane(-transform.forward, transform.position);
			float hitDistance;
			if (!plane.Raycast(ray, out hitDistance))
			{
				return 0;
			}

			var localPoint = worldMatrix.MultiplyPoint(ray.GetPoint(hitDistance));
			return (Mathf.Atan2(localPoint.y, localPoint.x) * Mathf.Rad2Deg);
		}

		private void Update()
		{
			if (node.scene.IsPaused)
			{
				return;
			}
			if (!dragging)
			{
				var euler = transform.localEulerAngles;
				euler.z += angularVelocity * Mathf.Rad2Deg;
				transform.localEulerAngles = euler;

				if (angularVelocity != sleepVelocity && angularVelocity != 0)
				{
					angularVelocity *= friction;
				}

				if (angularVelocity > 0)
				{
					// Clamping keeps a moving spin at or above minVelocity, so the stop below
					// fires only when minVelocity is under minForStop.
					angularVelocity = Mathf.Clamp(angularVelocity, minVelocity, maxVelocity);
				}
				else
				if (angularVelocity < 0)
				{
					angularVelocity = Mathf.Clamp(angularVelocity, -maxVelocity, -minVelocity);
				}

				if (dragged)
				{
					if (Mathf.Abs(angularVelocity) < minForStop)
					{
						dragged = false;
						angularVelocity = 0f;
						action.InvokeRelations("Stop");
					}
				}
			}

			var angle = transform.localEulerAngles.z % 360f;
			if (angle > 180)
			{
				// Folds the angle into 0 to 180, so progress runs from 0 to 1; e.g. 270 degrees
				// gives 90, which is 0.5.
				angle = 360 - angle;
			}

			action.UpdateSpinProgress(angle / 180);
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
