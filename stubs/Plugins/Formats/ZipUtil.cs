// Stand-in for the native ZipUtil plugin the store uses to unpack downloaded books
// (ZipUtil.Prepare, ZipUtil.Unzip(zipPath, outDirectory)), over System.IO.Compression.ZipFile.
// Entries are written into outDirectory (created if missing; existing files are replaced).
using System.IO.Compression;

public static class ZipUtil
{
    // The native plugin readies itself here; ZipFile needs nothing.
    public static void Prepare()
    {
    }

    public static void Unzip(string zipFilePath, string location)
    {
        ZipFile.ExtractToDirectory(zipFilePath, location, true);
    }
}
