/*
 * Full-screen loading overlay that fades in over 0.5 seconds on Play and fades out on Stop, after
 * which it deactivates itself. It can disable the current EventSystem while shown, so input is
 * blocked, and turns it back on when stopped.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;

public class LoadingScreen : MonoBehaviour
{
	public CanvasGroup canvasGroup;
	private EventSystem eventSystem;
	public ParticleSystem particle;

	/// <summary>
	/// Makes Play and Stop safe to repeat: a second Play before Stop is ignored, and a Stop with no
	/// Play does nothing.
	/// </summary>
	bool loading = false;
	public void Play(bool disableEventSystem = true)
	{
		if (loading)
		{
			return;
		}
		loading = true;
		if (disableEventSystem)
		{
			if (eventSystem == null)
			{
				// The EventSystem is remembered so Stop can turn back on the same one it turned
				// off.
				eventSystem = EventSystem.current;
			}
			if (eventSystem != null && eventSystem.enabled)
			{
				eventSystem.enabled = false;
			}
		}
		canvasGroup.alpha = 0;
		gameObject.SetActive(true);
		particle.gameObject.SetActive(true);
		// Stopping tweens bound to the canvas group keeps a running fade from fighting the new
		// one.
		Tween.Stop (canvasGroup);
		Tween.Value (0.5f, 0).OnUpdate (delegate(float f) {
			canvasGroup.alpha = f;
		}).Target(canvasGroup).Start();
	}
	public void Stop()
	{
		if (!loading)
		{
			return;
		}
		loading = false;
		if (eventSystem != null)
		{
			eventSystem.enabled = true;
		}
		eventSystem = null;
		particle.gameObject.SetActive(false);
		Tween.Stop (canvasGroup);
		Tween.Value (0.5f, 0).To (0).OnUpdate (delegate(float f) {
			canvasGroup.alpha = f;
		}).Target(canvasGroup).OnComplete(delegate() {
			// The object is hidden only after the fade-out completes, then a garbage collection is
			// forced.
			gameObject.SetActive(false);
			GC.Collect();
		}).Start();

	}
}
