/*
 * Satisfies ICaching with no storage behind it. CachePath and CustomResourceDirectory are plain
 * auto-properties that only hold what is assigned. Each lookup, staleness check, metadata write
 * and clear method throws NotImplementedException when called.
 */
using System;
using System.Threading.Tasks;
using SolvaRel.Service;
using SolvaRel.Tag;

namespace SolvaRel.Cache
{
    internal class WebGLCaching : ICaching
    {
        public string CachePath { get; set; }
        /// <summary>
        /// Assigning a delegate here affects no path, since nothing in this class reads it.
        /// </summary>
        public Func<VelnoTixId, string> CustomResourceDirectory { get; set; }

        public VelnoTix GetResource(VelnoTixId resourceId)
        {
            throw new NotImplementedException();
        }

        public Task<VelnoTix> GetResourceAsync(VelnoTixId resourceId)
        {
            throw new NotImplementedException();
        }

        public Task<bool> ContainsAssetAsync(VelnoTixId resourceId, string assetName)
        {
            throw new NotImplementedException();
        }

        public Task<string> GetAssetAsync(VelnoTixId resourceId, string assetName)
        {
            throw new NotImplementedException();
        }

        public Task<string> GetAssetAsync(VelnoTixId resourceId, Flags flags)
        {
            throw new NotImplementedException();
        }

        public Task<string> GetAssetAsync(VelnoTixId resourceId, FlagsChain flagsChain)
        {
            throw new NotImplementedException();
        }

        public string GetAsset(VelnoTixId resourceId, string assetName)
        {
            throw new NotImplementedException();
        }

        public Task<bool> CheckAssetDatedAsync(VelnoTix resource, string assetName)
        {
            throw new NotImplementedException();
        }

        public Task CacheAssetMetadataAsync(VelnoTix resource, string assetName)
        {
            throw new NotImplementedException();
        }

        public bool ClearCache(VelnoTixId id)
        {
            throw new NotImplementedException();
        }

        public bool ClearCache()
        {
            throw new NotImplementedException();
        }
    }
}
