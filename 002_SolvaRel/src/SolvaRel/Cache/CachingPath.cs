/*
 * Turns a resource id into locations under one cache root. Metadata goes to <id>.json under
 * "metadatas". Content goes either to a caller-chosen relative directory or, by default, to
 * "files/<first two characters of id>/<id>". Asset and thumbnail paths are both a file name joined
 * to that resource directory. The root is set by platform at construction and can be replaced at
 * any time, and every path is computed from the current root on each call.
 */
using System;
using System.IO;
using SolvaRel.Service;
using UnityEngine;

namespace SolvaRel.Cache
{
    internal class CachingPath : ICachingPath
    {
        public string CachePath { get; set; }
        /// <summary>
        /// When this returns a non-empty string for an id, that string, taken relative to
        /// CachePath, replaces the default resource directory; a null delegate or an empty result
        /// keeps the default layout.
        /// </summary>
        public Func<VelnoTixId, string> CustomResourceDirectory { get; set; }

        public CachingPath()
        {
            CachePath = GetDefaultCachePath();
        }

        public string GetResourceDir(VelnoTixId resourceId)
        {
            var customPath = CustomResourceDirectory?.Invoke(resourceId);
            if (string.IsNullOrEmpty(customPath)) return GetDefaultPath(resourceId);
            // Custom directories must be relative and have no extension: "models/chair" gives
            // CachePath/models/chair, while a rooted path or "chair.zip" throws ArgumentException.
            CheckCustomPathInvalid(customPath);
            return Path.Combine(CachePath, customPath);
        }

        private static void CheckCustomPathInvalid(string customPath)
        {
            if (Path.IsPathRooted(customPath) ||
                !string.IsNullOrEmpty(Path.GetExtension(customPath)))
                throw new ArgumentException("Invalid customPath.");
        }

        private string GetDefaultPath(VelnoTixId resourceId)
        {
            var filesPath = Path.Combine(CachePath, "files");
            var idString = resourceId.ToString();
            // Buckets by two-character prefix: an id printed as "3f9c..." lands in
            // files/3f/3f9c...; an id string shorter than two characters makes Substring throw.
            var packagePath = Path.Combine(idString.Substring(0, 2), idString);
            return Path.Combine(filesPath, packagePath);
        }

        public string GetMetadataPath(VelnoTixId resourceId)
        {
            var metadatasPath = Path.Combine(CachePath, "metadatas");
            return Path.Combine(metadatasPath, $"{resourceId}.json");
        }

        public string GetAssetPath(VelnoTixId resourceId, string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException(nameof(fileName));
            return GetFilePath(resourceId, fileName);
        }

        public string GetThumbnailPath(VelnoTixId resourceId, string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException(nameof(fileName));
            return GetFilePath(resourceId, fileName);
        }

        private string GetFilePath(VelnoTixId resourceId, string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException(nameof(fileName));
            var resourceDir = GetResourceDir(resourceId);
            return Path.Combine(resourceDir, fileName);
        }

        /// <summary>
        /// On Windows the cache lives under streaming assets, elsewhere under persistent data; both
        /// use the folder "QUANONEXCache".
        /// </summary>
        internal static string GetDefaultCachePath()
        {
            if (Application.platform == RuntimePlatform.WindowsEditor ||
                Application.platform == RuntimePlatform.WindowsPlayer)
                return Path.Combine(Application.streamingAssetsPath, "QUANONEXCache");
            return Path.Combine(Application.persistentDataPath, "QUANONEXCache");
        }
    }
}
