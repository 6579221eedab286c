/*
 * A draggable handle that scrolls either a ScrollComponent or a UITextComponent. Reset walks up
 * the node hierarchy, links the handle to the scroll or text component it finds, and takes the
 * enclosing panel whose height serves as the track. Each drag turns vertical pointer movement into
 * a progress change, clamped to 0..1, and applies it to the scroll if one was found, otherwise to
 * the text. SetProgress works the other way, placing the handle from a progress value.
 */
using UnityEngine;

using BookPlayer;
using BookPlayer.Components;


using UnityEngine.EventSystems;

namespace BookPlayer.Components
{
	public class ScrollButtonComponent : BaseComponent, IBeginDragHandler, IEndDragHandler, IDragHandler
	{
		public ScrollComponent scrollPanel = null;
		public ScrollComponent parentScroll = null;
		public UITextComponent textComponent = null;
		
		private bool scrolling = false;
		private Vector3 pressPosition;
		private float pressProgress;
	    
	    #region Constructor
	    public ScrollButtonComponent()
	    {
	    }
	    #endregion
	    
	    public override void Reset ()
	    {
	        base.Reset ();
	        // Once an ancestor's data sets ui_text_expanded, expanded stays true for the rest of
	        // the walk. A text component on that node or above it then registers this button in
	        // its expanded slot.
	        bool expanded = false;
	        // try find parent scroll component
            for (var n = node.parent; n != null; n = n.parent) 
            {
                if (n.data != null && n.data.Get<bool>("ui_text_expanded", false)) expanded = true; 
                ScrollComponent scroll = n.GetComponent<ScrollComponent>();
                if (scroll != null)
                {
                    if (scroll.type == ScrollComponent.Type.ScrollPanel)
                    {
                        // The walk continues past panels, so a farther ScrollPanel found before
                        // the Scroll overwrites a nearer one. The same holds for textComponent.
                        scrollPanel = scroll;
                    }
                    else if (scroll.type == ScrollComponent.Type.Scroll)
                    {
                        scroll.scrollButton = this;
                        scroll.UpdateScrollVisibility();
                        parentScroll = scroll;
                        // The walk stops at the first Scroll-type ancestor, so nothing above it is
                        // visited.
                        break;
                    }
                }
                UITextComponent component = n.GetComponent<UITextComponent>();
                if (component != null)
                {
                    if (expanded) component.expandedScrollButton = this;
                    else component.scrollButton = this;
                    textComponent = component;
                }
            }
            
            // update text component scroll visibility
            if (textComponent != null)
            {
                textComponent.UpdateScrollVisibility();
            }
            
            // register our collider to be kept alive
            if (node.meshComponent != null)
            {
                node.meshComponent.ColliderReferenceCount = 1;
            }
	    }
	    
	    public void SetProgress(float value)
	    {
	        // update position
	        if (scrollPanel != null)
	        {
	            float height = scrollPanel.height;
	            // Progress 0 puts the handle at +height/2 and progress 1 at -height/2. For
	            // example, height 4 and value 0.25 give y = 2 - 1 = 1.
	            node.transform.localPosition = new Vector3(0.0f, height / 2.0f - height*Mathf.Clamp01(value), 0.0f);
	        }
	    }
	    
	    public void OnBeginDrag(PointerEventData eventData)
	    {
	        // The press point goes from screen to world through the scene's render camera, then
	        // into the parent's local space. This keeps drag deltas in the same units as the panel
	        // height.
	        pressPosition = node.transform.parent.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
	        if (parentScroll != null)
	        {
	            pressProgress = parentScroll.progress;
	        }
	        else if (textComponent != null)
            {
	            pressProgress = textComponent.progress;
	        }
	        scrolling = true;
	    }
	    
	    public void OnDrag(PointerEventData eventData)
	    {
	        if (!scrolling || node.scene.sceneCamera == null || scrollPanel == null) return;
	        Vector3 pos = node.transform.parent.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
	        Vector3 delta = pos - pressPosition;
	        // Dragging down raises progress, and one full track length covers 0 to 1. For example,
	        // with panel height 4, moving 1 unit down adds 0.25.
	        float progressDelta = -delta.y / scrollPanel.height;
	        if (parentScroll != null)
	        {
	            parentScroll.SetProgress(Mathf.Clamp01(pressProgress + progressDelta));
	        }
	        else if (textComponent != null)
            {
	            textComponent.SetProgress(Mathf.Clamp01(pressProgress + progressDelta), false);
	        }
	    }
	    
	    public void OnEndDrag(PointerEventData eventData)
	    {
	        scrolling = false;
	    }
	}
}
