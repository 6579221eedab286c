using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// The canvas popups are shown on (its worldCamera is the popup's camera), and the canvas
	/// that dims the page behind them. Both are active only while a popup shows.
	/// </summary>
	public class PopupCanvas : MonoBehaviour
	{
		public Canvas canvas;
		public Canvas fadeCanvas;
	}
}
