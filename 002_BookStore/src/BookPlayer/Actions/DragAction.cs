using System;
using UnityEngine;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Lets nodes be dragged and dropped (through DragAndDrop).
	/// </summary>
	public class DragAction : BaseAction
	{
		public void DragStart(DragAndDrop dragAndDrop, Node node)
		{
			throw new NotImplementedException();
		}

		public bool IsValidDropPosition(Vector3 position)
		{
			throw new NotImplementedException();
		}

		public void DragComplete(DragAndDrop dragAndDrop, Node node, Vector3 startPosition, Vector3 dropPosition)
		{
			throw new NotImplementedException();
		}
	}
}
