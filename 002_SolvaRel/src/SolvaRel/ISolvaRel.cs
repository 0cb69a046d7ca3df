/*
 * Top-level service contract. It exposes the cache, the resource loader, the asset bundle manager
 * and the query interface, takes a QUANONEXConfig through Initialize, and turns a repo plus one or
 * many resource ids into asset requests.
 */
using System.Collections.Generic;
using SolvaRel.Cache;
using SolvaRel.Config;
using SolvaRel.Io;
using SolvaRel.Io.Asset;
using SolvaRel.Load;
using SolvaRel.Service;
using SolvaRel.Service.Query;
using SolvaRel.Tag;
using UnityEngine;

namespace SolvaRel
{
    public interface ISolvaRel
    {
        ICaching Caching { get; }
        IResourceLoader ResourceLoader { get; }
        IAssetBundleManager AssetBundleManager { get; }
        INDRQuery Query { get; }
        void Initialize(QUANONEXConfig config);

        /// <summary>
        /// The overloads take the asset selector as a params Flag array, a Flags value or a
        /// FlagsChain; GetBatch mirrors them for a set of ids.
        /// </summary>
        QUANONEXAssetRequest Get(QUANONEXRepo repo, VelnoTixId resourceId, params Flag[] flags);
        QUANONEXAssetRequest Get(QUANONEXRepo repo, VelnoTixId resourceId, Flags flags);
        QUANONEXAssetRequest Get(QUANONEXRepo repo, VelnoTixId resourceId, FlagsChain flagsChain);

        QUANONEXBatchAssetsRequest GetBatch(QUANONEXRepo repo, IEnumerable<VelnoTixId> resourceIds, params Flag[] flags);
        QUANONEXBatchAssetsRequest GetBatch(QUANONEXRepo repo, IEnumerable<VelnoTixId> resourceIds, Flags flags);
        QUANONEXBatchAssetsRequest GetBatch(QUANONEXRepo repo, IEnumerable<VelnoTixId> resourceIds, FlagsChain flagsChain);
    }
}
