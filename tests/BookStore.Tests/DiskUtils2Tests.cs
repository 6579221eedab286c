/*
 * Checks the disk helpers on a tree under root: the recursive copy overwrites existing files and
 * creates nested folders, it copies nothing once its by-reference cancel flag is set, and the
 * free-space query answers -1 for a folder that does not exist.
 */
using System.IO;
using Xunit;

namespace BookStore.Tests
{
    public class DiskUtils2Tests : EngineTest
    {
        [Fact]
        public void CopyOverwritesTheTreeAndStopsOnCancelAndAMissingFolderHasNoFreeSpace()
        {
            WriteFile("src/a.txt", "new");
            WriteFile("src/sub/deep/b.txt", "bb");
            WriteFile("dst/a.txt", "old");
            bool cancel = false;
            DiskUtils2.CopyFilesRecursively(Path.Combine(root, "src"), Path.Combine(root, "dst"), ref cancel);
            Assert.Equal("new", File.ReadAllText(Path.Combine(root, "dst/a.txt")));
            Assert.Equal("bb", File.ReadAllText(Path.Combine(root, "dst/sub/deep/b.txt")));
            // The 5 bytes are "new" (3) plus "bb" (2), so none of the old a.txt's bytes remain
            // after the overwrite.
            Assert.Equal(5, DiskUtils2.GetDirectorySize(Path.Combine(root, "dst")));

            cancel = true;
            DiskUtils2.CopyFilesRecursively(Path.Combine(root, "src"), Path.Combine(root, "cancelled"), ref cancel);
            // The cancelled copy still leaves its destination folder in place, since
            // GetFileSystemEntries reads it, but puts nothing in it.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(root, "cancelled")));

            Assert.Equal(-1, DiskUtils2.GetFreeDiskSpace(Path.Combine(root, "missing")));
        }
    }
}
