/*
 * Drops a path's extension but keeps its directory, joined with the platform separator, so
 * "a/b.txt" gives "a/b".
 */
using System.IO;

public static class Helper
{
    public static string GetFullPathWithoutExtension(string path)
    {
        return Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
    }
}
