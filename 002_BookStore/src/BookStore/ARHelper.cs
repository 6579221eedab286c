using UnityEngine;
using BookPlayer;

namespace BookStore
{
	/// <summary>
	/// The overlay shown over the AR camera: Show and Hide turn it on and off. ScenesManager
	/// tells it the kind of book (coloring or not), whether a recognised scene brings its own HUD,
	/// and each recognition state.
	/// </summary>
	public class ARHelper : MonoBehaviour
	{
		public bool isColoring;

		public bool hasHUD;

		public AugmentedReality.RecognitionState state = AugmentedReality.RecognitionState.RecognitionStarted;

		public void Show()
		{
			state = AugmentedReality.RecognitionState.RecognitionStarted;
			hasHUD = false;
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void OnRecognitionStateChanged(AugmentedReality.RecognitionState state)
		{
			this.state = state;
		}
	}
}
