using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// The camera a scene is drawn with: a child of the scene, with its zoom (book data "zoom")
	/// and the screen orientation the scene asks for. At zoom 1 the camera shows the whole page
	/// frame, 52 x 29.25 units (16:9, its long side along the screen's long side), on any screen;
	/// at zoom z it shows z times as much, so screen points map onto the page.
	/// </summary>
	public class SceneCamera : MonoBehaviour
	{
		const float FrameLong = 52f, FrameShort = 29.25f;

		public Camera renderCamera;
		public ScreenOrientationManager.ScreenOrientation screenOrientation;

		float zoom = 1f;

		public float Zoom
		{
			get { return zoom; }
			set
			{
				zoom = value;
				Apply();
			}
		}

		// The screen may have turned since the last frame.
		void Update()
		{
			Apply();
		}

		void Apply()
		{
			if (renderCamera == null)
			{
				return;
			}
			bool landscape = Screen.width >= Screen.height;
			float width = landscape ? FrameLong : FrameShort, height = landscape ? FrameShort : FrameLong;
			renderCamera.orthographicSize = Mathf.Max(height, width / renderCamera.aspect) / 2 * zoom;
		}
	}
}
