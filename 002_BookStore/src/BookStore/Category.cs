/*
 * Lays out one shelf category: it shows or hides the category name label, pushes both shelf
 * containers down by the label's height, and switches the book grid's animation on or off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore
{
	public class Category : MonoBehaviour
	{
		public AnimatedGridLayoutGroup booksGridLayout;

		public VerticalLayoutGroup shelfContainer;

		public VerticalLayoutGroup shelfTopContainer;

		public LayoutElement categoryNameTarget;

		public Text categoryLabel;

		public int shelfMinHeight = 750;

		private VerticalLayoutGroup selfLayout;

		private void Awake()
		{
			// SetTopOffset writes to this layout, so it needs Awake to have run first.
			selfLayout = GetComponent<VerticalLayoutGroup>();
		}

		public void SetCategoryName(string categoryName = null)
		{
			if (!string.IsNullOrEmpty(categoryName))
			{
				categoryNameTarget.gameObject.SetActive(true);
				categoryLabel.text = categoryName;
				// The label's minHeight is rounded down to get the shelf offset, so 120.7 gives
				// 120. This object's own top padding goes back to 0.
				SetTopOffset(Mathf.FloorToInt(categoryNameTarget.minHeight));
			}
			else
			{
				categoryNameTarget.gameObject.SetActive(false);
				// Without a name the shelves move back up to the top edge.
				SetTopOffset(0);
			}
		}

		/// <summary>
		/// The padding goes to both shelf containers, while selfPadding sets this object's own top
		/// padding, defaulting to 0.
		/// </summary>
		public void SetTopOffset(int padding, int selfPadding = 0)
		{
			shelfContainer.padding.top = padding;
			shelfTopContainer.padding.top = padding;
			selfLayout.padding.top = selfPadding;
		}

		public void isAnimatable(bool anim)
		{
			booksGridLayout.animate = anim;
		}
	}
}
