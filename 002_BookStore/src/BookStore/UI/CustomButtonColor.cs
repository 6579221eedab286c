using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BookStore.UI
{
	/// <summary>
	/// A button that tints its target graphic while pressed and raises onClick when clicked.
	/// </summary>
	public class CustomButtonColor : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
	{
		public UnityEvent onClick = new UnityEvent();

		public Graphic targetGraphic;
		public Color normalColor = Color.white;
		public Color pressedColor = new Color(0.8f, 0.8f, 0.8f, 1f);

		public void OnPointerDown(PointerEventData eventData)
		{
			if (targetGraphic != null) targetGraphic.color = pressedColor;
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (targetGraphic != null) targetGraphic.color = normalColor;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			onClick.Invoke();
		}
	}
}
