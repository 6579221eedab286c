using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BookStore.Tests
{
    public class DiskUtils2Tests : EngineTest
    {
        static DriveInfo DriveOf(string path)
        {
            string full = Path.GetFullPath(path);
            return DriveInfo.GetDrives().Where(d => full.StartsWith(d.RootDirectory.FullName, StringComparison.Ordinal))
                .OrderByDescending(d => d.RootDirectory.FullName.Length).First();
        }

        [Fact]
        public void DiskSpaceIsTheVolumesRealByteCount()
        {
            DriveInfo drive = DriveOf(Application.persistentDataPath);
            long free = DiskUtils2.GetFreeDiskSpace("");
            Assert.InRange(free, drive.AvailableFreeSpace - (64L << 20), drive.AvailableFreeSpace + (64L << 20));
            Assert.Equal(drive.TotalSize, DiskUtils2.GetTotalDiskSpace());
            Assert.InRange(DiskUtils2.GetFreeDiskSpace(root), free - (64L << 20), free + (64L << 20));
        }

        [Fact]
        public void FreeSpaceOfAMissingFolderIsMinusOne()
        {
            Assert.Equal(-1, DiskUtils2.GetFreeDiskSpace(Path.Combine(root, "missing")));
        }

        [Fact]
        public void FilesPathsAreBothFoldersOfTheDevice()
        {
            string[] paths = DiskUtils2.GetFilesPaths();
            Assert.Equal(2, paths.Length);
            Assert.Equal(Application.persistentDataPath, paths[0]);
            Assert.NotEqual(paths[0], paths[1]);
            Assert.StartsWith(Application.dataRoot, paths[1]);
            Assert.True(Directory.Exists(paths[1]));
        }

        [Fact]
        public void CopyFilesRecursivelyCopiesTheTreeAndOverwrites()
        {
            WriteFile("src/a.txt", "new");
            WriteFile("src/sub/deep/b.txt", "bb");
            WriteFile("dst/a.txt", "old");
            bool cancel = false;
            DiskUtils2.CopyFilesRecursively(Path.Combine(root, "src"), Path.Combine(root, "dst"), ref cancel);
            Assert.Equal("new", File.ReadAllText(Path.Combine(root, "dst/a.txt")));
            Assert.Equal("bb", File.ReadAllText(Path.Combine(root, "dst/sub/deep/b.txt")));
            Assert.Equal(5, DiskUtils2.GetDirectorySize(Path.Combine(root, "dst")));
        }

        [Fact]
        public void CancelledCopyStopsBeforeTheNextItem()
        {
            WriteFile("src/a.txt", "a");
            WriteFile("src/sub/b.txt", "b");
            bool cancel = true;
            DiskUtils2.CopyFilesRecursively(Path.Combine(root, "src"), Path.Combine(root, "dst"), ref cancel);
            Assert.True(Directory.Exists(Path.Combine(root, "dst")));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(root, "dst")));
        }

        [Fact]
        public void DirectorySizeOfAMissingFolderThrows()
        {
            Assert.Throws<DirectoryNotFoundException>(() => DiskUtils2.GetDirectorySize(Path.Combine(root, "missing")));
        }
    }
}
