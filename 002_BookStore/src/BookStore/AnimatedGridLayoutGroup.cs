using UnityEngine;

namespace BookStore
{
	/// <summary>
	/// The grid that holds a category's books.
	/// </summary>
	public class AnimatedGridLayoutGroup : MonoBehaviour
	{
		public bool animate;
	}
}
