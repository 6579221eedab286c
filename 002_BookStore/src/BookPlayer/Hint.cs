/*
 * Shows a text hint that slides in from above or below its parent and fades in, then hides after a
 * delay or on demand. SetOptions should run before Show: it sizes the panel and stores the height
 * that the bottom slide-in target uses. Show and Hide each stop the tweens targeted at the hint
 * first, and a replaced hint's onHide callback runs before the new text appears.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace BookPlayer
{
	public class Hint : MonoBehaviour
	{
		public enum Position
		{
			Top,
			Bottom
		}

		public Text text;
		public Font[] fonts;
		public GameObject border;

		Position position;
		Action onHide;
		float width;
		float height;

		public void SetOptions(int width, int height, Color32 color, string font, int fontSize, bool border)
		{
			// Width and height are percentages; a zero falls back below to 50 and 10.
			width = Mathf.Clamp(width, 0, 100);
			height = Mathf.Clamp(height, 0, 100);

			text.color = color;
			text.fontSize = Mathf.RoundToInt(fontSize * 2.25f);
			text.resizeTextMaxSize = Mathf.RoundToInt(fontSize * 2.25f);
			if (font != null)
			{
				// Case-insensitive match; an unmatched name leaves null, which the check below
				// replaces with fonts[0]. A null font name keeps the current font.
				text.font = Array.Find<Font>(fonts, (Font f) => 
				{
					return f.name.ToLower() == font.ToLower();
				});
			}
			if (text.font == null)
			{
				text.font = fonts[0];
			}
			this.border.SetActive(border);

			if (width == 0)
			{
				width = 50;
			}
			if (height == 0)
			{
				height = 10;
			}

			var rectTransform = (RectTransform)transform;
			var corners = new Vector3[4];
			((RectTransform)rectTransform.parent).GetWorldCorners(corners);
			var parentHeight = corners[1].y - corners[0].y;

			// The width percentage is doubled and applied to a 16:9 width derived from the
			// parent's height; e.g. parent height 900 with width 50 and height 10 gives 1600 by
			// 180.
			this.width = (width * 2f) * (16f * parentHeight / 9f) / 100f;
			this.height = (height * 2f) * parentHeight / 100f;

			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.width);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.height);
		}

		public void Show(Position position, string text, float time, Action onHide = null)
		{
			if (this.onHide != null)
			{
				this.onHide();
			}

			this.position = position;
			this.text.text = text;
			this.onHide = onHide;

			Tween.Stop(this);

			var rectTransform = (RectTransform)transform;
			var group = GetComponent<CanvasGroup>();

			// A hidden hint fades in from zero, while a visible one fades on from its current
			// alpha.
			if (!gameObject.activeSelf)
			{
				group.alpha = 0;
			}

			gameObject.SetActive(true);

			if (position == Position.Top)
			{
				rectTransform.anchoredPosition = new Vector2(0f, 1250f);
				Tween.Move(this, 0.5f, 0f).ToY(-100f).Anchored.Ease(Tween.Ease.easeOutQuart).Start();
			}
			else
			{
				rectTransform.anchoredPosition = new Vector2(0f, -1600f);
				Tween.Move(this, 0.5f, 0f).ToY(-1436f + height).Anchored.Ease(Tween.Ease.easeOutQuart).Start();
			}

			Tween.Value(0.25f, 0f).From(group.alpha).To(1f).OnUpdate((float f) => 
			{
				group.alpha = f;
			}).Target(this).OnComplete(() =>
			{
				// A time of zero or less leaves the hint up until Hide is called.
				if (time > 0f)
				{
					Tween.Delay(time, () =>
					{
						Hide();
					}).Target(this).Start();
				}
			}).Target(this).Start();
		}

		public void Hide()
		{
			// Clearing the callback here means it runs at most once per Show.
			if (onHide != null)
			{
				onHide();
			}
			onHide = null;

			Tween.Stop(this);

			var group = GetComponent<CanvasGroup>();

			if (position == Position.Top)
			{
				Tween.Move(this, 0.5f, 0f).ToY(150f).Anchored.Ease(Tween.Ease.easeOutQuart).Start();
			}
			else
			{
				Tween.Move(this, 0.5f, 0f).ToY(-2000f).Anchored.Ease(Tween.Ease.easeOutQuart).Start();
			}

			Tween.Value(0.1f, 0f).From(group.alpha).To(0f).OnUpdate((float f) => 
			{
				group.alpha = f;
			}).OnComplete(() =>
			{
				gameObject.SetActive(false);
			}).Target(this).Start();
		}

		[UnityEngine.ContextMenu("Show Top")]
		public void ShowTop()
		{
			Tween.Delay(1f, () => 
			{
				SetOptions(50, 20, Color.blue, null, 40, true);
				Show(Position.Top, "Text", 30f);
			}).Start();
		}

		[UnityEngine.ContextMenu("Show Bottom")]
		public void ShowBottom()
		{
			Tween.Delay(1f, () => 
			{
				SetOptions(50, 20, Color.blue, null, 40, true);
				Show(Position.Bottom, "Text", 30f);

			}).Start();
		}

		[UnityEngine.ContextMenu("Hide")]
		public void HideHint()
		{
			Tween.Delay(1f, () => 
			{
				Hide();

			}).Start();
		}
	}
}
