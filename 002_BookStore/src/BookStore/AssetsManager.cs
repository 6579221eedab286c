using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using BookStore.EVMETOR;
using BookStore.Structure;
using SimpleDiskUtils;
using I2.Loc;
using BookStore.NetSystem;
using UnityEngine;

namespace BookStore
{
    public class AssetsManager : MonoBehaviour
    {
        private const int SIMULTANEOUS_DOWNLOADS_COUNT = 10;

		[Tooltip("Book Size * DELTA_RESERVED_SIZE")]
		public float DELTA_RESERVED_SIZE = 2.2f;
        public int[] streamingBookKeys;
        public static AssetsManager instance;



        public Book downloadingBook;
        float downloadingBookSize;

        public bool loadArFilesOnStart;

        string url;
        string streamingPath;
        string dataPath;
        string cachePath;

        Prefs.Data prefs;

        int _downloadsInProgress;

        public int DownloadsInProgress {
            get {
                return _downloadsInProgress;
            }
            set {
                if (_downloadsInProgress != value) {
                    _downloadsInProgress = Mathf.Abs(value);
                    Screen.sleepTimeout = value > 0 ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
                }
            }
        }

        #if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaObject mPlugin;

        public static int COMPLETE = 1;
        public static int PAUSE = 2;
        public static int ERROR = 3;
        public static int DOWNLOADING;


        bool isStarted;
        Action<float> fallbackOnProgress;
        Action fallbackOnComplete;
        Action fallbackOnFail;
        Action fallbackOnCancel;
        Hashtable fallbackMutableParams;

        void _startDownloadBook(string file, string dest) {
            isStarted = true;
            string successMessage = LocalizationManager.GetTermTranslation("download_completed");
            string errorMessage = LocalizationManager.GetTermTranslation("download_error");
            mPlugin.Call("startTask", int.Parse(this.downloadingBook.key), this.downloadingBook.title, successMessage, errorMessage, file, dest, PlayerPrefs.GetString("book_" + this.downloadingBook.key, string.Empty));
        }
        void _pauseDownloadBook() {
            isStarted = false;
            string lastMod = mPlugin.Call<string>("stopTask");
            _OnDownloadDissmissed(lastMod);
        }
        public void OnUpdateLoadingBroadCast(string f) {
            float progress = float.Parse(f) / 100;
            bool notEnoughSpace = (progress == 0.5f || progress == 0.85f) && !HasSpaceForBook() ? true : false;

            if (fallbackMutableParams.Get<bool>("cancel") || notEnoughSpace) {
                _pauseDownloadBook();
                if (notEnoughSpace) {
                    OnNotEnoughSpace(null, null, false);
                }
            } else {
                if (fallbackOnProgress != null) fallbackOnProgress(progress);
            }
        }
        public void OnCompleteLoadingBroadCast(string status) {
            int completeStatus = int.Parse(status);
            Debug.Log("OnCompleteLoadingBroadCast: " + status + " / " + isStarted);
            if (!isStarted) return;
            if (completeStatus == COMPLETE) {
                if (fallbackOnComplete != null) fallbackOnComplete();
            } else if (completeStatus == PAUSE) {
                if (fallbackOnCancel != null) fallbackOnCancel();
            } else if (completeStatus == ERROR) {
                if (fallbackOnFail != null) fallbackOnFail();
            }
            isStarted = false;
        }
        public void OnErorLoadingBroadCast(string msg="") {
            OnCancelledLoadingBroadCast(string.Empty);
            if (fallbackOnFail != null) fallbackOnFail();
            Debug.Log("OnErorLoadingBroadCast");
        }

        public void OnCancelledLoadingBroadCast(string lastMod) {
            Debug.Log("OnCancelledLoadingBroadCast");
            if (downloadingBook != null)
            {
                BooksDownloadManager.instance.PauseDownload(downloadingBook);
            }
            _OnDownloadDissmissed(lastMod);
        }

        void _OnDownloadDissmissed(string lastMod) {
            Debug.Log("_OnDownloadDissmissed");
            isStarted = false;
            if (downloadingBook != null && !string.IsNullOrEmpty(lastMod)) {
                PlayerPrefs.SetString("book_" + this.downloadingBook.key, lastMod);
                PlayerPrefs.Save();
            }
            if (fallbackOnCancel != null) fallbackOnCancel();
        }
        #endif

        void Awake()
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback = Validator;
            instance = this;
            this.Initialize();
            #if UNITY_ANDROID && !UNITY_EDITOR
            AndroidJavaClass unityClass = new AndroidJavaClass("com.alsanix.activity.AlsaNixActivity");
            AndroidJavaObject context = unityClass.GetStatic<AndroidJavaObject>("context");
            mPlugin = new AndroidJavaObject ("com.alsanix.BookLoader.LoadManager", new object[] { context, this.transform.name });
            #endif
        }

        private static bool Validator
            (object sender,
             System.Security.Cryptography.X509Certificates.X509Certificate certificate,
             System.Security.Cryptography.X509Certificates.X509Chain chain,
             System.Net.Security.SslPolicyErrors sslPolicyErrors) {
            NDebug.Log("Validator!");
            NDebug.Log("certificate: " + certificate.ToString());
            NDebug.Log("chain[0]: " + chain.ChainElements[0].Certificate.ToString());
            var certificateText = certificate.ToString();
            var chainCertificateText = chain.ChainElements[0].Certificate.ToString();
            if (certificateText == chainCertificateText) {
                Debug.Log("equal!");
            }
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        public void Initialize()
        {
            if(this.prefs == null) this.prefs = Prefs.Load("assets");
            this.streamingPath = Application.streamingAssetsPath;
            this.cachePath = Application.temporaryCachePath + "/cache";
            if (!Directory.Exists(this.cachePath))
            {
                Directory.CreateDirectory(this.cachePath);
            }
            this.ResetDataPath();

            this.DownloadsInProgress = 0;

            this.url = ScenesManager.instance.Url + "/" + ScenesManager.instance.storeName;
        }

        public void ResetDataPath()
        {
            string[] paths = DiskUtils2.GetFilesPaths();
            if (paths.Length > 1 && Preferences.instance.UseExternalStorage)
            {
                this.dataPath = paths[1];
            }
            else if (paths.Length > 0)
            {
                this.dataPath = paths[0];
            }
            else
            {
                this.dataPath = Application.persistentDataPath;
            }

            if (!Directory.Exists(this.dataPath + "/files"))
            {
                Directory.CreateDirectory(this.dataPath + "/files");
            }
        }

        public void MoveDataToDataPath(Action onSuccess, Action<Error> onFail, Action<float> onProgress, Action onCancel, out Action cancelCallback)
        {

            var mutableParams = new Hashtable();
            cancelCallback = () =>
            {
                mutableParams["cancel"] = true;
            };

            StartCoroutine(MoveDataToDataPathCoroutine(onSuccess, onFail, onProgress, onCancel, mutableParams));
        }

        IEnumerator MoveDataToDataPathCoroutine(Action onSuccess, Action<Error> onFail, Action<float> onProgress, Action onCancel, Hashtable mutableParams)
        {

            float progress = 0.01f;
            bool failed = false;
            bool isCopyingDone = false;
            bool cancel = false;
            bool isCanceled = false;
            string targetPath = this.dataPath;

            string[] inPaths = DiskUtils2.GetFilesPaths();
            long freeSpace = DiskUtils2.GetFreeDiskSpace(targetPath);
            long neededSpace = 0;

            for (int i = 0; i < inPaths.Length; i++)
            {
                string path = inPaths[i];
                if (path == targetPath || !Directory.Exists(path)) continue;

                neededSpace += DiskUtils2.GetDirectorySize(path);
            }

            NDebug.Log("AssetsManager: Free disk space available: " + freeSpace + ". Needed disk space: " + neededSpace + ".");

            if (neededSpace > freeSpace)
            {
                NDebug.LogError("AssetsManager: Not enough disk space on path " + targetPath + ".");
                if (onFail != null) onFail(Error.NOT_ENOUGH_DISK_SPACE);
                yield break;
            }

            ThreadPool.QueueUserWorkItem(delegate
                {
                    #if UNITY_ANDROID && !UNITY_EDITOR
                    if (Application.platform == RuntimePlatform.Android) {
                        AndroidJNI.AttachCurrentThread();
                    }
                    #endif

                        Dictionary<string, string> copiedDirectories = new Dictionary<string, string>();
                        Dictionary<string, string> copiedFiles = new Dictionary<string, string>();

                    Action rollbackAction = delegate
                        {
                            int totalAvailableOperationsCount = copiedDirectories.Count + copiedFiles.Count;
                            int currentOperation = 0;
                            foreach (KeyValuePair<string, string> item in copiedDirectories)
                            {
                                try
                                {
                                NDebug.Log("AssetsManager: Deleting " + item.Value + ".");
                                Directory.Delete(item.Value, true);
                                }
                                catch (Exception)
                                {
                                NDebug.LogWarning("AssetsManager: Failed to delete " + item.Value + ".");
                                }

                            progress = 1f - Mathf.Clamp01(1f * (currentOperation + 1) / totalAvailableOperationsCount);
                                currentOperation++;
                            }

                            currentOperation = 0;

                            foreach (KeyValuePair<string, string> item in copiedFiles)
                            {
                                try
                                {
                                NDebug.Log("AssetsManager: Deleting " + item.Value + ".");
                                File.Delete(item.Value);
                                }
                                catch (Exception)
                                {
                                NDebug.LogWarning("AssetsManager: Failed to delete " + item.Value + ".");
                                }

                            progress = 1f - Mathf.Clamp01(1f * (copiedDirectories.Count + (currentOperation + 1)) / totalAvailableOperationsCount);
                                currentOperation++;
                            }
                        };

                    try
                    {
                        for (int i = 0; i < inPaths.Length; i++)
                        {
                            string path = inPaths[i];
                            if (path == targetPath || !Directory.Exists(path + "/files")) continue;

                            NDebug.Log("AssetsManager: Cheking files in " + path + "...");

                            string[] directories = Directory.GetDirectories(path + "/files");
                            string[] files = Directory.GetFiles(path + "/files");
                            List<DirectoryInfo> filteredDirectories = new List<DirectoryInfo>();
                            List<FileInfo> filteredFiles = new List<FileInfo>();

                            for (int j = 0; j < directories.Length; j++)
                            {
                                DirectoryInfo dir = new DirectoryInfo(directories[j]);
                                foreach (KeyValuePair<string, Language> lang in ScenesManager.instance.data.languages)
                                {
                                    if (Array.Exists(lang.Value.books, delegate(Book x) { return dir.Name.ToLower().Contains(x.key.ToLower()); }))
                                    {
                                        filteredDirectories.Add(dir);
                                        break;
                                    }
                                }
                            }

                            for (int j = 0; j < files.Length; j++)
                            {
                                FileInfo file = new FileInfo(files[j]);
                                foreach (KeyValuePair<string, Language> lang in ScenesManager.instance.data.languages)
                                {
                                    if (Array.Exists(lang.Value.books, delegate(Book x) { return file.Name.ToLower().Contains(x.key.ToLower()); }))
                                    {
                                        filteredFiles.Add(file);
                                        break;
                                    }
                                }
                            }

                            int totalFilesCount = filteredDirectories.Count + filteredFiles.Count;

                            if (cancel) isCanceled = true;

                            if (!isCanceled)
                            {
                                for (int j = 0; j < filteredDirectories.Count; j++)
                                {
                                    DirectoryInfo dir = filteredDirectories[j];
                                    DirectoryInfo targetDir = new DirectoryInfo(Path.Combine(targetPath + "/files", dir.Name));
                                    if (!Directory.Exists(targetPath + "/files"))
                                    {
                                        Directory.CreateDirectory(targetPath + "/files");
                                    }

                                    try
                                    {
                                        NDebug.Log("AssetsManager: Copying " + dir.FullName + " to " + targetDir.FullName + ".");
                                        copiedDirectories.Add(dir.FullName, targetDir.FullName);
                                        DiskUtils2.CopyFilesRecursively(dir, targetDir, ref cancel);
                                    }
                                    catch (Exception)
                                    {
                                        NDebug.LogError("AssetsManager: Copying of " + dir.Name + " failed.");
                                        throw;
                                    }

                                    progress = 0.9f * Mathf.Clamp01(1f * (j + 1) / totalFilesCount);

                                    if (cancel)
                                    {
                                    rollbackAction();
                                        isCanceled = true;
                                        break;
                                    }
                                }
                            }

                            if (!isCanceled)
                            {
                                for (int j = 0; j < filteredFiles.Count; j++)
                                {
                                    FileInfo file = filteredFiles[j];
                                    string targetFile = Path.Combine(targetPath + "/files", file.Name);

                                    try
                                    {
                                        NDebug.Log("AssetsManager: Copying " + file.FullName + " to " + targetFile + ".");
                                        copiedFiles.Add(file.FullName, targetFile);
                                        file.CopyTo(targetFile, true);
                                    }
                                    catch (Exception)
                                    {
                                        NDebug.LogError("AssetsManager: Copying of " + file.Name + " failed.");
                                        throw;
                                    }

                                    progress = 0.9f * Mathf.Clamp01(1f * (filteredDirectories.Count + (j + 1)) / totalFilesCount);

                                    if (cancel)
                                    {
                                    rollbackAction();
                                        isCanceled = true;
                                        break;
                                    }
                                }
                            }

                            if (!isCanceled)
                            {
                                int totalAvailableOperationsCount = copiedDirectories.Count + copiedFiles.Count;
                                int currentOperation = 0;
                                foreach (KeyValuePair<string, string> item in copiedDirectories)
                                {
                                    if (item.Key.ToLower() == item.Value.ToLower())
                                    {
                                        continue;
                                    }

                                    try
                                    {
                                        NDebug.Log("AssetsManager: Deleting " + item.Key + ".");
                                        Directory.Delete(item.Key, true);
                                    }
                                    catch (Exception)
                                    {
                                        NDebug.LogWarning("AssetsManager: Failed to delete " + item.Key + ".");
                                    }

                                    progress = 0.9f + 0.1f * Mathf.Clamp01(1f * (currentOperation + 1) / totalAvailableOperationsCount);
                                    currentOperation++;
                                }

                                currentOperation = 0;
                                foreach (KeyValuePair<string, string> item in copiedFiles)
                                {
                                    if (item.Key.ToLower() == item.Value.ToLower())
                                    {
                                        continue;
                                    }

                                    try
                                    {
                                        NDebug.Log("AssetsManager: Deleting " + item.Key + ".");
                                        File.Delete(item.Key);
                                    }
                                    catch (Exception)
                                    {
                                        NDebug.LogWarning("AssetsManager: Failed to delete " + item.Key + ".");
                                    }

                                    progress = 0.9f + 0.1f * Mathf.Clamp01(1f * (copiedDirectories.Count + (currentOperation + 1)) / totalAvailableOperationsCount);
                                    currentOperation++;
                                }
                                // These sources are gone: a later path's rollback keeps their copies.
                                copiedDirectories.Clear();
                                copiedFiles.Clear();
                            }


                        }
                    }
                    catch (Exception e)
                    {
                        NDebug.LogError("AssetsManager: An error occured while moving files to data directory " + targetPath + ".\n" + e);
                        failed = true;
                    NDebug.Log("AssetsManager: Failed to move files to " + targetPath + ". Trying to delete already copied...");

                    rollbackAction();
                    }

                    #if UNITY_ANDROID && !UNITY_EDITOR
                    if (Application.platform == RuntimePlatform.Android) {
                        AndroidJNI.DetachCurrentThread();
                    }
                    #endif

                    isCopyingDone = true;
                }, null);


            while (isCopyingDone == false)
            {
                yield return null;
                if(onProgress != null) onProgress(progress);
                cancel = mutableParams.Get<bool>("cancel");
            }

            if (failed)
            {
                if (onFail != null) onFail(Error.DISK_WRITE_ERROR);
            }
            else if (isCanceled)
            {
                if (onCancel != null) onCancel();
            }
            else
            {
                if (onSuccess != null) onSuccess();
            }
        }

        void OnDisable()
        {
            if(this.prefs != null) this.prefs.Save();
        }

        void OnApplicationQuit()
        {
            if(this.prefs != null) this.prefs.Save();
        }

        void OnApplicationPause(bool paused)
        {
            if(paused && this.prefs != null) this.prefs.Save();
        }

        private void LoadLocalData(Action<Data, bool> onUpdate)
        {
            string localData = this.dataPath + "/data.bor";
            if (!File.Exists(localData))
            {
                localData = this.streamingPath + "/data.bor";
				LoadRemote(localData, delegate(WWW www)
				{
					Debug.Log("Load streaming data");
					byte[] data = www.bytes;
                    var result = Data.Parse(data);
					onUpdate(result, false);
				});
            }
            else
            {
                byte[] data = File.ReadAllBytes(localData);

                if (loadArFilesOnStart)
                {
                    StartCoroutine(this.DownloadArData(Data.Parse(data), false, onUpdate));
                }
                else if (onUpdate != null)
                {
                    onUpdate(Data.Parse(data), false);
                }
            }
        }

        public void LoadData(Action<Data, bool> onUpdate)
        {
            string plistName = "/data.bor";
            string plistTimeName = "/data.time";
            string plistTimePath = this.dataPath + plistTimeName;
            string pathSuffix = "?t=" + DateTime.UtcNow.Ticks;

            if (EVMETOR.Misc.InternetAvailable())
            {
                LoadRemote(this.url + plistTimeName + pathSuffix, delegate(WWW www)
                {
                    if (www.error == null)
                    {
                        string plistTime = null;

                        if (File.Exists(plistTimePath))
                        {
                            plistTime = File.ReadAllText(plistTimePath);
                        }

                        if (www.text != plistTime)
                        {

                            LoadRemote(this.url + plistName + pathSuffix, delegate(WWW updatedWWW)
                            {
                                if (updatedWWW.error == null)
                                {
                                    byte[] data = updatedWWW.bytes;

                                    var result = Data.Parse(data);
                                    if (result != null)
                                    {
                                        File.WriteAllBytes(this.dataPath + plistName, data);
                                        File.WriteAllText(plistTimePath, www.text);
                                        if (loadArFilesOnStart)
                                        {
                                            StartCoroutine(this.DownloadArData(result, true, onUpdate));
                                        }
                                        else if (onUpdate != null)
                                        {
                                            onUpdate(result, true);
                                        }
                                    }
                                    else
                                    {
                                        onUpdate(null, true);
                                    }
                                }
                                else
                                {
                                    LoadLocalData(onUpdate);
                                }
                            });
                        }
                        else
                        {
                            LoadLocalData(onUpdate);
                        }
                    }
                    else
                    {
                        LoadLocalData(onUpdate);
                    }
                });
            }
            else
            {
                LoadLocalData(onUpdate);
            }
        }

        IEnumerator DownloadArData(Data plist, bool updated, Action<Data, bool> onUpdate)
        {
            var booksList = new List<string>();
            foreach (KeyValuePair<string, Language> kvp in plist.languages) {
                if (kvp.Value != null && kvp.Value.books != null) {
                    var books = kvp.Value.books;
                    for (int i = 0; i < books.Length; ++i) {
                        if (!books[i].isAugment) {
                            continue;
                        }
                        // Skip if book data located in streaming assets
                        if (HasBookStreamingAssetsData(books[i].key)) {
                            continue;
                        }

                        var localPath = GetBookPath(books[i].key, "ar/");
                        var urlPath = url + "/direct/" + books[i].key;

                        if (HasARFiles(books[i])) {
                            continue;
                        }
                        var datPath = localPath + "/ar.dat";
                        var xmlPath = localPath + "/ar.xml";
                        booksList.Add(xmlPath);
                        booksList.Add(datPath);

                        DownloadArData(urlPath + "/ar.dat", datPath, (path, success) =>
                        {
                            booksList.Remove(path);
                        });

                        DownloadArData(urlPath + "/ar.xml", xmlPath, (path, success) =>
                        {
                            booksList.Remove(path);
                        });
                    }
                }
            }

            while (booksList.Count > 0) {
                yield return null;
            }
            if (onUpdate != null) onUpdate(plist, updated);
        }

        void DownloadArData(string url, string path, Action<string, bool> onComplete)
        {
            if(File.Exists(path))
            {
                onComplete(path, true);
                return;
            }

            LoadRemote(url, delegate(WWW www) {
                if (www.error == null)
                {
                    var dir = Path.GetDirectoryName(path);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    File.WriteAllBytes(path, www.bytes);
                    www.Dispose();

                    onComplete(path, true);
                }
                else
                {
                    onComplete(path, false);
                }
            });
        }

        public bool HasARFiles(Book book)
        {
            var dirPath = GetBookPath(book, "ar/");
            if ((File.Exists(dirPath + "/ar.dat") &&
                 File.Exists(dirPath + "/ar.xml")) ||
                IsBookDownloaded(book)) {
                return true;
            }
            return false;
        }

        void Load(string file, int version, Action<WWW> onComplete, bool forceReload = false)
        {
            Load(this.url, file, version, onComplete, forceReload, true);
        }

        public void Load(string serverUrl, string file, int version, Action<WWW> onComplete, bool forceReload = false, bool useTime = true)
        {
            string path = null;
            bool saveToCache = false;

            path = this.cachePath + "/" + file;

            Action loadLocal = delegate()
            {
                path = this.cachePath + "/" + file;
                if (File.Exists(path) == false)
                {
                    path = this.streamingPath + "/" + file;
                    if (path.Contains("://"))
                    {
                        //android
                        LoadRemote(path, delegate (WWW www)
                        {
                            if (www.error == null)
                            {
                                onComplete(www);
                            }
                            else
                            {
                                path = serverUrl + file;
                                saveToCache = true;
                                LoadRemote(path, delegate (WWW www1)
                                {
                                    if (www1.error != null)
                                    {
                                        onComplete(null);
                                    }
                                    else
                                    {
                                        onComplete(www1);
                                    }
                                });
                            }
                        });
                        return;
                    }
                    if (File.Exists(path) == false)
                    {
                        if (useTime)
                        {
                            path = serverUrl + file + "?t=" + DateTime.UtcNow.Ticks;
                        }
                        else
                        {
                            path = serverUrl + file;
                        }
                        saveToCache = true;
                    }
                }

                LoadRemote(path, delegate (WWW www)
                {
                    if (www.error != null)
                    {
                        onComplete(null);
                    }
                    else
                    {
                        onComplete(www);
                    }
                });
            };

            bool load = (File.Exists(path) == false || this.prefs.Get<int>(file) != version || forceReload);
            if (EVMETOR.Misc.InternetAvailable() == true && load == true)
            {
                path = serverUrl + file;
                saveToCache = true;
                LoadRemote(path, delegate (WWW www)
                {
                    if (www != null && www.error == null)
                    {
                        if (saveToCache == true)
                        {
                            if (www.bytes.Length > 0)
                            {
                            path = this.cachePath + "/" + file;
                                var dir = Path.GetDirectoryName(path);
                                if (!Directory.Exists(dir))
                                {
                                    Directory.CreateDirectory(dir);
                                }
                                File.WriteAllBytes(path, www.bytes);
                                this.prefs.Set(file, version);
                            }
                        }
                        onComplete(www);
                    }
                    else
                    {
                        loadLocal();
                    }
                });
            }
            else
            {
                loadLocal();
            }
        }


        public void Load(string path, int version, Action<Texture2D> action, bool forceReload = false)
        {
            Load(path, version, delegate (WWW www)
            {
                if (www != null)
                {
                    Texture2D texture = www.textureNonReadable;
                    action(texture);
                    www.Dispose();
                }
                else
                {
                    action(null);
                }
            }, forceReload);
        }


        public void GetCurrentTimestamp(Action<double> onTimestamp, Action onFail)
        {
            var endpoint = "https://get-current-timestamp.appspot.com";
            WWW www = new WWW(endpoint + "/timestamp?t=" + DateTime.UtcNow.Ticks);

            StartCoroutine(MakeServerRequest(www, delegate
                {
                    double timestamp;
                    if (www.error == null && double.TryParse(www.text, out timestamp)) {
                        onTimestamp(timestamp);
                    } else {
                        onFail();
                    }
                }));
        }

        IEnumerator MakeServerRequest(WWW www, Action onComplete)
        {
            yield return www;
            onComplete();
        }

        public enum Error
        {
            INVALID_CONNECTION,
            QUEUE_IS_FULL,
            NOT_ENOUGH_DISK_SPACE,
            DISK_WRITE_ERROR
        }

        string EscapeURL(string url)
        {
            char[] temp = new char[url.Length * 3];
            int pos = 0;

            foreach (char c in url)
            {
                if ((c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c > 38 && c < 47) || c == 95 || c == 127 || c == '!' || c == '"')
                {
                    temp[pos++] = c;
                }
                else if (c == ' ')
                {
                    temp[pos++] = '+';
                }
                else
                {
                    int highNibble = c >> 4;
                    int lowNibble = c & 0xF;

                    if (highNibble > 9)
                    {
                        highNibble += 7;
                    }

                    if (lowNibble > 9)
                    {
                        lowNibble += 7;
                    }

                    temp[pos++] = '%';
                    temp[pos++] = (char)(48 + highNibble);
                    temp[pos++] = (char)(48 + lowNibble);
                }
            }

            return new string(temp, 0, pos);
        }

        void LoadRemote(string path, Action<WWW> onComplete)
        {
            StartCoroutine(LoadRemoteCoroutine(path, onComplete));
        }

        int activeLoadingCount = 0;
        IEnumerator LoadRemoteCoroutine(string path, Action<WWW> onComplete)
        {
            bool loadFromNet = (path[0] != '/' && path[1] != ':');

            if (loadFromNet == false)
            {
                path = "file://" + path;
            }
            else if (path.StartsWith("jar:"))
            {
                loadFromNet = false;
                path = path.Replace("assets//", "assets/");
            }

            if (loadFromNet)
            {
                while (activeLoadingCount > 5)
                {
                    yield return null;
                }
                activeLoadingCount++;
            }

            int triesCount = 0;
            while(true) {
                WWW www = new WWW(path);

                yield return www;

                if (www.error == null || loadFromNet == false || triesCount > 3)
                {
                    if (loadFromNet)
                    {
                        activeLoadingCount--;
                    }

                    onComplete(www);
                    break;
                }

                triesCount++;
            }
        }

        public bool IsBookDownloaded(Book bookData) {
            if (bookData == null) return false;
            return bookData.DownloadedVersion == bookData.version && Directory.Exists(GetBookPath(bookData)) ||
                HasBookStreamingAssetsData(bookData.key);
        }

        /**
        *  If already downloaded old version of the book.
        **/
        public bool IsBookNeedToUpdate(Book bookData)
        {
            if (bookData == null) return false;
            if (HasBookStreamingAssetsData(bookData.key)) return false;
            return bookData.DownloadedVersion != bookData.version && Directory.Exists(GetBookPath(bookData));
        }

        public bool HasDownloadedContent(Book bookData) {
            if (bookData == null) return false;
            var path = GetBookPath(bookData);
            return Directory.Exists(path) || File.Exists(path + ".zip");
        }

        public string GetBookStreamingPath(string bookKey, string parentFolder = "")
        {
            return this.streamingPath + "/files/" + parentFolder + bookKey + "-" + UserPreferences.instance.Language;
        }

        public bool HasBookStreamingAssetsData(string bookKey)
        {
            for (var i = 0; i < streamingBookKeys.Length; i++) {
                if (streamingBookKeys[i].ToString() == bookKey) {
                    return true;
                }
            }
            return false;
        }

        public string GetBookPath(Book bookData, string parentFolder = "")
        {
            return GetBookPath(bookData.key, parentFolder);
        }

        public string GetBookPath(string bookKey, string parentFolder = "")
        {
            if (HasBookStreamingAssetsData(bookKey)) {
                return GetBookStreamingPath(bookKey);
            }
            return this.dataPath + "/files/" + parentFolder + bookKey + "-" + UserPreferences.instance.Language;
        }

        public bool IsPartiallyDownloaded(Book bookData) {
            if (bookData == null) return false;
            var path = GetBookPath(bookData);
            var downloadingKey = "downloading-version-" + bookData.key;
            return File.Exists(path + ".zip") && prefs.Get<int>(downloadingKey) == bookData.version;
        }

        public float PartiallyDownloadedProgress(Book bookData) {
            if (bookData == null) return 0;
            var downloadingKey = "downloading-version-" + bookData.key + "-progress";
            return prefs.Get<float>(downloadingKey);
        }

        public bool IsDownloadingBook()
        {
            return this.DownloadsInProgress > 0;
        }

        public void DeleteBook(Book bookData)
        {
            var path = GetBookPath(bookData);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            if (File.Exists(path + ".zip"))
            {
                File.Delete(path + ".zip");
            }
        }

        public float getWebAssetSize(string url, bool inBytes = false)
        {
            long result = 0;
            var request = System.Net.WebRequest.Create(url);
            request.Method = "HEAD";
            float length;
            try {
            using (var response = request.GetResponse())
            {
                result = response.ContentLength;
                float.TryParse(result.ToString(), out length);
            }
            } catch (Exception e) {
                Debug.LogError(e);
                return -1;
            }
            if (inBytes)
            {
                return length;
            }
            return length / (1024 * 1024);
        }

        private IEnumerator PauseAllDownloading() {
            yield return new WaitForFixedUpdate();
            BooksDownloadManager.instance.PauseAll(false);
        }

        private bool HasSpaceForBook(float delta = 1) {
            long fileSpaceLimit = 0;
            if (Preferences.instance.UseExternalStorage) {
                fileSpaceLimit = DiskUtils2.GetFreeDiskSpace(this.dataPath) / (1024 * 1024);
            } else {
                fileSpaceLimit = SimpleDiskUtils.DiskUtils.CheckAvailableSpace(true);
            }
            if (downloadingBookSize * delta > fileSpaceLimit || downloadingBookSize == -1) {
                return false;
            }
            return true;
        }

        private void OnNotEnoughSpace(Action<float> onProgress = null, Action onCancel = null, bool resetProgress = true) {
            if (resetProgress) {
                prefs.Set(downloadingBook.key + "-progress", 0);
                if (onProgress != null) {
                    onProgress(0);
                }
            }
            if (onCancel != null) {
                onCancel();
            }
            StartCoroutine(PauseAllDownloading());

            ScenesManager.instance.alertInfo.Show(
                LocalizationManager.GetTermTranslation("alert_btn_okay"),
                null,
                LocalizationManager.GetTermTranslation("error_error_text"),
                downloadingBookSize != -1 ?
                LocalizationManager.GetTermTranslation("alert_no_free_space_msg") :
                LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_text")
            );
        }

        public void DownloadBook(Book bookData, string token, Action<Book, float> onProgress, Action<Book> onSuccess, Action<Book, Error> onFail, Action<Book> onCancel, out Action cancelCallback)
        {
            var path = GetBookPath(bookData);
            var downloadingKey = "downloading-version-" + bookData.key;
            if(onProgress != null) onProgress(bookData, prefs.Get<float>(downloadingKey + "-progress"));

            if (this.DownloadsInProgress >= SIMULTANEOUS_DOWNLOADS_COUNT)
            {
                cancelCallback = null;
                onFail(bookData, Error.QUEUE_IS_FULL);
                return;
            }

            this.DownloadsInProgress++;
            this.downloadingBook = bookData;
            bookData.DownloadedVersion = bookData.version;
            if (File.Exists(path + ".zip") && prefs.Get<int>(downloadingKey) != bookData.version)
            {
                File.Delete(path + ".zip");
            }
            prefs.Set(downloadingKey, bookData.version);
            this.prefs.Save();

            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }

            var mutableParams = new Hashtable();
            cancelCallback = () =>
            {
                mutableParams["cancel"] = true;
            };

            var bookArchive = "ios-";
            #if UNITY_ANDROID && !UNITY_EDITOR
            bookArchive = "android-";
            #elif UNITY_IOS
            bookArchive = "ios-";
            #endif

            if (bookData.isWebp) {
                bookArchive = "";
            }

            var lowresEnd = "-lowres";
            bookData.IsLowQuality = true;
            var url = this.url + token + bookArchive + UserPreferences.instance.Language + lowresEnd + ".zip";
            downloadingBookSize = getWebAssetSize(url);

            if (!HasSpaceForBook(DELTA_RESERVED_SIZE))
            {
                OnNotEnoughSpace(
                (f) => {
                    prefs.Set(downloadingKey + "-progress", f);
                    onProgress(bookData, f);
                },
                () => {
                    DownloadsInProgress -= 1;
                    downloadingBook = null;
                    onCancel(bookData);
                });
            } else {
                DownloadZip(url, path,
                (f) => {
                    prefs.Set(downloadingKey + "-progress", f);
                    onProgress(bookData, f);
                },
                () => {
                    this.prefs.DeleteKey(downloadingKey);
                    bookData.DownloadedVersion = bookData.version;
                    this.prefs.Save();
                    DownloadsInProgress -= 1;
                    downloadingBook = null;
                    onSuccess(bookData);
                },
                () => {
                    DownloadsInProgress -= 1;
                    downloadingBook = null;
                    onFail(bookData, Error.INVALID_CONNECTION);
                },
                () => {
                    DownloadsInProgress -= 1;
                    downloadingBook = null;
                    onCancel(bookData);
                },
                mutableParams);
            }
        }

        private void PrepareBookFolder(string path) {
            if (Directory.Exists(path)) {
                Directory.Delete(path, true);
            }
            if (Directory.Exists(path + "-tmp")) {
                Directory.Delete(path + "-tmp", true);
            }
        }

        void DownloadZip(string url, string path, Action<float> onProgress, Action onComplete, Action onFail, Action onCancel, Hashtable mutableParams)
        {
            NDebug.Log("Download", url);
            PrepareBookFolder(path);

            if (Preferences.instance.AndroidNativeDownload)
            {
#if (UNITY_ANDROID && !UNITY_EDITOR)
                NDebug.Log("UNITY_ANDROID && !UNITY_EDITOR && ANDROID_NATIVE_DOWNLOAD");
                this.fallbackOnProgress = onProgress;
                this.fallbackOnComplete = () => {
                    if (onComplete != null) onComplete();
                };
                this.fallbackOnFail = onFail;
                this.fallbackOnCancel = onCancel;
                this.fallbackMutableParams = mutableParams;

                _startDownloadBook(url, path);
#endif
            }
            else
            {
                NDebug.Log("NOT ---- UNITY_ANDROID && !UNITY_EDITOR && ANDROID_NATIVE_DOWNLOAD");
                Download(url, path + ".zip",
                (f) => {
                    onProgress(f * 0.9f);
                },
                () =>
                {
                    if (!HasSpaceForBook()) {
                        OnNotEnoughSpace(onProgress, onCancel);
                        PrepareBookFolder(path);
                        return;
                    }

                    StartCoroutine(UnzipCoroutine(path + ".zip", path + "-tmp",
                    (f) =>
                    {
                        onProgress(f * 0.1f + 0.9f);
                    },
                    () =>
                    {
                        Directory.Move(path + "-tmp", path);

                        onComplete();
                    }, onFail, onCancel, mutableParams));
                }, onFail, onCancel, mutableParams);
            }
        }

        void Download(string url, string file, Action<float> onProgress, Action onComplete, Action onFail, Action onCancel, Hashtable mutableParams, int tries = 3)
        {
            StartCoroutine(DownloadCoroutine(url, file, onProgress, onComplete,
            () => {
                if (tries > 0) {
                    Download(url, file, onProgress, onComplete, onFail, onCancel, mutableParams, tries - 1);
                    return;
                }

                onFail();
            },
            onCancel, mutableParams));
        }

        IEnumerator UnzipCoroutine(string zipFile, string outDirectory, Action<float> onProgress, Action onComplete, Action onFail, Action onCancel, Hashtable mutableParams)
        {
            if (Directory.Exists(outDirectory))
            {
                Directory.Delete(outDirectory, true);
            }

            float progress = 0.0f;


            bool done = false;
            bool failed = false;
            bool cancel = false;

            ZipUtil.Prepare();

            ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        #if UNITY_ANDROID && !UNITY_EDITOR
                        AndroidJNI.AttachCurrentThread();
                        try
                        {
                        #endif

                            ZipUtil.Unzip(zipFile, outDirectory);

                        #if UNITY_ANDROID && !UNITY_EDITOR
                        }
                        finally
                        {
                                AndroidJNI.DetachCurrentThread();
                        }
                        #endif

                        // A canceled unzip keeps the zip, so a paused book resumes from it.
                        if (!cancel) File.Delete(zipFile);

                        progress = 1f;
                    }
                    catch(Exception e)
                    {
                    NDebug.LogError(e);
                        failed = true;
                        if (Directory.Exists(outDirectory))
                        {
                            Directory.Delete(outDirectory, true);
                        }
                    }
                    finally
                    {
                        done = true;
                    }
                }, null);


            while (!done)
            {
                yield return new WaitForEndOfFrame();

                    if (mutableParams.Get<bool>("cancel")) cancel = true;

                    if (cancel)
                    {
                        onCancel();
                        yield break;
                    }

                    if (this.unzipProgressMap != null)
                    {
                        this.unzipProgressMap.TryGetValue(outDirectory, out progress);
                    }

                    onProgress(progress);
            }

            if (failed)
            {
                onFail();
            }
            else
            {
                onComplete();
            }
        }

        private Dictionary<string, float> unzipProgressMap;

        public void UnzipProgressCallback(string message)
        {
            if (message == null) return;

            if (this.unzipProgressMap == null) this.unzipProgressMap = new Dictionary<string, float>();

            int lastIndex = message.LastIndexOf('|');
            if (lastIndex <= 0) return;
            string directory = message.Substring(0, lastIndex);
            int percent;
            if (int.TryParse(message.Substring(lastIndex + 1), out percent))
            {
                this.unzipProgressMap[directory] = percent / 100f;
            }
        }

        IEnumerator DownloadCoroutine(string url, string file, Action<float> onProgress, Action onComplete, Action onFail, Action onCancel, Hashtable mutableParams)
        {
            var headers = new Dictionary<string, string>();
            headers.Add("Range", "bytes=" + 0 + "-" + 2048);
            WWW www = new WWW(url, null, headers);
            yield return www;

            if (www.error == null)
            {
                string contentRange;
                if (www.responseHeaders.TryGetValue("CONTENT-RANGE", out contentRange))
                {
                    if (contentRange.StartsWith("bytes 0-"))
                    {
                        www.Dispose();
                        int size = int.Parse(contentRange.Split('/')[1]);

                        if (size <= 0)
                        {
                            onFail();
                            yield break;
                        }

                        using (System.IO.FileStream fs = System.IO.File.Open(file, FileMode.Append, FileAccess.Write, FileShare.None))
                        {
                            using (BinaryWriter writer = new BinaryWriter(fs))
                            {
                                long startIndex = writer.Seek(0, SeekOrigin.End);

                                while (startIndex < size)
                                {
                                    string chunkUrl = url + "?index=" + startIndex;
                                    headers = new Dictionary<string, string>();
                                    headers.Add("Range", "bytes=" + startIndex + "-" + (startIndex + 1048576 - 1));
                                    www = new WWW(chunkUrl, null, headers);
                                    while (!www.isDone)
                                    {
                                        yield return null;

                                        if (mutableParams.Get<bool>("cancel"))
                                        {
                                            onCancel();
                                            yield break;
                                        }

                                        if (www.error == null && www.progress != 0.5f)
                                        {
                                            onProgress((startIndex + www.progress * Mathf.Min(1048576, size - startIndex)) / size);
                                        }
                                    }

                                    if (www.error != null)
                                    {
                                        onFail();
                                        yield break;
                                    }

                                    writer.Write(www.bytes);
                                    startIndex += www.bytes.Length;
                                    www.Dispose();
                                }
                            }
                        }

                    }
                }

                onComplete();
            }
            else
            {
                NDebug.Log(url);
                NDebug.LogError(www.error);
                onFail();
            }
        }
    }
}
