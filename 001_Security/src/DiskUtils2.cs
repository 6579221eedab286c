using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class DiskUtils2
{
	//Get Android API version
	static int GetAndroidVersion()
	{
		// SDK_INT is read on every call; nothing here caches it.
		AndroidJavaClass build = new AndroidJavaClass("android.os.Build$VERSION");
		return build.GetStatic<int>("SDK_INT");
	}

	//Get free disk space
	static long GetAndroidFreeSpace(string path)
	{
		int sdkVer = GetAndroidVersion();
		// Below API 18 StatFs only has the int getters. From 18 on, the Long variants keep block
		// counts on large volumes from overflowing.
		string getAvBlocks = sdkVer < 18 ? "getAvailableBlocks" : "getAvailableBlocksLong";
		string getBlockSize = sdkVer < 18 ? "getBlockSize" : "getBlockSizeLong";
	
		AndroidJavaObject statFs = new AndroidJavaObject("android.os.StatFs", path);
		long availBlocks = statFs.Call<long>(getAvBlocks);
		long blockSize = statFs.Call<long>(getBlockSize);

		// The result is in bytes. For example, 1,000,000 available blocks of 4096 bytes give
		// 4,096,000,000.
		return availBlocks * blockSize; // Free space = blocks count * block size
	}

	//Get total disk space
	static long GetAndroidTotalSpace(string path)
	{
		int sdkVer = GetAndroidVersion();
		string getBlocks = sdkVer < 18 ? "getBlockCount" : "getBlockCountLong";
		string getBlockSize = sdkVer < 18 ? "getBlockSize" : "getBlockSizeLong";
		
		AndroidJavaObject statFs = new AndroidJavaObject("android.os.StatFs", path);
		long blocks = statFs.Call<long>(getBlocks);
		long blockSize = statFs.Call<long>(getBlockSize);
		
		return blocks * blockSize;//Total space = blocks count * block size
	}

	//Get only existing at the moment external apps directories that have the same lifecycle as app
	//Android file system is case-sensitive
	static string[] GetAndroidFilesPaths()
	{
		int sdkVer = GetAndroidVersion();
		// getExternalFilesDirs exists only from API 19. Older devices go straight to the
		// persistentDataPath fallback.
		if (sdkVer >= 19)
		{
			AndroidJavaClass upClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activityContext = upClass.GetStatic<AndroidJavaObject>("currentActivity");
			
			AndroidJavaObject[] dirs = activityContext.Call<AndroidJavaObject[]>("getExternalFilesDirs", null);//null - because it's illegal to pass no arguments here
			List<string> pathsList = new List<string>();
			for (int i = 0; i < dirs.Length; i++)
			{
				// An unmounted volume's entry is null.
				string path = dirs[i] != null ? dirs[i].Call<string>("getAbsolutePath") : null;
				// Only non-empty paths are kept. If none remain, the single persistentDataPath
				// fallback below is returned.
				if (!string.IsNullOrEmpty(path))
				{
					pathsList.Add(path);
				}
			}
			
			if (pathsList.Count > 0)
			{
				return pathsList.ToArray();
			}
		}
		
		return new string[] {Application.persistentDataPath};
	}

	/// <summary>
	/// A null or empty path means persistentDataPath. Returns free bytes, or -1 if the query
	/// throws.
	/// </summary>
	public static long GetFreeDiskSpace(string path = "")
	{
		if (string.IsNullOrEmpty(path))
		{
			path = Application.persistentDataPath;
		}

		long freeDiskSpace = -1;
		try
		{
			freeDiskSpace = GetAndroidFreeSpace(path);
		}
		catch (System.Exception ex)
		{
			NDebug.LogError("DiskUtil: Error occured while trying to get available disk space\n" + ex);
		}
		
		return freeDiskSpace;
	}

	/// <summary>
	/// Always measures the volume holding persistentDataPath. -1 means the query failed.
	/// </summary>
	public static long GetTotalDiskSpace()
	{
		long totalDiskSpace = -1;
		string path = Application.persistentDataPath;
		try
		{			
			totalDiskSpace = GetAndroidTotalSpace(path);
		}
		catch (System.Exception ex)
		{
			Debug.LogError("DiskUtil: Error occured while trying to get total disk space\n" + ex);
		}
		
		return totalDiskSpace;
	}

	//Get only existing at the moment external apps directories that have the same lifecycle as app
	//Android file system is case-sensitive
	public static string[] GetFilesPaths()
	{
		// Never returns an empty array, because failures and empty results both fall back to
		// persistentDataPath.
		try
		{
			return GetAndroidFilesPaths();
		}		
		catch (System.Exception ex)
		{
			Debug.LogError("DiskUtils: Error occured while trying to get app external files paths. Application.persistentDataPath will be used.\n" + ex);
		}

		return new string[] {Application.persistentDataPath};
	}

	//Try to copy all files recursively
	public static void CopyFilesRecursively(string source, string target, ref bool cancel)
	{
		CopyFilesRecursively(new DirectoryInfo(source), new DirectoryInfo(target), ref cancel);
	}
	
	/// <summary>
	/// cancel is checked before each subfolder and file. A cancelled copy stops between items and
	/// leaves what was already copied. Within a folder, subfolders go first, and existing target
	/// files are overwritten.
	/// </summary>
	public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target, ref bool cancel)
	{
		target.Create();
		foreach (DirectoryInfo dir in source.GetDirectories())
		{
			if (cancel)
			{
				return;
			}
			
			CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name), ref cancel);
		}
		
		foreach (FileInfo file in source.GetFiles())
		{
			if (cancel)
			{
				return;
			}
			
			file.CopyTo(Path.Combine(target.FullName, file.Name), true);
		}
	}

	//DirectoryInfo - info stored about selected directory on the file system
	//Get all dir info recursively
	//Very slow for a big amount of files/sub directories
	public static long GetDirectorySize(string dirPath)
	{
		return GetDirectorySize(new DirectoryInfo(dirPath));
	}

	/// <summary>
	/// Sums file lengths in bytes through all subfolders. A missing or unreadable folder throws
	/// rather than giving zero.
	/// </summary>
	public static long GetDirectorySize(DirectoryInfo directory)
	{
		//Add file sizes.
		long size = 0;  
		FileInfo[] fileInfos = directory.GetFiles();
		foreach (FileInfo fileInfo in fileInfos)
		{
			size += fileInfo.Length;
		}
		
		//Add subdirectory sizes.
		DirectoryInfo[] directories = directory.GetDirectories();
		foreach (DirectoryInfo directoryInfo in directories)
		{
			size += GetDirectorySize(directoryInfo);
		}
		
		return size;
	}
}
