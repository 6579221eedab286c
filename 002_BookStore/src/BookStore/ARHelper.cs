using UnityEngine;
using BookPlayer;

namespace BookStore
{
	/// <summary>
	/// The overlay shown over the AR camera. While no page is recognised it shows the hint for
	/// the kind of book (coloring or not); a recognised scene that brings its own HUD hides the
	/// overlay's panel.
	/// </summary>
	public class ARHelper : MonoBehaviour
	{
		public bool isColoring;

		public bool hasHUD;

		public GameObject bookHint;
		public GameObject coloringHint;
		public GameObject panel;

		public AugmentedReality.RecognitionState state = AugmentedReality.RecognitionState.RecognitionStarted;

		public void Show()
		{
			state = AugmentedReality.RecognitionState.RecognitionStarted;
			hasHUD = false;
			gameObject.SetActive(true);
			Refresh();
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void OnRecognitionStateChanged(AugmentedReality.RecognitionState state)
		{
			this.state = state;
			Refresh();
		}

		void Update()
		{
			Refresh();
		}

		private void Refresh()
		{
			bool found = state == AugmentedReality.RecognitionState.TargetFound || state == AugmentedReality.RecognitionState.SceneLoaded;
			if (bookHint != null) bookHint.SetActive(!found && !isColoring);
			if (coloringHint != null) coloringHint.SetActive(!found && isColoring);
			if (panel != null) panel.SetActive(!(found && hasHUD));
		}
	}
}
