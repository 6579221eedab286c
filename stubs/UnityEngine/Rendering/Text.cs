// Part of the Unity engine stand-in: fonts, text settings and a text generator with a simple fixed-width
// layout (each glyph is 0.5 x fontSize wide, lines are fontSize x lineSpacing apart). Nothing is rasterised.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0 }
    // Unity's values: column = value % 3, row = value / 3.
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleCenter = 4 }
    public enum TextAlignment { Center = 1 }
    public enum HorizontalWrapMode { Wrap = 0 }
    public enum VerticalWrapMode { Overflow = 1 }

    public class Font : Object
    {
        public Font() { material = new Material(Shader.Find("UI/Default Font")); dynamic = true; }
        public Font(string name) : this() { this.name = name; }
        public Material material { get; set; }
        public bool dynamic { get; set; }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public class TextGenerator
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();

        public IList<UIVertex> verts { get { return m_Verts; } }
        public void Invalidate() { m_Verts.Clear(); }

        // One quad (4 vertices, clockwise from top-left) per character other than '\n'. Lines wrap at
        // spaces (or mid-word when a word is wider than the box), as horizontalOverflow is always Wrap.
        public bool Populate(string str, TextGenerationSettings s)
        {
            Invalidate();
            if (s.font == null || str == null) return false;
            // richText, scaleFactor, fontStyle, best fit, alignByGeometry and the overflow modes
            // are never read here, while Unity's generator applies them.
            float size = s.fontSize > 0 ? s.fontSize : 14;
            float cw = size * 0.5f, lh = size * (s.lineSpacing > 0 ? s.lineSpacing : 1f);
            float w = s.generationExtents.x, h = s.generationExtents.y;
            int perLine = w > 0 ? Mathf.Max(1, (int)(w / cw)) : int.MaxValue;

            var lines = new List<string>();
            foreach (string para in str.Split('\n'))
            {
                string rest = para;
                while (rest.Length > perLine)
                {
                    int cut = rest.LastIndexOf(' ', perLine);
                    if (cut <= 0) cut = perLine;
                    lines.Add(rest.Substring(0, cut));
                    rest = rest.Substring(cut).TrimStart(' ');
                }
                lines.Add(rest);
            }

            int col = (int)s.textAnchor % 3, row = (int)s.textAnchor / 3;
            float left = -s.pivot.x * w, top = (1f - s.pivot.y) * h;
            float y = top - (h - lines.Count * lh) * row * 0.5f;
            Color32 c = s.color;
            foreach (string line in lines)
            {
                float x = left + (w - line.Length * cw) * col * 0.5f;
                for (int i = 0; i < line.Length; i++, x += cw) Quad(x, y, cw, size, c);
                y -= lh;
            }
            return true;
        }

        /// <summary>
        /// Each quad takes the whole 0 to 1 UV square, not the glyph's place in a font texture as
        /// Unity's generator gives.
        /// </summary>
        void Quad(float x, float y, float cw, float size, Color32 c)
        {
            m_Verts.Add(new UIVertex { position = new Vector3(x, y), color = c, uv0 = new Vector2(0, 1) });
            m_Verts.Add(new UIVertex { position = new Vector3(x + cw, y), color = c, uv0 = new Vector2(1, 1) });
            m_Verts.Add(new UIVertex { position = new Vector3(x + cw, y - size), color = c, uv0 = new Vector2(1, 0) });
            m_Verts.Add(new UIVertex { position = new Vector3(x, y - size), color = c, uv0 = new Vector2(0, 0) });
        }
    }

    public class TextMesh : Component
    {
        // Like Unity's, a TextMesh brings the MeshRenderer it is drawn by.
        public TextMesh() { if (gameObject.GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>(); }
        public string text { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAlignment alignment { get; set; }
        public TextAnchor anchor { get; set; }
        public FontStyle fontStyle { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
