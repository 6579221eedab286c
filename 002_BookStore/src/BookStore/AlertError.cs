using UnityEngine;
using UnityEngine.UI;

namespace Store.Profile
{
	/// <summary>
	/// The error line of a sign-in view: ShowError fades the message in, HideError fades it out
	/// and HideErrorFast hides it at once.
	/// </summary>
	public class AlertError : MonoBehaviour
	{
		public Text text;
		public CanvasGroup canvasGroup;
		public float animationTime = 0.3f;

		public void ShowError(string message)
		{
			text.text = message;
			gameObject.SetActive(true);
			Fade(1f, null);
		}

		public void HideError()
		{
			if (!gameObject.activeSelf)
				return;
			Fade(0f, () => gameObject.SetActive(false));
		}

		public void HideErrorFast()
		{
			Tween.Stop(this, "alert-error");
			canvasGroup.alpha = 0f;
			gameObject.SetActive(false);
		}

		private void Fade(float to, System.Action onComplete)
		{
			Tween.Stop(this, "alert-error");
			var tween = Tween.Value(animationTime).From(canvasGroup.alpha).To(to).OnUpdate((f) => { canvasGroup.alpha = f; }).Target(this).Tags("alert-error");
			if (onComplete != null)
				tween.OnComplete(onComplete);
			tween.Start();
		}
	}
}
