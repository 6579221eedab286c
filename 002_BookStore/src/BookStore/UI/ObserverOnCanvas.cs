using System;
using UnityEngine;

namespace BookStore.UI
{
	/// <summary>
	/// Polls whether a RectTransform overlaps the canvas's world-space bounds and raises
	/// onStatusChange only when the status flips.
	/// </summary>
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

		private Vector3[] v = new Vector3[4];

		private float minXCanvas;

		private float maxXCanvas;

		private float minYCanvas;

		private float maxYCanvas;

		private float minX;

		private float maxX;

		private float minY;

		private float maxY;

		private Vector3[] vRect = new Vector3[4];

		private float timer;

		private bool res;

		private Status curentStatus;

		public Status CurentStatus => curentStatus;

		/// <summary>
		/// Canvas bounds are cached once, so a canvas resized or moved after Start keeps the old
		/// bounds.
		/// </summary>
		private void Start()
		{
			if (canvas == null)
			{
				canvas = BookStore.instance.canvas;
			}
			RectTransform component = canvas.GetComponent<RectTransform>();
			component.GetWorldCorners(v);
			maxYCanvas = Mathf.Max(v[0].y, v[1].y, v[2].y, v[3].y);
			minYCanvas = Mathf.Min(v[0].y, v[1].y, v[2].y, v[3].y);
			maxXCanvas = Mathf.Max(v[0].x, v[1].x, v[2].x, v[3].x);
			minXCanvas = Mathf.Min(v[0].x, v[1].x, v[2].x, v[3].x);
		}

		private void Update()
		{
			if (!byTimer)
			{
				return;
			}
			timer += Time.deltaTime;
			// With the default 0.16 the check runs roughly every 0.16 seconds, not every frame.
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
			rect.GetWorldCorners(vRect);
			res = false;
			if (byY)
			{
				maxY = Mathf.Max(vRect[0].y, vRect[1].y, vRect[2].y, vRect[3].y);
				minY = Mathf.Min(vRect[0].y, vRect[1].y, vRect[2].y, vRect[3].y);
				// Inside means overlapping, not fully contained: only a panel entirely above or
				// below the canvas counts as outside.
				res = (maxY < minYCanvas || minY > maxYCanvas);
			}
			// With both byX and byY false, res stays false and the panel always reports inside.
			if (byX)
			{
				maxX = Mathf.Max(vRect[0].x, vRect[1].x, vRect[2].x, vRect[3].x);
				minX = Mathf.Min(vRect[0].x, vRect[1].x, vRect[2].x, vRect[3].x);
				res = (res || maxX < minXCanvas || minX > maxXCanvas);
			}
			return !res;
		}

		/// <summary>
		/// Setting Outside here means the first check after re-enabling fires Inside again if the
		/// panel is visible.
		/// </summary>
		private void OnDisable()
		{
			timer = 0f;
			curentStatus = Status.Outside;
		}
	}
}
