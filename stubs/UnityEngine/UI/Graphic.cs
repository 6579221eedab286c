// Part of the Unity engine stand-in: UnityEngine.UI graphics hold their values; nothing is drawn.
// VertexHelper really collects vertices and fills a Mesh.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        // No material is set on a graphic here, so it has no texture of its own.
        public virtual Texture mainTexture { get { return null; } }

        // UI objects carry a RectTransform; one made with a plain Transform gets it on first use.
        public RectTransform rectTransform
        {
            get { var rt = transform as RectTransform; return rt != null ? rt : (RectTransform)gameObject.AddComponent(typeof(RectTransform)); }
        }

        // No canvas rebuilds: marking dirty has nothing to schedule.
        public virtual void SetAllDirty() { }

        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float m_FillAmount = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public override Texture mainTexture { get { return texture; } }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public int resizeTextMaxSize { get; set; } = 40;
    }

    public class GraphicRaycaster : UIBehaviour { }

    public class VertexHelper
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        readonly List<Color32> m_Colors = new List<Color32>();
        readonly List<Vector2> m_Uv0 = new List<Vector2>();
        readonly List<int> m_Indices = new List<int>();

        public int currentVertCount { get { return m_Positions.Count; } }

        public void Clear() { m_Positions.Clear(); m_Colors.Clear(); m_Uv0.Clear(); m_Indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) { m_Positions.Add(position); m_Colors.Add(color); m_Uv0.Add(uv0); }
        public void AddVert(UIVertex v) { AddVert(v.position, v.color, v.uv0); }
        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }

        // Four vertices clockwise from one corner; two triangles 0-1-2 and 2-3-0.
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = currentVertCount;
            for (int i = 0; i < 4; i++) AddVert(verts[i]);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            mesh.vertices = m_Positions.ToArray();
            mesh.colors32 = m_Colors.ToArray();
            mesh.uv = m_Uv0.ToArray();
            mesh.SetTriangles(m_Indices, 0);
            mesh.RecalculateBounds();
        }
    }
}
