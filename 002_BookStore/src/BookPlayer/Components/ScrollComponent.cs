/*
 * A mesh component with one of three roles taken from its data type: a scrolling text surface, a
 * panel that supplies track height, or a button. The Scroll role stretches its mesh vertically by
 * height_scale. It moves content through the material's "_Scroll" value inside a width×height clip
 * rect and takes hits on a box collider. Dragging moves progress with the pointer. After release,
 * Update carries on with the last speed, decays it, and springs progress back into 0..1.
 * SetProgress is the one path that writes the shader offset and moves an attached handle.
 */
using UnityEngine;
using System.Collections;

using BookPlayer;
using BookPlayer.Components;


using UnityEngine.EventSystems;

namespace BookPlayer.Components
{
	public class ScrollComponent : MeshComponent, IBeginDragHandler, IEndDragHandler, IDragHandler
	{
	    public enum Type { Scroll, ScrollPanel, ScrollButton }
	    public Type type = Type.Scroll;
	    
	    // scroll panel
        public ScrollComponent scrollPanel = null;
        
        // scroll button
        public ScrollComponent parentScroll = null;
        public ScrollButtonComponent scrollButton = null;
        
        // scroll
        private float minValue = 0.0f;
        /// <summary>
        /// These bound the shader offset. They stay equal, which means not scrollable, unless a
        /// Scroll with height_scale above 1 is Reset.
        /// </summary>
        private float maxValue = 0.0f;
        private bool scrolling = false;
        private Vector3 pressPosition;
        private float pressProgress;
        private float prevProgress;
        /// <summary>
        /// Progress change per frame. It is measured while dragging and decays after release.
        /// </summary>
        private float speed = 0.0f;
        public float width { get; private set; }
        public float height { get; private set; }
        public float progress { get; private set; }
	    
	    protected override string GetShaderName(Hashtable data)
	    {
	        if (type == Type.Scroll)
	        {
	            string shader = data.Get("shader", "ScrollText");
	            // In popup scenes, "Popup" is appended to the configured name; the default becomes
	            // "ScrollTextPopup".
	            if (node.scene.type == Scene.Type.Popup) shader += "Popup";
                return shader;
	        }
	        return base.GetShaderName(data);
	    }
	    
	    protected override void CreateMesh()
        {
            base.CreateMesh();
            // apply height scale
            float heightScale = data.GetFloat("height_scale", 1.0f);
            Vector3[] vertices = mesh.vertices;
            for (int i=0; i<vertices.Length; i++)
            {
                // Only y is scaled. With height_scale 3 the mesh is three times the visible
                // height, and the extra height is what scrolls.
                vertices[i].y *= heightScale;
            }
            mesh.vertices = vertices;
        }
        
        protected override void CreateColliderMesh()
        {
            // The height scale is applied only when no collider mesh existed before the call. An
            // existing one is passed to the base unchanged.
            if (colliderMesh == null)
            {
                base.CreateColliderMesh();
                // apply height scale
                float heightScale = data.GetFloat("height_scale", 1.0f);
                Vector3[] vertices = colliderMesh.vertices;
                for (int i=0; i<vertices.Length; i++)
                {
                    vertices[i].y *= heightScale;
                }
                colliderMesh.vertices = vertices;
            }
            else
            {
                base.CreateColliderMesh();
            }
        }
	    
	    public override void Initialize()
	    {
	        switch (data.Get<string>("type"))
	        {
	            case "UIScroll": type = Type.Scroll; break;
	            case "UIScrollPanel": type = Type.ScrollPanel; break;
	            // A missing or unknown type leaves the current value, which is Scroll by default.
	            case "UIScrollButton": type = Type.ScrollButton; break;
	        }
	        base.Initialize();
	    }
	    
	    public override void Reset()
	    {
	        base.Reset();
	        width = data.GetFloat("width", 0.0f);
	        height = data.GetFloat("height", 0.0f);
	        if (type == Type.Scroll)
	        {
                // range is half the extra height as a fraction of height. With height_scale 3 and
                // height 2, range is 1, so the offset runs from -2 to 2. Any height_scale of 1 or
                // less gives range 0.
                float range = Mathf.Max(0.0f, (data.GetFloat("height_scale", 1.0f) - 1.0f) / 2.0f);
                minValue = -range * height;
                maxValue = range * height;
                foreach (Material m in MaterialsClone)
                {
                    // Materials start at the minimum offset, which matches the progress 0 set at
                    // the end of Reset.
                    m.SetFloat("_Scroll", -range*height);
                    m.SetVector("_ScrollTextClipRect", new Vector4(-width/2.0f, -height/2.0f, width/2.0f, height/2.0f));
                }
                
                // The collider is replaced by a box sized to the visible area, so hits match the
                // clip rect rather than the stretched mesh.
                if (meshCollider != null) Destroy(meshCollider);
                meshCollider = gameObject.AddComponent<BoxCollider>();
                ((BoxCollider)meshCollider).size = new Vector3(width, height, 0.01f);
                
                ColliderReferenceCount = 1;
                UpdateScrollVisibility();
            }
            progress = 0.0f;
            speed = 0.0f;
	    }
	    
	    public void UpdateScrollVisibility()
	    {
	        if (scrollButton != null)
	        {
                // The handle's parent is hidden when there is nothing to scroll.
                scrollButton.transform.parent.gameObject.SetActive(minValue != maxValue);
                if (scrollButton.parentScroll != null)
                {
                    scrollButton.parentScroll.node.Visible = true;
                    scrollButton.parentScroll.node.Opacity = 1.0f;
                }
            }
	    }
	    
	    public void SetProgress(float value)
	    {
	        this.progress = value;
	        if (type == Type.Scroll)
            {
                // Overscroll past either end is halved: -0.4 shows as -0.2 and 1.4 as 1.2.
                // progress keeps the unhalved value, and Update works on that value.
                if (value < 0.0f)
                {
                    value /= 2.0f;
                }
                else if (value > 1.0f)
                {
                    value = (value - 1.0f)/2.0f + 1.0f;
                }
                // A linear map: with min -2, max 2 and value 0.25, scroll is -1.
                float scroll = (maxValue-minValue) * value + minValue;
                // set shader scroll properties
                foreach (Material m in MaterialsClone)
                {
                    m.SetFloat("_Scroll", scroll);
                }
                if (scrollButton != null)
                {
                    // The handle gets the halved value and clamps it itself.
                    scrollButton.SetProgress(value);
                }
            }
            else if (type == Type.ScrollButton && scrollPanel != null)
            {
                // update position
                float height = scrollPanel.height;
                node.transform.localPosition = new Vector3(0.0f, height / 2.0f - height*Mathf.Clamp01(value), 0.0f);
            }
	    }
	    
	    public void OnBeginDrag(PointerEventData eventData)
	    {
	        // A non-scrollable surface ignores drags entirely, so scrolling stays false. Only the
	        // scroll type has a range; the button drags its parent scroll's.
	        if (type == Type.Scroll && minValue == maxValue) return;
	        pressPosition = node.transform.parent.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
	        if (type == Type.Scroll)
	        {
	            pressProgress = progress;
	            prevProgress = progress;
	        }
	        else if (type == Type.ScrollButton && parentScroll != null)
	        {
	            pressProgress = parentScroll.progress;
	            prevProgress = parentScroll.progress;
	        }
	        scrolling = true;
	    }
	    
	    public void OnDrag(PointerEventData eventData)
	    {
	        if (!scrolling || node.scene.sceneCamera == null) return;
	        Vector3 pos = node.transform.parent.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
	        Vector3 delta = pos - pressPosition;
	        if (type == Type.Scroll)
	        {
	            // Dragging up raises progress, and dividing by the offset range makes content
	            // follow the pointer one to one. The range is nonzero because OnBeginDrag returned
	            // early when the bounds were equal. The result is not clamped, so overscroll is
	            // left to Update.
	            float progressDelta = delta.y / (maxValue-minValue);
	            SetProgress(pressProgress + progressDelta);
	        }
	        else if (type == Type.ScrollButton && parentScroll != null)
	        {
	            // Same mapping as ScrollButtonComponent: downward movement over the panel height,
	            // clamped.
	            float progressDelta = -delta.y / scrollPanel.height;
	            parentScroll.SetProgress(Mathf.Clamp01(pressProgress + progressDelta));
	        }
	    }
	    
	    public void OnEndDrag(PointerEventData eventData)
	    {
	        scrolling = false;
	    }
	    
	    void Update()
        {
            if (type == Type.Scroll)
            {
                if (scrolling)
                {
                    // Half-step smoothing: starting from speed 0, a 0.1 change in one frame gives
                    // 0.05.
                    speed = Mathf.Lerp(speed, progress - prevProgress, 0.5f);
                    prevProgress = progress;
                }
                else
                {
                    // Speed loses 5% per frame before it is applied, so 0.05 becomes 0.0475.
                    speed *= 0.95f;
                    float p = progress + speed;
                    if (p < 0.0f)
                    {
                        // Overshoot is cut by deltaTime×10, capped at 1, each frame. That is about
                        // a sixth per frame at 60 fps, and speed also decays faster out of range.
                        p += -p * Mathf.Clamp01(Time.deltaTime*10.0f);
                        speed *= 0.9f;
                    }
                    else if (p > 1.0f)
                    {
                        p -= (p-1.0f) * Mathf.Clamp01(Time.deltaTime*10.0f);
                        speed *= 0.9f;
                    }
                    // apply to scroll position
                    if (p != progress)
                    {
                        SetProgress(p);
                    }
                    // stop when slow enough
                    if (Mathf.Abs(speed) < 0.001f)
                    {
                        speed = 0.0f;
                    }
                }
            }
        }
	}
}
