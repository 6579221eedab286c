using UnityEngine;
using UnityEngine.EventSystems;

namespace BookPlayer.Misc
{
	/// <summary>
	/// A HUD panel button (PANEL) that slides between its closed and open positions when clicked;
	/// the nodes of linkedPanelIds show while it is open.
	/// </summary>
	public class PanelMovement : HUDPanel, IPointerClickHandler
	{
		public Vector3 closedPosition;
		public Vector3 openPosition;
		public int[] linkedPanelIds;
		bool open;

		public void OnPointerClick(PointerEventData eventData)
		{
			if (open)
				Hide();
			else
				Show();
		}

		public override void Show()
		{
			Move(true);
		}

		public override void Hide()
		{
			Move(false);
		}

		void Move(bool open)
		{
			this.open = open;
			Tween.Stop(node, "hud-panel");
			Tween.Move(node, 0.3f).To(open ? openPosition : closedPosition).Tags("hud-panel").Start();
			if (linkedPanelIds != null)
			{
				foreach (var id in linkedPanelIds)
				{
					var linked = node.project.references[id] as Node;
					if (linked != null)
						linked.Visible = open;
				}
			}
		}
	}
}
