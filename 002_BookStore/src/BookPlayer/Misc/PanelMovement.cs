using UnityEngine;

namespace BookPlayer.Misc
{
	/// <summary>
	/// Moves a HUD panel button between its closed and open positions.
	/// </summary>
	public class PanelMovement : MonoBehaviour
	{
		public Node node;
		public Vector3 closedPosition;
		public Vector3 openPosition;
		public int[] linkedPanelIds;
	}
}
