using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// The canvas popups are shown on, and the canvas that fades the screen behind them.
	/// </summary>
	public class PopupCanvas : MonoBehaviour
	{
		public Canvas canvas;
		public Canvas fadeCanvas;
	}
}
