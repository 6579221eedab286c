// Part of the Unity engine stand-in: the build's Resources folders hold no assets (the art is not part of the
// project), so Resources.Load finds nothing; an AssetBundle here is a zip of files; TextAsset, Sprite, Animator
// and ParticleSystem hold data only.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_Bytes;
        public TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
        public byte[] bytes { get { return m_Bytes; } }
    }

    public static class Resources
    {
        static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg" };

        // Images become Texture2D, other files TextAsset; null when the type asked for does not fit.
        internal static Object FromBytes(string fileName, byte[] data, Type type)
        {
            Object asset = null;
            if (Array.IndexOf(s_ImageExtensions, Path.GetExtension(fileName).ToLowerInvariant()) >= 0)
            {
                if (type.IsAssignableFrom(typeof(Texture2D))) { var tex = new Texture2D(2, 2); tex.LoadImage(data); asset = tex; }
            }
            else if (type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(data);
            if (asset != null) asset.name = Path.GetFileNameWithoutExtension(fileName);
            return asset;
        }

        // No asset is in the build's Resources folders.
        public static T Load<T>(string path) where T : Object { return null; }

        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }

    public class AssetBundle : Object
    {
        // The named assets the bundle holds (names compared without case).
        readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        // Each zip entry becomes an asset named by its path in the zip; null when the bytes are not a zip.
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                var bundle = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                    foreach (var e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        var data = new MemoryStream();
                        using (var s = e.Open()) s.CopyTo(data);
                        bundle.m_Assets[e.FullName] = Resources.FromBytes(e.Name, data.ToArray(), typeof(Object));
                    }
                return bundle;
            }
            catch (InvalidDataException) { return null; }
        }

        public Object LoadAsset(string name) { Object o; return name != null && m_Assets.TryGetValue(name, out o) ? o : null; }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in m_Assets.Values) Destroy(o);
            m_Assets.Clear();
        }
    }

    public class AssetBundleRequest : AsyncOperation { }

    public class Sprite : Object { }

    public class Animator : Behaviour
    {
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { float v; return m_Floats.TryGetValue(name, out v) ? v : 0f; }
    }

    public class ParticleSystem : Component
    {
        public bool loop { get; set; } = true;
        public void Play(bool withChildren = true) { }
        public void Stop(bool withChildren = true) { }
    }
}
