// Part of the Unity engine stand-in: Camera does the projection math from its transform and Screen size;
// Canvas and CanvasGroup hold their values. Nothing is rendered.
namespace UnityEngine
{
    public enum DepthTextureMode { Depth = 1 }
    public enum TransparencySortMode { Orthographic = 2 }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// Field of view and clip planes are fixed and cannot be set here, unlike Unity's settable
        /// properties.
        /// </summary>
        public float fieldOfView { get; } = 60f;
        public float nearClipPlane { get; } = 0.3f;
        public float farClipPlane { get; } = 1000f;
        public float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }
        public TransparencySortMode transparencySortMode { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }

        // Half extents of the view at distance 1 (perspective) or at any distance (orthographic).
        Vector2 HalfExtents(float depth)
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth;
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 e = HalfExtents(c.z);
            return new Vector3(0.5f + 0.5f * c.x / e.x, 0.5f + 0.5f * c.y / e.y, c.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Mathf.Max(1, Screen.width), position.y / Mathf.Max(1, Screen.height), position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position);
            Vector2 e = HalfExtents(v.z);
            return transform.position + transform.rotation * new Vector3((v.x * 2f - 1f) * e.x, (v.y * 2f - 1f) * e.y, v.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, orthographic ? transform.rotation * Vector3.forward : near - transform.position);
        }

        // Unity's camera space looks down -z; the projection is OpenGL style.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                var flip = Matrix4x4.identity; flip.m22 = -1f;
                return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            }
        }

        /// <summary>
        /// Rebuilt from the fixed planes and Screen aspect on each read and has no setter, whereas
        /// Unity lets a custom projection matrix be assigned.
        /// </summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                float n = nearClipPlane, f = farClipPlane;
                Vector2 e = HalfExtents(1f);
                var m = new Matrix4x4();
                m.m00 = 1f / e.x; m.m11 = 1f / e.y;
                if (orthographic) { m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f; }
                else { m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f; }
                return m;
            }
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Component
    {
        float m_Alpha = 1f;
        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
    }
}
