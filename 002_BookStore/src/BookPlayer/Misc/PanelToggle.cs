using UnityEngine;

namespace BookPlayer.Misc
{
	/// <summary>
	/// Shows or hides HUD panels from a button.
	/// </summary>
	public class PanelToggle : MonoBehaviour
	{
		public enum Type
		{
			Link,
			Self,
		}

		public Node node;
		public Type type;
	}
}
