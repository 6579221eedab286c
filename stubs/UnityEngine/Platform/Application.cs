// Stand-in for Unity's UnityEngine.Application and RuntimePlatform: the player of an Android phone (not the editor),
// whose data folders all live under one root that the start chooses (Application.SetDataRoot, stand-in only). OpenURL
// records and prints the address (Application.OpenedURLs, stand-in only); Quit ends EngineLoop.Run.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11
    }

    public static class Application
    {
        static volatile string s_Root;
        static readonly List<string> s_Urls = new List<string>();

        /// Stand-in only: the folder that holds persistentDataPath, temporaryCachePath and streamingAssetsPath
        /// (created on demand). Default: a folder "unity-standin" in the system temp folder.
        public static void SetDataRoot(string root) { s_Root = Path.GetFullPath(root); }
        public static string dataRoot { get { var r = s_Root; if (r == null) s_Root = r = Path.Combine(Path.GetTempPath(), "unity-standin"); return r; } }
        static volatile string s_Made;
        static string Sub(string name)
        {
            string root = dataRoot;
            if (s_Made != root)
            {
                foreach (var d in new[] { "persistent", "cache", "streaming" }) Directory.CreateDirectory(Path.Combine(root, d));
                s_Made = root;
            }
            return Path.Combine(root, name);
        }

        public static string persistentDataPath { get { return Sub("persistent"); } }
        public static string temporaryCachePath { get { return Sub("cache"); } }
        public static string streamingAssetsPath { get { return Sub("streaming"); } }

        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string version { get { return "1.0"; } }
        public static string bundleIdentifier { get { return "com.example.bookstore"; } }
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            lock (s_Urls) s_Urls.Add(url);
            Console.WriteLine("[OpenURL] " + url);
        }
        /// Stand-in only: the addresses passed to OpenURL since the last EngineLoop.Reset.
        public static string[] OpenedURLs { get { lock (s_Urls) return s_Urls.ToArray(); } }

        public static void Quit() { EngineLoop.QuitRequested = true; }

        internal static void ResetState() { lock (s_Urls) s_Urls.Clear(); PlayerPrefs.Unload(); }
    }
}
