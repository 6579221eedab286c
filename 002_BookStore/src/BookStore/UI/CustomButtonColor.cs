using UnityEngine;
using UnityEngine.Events;

namespace BookStore.UI
{
	/// <summary>
	/// A button that tints its colour when pressed.
	/// </summary>
	public class CustomButtonColor : MonoBehaviour
	{
		public UnityEvent onClick = new UnityEvent();
	}
}
