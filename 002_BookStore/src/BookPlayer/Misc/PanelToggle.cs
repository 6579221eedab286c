using UnityEngine;
using UnityEngine.EventSystems;

namespace BookPlayer.Misc
{
	/// <summary>
	/// A HUD button (TOGGLE_PANEL) that shows or hides its child nodes on click: at once (Link, the
	/// button data's fade_type 0) or fading (Self).
	/// </summary>
	public class PanelToggle : HUDPanel, IPointerClickHandler
	{
		public enum Type
		{
			Link,
			Self,
		}

		public Type type;
		bool shown = true;

		public void OnPointerClick(PointerEventData eventData)
		{
			if (shown)
				Hide();
			else
				Show();
		}

		public override void Show()
		{
			Fade(true);
		}

		public override void Hide()
		{
			Fade(false);
		}

		void Fade(bool show)
		{
			shown = show;
			foreach (var n in node.children)
			{
				Tween.Stop(n, "hud-panel");
				if (type == Type.Link)
					n.Visible = show;
				else
					Tween.Value(0.3f).From(n.Opacity).To(show ? 1f : 0f).OnUpdate(f => n.Opacity = f).Target(n).Tags("hud-panel").Start();
			}
		}
	}
}
