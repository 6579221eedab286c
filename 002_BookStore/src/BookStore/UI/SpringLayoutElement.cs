using UnityEngine;

namespace BookStore.UI
{
	/// <summary>
	/// A layout element that places itself again as its scroll view moves: UpdatePosition runs
	/// whenever its position changed since the last frame.
	/// </summary>
	public class SpringLayoutElement : MonoBehaviour
	{
		private Vector3 lastPosition;

		void LateUpdate()
		{
			if (transform.position != lastPosition)
			{
				lastPosition = transform.position;
				UpdatePosition();
			}
		}

		public virtual void UpdatePosition()
		{
		}
	}
}
