using System.Collections.Generic;
using BookPlayer.Components;
using UnityEngine;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Lets its target nodes be dragged (through DragAndDrop) within the TapZone node "area" and
	/// dropped on the TapZone node "drop": a drop there fires "Drop" and completes; anywhere else
	/// the node slides back and "Cancel" fires. "DragStart" fires when a drag begins.
	/// </summary>
	public class DragAction : BaseAction
	{
		readonly List<DragAndDrop> items = new List<DragAndDrop>();

		public override void Start()
		{
			StopPlaying();
			base.Start();
			var area = project.references[data.GetInt("area", -1)] as Node;
			for (int i = 0; i < targetNodes.Length; i++)
			{
				var node = targetNodes[i];
				if (node == null)
					continue;
				var item = node.gameObject.AddComponent<DragAndDrop>();
				item.index = i;
				item.node = node;
				item.dragAction = this;
				item.startPosition = node.transform.position;
				item.endPosition = item.startPosition + data.Get("offset", Vector3.zero);
				item.area = area != null ? area.GetComponent<TapZoneComponent>() : null;
				if (node.meshComponent != null)
					node.meshComponent.ColliderReferenceCount++;
				items.Add(item);
			}
		}

		public override void StopPlaying()
		{
			base.StopPlaying();
			foreach (var item in items)
			{
				if (item == null)
					continue;
				if (item.node.meshComponent != null)
					item.node.meshComponent.ColliderReferenceCount--;
				Object.Destroy(item);
			}
			items.Clear();
		}

		public void DragStart(DragAndDrop dragAndDrop, Node node)
		{
			InvokeRelations("DragStart");
		}

		/// <summary>
		/// Inside the drop zone: a rect of 10 x its lossy scale around it, as TapZone colliders.
		/// </summary>
		public bool IsValidDropPosition(Vector3 position)
		{
			var drop = project.references[data.GetInt("drop", -1)] as Node;
			if (drop == null)
				return false;
			var size = (Vector2)drop.transform.lossyScale * 10f;
			return new Rect((Vector2)drop.transform.position - size / 2, size).Contains(position);
		}

		public void DragComplete(DragAndDrop dragAndDrop, Node node, Vector3 startPosition, Vector3 dropPosition)
		{
			if (IsValidDropPosition(dropPosition))
			{
				InvokeRelations("Drop");
				Complete();
			}
			else
			{
				Tween.Move(node, 0.3f).SetLocal(false).To(startPosition).Tags("drag-and-drop", tweenSceneTag).Start();
				InvokeRelations("Cancel");
			}
		}
	}
}
