/*
 * Converts paths between absolute form and form relative to BaseDir, always returning forward
 * slashes; NormalizeDir also adds a trailing slash.
 */
using System;
using System.IO;
using SolvaRel;
using SolvaRel.Main;

namespace SolvaRel.Vfs.Pack
{
    internal class PathTransfer : IPathTransfer
    {
        public string BaseDir { get; set; }

        public string GetRelativePath(string filePath)
        {
            // Relative input is returned with only its slashes normalized.
            if (!Path.IsPathRooted(filePath))
                return NormalizePath(filePath);

            // BaseDir needs a trailing slash, which NormalizeDir supplies. For BaseDir "C:/data/"
            // and "C:/data/a/b.txt", the result is "a/b.txt".
            var baseUri = new Uri(BaseDir);
            var directoryUri = new Uri(filePath);

            var relativeUri = baseUri.MakeRelativeUri(directoryUri);
            // Unescaping turns encoded characters such as %20 back into spaces.
            return NormalizePath(Uri.UnescapeDataString(relativeUri.ToString()));
        }

        public string GetAbsolutePath(string filePath)
        {
            if (Path.IsPathRooted(filePath))
            {
                return NormalizePath(filePath);
            }

            var absPath = Path.Combine(BaseDir, filePath);
            // GetFullPath resolves dot segments: BaseDir "/data/" plus "x/../y.bin" gives
            // "/data/y.bin".
            return NormalizePath(Path.GetFullPath(absPath));
        }

        public string NormalizeDir(string folderPath)
        {
            var path = NormalizePath(folderPath);
            if (!path.EndsWith("/"))
                path += "/";
            return path;
        }

        private string NormalizePath(string filePath)
        {
            // Null or empty input gives an empty string, so NormalizeDir(null) returns "/".
            if (string.IsNullOrEmpty(filePath))
                return string.Empty;
            return filePath.Contains("\\") ? filePath.Replace("\\", "/") : filePath;
        }
    }
}
