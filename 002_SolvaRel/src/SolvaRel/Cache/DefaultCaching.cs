/*
 * Answers whether a resource's assets are on disk and where, by chaining three collaborators.
 * MetadataCaching supplies an asset's local file name from stored metadata, ICachingPath turns
 * that name into a full path, and IFileSystem checks that the file exists. An asset counts as
 * cached only when both its metadata entry and its file are present; otherwise the path lookups
 * return string.Empty. CachePath and CustomResourceDirectory are forwarded to the same
 * ICachingPath instance that MetadataCaching holds, so changing them moves both metadata and
 * content lookups. Clearing deletes directories first and drops metadata only after that deletion
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolvaRel.FileSystem;
using SolvaRel.Main;
using SolvaRel.Service;
using SolvaRel.Tag;

namespace SolvaRel.Cache
{
    internal class DefaultCaching : ICaching
    {
        private readonly IFileSystem _fileSystem;
        private readonly MetadataCaching _metadataCaching;
        private readonly ICachingPath _cachingPath;
        private string _cachePath;
        public string CachePath
        {
            get => _cachingPath.CachePath;
            set => _cachingPath.CachePath = value;
        }
        public Func<VelnoTixId, string> CustomResourceDirectory
        {
            get => _cachingPath.CustomResourceDirectory;
            set => _cachingPath.CustomResourceDirectory = value;
        }

        public DefaultCaching(IContext ctx) : this(ctx.GetService<IFileSystem>(), ctx.GetService<ICachingPath>())
        {
        }

        internal DefaultCaching(IFileSystem fileSystem, ICachingPath cachingPath)
        {
            _fileSystem = fileSystem;
            _cachingPath = cachingPath;
            // Hooks file deletion into metadata updates, so when an asset's local location
            // changes, the previous file is removed.
            _metadataCaching = new MetadataCaching(_fileSystem, cachingPath) { OnDeleteFile = OnDeleteFile };
        }

        public VelnoTix GetResource(VelnoTixId resourceId)
        {
            return _metadataCaching.Get(resourceId);
        }

        public async Task<VelnoTix> GetResourceAsync(VelnoTixId resourceId)
        {
            return await _metadataCaching.GetAsync(resourceId);
        }

        public async Task<bool> ContainsAssetAsync(VelnoTixId resourceId, string assetName)
        {
            if (string.IsNullOrEmpty(assetName)) throw new ArgumentNullException(nameof(assetName));
            var asset = await _metadataCaching.GetAssetAsync(resourceId, assetName);
            if (asset == null) return false;
            var path = _cachingPath.GetAssetPath(resourceId, asset.LocalLocation);
            return HasFileCached(path);
        }

        public string GetAsset(VelnoTixId resourceId, string assetName)
        {
            // Runs the presence check, then looks the asset up again to build the path; a missing
            // resource, asset entry or file yields string.Empty rather than null.
            if (!ContainsAsset(resourceId, assetName)) return string.Empty;
            var asset = _metadataCaching.GetAsset(resourceId, assetName);
            return _cachingPath.GetAssetPath(resourceId, asset.LocalLocation);
        }

        public async Task<string> GetAssetAsync(VelnoTixId resourceId, string assetName)
        {
            if (!await ContainsAssetAsync(resourceId, assetName)) return string.Empty;
            var asset = await _metadataCaching.GetAssetAsync(resourceId, assetName);
            return _cachingPath.GetAssetPath(resourceId, asset.LocalLocation);
        }

        /// <summary>
        /// Resolves which asset the flags select from cached metadata, then goes through the
        /// name-based lookup so the file-exists check still applies; no cached resource or no
        /// matching asset gives string.Empty.
        /// </summary>
        public async Task<string> GetAssetAsync(VelnoTixId resourceId, Flags flags)
        {
            var resource = await GetResourceAsync(resourceId);
            var asset = resource?.GetAsset(flags);
            if (asset == null) return string.Empty;
            return await GetAssetAsync(resourceId, asset.Name);
        }

        public async Task<string> GetAssetAsync(VelnoTixId resourceId, FlagsChain flagsChain)
        {
            var resource = await GetResourceAsync(resourceId);
            var asset = resource?.GetAsset(flagsChain);
            if (asset == null) return string.Empty;
            return await GetAssetAsync(resourceId, asset.Name);
        }

        private bool ContainsAsset(VelnoTixId resourceId, string assetName)
        {
            if (string.IsNullOrEmpty(assetName)) throw new ArgumentNullException(nameof(assetName));
            var asset = _metadataCaching.GetAsset(resourceId, assetName);
            if (asset == null) return false;
            var path = _cachingPath.GetAssetPath(resourceId, asset.LocalLocation);
            return HasFileCached(path);
        }

        /// <summary>
        /// Throws when the resource is null, the name is empty or the resource lacks that asset.
        /// Reports the asset as dated when its file is not cached; otherwise it defers to the
        /// metadata comparison.
        /// </summary>
        public async Task<bool> CheckAssetDatedAsync(VelnoTix resource, string assetName)
        {
            VerifyAsset(resource, assetName);
            if (!await ContainsAssetAsync(resource.Id, assetName))
                return true;
            return await _metadataCaching.CheckAssetDatedAsync(resource, assetName);
        }

        /// <summary>
        /// Writes metadata only; the asset file itself is not created here.
        /// </summary>
        public async Task CacheAssetMetadataAsync(VelnoTix resource, string assetName)
        {
            await _metadataCaching.CacheAssetAsync(resource, assetName);
        }

        private void OnDeleteFile(string filePath)
        {
            // Delete failures are swallowed so a metadata update is not aborted by a file that
            // cannot be removed.
            try
            {
                _fileSystem.Delete(filePath);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public bool ClearCache(VelnoTixId id)
        {
            var path = _cachingPath.GetResourceDir(id);
            // A missing directory counts as already cleared and returns true without touching the
            // metadata file or its memoized entry.
            if (!_fileSystem.DirectoryExists(path))
                return true;
            try
            {
                _fileSystem.DeleteDirectory(path);
                _metadataCaching.ClearCache(id);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public bool ClearCache()
        {
            var path = CachePath;
            if (!_fileSystem.DirectoryExists(path))
                return true;
            try
            {
                _fileSystem.DeleteDirectory(path);
                // Deleting the root also removes the metadatas folder, so only the in-memory map
                // remains to clear.
                _metadataCaching.ClearCache();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private bool HasFileCached(string path)
        {
            return !string.IsNullOrEmpty(path) && _fileSystem.Exists(path);
        }

        private static void VerifyAsset(VelnoTix resource, string assetName)
        {
            if (resource == null) throw new ArgumentNullException(nameof(resource));
            if (string.IsNullOrEmpty(assetName)) throw new ArgumentNullException(nameof(assetName));
            var asset = resource.GetAsset(assetName);
            if (asset == null)
                throw new KeyNotFoundException($"resource {resource.Id} does not contain asset {assetName}");
        }
    }
}
