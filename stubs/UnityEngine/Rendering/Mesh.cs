// Part of the Unity engine stand-in: meshes and renderers hold their data (nothing is drawn); colliders answer
// Raycast from their shape: a mesh collider's triangles (either face) or a box, placed by the object's transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0], m_Uv2 = new Vector2[0];
        Color32[] m_Colors32 = new Color32[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

        // Arrays are copied in and out, as Unity does.
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = Copy(value); } }
        public Vector2[] uv2 { get { return (Vector2[])m_Uv2.Clone(); } set { m_Uv2 = Copy(value); } }
        public Color32[] colors32 { get { return (Color32[])m_Colors32.Clone(); } set { m_Colors32 = Copy(value); } }
        public int vertexCount { get { return m_Vertices.Length; } }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count > Math.Max(value, 1)) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
            }
        }

        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in m_SubMeshes) all.AddRange(s); return all.ToArray(); }
            set { m_SubMeshes.Clear(); m_SubMeshes.Add(Copy(value)); }
        }

        public void SetTriangles(int[] triangles, int submesh) { Check(submesh); m_SubMeshes[submesh] = Copy(triangles); }
        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles != null ? triangles.ToArray() : null, submesh); }
        public int[] GetTriangles(int submesh) { Check(submesh); return (int[])m_SubMeshes[submesh].Clone(); }
        public int[] GetIndices(int submesh) { return GetTriangles(submesh); }

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Uv = new Vector2[0]; m_Uv2 = new Vector2[0]; m_Colors32 = new Color32[0];
            m_SubMeshes = new List<int[]> { new int[0] };
        }

        // Bounds and normals are not kept: nothing reads them.
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }
        public void MarkDynamic() { }

        void Check(int submesh) { if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new IndexOutOfRangeException("Mesh submesh index out of range: " + submesh); }
        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        /// <summary>
        /// Hands back the shared mesh itself and creates one only when none is set. Unity's mesh
        /// instead copies an assigned shared mesh on first read, so edits made through mesh here
        /// also change sharedMesh.
        /// </summary>
        public Mesh mesh { get { return m_Mesh != null ? m_Mesh : (m_Mesh = new Mesh()); } }
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get; set; }
        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); } }
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    /// <summary>
    /// Only point and distance are filled in. Unity's RaycastHit also reports the collider, the
    /// normal and more.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public abstract class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get; set; }

        // The nearest point where the ray meets the collider, within maxDistance.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            Transform t = transform;
            Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            float k;
            hitInfo = new RaycastHit();
            if (!LocalHit(o, d, out k)) return false;
            Vector3 point = t.TransformPoint(o + d * k);
            float distance = Vector3.Distance(ray.origin, point);
            if (distance > maxDistance) return false;
            hitInfo = new RaycastHit { point = point, distance = distance };
            return true;
        }

        // In local space: the least k >= 0 where o + d * k is on the shape.
        internal abstract bool LocalHit(Vector3 o, Vector3 d, out float k);
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Size = Vector3.one;
        public Vector3 center { get; set; }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override bool LocalHit(Vector3 o, Vector3 d, out float k)
        {
            float near = 0f, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float min = center[i] - size[i] / 2, max = center[i] + size[i] / 2;
                if (Mathf.Approximately(d[i], 0f))
                {
                    if (o[i] < min || o[i] > max) { k = 0; return false; }
                    continue;
                }
                float a = (min - o[i]) / d[i], b = (max - o[i]) / d[i];
                near = Mathf.Max(near, Mathf.Min(a, b));
                far = Mathf.Min(far, Mathf.Max(a, b));
            }
            k = near;
            return near <= far;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// convex is only stored: LocalHit always walks the triangles, whereas Unity tests a convex
        /// mesh collider against its convex hull.
        /// </summary>
        public bool convex { get; set; }

        internal override bool LocalHit(Vector3 o, Vector3 d, out float k)
        {
            k = float.PositiveInfinity;
            if (sharedMesh == null) return false;
            Vector3[] v = sharedMesh.vertices;
            int[] tri = sharedMesh.triangles;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                // Moller-Trumbore, either face.
                Vector3 e1 = v[tri[i + 1]] - v[tri[i]], e2 = v[tri[i + 2]] - v[tri[i]], p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Approximately(det, 0f)) continue;
                Vector3 s = o - v[tri[i]], q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) / det, w = Vector3.Dot(d, q) / det, t = Vector3.Dot(e2, q) / det;
                if (u >= 0 && w >= 0 && u + w <= 1 && t >= 0 && t < k) k = t;
            }
            return !float.IsPositiveInfinity(k);
        }
    }
}
