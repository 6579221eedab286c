// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode). A scene is made by a builder
// the start registers by name (SceneManager.Register, stand-in only); objects belong to the scene whose builder made
// them (or the active scene), and unloading a scene destroys its root objects.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        public readonly string name;
        public bool isLoaded;
        public SceneData(string name) { this.name = name; }
    }

    public struct Scene
    {
        readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }
        public string name { get { return m_Data != null ? m_Data.name : null; } }
        public bool isLoaded { get { return m_Data != null && m_Data.isLoaded; } }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static SceneData s_Active, s_Building;
        static readonly List<KeyValuePair<string, KeyValuePair<LoadSceneMode, AsyncOperation>>> s_Pending = new List<KeyValuePair<string, KeyValuePair<LoadSceneMode, AsyncOperation>>>();
        internal static readonly SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad") { isLoaded = true };

        /// Stand-in only: the code that builds the scene of this name (its objects, wired as the inspector would).
        public static void Register(string name, Action builder) { s_Builders[name] = builder; }

        internal static SceneData SceneForNewObject()
        {
            if (s_Building != null) return s_Building;
            if (s_Active == null) { s_Active = new SceneData("") { isLoaded = true }; s_Loaded.Add(s_Active); }
            return s_Active;
        }

        public static int sceneCount { get { SceneForNewObject(); return s_Loaded.Count; } }
        public static Scene GetActiveScene() { SceneForNewObject(); return new Scene(s_Active); }
        public static Scene GetSceneAt(int index) { SceneForNewObject(); return new Scene(s_Loaded[index]); }
        public static Scene GetSceneByName(string name)
        {
            foreach (var s in s_Loaded) if (s.name == name) return new Scene(s);
            return new Scene(null);
        }

        /// Loads at the start of the next frame, as Unity does.
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, mode); }

        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            if (name == null || !s_Builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            s_Pending.Add(new KeyValuePair<string, KeyValuePair<LoadSceneMode, AsyncOperation>>(name, new KeyValuePair<LoadSceneMode, AsyncOperation>(mode, op)));
            return op;
        }

        internal static void ProcessPending()
        {
            while (s_Pending.Count > 0)
            {
                var p = s_Pending[0];
                s_Pending.RemoveAt(0);
                var mode = p.Value.Key;
                if (mode == LoadSceneMode.Single)
                    foreach (var s in s_Loaded.ToArray()) Unload(s, true);
                var sd = new SceneData(p.Key) { isLoaded = true };
                s_Loaded.Add(sd);
                if (mode == LoadSceneMode.Single || s_Active == null) s_Active = sd;
                var prev = s_Building;
                s_Building = sd;
                try { EngineLoop.Build(s_Builders[p.Key]); }
                catch (Exception e) { Debug.LogException(e); }
                finally { s_Building = prev; }
                p.Value.Value.Complete();
            }
        }

        public static bool UnloadScene(string sceneName)
        {
            foreach (var s in s_Loaded) if (s.name == sceneName) { Unload(s, false); return true; }
            return false;
        }

        /// Destroys the scene's root objects (at end of frame, or now for a single-mode load) and drops it from the loaded list.
        static void Unload(SceneData sd, bool now)
        {
            foreach (var go in EngineLoop.AllGameObjects())
                if (!go.m_Destroyed && go.transform.parent == null && go.m_Scene == sd)
                {
                    if (now) go.DestroyNow(); else Object.Destroy(go);
                }
            sd.isLoaded = false;
            s_Loaded.Remove(sd);
            if (s_Active == sd) s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : null;
        }

        internal static void ResetState()
        {
            s_Loaded.Clear(); s_Pending.Clear();
            s_Active = null; s_Building = null;
        }
    }
}
