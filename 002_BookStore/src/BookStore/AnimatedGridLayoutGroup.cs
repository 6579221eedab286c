using UnityEngine;

namespace BookStore
{
	/// <summary>
	/// The grid that holds a category's books: it places its active children in rows of
	/// constraintCount cells, left to right and top down, and with animate set moves them there
	/// gradually instead of at once.
	/// </summary>
	public class AnimatedGridLayoutGroup : MonoBehaviour
	{
		public bool animate;

		public Vector2 cellSize = new Vector2(300, 400);
		public Vector2 spacing = Vector2.zero;
		public int constraintCount = 5;
		public float speed = 10f;

		void LateUpdate()
		{
			int index = 0;
			foreach (Transform child in transform)
			{
				if (!child.gameObject.activeSelf)
					continue;
				int column = index % constraintCount;
				int row = index / constraintCount;
				Vector3 target = new Vector3(column * (cellSize.x + spacing.x), -row * (cellSize.y + spacing.y), 0);
				child.localPosition = animate ? Vector3.Lerp(child.localPosition, target, Mathf.Clamp01(speed * Time.deltaTime)) : target;
				index++;
			}
		}
	}
}
