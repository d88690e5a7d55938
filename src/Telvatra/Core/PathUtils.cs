using System.IO;

namespace Telvatra.Core
{
    public static class PathUtils
    {
        /// <summary>
        /// The path of path as seen from basePath, e.g. "/a/b/c.txt" from "/a" gives "b/c.txt".
        /// </summary>
        public static string MakeRelativePath(string path, string basePath)
        {
            return Path.GetRelativePath(basePath, path);
        }

        public static string CombinePath(params string[] paths)
        {
            return Path.Combine(paths);
        }

        public static string GetCanonicalPath(string path)
        {
            return Path.GetFullPath(path);
        }

        public static string ConvertPathSeparatorToUnix(string path)
        {
            return path.Replace('\\', '/');
        }
    }
}
