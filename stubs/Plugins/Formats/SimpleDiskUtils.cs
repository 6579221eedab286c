// Stand-in for the Simple Disk Utils plugin (SimpleDiskUtils.DiskUtils): the free space, in MB,
// of the drive holding Application.persistentDataPath, from System.IO.DriveInfo. The argument
// (external storage or not) makes no difference on a desktop.
using System.IO;
using UnityEngine;

namespace SimpleDiskUtils
{
    public static class DiskUtils
    {
        public static int CheckAvailableSpace(bool isExternalStorage = true)
        {
            long bytes = new DriveInfo(Path.GetFullPath(Application.persistentDataPath)).AvailableFreeSpace;
            return (int)System.Math.Min(bytes / (1024 * 1024), int.MaxValue);
        }
    }
}
