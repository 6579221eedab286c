// Stand-in for Unity's UnityEngine.SystemInfo: answers from this machine; deviceUniqueIdentifier is kept in the data root.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static string deviceModel { get { return "PC (" + RuntimeInformation.OSArchitecture + ")"; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        /// <summary>
        /// The graphics device name, memory size and shader level are fixed values here, whereas
        /// Unity reports those of the actual graphics device.
        /// </summary>
        public static string graphicsDeviceName { get { return "Stand-in graphics device"; } }
        public static int graphicsMemorySize { get { return 1024; } }
        public static int graphicsShaderLevel { get { return 50; } }
        public static string deviceUniqueIdentifier
        {
            get
            {
                string path = Path.Combine(Application.dataRoot, "device-id.txt");
                lock (typeof(SystemInfo))
                {
                    if (File.Exists(path)) { var id = File.ReadAllText(path).Trim(); if (id.Length > 0) return id; }
                    Directory.CreateDirectory(Application.dataRoot);
                    var n = Guid.NewGuid().ToString("N");
                    File.WriteAllText(path, n);
                    return n;
                }
            }
        }
    }
}
