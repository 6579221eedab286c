using UnityEngine;

namespace BookPlayer.Misc
{
	/// <summary>
	/// Casts pointer rays from its camera into the colliders of one scene.
	/// </summary>
	public class PhysicsRaycaster2D : MonoBehaviour
	{
		/// <summary>
		/// Off while a store dialog is open over the book.
		/// </summary>
		public static bool touchesEnabled = true;

		public Scene scene;
	}
}
