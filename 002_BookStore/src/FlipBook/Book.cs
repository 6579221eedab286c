using UnityEngine;

namespace FlipBook
{
	/// <summary>
	/// The 3D book that 3D books are shown in: it turns its pages when the player switches scenes.
	/// </summary>
	public class Book : MonoBehaviour
	{
		[System.NonSerialized]
		public BookPlayer.Player player;
		[System.NonSerialized]
		public bool processing;
		public CameraControl cameraControl;
	}
}
