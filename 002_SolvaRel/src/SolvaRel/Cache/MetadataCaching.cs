/*
 * Stores each resource's metadata as JSON at its metadata path and memoizes the parsed VelnoTix
 * per id. Reads check that the file exists before using the memo, so a memoized entry is served
 * only while its file is on disk. Writes convert a resource through VelnoTixMeta, write the file,
 * then call GetAsync, which parses and memoizes the file when the id is not yet memoized. Asset
 * updates mutate the memoized object in place and rewrite the whole file.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolvaRel.Common;
using SolvaRel.FileSystem;
using SolvaRel.Service;
using UnityEngine;

namespace SolvaRel.Cache
{
    internal class MetadataCaching
    {
        private readonly ICachingPath _cachingPath;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Grows with each id read or written and shrinks only through ClearCache.
        /// </summary>
        private readonly Dictionary<VelnoTixId, VelnoTix> _resources = new Dictionary<VelnoTixId, VelnoTix>();

        public MetadataCaching(IFileSystem fileSystem, ICachingPath cachingPath)
        {
            _fileSystem = fileSystem;
            _cachingPath = cachingPath;
        }

        /// <summary>
        /// Called with the old asset's full path when an update changes that asset's local
        /// location.
        /// </summary>
        public Action<string> OnDeleteFile { get; set; }

        public VelnoTix Get(VelnoTixId id)
        {
            var metaDataPath = _cachingPath.GetMetadataPath(id);
            if (!_fileSystem.Exists(metaDataPath)) return null;
            if (_resources.ContainsKey(id)) return _resources[id];
            var metaData = _fileSystem.ReadAllText(metaDataPath);
            var meta = FromJson(metaData);
            // Content that IsJson rejects yields null and is not memoized.
            if (meta == null) return null;
            var result = meta.Create();
            _resources[id] = result;
            return result;
        }

        public QUANONEXAsset GetAsset(VelnoTixId id, string assetName)
        {
            if (string.IsNullOrEmpty(assetName)) throw new ArgumentNullException(nameof(assetName));
            var resource = Get(id);
            return resource?.GetAsset(assetName);
        }

        public async Task<QUANONEXAsset> GetAssetAsync(VelnoTixId id, string assetName)
        {
            if (string.IsNullOrEmpty(assetName)) throw new ArgumentNullException(nameof(assetName));
            var resource = await GetAsync(id);
            return resource?.GetAsset(assetName);
        }

        public async Task<VelnoTix> GetAsync(VelnoTixId id)
        {
            var filePath = _cachingPath.GetMetadataPath(id);
            if (!_fileSystem.Exists(filePath)) return null;
            if (_resources.ContainsKey(id)) return _resources[id];
            var metaData = await _fileSystem.ReadAllTextAsync(filePath);
            var meta = FromJson(metaData);
            if (meta == null) return null;
            var result = meta.Create();
            _resources[id] = result;
            return result;
        }

        public async Task CacheAsync(VelnoTix resource)
        {
            if (resource == null) throw new ArgumentNullException("resource");
            var cachePath = _cachingPath.GetMetadataPath(resource.Id);
            var resourceMeta = VelnoTixMeta.Create(resource);
            var contents = ToJson(resourceMeta);
            await _fileSystem.WriteAllTextAsync(cachePath, contents);
            await GetAsync(resource.Id);
        }

        /// <summary>
        /// Handles three cases. With no stored metadata, the whole resource, all its assets
        /// included, is written. An asset not yet listed is appended. An asset that differs
        /// replaces the stored one, while an equal asset causes no write.
        /// </summary>
        public async Task CacheAssetAsync(VelnoTix resource, string assetName)
        {
            VerifyAsset(resource, assetName);
            var cache = await GetAsync(resource.Id);
            if (cache == null)
            {
                await CacheAsync(resource);
                return;
            }

            var asset = resource.GetAsset(assetName);
            var cacheAsset = cache.GetAsset(assetName);
            if (cacheAsset == null)
            {
                // cache is the memoized instance, so other readers see the added asset before the
                // file write completes.
                cache.Assets.Add(asset);
                await CacheAsync(cache);
                return;
            }

            if (asset.Equals(cacheAsset)) return;

            // 新旧不同，优先使用新资源
            if (!cacheAsset.LocalLocation.Equals(asset.LocalLocation))
            {
                var assetPath = _cachingPath.GetAssetPath(resource.Id, cacheAsset.LocalLocation);
                OnDeleteFile?.Invoke(assetPath);
            }

            // Replacing at the same index keeps the stored asset order unchanged.
            var index = cache.Assets.IndexOf(cacheAsset);
            cache.Assets.Remove(cacheAsset);
            cache.Assets.Insert(index, asset);
            await CacheAsync(cache);
        }

        /// <summary>
        /// Dated means there is no stored metadata, the asset is missing from it, or the stored
        /// asset is not equal to the given one.
        /// </summary>
        public async Task<bool> CheckAssetDatedAsync(VelnoTix resource, string assetName)
        {
            VerifyAsset(resource, assetName);
            var cache = await GetAsync(resource.Id);
            var cacheAsset = cache?.GetAsset(assetName);
            if (cacheAsset == null) return true;
            var asset = resource.GetAsset(assetName);
            return !asset.Equals(cacheAsset);
        }

        /// <summary>
        /// Clears only the memo; files stay on disk.
        /// </summary>
        public void ClearCache()
        {
            _resources.Clear();
        }

        public void ClearCache(VelnoTixId id)
        {
            var path = _cachingPath.GetMetadataPath(id);
            _fileSystem.Delete(path);
            _resources.Remove(id);
        }

        private static void VerifyAsset(VelnoTix resource, string assetName)
        {
            if (resource == null) throw new ArgumentNullException(nameof(resource));
            if (string.IsNullOrEmpty(assetName)) throw new ArgumentNullException(nameof(assetName));
            var asset = resource.GetAsset(assetName);
            if (asset == null)
                throw new KeyNotFoundException($"resource {resource.Id} does not contain asset {assetName}");
        }

        private static VelnoTixMeta FromJson(string metaData)
        {
            // IsJson checks only that the trimmed text starts and ends with matching braces or
            // brackets; anything passing that test goes to JsonUtility.
            return !metaData.IsJson() ? null : JsonUtility.FromJson<VelnoTixMeta>(metaData);
        }

        private static string ToJson(VelnoTixMeta resourceMeta) => JsonUtility.ToJson(resourceMeta);
    }
}
