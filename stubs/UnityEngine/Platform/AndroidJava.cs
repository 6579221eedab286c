// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaException, AndroidJNI): the
// device side of the Android phone the engine stand-in runs as. It answers only the Java calls the project makes, from
// this machine:
// - android.os.Build$VERSION.SDK_INT: a fixed API level; android.os.StatFs: this machine's file system.
// - UnityPlayer.currentActivity (= AlsaNixActivity.context): getExternalFilesDirs gives two app files folders, one
//   under persistentDataPath and a "memory card" one (<data root>/sdcard/files); getPackageManager finds no other app
//   installed; getContentResolver serves android.provider.Settings$Secure.getString(resolver, "android_id"), a random
//   64-bit hex id made on first use and kept in <data root>/device/android_id.
// - com.alsanix.activity.AlsaNixActivity.referrer: the install referrer (AndroidJavaClass.InstallReferrer, stand-in
//   only, which the start's --referrer sets), empty if none.
// - com.alsanix.BookLoader.LoadManager(context, objectName), the book downloader: see BookLoader below.
// - android.location.Location holds the latitude and longitude set on it; java.io.File gives its absolute path.
// - AndroidJNI.AttachCurrentThread/DetachCurrentThread: Java calls here work from any thread, so both answer JNI_OK.
// The device has no camera, telephony or other apps; its notifications go to the log. Any other class or method throws
// AndroidJavaException, as a missing Java class or method would.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;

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
                case "com.alsanix.BookLoader.LoadManager":
                    m_State["loader"] = new BookLoader((string)args[1]);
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
        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (m_Class + "." + methodName != "android.provider.Settings$Secure.getString") throw Missing("method", methodName);
            return To<T>((string)args[1] == "android_id" ? AndroidId() : null);
        }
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
                case "android.app.Activity.getContentResolver": return new AndroidJavaObject("android.content.ContentResolver", true);
                case "com.alsanix.BookLoader.LoadManager.startTask":
                    ((BookLoader)m_State["loader"]).Start((string)args[4], (string)args[5], (string)args[6], (string)args[1], (string)args[2], (string)args[3]);
                    return null;
                case "com.alsanix.BookLoader.LoadManager.stopTask": return ((BookLoader)m_State["loader"]).Stop();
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
                case "com.unity3d.player.UnityPlayer.currentActivity":
                case "com.alsanix.activity.AlsaNixActivity.context": return new AndroidJavaObject("android.app.Activity", true);
                case "com.alsanix.activity.AlsaNixActivity.referrer": return AndroidJavaClass.InstallReferrer ?? "";
            }
            throw Missing("field", field);
        }

        static string AndroidId()
        {
            string file = Path.Combine(Application.dataRoot, "device", "android_id");
            if (!File.Exists(file))
            {
                var id = new byte[8];
                System.Security.Cryptography.RandomNumberGenerator.Fill(id);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, BitConverter.ToString(id).Replace("-", "").ToLowerInvariant());
            }
            return File.ReadAllText(file);
        }

        /// Called by EngineLoop.Step without real-time pacing: waits until every running download has its next
        /// report queued for the main thread (or has ended), so each frame delivers one report.
        internal static void WaitForDevice(TimeSpan cap) { BookLoader.WaitForReports(cap); }
        /// Called by EngineLoop.Reset: stops the downloads and forgets the install referrer.
        internal static void ResetDevice() { BookLoader.StopAll(); AndroidJavaClass.InstallReferrer = null; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        static readonly string[] Known = { "android.os.Build$VERSION", "com.unity3d.player.UnityPlayer", "com.alsanix.activity.AlsaNixActivity", "android.provider.Settings$Secure" };
        /// Stand-in only: the install referrer the store hands the app (AlsaNixActivity.referrer); none by default.
        public static string InstallReferrer { get; set; }
        public AndroidJavaClass(string className) : base(className, true)
        {
            if (Array.IndexOf(Known, className) < 0) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }
    }
    /// Java calls work from any thread here, so attaching a thread to the VM and detaching it answer JNI_OK (0).
    public static class AndroidJNI
    {
        public static int AttachCurrentThread() { return 0; }
        public static int DetachCurrentThread() { return 0; }
    }

    /// com.alsanix.BookLoader.LoadManager, the device's book downloader; one task at a time, on a thread of its own.
    /// startTask(key, title, successMessage, errorMessage, url, dest, lastMod) GETs the zip into dest + ".zip". Given
    /// the token of a stopped task (lastMod) and that file, it asks only for the missing bytes ("Range: bytes=<kept>-")
    /// while the server's zip still has the size the token names; otherwise it starts over. It then unpacks the zip into
    /// dest (through dest + "-tmp"), deletes the zip and shows "title: successMessage" (or errorMessage) as a
    /// notification (the log). It reports to the named object as UnitySendMessage does, on the main thread:
    /// OnUpdateLoadingBroadCast("<percent 0-100>") after each block read (the next block is read once that report is
    /// delivered), then OnCompleteLoadingBroadCast("1") when done or ("3") on an error (the files are then dropped).
    /// stopTask() stops the task, which keeps what it downloaded and reports nothing more, and returns its token: the
    /// zip's whole size, or "" before that is known. Only loopback hosts answer, as for WWW.
    sealed class BookLoader
    {
        const int Block = 65536;
        const int Running = 0, Finished = 1, Stopped = 2;
        static readonly HttpClient s_Http = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<Job> s_Jobs = new List<Job>();

        sealed class Job
        {
            public readonly CancellationTokenSource Cancel = new CancellationTokenSource();
            public Thread Thread;
            public int State;
            public volatile bool Busy = true;
            public volatile string Token = "";
        }

        readonly string m_Object;
        Job m_Job;

        public BookLoader(string objectName) { m_Object = objectName; }

        public void Start(string url, string dest, string lastMod, string title, string successMessage, string errorMessage)
        {
            Stop();
            var job = m_Job = new Job();
            lock (s_Jobs) s_Jobs.Add(job);
            job.Thread = new Thread(() => Run(job, url, dest, lastMod, title, successMessage, errorMessage)) { IsBackground = true };
            job.Thread.Start();
        }

        public string Stop()
        {
            var job = m_Job;
            m_Job = null;
            if (job == null) return "";
            End(job);
            return job.Token;
        }

        static void End(Job job)
        {
            if (Interlocked.CompareExchange(ref job.State, Stopped, Running) != Running) return;
            job.Cancel.Cancel();
            job.Thread.Join(TimeSpan.FromSeconds(10));
        }

        internal static void StopAll()
        {
            Job[] jobs;
            lock (s_Jobs) { jobs = s_Jobs.ToArray(); s_Jobs.Clear(); }
            foreach (var job in jobs) End(job);
        }

        internal static void WaitForReports(TimeSpan cap)
        {
            var end = DateTime.UtcNow + cap;
            while (DateTime.UtcNow < end)
            {
                lock (s_Jobs) if (!s_Jobs.Exists(j => j.Busy)) return;
                Thread.Sleep(1);
            }
        }

        void Run(Job job, string url, string dest, string lastMod, string title, string successMessage, string errorMessage)
        {
            string zip = dest + ".zip", tmp = dest + "-tmp";
            bool done = false;
            try
            {
                Download(job, url, zip, lastMod);
                if (Directory.Exists(tmp)) Directory.Delete(tmp, true);
                ZipFile.ExtractToDirectory(zip, tmp, true);
                job.Cancel.Token.ThrowIfCancellationRequested();
                if (Directory.Exists(dest)) Directory.Delete(dest, true);
                Directory.Move(tmp, dest);
                File.Delete(zip);
                done = true;
            }
            catch (Exception e)
            {
                if (job.State == Running && !(e is OperationCanceledException))
                {
                    Debug.Log("LoadManager: " + e.Message);
                    try { if (Directory.Exists(tmp)) Directory.Delete(tmp, true); File.Delete(zip); }
                    catch (IOException) { }
                }
            }
            finally
            {
                if (Interlocked.CompareExchange(ref job.State, Finished, Running) == Running)
                    Report(job, "OnCompleteLoadingBroadCast", done ? "1" : "3", title + ": " + (done ? successMessage : errorMessage));
                lock (s_Jobs) s_Jobs.Remove(job);
                job.Busy = false;
            }
        }

        void Download(Job job, string url, string zip, string lastMod)
        {
            var uri = new Uri(url);
            if (!uri.IsLoopback) throw new HttpRequestException("Cannot resolve destination host");
            CancellationToken cancel = job.Cancel.Token;
            long kept = !string.IsNullOrEmpty(lastMod) && File.Exists(zip) ? new FileInfo(zip).Length : 0;
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            if (kept > 0) request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(kept, null);
            using (var response = s_Http.Send(request, HttpCompletionOption.ResponseHeadersRead, cancel))
            {
                var range = response.Content.Headers.ContentRange;
                bool resume = kept > 0 && range != null && range.Length.ToString() == lastMod
                    && (response.StatusCode == HttpStatusCode.PartialContent || (response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && range.Length == kept));
                if (kept > 0 && !resume)
                {
                    File.Delete(zip);
                    Download(job, url, zip, null);
                    return;
                }
                if (!resume) response.EnsureSuccessStatusCode();
                long total = resume ? range.Length.Value : response.Content.Headers.ContentLength ?? -1;
                job.Token = total < 0 ? "" : total.ToString();
                if (response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable) return; // all of it was kept
                using (var body = response.Content.ReadAsStream(cancel))
                using (var file = new FileStream(zip, resume ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[Block];
                    long got = resume ? kept : 0;
                    int n;
                    while ((n = body.ReadAsync(buffer, 0, Block, cancel).GetAwaiter().GetResult()) > 0)
                    {
                        file.Write(buffer, 0, n);
                        file.Flush();
                        got += n;
                        Report(job, "OnUpdateLoadingBroadCast", (total > 0 ? got * 100 / total : 0).ToString(), null);
                    }
                }
            }
        }

        /// Queues the message for the main thread. A progress report waits for its delivery; one from a task stopped
        /// before then is not delivered. The final report also shows the notification.
        void Report(Job job, string method, string message, string notification)
        {
            var delivered = new ManualResetEventSlim();
            EngineLoop.RunOnMainThread(delegate
            {
                if (job.State != Stopped)
                {
                    if (notification != null) Debug.Log("[notification] " + notification);
                    UnitySendMessage(m_Object, method, message);
                }
                delivered.Set();
            });
            if (notification != null) return;
            job.Busy = false;
            try { delivered.Wait(job.Cancel.Token); }
            finally { job.Busy = true; }
        }

        /// Calls the method with the string on each component of the active object of that name, as UnitySendMessage does.
        static void UnitySendMessage(string objectName, string method, string message)
        {
            GameObject go = Array.Find(EngineLoop.AllGameObjects(), g => g.name == objectName && g.activeInHierarchy);
            if (go == null) { Debug.Log("UnitySendMessage: object " + objectName + " not found"); return; }
            foreach (var c in go.GetComponents<MonoBehaviour>())
            {
                var m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
                if (m == null) continue;
                try { m.Invoke(c, new object[] { message }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }
}
