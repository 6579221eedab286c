/*
 * Scrolls and fades the banner block from this element's vertical anchored position whenever it is
 * enabled or its position updates.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BookStore.UI
{
    public class BannerLayoutElement : SpringLayoutElement
    {
        public RectTransform scrollContent;
        public RectTransform bannersContent;
        public CanvasGroup bannersCanvas;
        private void OnEnable()
        {
            UpdatePosition();
        }
        
        public override void UpdatePosition ()
        {
            RectTransform rectTransform = (RectTransform)transform;

            bannersContent.offsetMax = new Vector2(0, rectTransform.anchoredPosition.y * -0.5f);
            // Alpha falls linearly from 1 at y 0 to 0 at y 390, so y 195 gives 0.5.
            bannersCanvas.alpha = 1f - Mathf.Clamp01(rectTransform.anchoredPosition.y / 390f);
        }
    }
}
