using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// The camera a scene is drawn with.
	/// </summary>
	public class SceneCamera : MonoBehaviour
	{
		public Camera renderCamera;
		public ScreenOrientationManager.ScreenOrientation screenOrientation;

		public float Zoom { get; set; }
	}
}
