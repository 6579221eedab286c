// Part of the Unity engine stand-in: materials and shaders hold named values; nothing is drawn, so keywords are not kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        // Any name is found: the stand-in has no shader files, so each name gets one Shader.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (s_Shaders)
            {
                Shader s;
                if (!s_Shaders.TryGetValue(name, out s) || s == null) s_Shaders[name] = s = new Shader { name = name };
                return s;
            }
        }
    }

    public class Material : Object
    {
        Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; renderQueue = 2000; name = shader != null ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; name = source.name; CopyPropertiesFromMaterial(source); }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        /// <summary>
        /// True only for names already set on this material; Unity answers from the shader's
        /// declared properties, so a declared but unset property gives false here.
        /// </summary>
        public bool HasProperty(string name) { return m_Values.ContainsKey(name); }
        public void SetTexture(string name, Texture value) { m_Values[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name); }
        public void SetFloat(string name, float value) { m_Values[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetVector(string name, Vector4 value) { m_Values[name] = value; }
        public Vector4 GetVector(string name) { return Get<Vector4>(name); }
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }

        public void CopyPropertiesFromMaterial(Material source)
        {
            m_Values = new Dictionary<string, object>(source.m_Values);
            renderQueue = source.renderQueue;
        }

        T Get<T>(string name) { object v; return m_Values.TryGetValue(name, out v) && v is T ? (T)v : default(T); }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }
}
