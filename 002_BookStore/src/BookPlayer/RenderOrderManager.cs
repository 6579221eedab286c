/*
 * Turns each registered component's SortingOrder into a renderer sorting order. Register,
 * UpdateAll and UpdatePosition only mark the list dirty; LateUpdate then sorts once per frame,
 * highest SortingOrder first, and hands out 31999, 31998 and so on.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace BookPlayer
{
	public class RenderOrder : IRenderOrder
	{
		private int rendererSortingOrder = 0;
		System.Action<int> onUpdate;
		int renderOrder;

		public RenderOrder(int renderOrder, System.Action<int> onUpdate)
		{
			this.renderOrder = renderOrder;
			this.onUpdate = onUpdate;
			this.SortingOrder = VirtualRenderOrder;
		}

		public int VirtualRenderOrder
		{
			get 
			{
				// Spaces orders a million apart; a renderOrder beyond about 2147 overflows int.
				return renderOrder * 1000000;
			}
		}

		public int SortingOrder
		{
			get;
			set;
		}

		public int RendererSortingOrder
		{
			get { return rendererSortingOrder; }

			set
			{
				if (this.rendererSortingOrder != value)
				{
					this.rendererSortingOrder = value;
				}
				// onUpdate runs on every set, even when the value is unchanged.
				if (onUpdate != null)
				{
					onUpdate(value);
				}
			}
		}
	}

	public class RenderOrderManager:MonoBehaviour
	{
		private List<IRenderOrder> components = new List<IRenderOrder>();
		
		private bool updateRequired = false;

		public void UpdateAll()
		{
			updateRequired = true;
		}

		public void RemoveAll()
		{
			components.Clear();
			updateRequired = false;
		}

		public void Register(IRenderOrder component)
		{
			components.Add(component);
			this.updateRequired = true;
		}

		public void UnRegister(IRenderOrder component)
		{
			// Removing does not mark the list dirty, so the remaining renderer orders stay until
			// the next update.
			if (component != null)
			{
				components.Remove(component);
			}
		}

		public void UpdatePosition(IRenderOrder component) 
		{
			var vRenderOrder = component.VirtualRenderOrder;
			if (vRenderOrder != component.SortingOrder)
			{
				component.SortingOrder = vRenderOrder;
				this.updateRequired = true;
			}
		}

		public void UpdateHierarchy(Node node)
		{
			if (node.meshComponent != null)
			{
				UpdatePosition(node.meshComponent);
			}

			if (node.children != null)
			{
				foreach (var child in node.children)
				{
					UpdateHierarchy(child);
				}
			}
		}

		private void LateUpdate()
		{
			if (this.updateRequired)
			{
				int order = 32000;
				// E.g. sorting orders 1000000, 3000000 and 2000000 get 31997, 31999 and 31998;
				// OrderBy is stable, so ties keep registration order.
				foreach (IRenderOrder component in components.OrderBy(m => -m.SortingOrder))
				{
					component.RendererSortingOrder = --order;
				}
				this.updateRequired = false;
			}
		}
	}
}
