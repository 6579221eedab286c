/*
 * Polls on a timer whether a RectTransform overlaps the canvas's world bounds on the chosen axes,
 * and reports each change between inside and outside through onStatusChange. Start reads the
 * canvas bounds once. Update runs a check every deltaTime seconds, and IsInside compares the
 * rect's current corners against those stored bounds. Disabling resets the timer and marks the
 * status Outside without calling the callback.
 */
using System;
using UnityEngine;

namespace BookStore.UI
{
	public class ObserverOnCanvas : MonoBehaviour
	{
		public enum Status
		{
			None,
			Inside,
			Outside
		}

		public Canvas canvas;

		public Action<Status> onStatusChange;

		public RectTransform rect;

		public float deltaTime = 0.16f;

		public bool byTimer = true;

		public bool byX;

		public bool byY = true;

		/// <summary>
		/// Reused on every call so that reading corners allocates nothing.
		/// </summary>
		private Vector3[] canvasCorners = new Vector3[4];

		private float minXCanvas;

		private float maxXCanvas;

		private float minYCanvas;

		private float maxYCanvas;

		private float minX;

		private float maxX;

		private float minY;

		private float maxY;

		private Vector3[] rectCorners = new Vector3[4];

		private float timer;

		private bool outside;

		private Status curentStatus;

		public Status CurentStatus => curentStatus;

		private void Start()
		{
			if (canvas == null)
			{
				canvas = BookStore.instance.canvas;
			}
			// The canvas bounds are read only here, so a canvas that resizes or moves later is
			// still checked against its old bounds.
			RectTransform canvasRect = canvas.GetComponent<RectTransform>();
			canvasRect.GetWorldCorners(canvasCorners);
			maxYCanvas = Mathf.Max(canvasCorners[0].y, canvasCorners[1].y, canvasCorners[2].y, canvasCorners[3].y);
			minYCanvas = Mathf.Min(canvasCorners[0].y, canvasCorners[1].y, canvasCorners[2].y, canvasCorners[3].y);
			maxXCanvas = Mathf.Max(canvasCorners[0].x, canvasCorners[1].x, canvasCorners[2].x, canvasCorners[3].x);
			minXCanvas = Mathf.Min(canvasCorners[0].x, canvasCorners[1].x, canvasCorners[2].x, canvasCorners[3].x);
		}

		private void Update()
		{
			if (!byTimer)
			{
				return;
			}
			timer += Time.deltaTime;
			// With the default 0.16 this checks about six times a second. The callback fires only
			// when the result differs from the stored status, so the first check after start
			// always fires because the status begins as None.
			if (timer > deltaTime)
			{
				timer = 0f;
				if (IsInside())
				{
					if (curentStatus != Status.Inside)
					{
						curentStatus = Status.Inside;
						onStatusChange?.Invoke(curentStatus);
					}
				}
				else if (curentStatus != Status.Outside)
				{
					curentStatus = Status.Outside;
					onStatusChange?.Invoke(curentStatus);
				}
			}
		}

		public bool IsInside()
		{
			rect.GetWorldCorners(rectCorners);
			outside = false;
			if (byY)
			{
				maxY = Mathf.Max(rectCorners[0].y, rectCorners[1].y, rectCorners[2].y, rectCorners[3].y);
				minY = Mathf.Min(rectCorners[0].y, rectCorners[1].y, rectCorners[2].y, rectCorners[3].y);
				// The rect counts as outside only when it lies wholly above or wholly below the
				// canvas, so any partial overlap counts as inside.
				outside = (maxY < minYCanvas || minY > maxYCanvas);
			}
			// With both byX and byY false, outside stays false and the panel always reports inside.
			if (byX)
			{
				maxX = Mathf.Max(rectCorners[0].x, rectCorners[1].x, rectCorners[2].x, rectCorners[3].x);
				minX = Mathf.Min(rectCorners[0].x, rectCorners[1].x, rectCorners[2].x, rectCorners[3].x);
				outside = (outside || maxX < minXCanvas || minX > maxXCanvas);
			}
			return !outside;
		}

		private void OnDisable()
		{
			timer = 0f;
			// If the rect is inside when the object is enabled again, the next check sees a change
			// and raises Inside.
			curentStatus = Status.Outside;
		}
	}
}
