/*
 * Base for HUD panels with empty Show, Hide and SetProgress hooks; enabling adds it to its node
 * scene's hudPanels list, created on first use, and disabling removes it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BookPlayer
{
	public class HUDPanel : MonoBehaviour
	{
		public Node node;

		public virtual void Show()
		{
		}
		
		public virtual void Hide()
		{
		}

		public virtual void SetProgress(float progress)
		{
		}

		public virtual void OnEnable()
		{
			if (node.scene.hudPanels == null)
			{
				node.scene.hudPanels = new List<HUDPanel>();
			}

			node.scene.hudPanels.Add(this);
		}

		public virtual void OnDisable()
		{
			if (node.scene.hudPanels != null)
			{
				node.scene.hudPanels.Remove(this);
			}
		}
	}
}
