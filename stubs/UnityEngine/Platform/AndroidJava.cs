// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaException): a small device that
// answers only the Java calls the project can make here (the platform is not Android, so calls behind a platform check
// never come), from this machine. Any other class or method throws AndroidJavaException, as a missing Java class or
// method would.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        /// API level the device reports (android.os.Build$VERSION.SDK_INT).
        const int SdkInt = 23;

        readonly string m_Class;
        readonly Dictionary<string, object> m_State = new Dictionary<string, object>();

        public AndroidJavaObject(string className, params object[] args)
        {
            m_Class = className;
            args = args ?? new object[0];
            switch (className)
            {
                case "android.os.StatFs":
                    string path = args.Length > 0 ? args[0] as string : null;
                    if (string.IsNullOrEmpty(path) || (!Directory.Exists(path) && !File.Exists(path)))
                        throw new AndroidJavaException("java.lang.IllegalArgumentException: Invalid path: " + path);
                    var drive = DriveOf(Path.GetFullPath(path));
                    long bs = 4096; // the file system's block: a power of two that divides the volume size
                    while (drive != null && bs > 1 && drive.TotalSize % bs != 0) bs /= 2;
                    m_State["drive"] = drive;
                    m_State["blockSize"] = bs;
                    break;
                case "android.location.Location":
                case "java.io.File":
                    if (args.Length > 0) m_State["arg"] = args[0];
                    break;
                default:
                    throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            }
        }
        protected AndroidJavaObject(string className, bool isClass) { m_Class = className; }

        static DriveInfo DriveOf(string full)
        {
            DriveInfo best = null;
            foreach (var d in DriveInfo.GetDrives())
            {
                string root = d.RootDirectory.FullName;
                string withSep = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
                if ((full == root || full.StartsWith(withSep, StringComparison.Ordinal)) && (best == null || root.Length > best.RootDirectory.FullName.Length))
                    best = d;
            }
            return best;
        }
        static AndroidJavaObject FileObject(string path) { var f = new AndroidJavaObject("java.io.File", path); return f; }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args ?? new object[0]); }
        public T Call<T>(string methodName, params object[] args) { return To<T>(Invoke(methodName, args ?? new object[0])); }
        public T CallStatic<T>(string methodName, params object[] args) { throw Missing("method", methodName); }
        public T GetStatic<T>(string fieldName) { return To<T>(StaticField(fieldName)); }
        public void Dispose() { }

        static T To<T>(object v)
        {
            if (v == null) return default(T);
            if (v is T) return (T)v;
            return (T)Convert.ChangeType(v, typeof(T));
        }
        Exception Missing(string what, string name) { return new AndroidJavaException("java.lang.NoSuch" + (what == "field" ? "FieldError" : "MethodError") + ": no " + what + " " + name + " in " + m_Class); }

        object Invoke(string method, object[] args)
        {
            switch (m_Class + "." + method)
            {
                case "android.os.StatFs.getAvailableBlocksLong":
                case "android.os.StatFs.getAvailableBlocks": return Blocks(d => d.AvailableFreeSpace, method.EndsWith("Long"));
                case "android.os.StatFs.getBlockCountLong":
                case "android.os.StatFs.getBlockCount": return Blocks(d => d.TotalSize, method.EndsWith("Long"));
                case "android.os.StatFs.getBlockSizeLong": return (long)m_State["blockSize"];
                case "android.os.StatFs.getBlockSize": return (int)(long)m_State["blockSize"];
                case "java.io.File.getAbsolutePath": return Path.GetFullPath((string)m_State["arg"]);
                case "android.location.Location.setLatitude": m_State["latitude"] = Convert.ToDouble(args[0]); return null;
                case "android.location.Location.setLongitude": m_State["longitude"] = Convert.ToDouble(args[0]); return null;
                case "android.location.Location.getLatitude": return m_State.ContainsKey("latitude") ? m_State["latitude"] : 0.0;
                case "android.location.Location.getLongitude": return m_State.ContainsKey("longitude") ? m_State["longitude"] : 0.0;
                case "android.app.Activity.getExternalFilesDirs":
                    string second = Path.Combine(Application.dataRoot, "sdcard", "files");
                    Directory.CreateDirectory(second);
                    return new[] { FileObject(Application.persistentDataPath), FileObject(second) };
                case "android.app.Activity.getPackageManager": return new AndroidJavaObject("android.content.pm.PackageManager", true);
                // No other app is installed on this device.
                case "android.content.pm.PackageManager.getLaunchIntentForPackage": return null;
            }
            throw Missing("method", method);
        }
        object Blocks(Func<DriveInfo, long> bytes, bool asLong)
        {
            var d = (DriveInfo)m_State["drive"];
            long n = d == null ? 0 : bytes(d) / (long)m_State["blockSize"];
            return asLong ? (object)n : (int)Math.Min(n, int.MaxValue);
        }

        object StaticField(string field)
        {
            switch (m_Class + "." + field)
            {
                case "android.os.Build$VERSION.SDK_INT": return SdkInt;
                case "com.unity3d.player.UnityPlayer.currentActivity": return new AndroidJavaObject("android.app.Activity", true);
            }
            throw Missing("field", field);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        static readonly string[] Known = { "android.os.Build$VERSION", "com.unity3d.player.UnityPlayer" };
        public AndroidJavaClass(string className) : base(className, true)
        {
            if (Array.IndexOf(Known, className) < 0) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }
    }
}
