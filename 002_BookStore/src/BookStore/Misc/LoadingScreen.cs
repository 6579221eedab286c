/*
 * Shows a modal loading overlay that disables the current EventSystem while it is up. With a
 * CanvasGroup assigned it fades the overlay in and out, and without one it simply switches the
 * object on and off. While enabled it loops a dot animation chosen by animationType and swings the
 * optional gnome hands, and OnDisable stops both.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BookStore.Misc {
	public class LoadingScreen : MonoBehaviour {
		public Image[] dots;
		public CanvasGroup canvasGroup;
		
		public AnimationType animationType;
		
		public Transform leftGnomeHand;
		public Transform rightGnomeHand;
		
		public float animationTime = 1.0f;
		
		public ProgressBar progressBar;
		
		private Tween.Base animationTween;
		private EventSystem eventSystem;
		private int visibleCounter = 0;

		/// <summary>
		/// visibleCounter is at most 1. A second Show only runs onComplete; a Show during the fade-out
		/// of Hide shows the screen again. Input stays disabled until the screen is fully hidden.
		/// </summary>
		public void Show(System.Action onComplete = null) {
			if (visibleCounter > 0) {
				if (onComplete != null)
					onComplete();
				return;
			}
			visibleCounter++;

			// The disabled EventSystem is kept so it can be re-enabled once the screen hides.
			if (EventSystem.current != null) {
				eventSystem = EventSystem.current;
				if (eventSystem != null) {
					eventSystem.enabled = false;
				}
			}
			
			if (canvasGroup == null) {
				gameObject.SetActive(true);
				if (onComplete != null) {
					onComplete();
				}
			} else {
				if (!gameObject.activeSelf) {
					gameObject.SetActive(true);
					canvasGroup.alpha = 0;
				}
				FadeCanvas(1, onComplete);
			}
		}

		public void Hide(float time = 0.25f, float delay = 0) {
			// With a canvas group the counter drops at once, and the screen and input go when the
			// fade-out completes.
			if (visibleCounter <= 0 && !gameObject.activeInHierarchy) return;
			
			// Without a canvas group there is no fade, so the object and input switch back at
			// once.
			if (canvasGroup == null) {
				gameObject.SetActive(false);
				if (eventSystem != null) {
					eventSystem.enabled = true;
					eventSystem = null;
				}
				if (visibleCounter > 0) {
					visibleCounter--;
				}
			} else {
				if (gameObject.activeSelf) {
					FadeCanvas(0, null, time, delay);
				}
				if (visibleCounter > 0) {
					visibleCounter--;
				}
			}
		}
		
		#region MONO_EVENTS
		void OnEnable() {
			if (animationTween != null) {
				animationTween.Stop();
			}
			if (animationType == AnimationType.Rotate) {
				// Turns every dot from 0 to 360 degrees on negative local z with an identity ease,
				// so the spin runs at constant speed.
				animationTween = Tween.Value(animationTime, 0).From(0).To(360).OnUpdate((f) => {
					for (int i = 0; i < dots.Length; i++) {
						dots[i].transform.localEulerAngles = new Vector3(0, 0, -f);
					}}).Loop.Ease((f) => {return f;}).Start();
			} else if (animationType == AnimationType.Scale) {
				animationTween = Tween.Value(animationTime, 0).OnUpdate((f) => {
					for (int i = 0; i < dots.Length; i++) {
						// Each dot is offset in phase by i / dots.Length. For example, with 4 dots
						// and f = 0, dot 0 gets vf = 1 (alpha 1.0, scale 1.25) and dot 2 gets vf =
						// 0 (alpha 0.25, scale 0.5).
						float vf = (Mathf.Cos((f + (((float)i) / dots.Length)) * Mathf.PI * 2) / 2 + 0.5f);
						Color c = dots[i].color;
						c.a = vf * 0.75f + 0.25f;
						dots[i].color = c;
														
						vf = vf * 0.75f + 0.5f;
						dots[i].transform.localScale = new Vector3(
							vf,
							vf,
							1.0f);
					}
				}).Loop.Start();
			} else if (animationType == AnimationType.Alpha) {
				animationTween = Tween.Value(animationTime, 0).OnUpdate((f) => {
					for (int i = 0; i < dots.Length; i++) {
						float vf = (Mathf.Cos((f + (((float)i) / dots.Length)) * Mathf.PI * 2) / 2 + 0.5f);
						Color c = dots[i].color;
						c.a = vf * 0.75f + 0.25f;
						dots[i].color = c;
					}
				}).Loop.Start();
				
			}
			
			if (leftGnomeHand != null) {
				// The two hands ping-pong between 36 and -8 degrees of local z over 0.5 seconds,
				// with swapped endpoints and opposite eases.
				Tween.Rotate(leftGnomeHand, 0.5f, 0).DisableAngleFixing.FromZ(36).ToZ(-8).Local.PingPong.Loop.Ease(Tween.Ease.easeInQuart).Start();
			}
			if (rightGnomeHand != null) {
				Tween.Rotate(rightGnomeHand, 0.5f, 0).DisableAngleFixing.FromZ(-8).ToZ(36).Local.PingPong.Loop.Ease(Tween.Ease.easeOutQuart).Start();
			}
		}

		void OnDisable () {
			if (animationTween != null) {
				animationTween.Stop();
				animationTween = null;
			}
			Tween.Stop(leftGnomeHand);
			Tween.Stop(rightGnomeHand);
		}

		#endregion

		private void FadeCanvas(float targetOpacity, System.Action onComplete = null, float time = 0.25f, float delay = 0) {
			// Stops the previous opacity tween so a fade-in and a fade-out never compete.
			Tween.Stop(this, "opacity");
			Tween.Value(time, delay).From(canvasGroup.alpha).To(targetOpacity).OnUpdate((f) => {
				canvasGroup.alpha = f;
			}).OnComplete(() => {
				// Only a fade to zero deactivates the screen and gives input back.
				if (targetOpacity == 0) {
					gameObject.SetActive(false);
					if (eventSystem != null) {
						eventSystem.enabled = true;
						eventSystem = null;
					}
				}
				if (onComplete != null) onComplete();
			}).Target(this).Tags("opacity").Start();
		}
		
		public enum AnimationType {
			Scale,
			Rotate,
			Alpha,
			/// <summary>
			/// With none, no dot tween is created, but the hands still animate.
			/// </summary>
			none
		}
	}
}
