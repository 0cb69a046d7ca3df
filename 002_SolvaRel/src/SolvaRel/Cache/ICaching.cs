/*
 * Contract for a disk cache of resources keyed by VelnoTixId. It has a settable root CachePath and
 * an optional function that gives each resource its own directory. It offers synchronous and
 * asynchronous lookups of resources and of their assets, selected by name, Flags or FlagsChain. It
 * also covers checking whether an asset is out of date, recording asset metadata, and clearing one
 * resource or the whole cache.
 */
using System;
using System.Threading.Tasks;
using SolvaRel.Service;
using SolvaRel.Tag;
using UnityEngine;

namespace SolvaRel.Cache
{
    public interface ICaching
    {
        string CachePath { get; set; }
        Func<VelnoTixId, string> CustomResourceDirectory { get; set; }
        VelnoTix GetResource(VelnoTixId resourceId);
        Task<VelnoTix> GetResourceAsync(VelnoTixId resourceId);
        Task<bool> ContainsAssetAsync(VelnoTixId resourceId, string assetName);
        string GetAsset(VelnoTixId resourceId, string assetName);
        Task<string> GetAssetAsync(VelnoTixId resourceId, string assetName);
        Task<string> GetAssetAsync(VelnoTixId resourceId, Flags flags);
        Task<string> GetAssetAsync(VelnoTixId resourceId, FlagsChain flagsChain);
        Task<bool> CheckAssetDatedAsync(VelnoTix resource, string assetName);
        Task CacheAssetMetadataAsync(VelnoTix resource, string assetName);
        bool ClearCache(VelnoTixId id);
        bool ClearCache();
    }
}
