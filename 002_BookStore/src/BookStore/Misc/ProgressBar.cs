/*
 * Tweens a slider and a percentage label toward a target progress, replacing any running tween,
 * and never lets the slider show less than showMinProgress.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BookStore.Misc {
	public class ProgressBar : MonoBehaviour {
		public Slider progressSlider;
		public Text progressText;
		public float showMinProgress = 0.1f;

		private float progress = 0;

		public void SetProgress(float to, System.Action onComplete = null, float time = 0.5f) {
			Tween.Stop(this);
			Tween.Value(time, progress).From(progress).To(to).OnUpdate((f) => {
				progress = f;
				// For example, progress 0.456 shows "45%" with the slider at 0.456, while progress
				// 0.03 shows "3%" with the slider held at the default 0.1.
				progressText.text = Mathf.FloorToInt(progress * 100) + "%";
				// show at least small bar to show that the progress started
				progressSlider.value = Mathf.Max(showMinProgress, progress);
			}).OnComplete(onComplete).Target(this).Start();
		}
	}
}
