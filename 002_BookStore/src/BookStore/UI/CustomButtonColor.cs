using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BookStore.UI
{
	/// <summary>
	/// The project's own button: raises onClick when clicked.
	/// </summary>
	public class CustomButtonColor : MonoBehaviour, IPointerClickHandler
	{
		public UnityEvent onClick = new UnityEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			onClick.Invoke();
		}
	}
}
