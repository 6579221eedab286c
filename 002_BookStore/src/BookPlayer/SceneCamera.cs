using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// The camera a scene is drawn with: a child of the scene, with its zoom (book data "zoom")
	/// and the screen orientation the scene asks for.
	/// </summary>
	public class SceneCamera : MonoBehaviour
	{
		public Camera renderCamera;
		public ScreenOrientationManager.ScreenOrientation screenOrientation;

		public float Zoom { get; set; }
	}
}
