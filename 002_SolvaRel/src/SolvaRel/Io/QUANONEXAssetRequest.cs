/*
 * Represents a request for one asset, identified by an AssetLocator built from a repo, a resource
 * id and a FlagsChain. Construction passes the locator to the base QUANONEXRequest together with
 * either a context or explicitly supplied services. The obsolete public Get overloads turn a Flag
 * array or a Flags value into a FlagsChain, use DefaultRepo when no repo is given, and all end in
 * the repo/id/chain overload. The internal Get overloads take the context explicitly, and one of
 * them builds a request in a preset error state.
 */
using System;
using SolvaRel.Cache;
using SolvaRel.FileSystem;
using SolvaRel.Io.Asset;
using SolvaRel.Io.Files;
using SolvaRel.Io.Request;
using SolvaRel.Main;
using SolvaRel.Service;
using SolvaRel.Service.Query;
using SolvaRel.Tag;
using UnityEngine.Scripting;

namespace SolvaRel.Io
{
    public class QUANONEXAssetRequest : QUANONEXRequest
    {
        /// <summary>
        /// Private, so callers outside the class reach it only through the Get overloads; it packs
        /// the repo, id and chain into an AssetLocator and passes it on to the context constructor.
        /// </summary>
        private QUANONEXAssetRequest(IContext context, QUANONEXRepo repo, VelnoTixId resourceId, FlagsChain flagsChain) :
            this(context, new AssetLocator(repo, resourceId, flagsChain))
        {
        }

        /// <summary>
        /// The base constructor receives only the context and the locator, so it has to get its
        /// services from that context.
        /// </summary>
        internal QUANONEXAssetRequest(IContext context,AssetLocator assetLocator) : base(context,assetLocator)
        {
        }

        /// <summary>
        /// Receives every collaborator explicitly and passes them on to the base, so nothing here
        /// is looked up from a context.
        /// </summary>
        internal QUANONEXAssetRequest(AssetLocator assetLocator, IRequestCenter requestCenter, IMetaRequester metaRequester, IDownloadCenterAsync downloadCenter, IFileSystem fileSystem, ICaching caching, ICachingPath cachingPath) : base(assetLocator, requestCenter, metaRequester, downloadCenter, fileSystem, caching, cachingPath)
        {
        }

        public QUANONEXAsset Asset
        {
            get
            {
                // A failed request throws here with its stored error instead of returning the
                // field, so check IsError before reading Asset.
                if (IsError) throw new QUANONEXRequestException(Error);

                return _asset;
            }
        }

#region STATIC Native API
        [Obsolete("Method Get has been deprecated. Use ISolvaRel.Get instead.")]
        public static QUANONEXAssetRequest Get(VelnoTixId resourceId, params Flag[] flags)
        {
            // Example: Get(id, a, b) builds a Flags from [a, b], wraps it in a FlagsChain and
            // reaches the repo/id/chain overload with DefaultRepo.
            return Get(QUANONEXRepo.DefaultRepo, resourceId, new FlagsChain(Flags.Create(flags)));
        }

        [Obsolete("Method Get has been deprecated. Use ISolvaRel.Get instead.")]
        public static QUANONEXAssetRequest Get(VelnoTixId resourceId, Flags flags)
        {
            return Get(QUANONEXRepo.DefaultRepo, resourceId, new FlagsChain(flags));
        }

        [Obsolete("Method Get has been deprecated. Use ISolvaRel.Get instead.")]
        public static QUANONEXAssetRequest Get(VelnoTixId resourceId, FlagsChain flagsChain)
        {
            return Get(QUANONEXRepo.DefaultRepo, resourceId, flagsChain);
        }

        [Obsolete("Method Get has been deprecated. Use ISolvaRel.Get instead.")]
        public static QUANONEXAssetRequest Get(QUANONEXRepo repo, VelnoTixId resourceId, params Flag[] flags)
        {
            // Goes through the Flags overload, which then wraps the result in a FlagsChain.
            return Get(repo, resourceId, Flags.Create(flags));
        }

        [Obsolete("Method Get has been deprecated. Use ISolvaRel.Get instead.")]
        public static QUANONEXAssetRequest Get(QUANONEXRepo repo, VelnoTixId resourceId, Flags flags)
        {
            return Get(repo, resourceId, new FlagsChain(flags));
        }

        [Obsolete("Method Get has been deprecated. Use ISolvaRel.Get instead.")]
        public static QUANONEXAssetRequest Get(QUANONEXRepo repo, VelnoTixId resourceId, FlagsChain flagsChain)
        {
            // The deprecated entry points have no context parameter, so they borrow it from the
            // global instance. The cast throws if that instance is not the concrete SolvaRel type.
            var ctx = ((SolvaRel)SolvaRel.Instance).Ctx;
            return new QUANONEXAssetRequest(ctx, repo, resourceId, flagsChain);
        }
#endregion
        
        
#region STATIC________________________________________________
        internal static QUANONEXAssetRequest Get(IContext context, QUANONEXRepo repo, VelnoTixId resourceId, FlagsChain flagsChain)
        {
            return new QUANONEXAssetRequest(context, repo, resourceId, flagsChain);
        }

        internal static QUANONEXAssetRequest Get(IContext context, AssetLocator assetLocator)
        {
            return new QUANONEXAssetRequest(context,assetLocator);
        }

        /// <summary>
        /// This is the only overload where the caller supplies the meta requester; the other five
        /// services are fetched from the context on each call.
        /// </summary>
        internal static QUANONEXAssetRequest Get(IContext context, AssetLocator assetLocator, IMetaRequester metaRequester)
        {
            return new QUANONEXAssetRequest(assetLocator, context.GetService<IRequestCenter>(), metaRequester, context.GetService<IDownloadCenterAsync>(), context.GetService<IFileSystem>(), context.GetService<ICaching>(), context.GetService<ICachingPath>());
        }

        internal static QUANONEXAssetRequest Get(IContext context, AssetLocator assetLocator, bool isError, string error)
        {
            // Calls the base factory with a preset error state; the cast throws
            // InvalidCastException if the returned object is not a QUANONEXAssetRequest.
            return (QUANONEXAssetRequest) QUANONEXRequest.Get(context, assetLocator, isError, error);
        }
#endregion /////////////////////////////////////////////////////
    }
}
