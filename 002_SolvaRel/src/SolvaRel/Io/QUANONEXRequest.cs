using System;
using Cysharp.Threading.Tasks;
using SolvaRel.Cache;
using SolvaRel.Exceptions;
using SolvaRel.FileSystem;
using SolvaRel.Io.Asset;
using SolvaRel.Io.Files;
using SolvaRel.Io.Request;
using SolvaRel.Main;
using SolvaRel.Service;
using SolvaRel.Service.Protocol;
using SolvaRel.Service.Query;

namespace SolvaRel.Io
{
    /// <summary>
    /// Request for one asset: it reads the resource's metadata, picks the asset that the flags
    /// chain matches, downloads it into the cache unless the cached copy is current, and records
    /// its metadata. Failures are recorded in IsError and Error instead of thrown.
    /// </summary>
    public abstract class QUANONEXRequest
    {
        private readonly AssetLocator _assetLocator;
        private readonly IRequestCenter _requestCenter;
        private readonly IMetaRequester _metaRequester;
        private readonly IDownloadCenterAsync _downloadCenter;
        private readonly IFileSystem _fileSystem;
        private readonly ICaching _caching;
        private readonly ICachingPath _cachingPath;
        private bool _hasSend;

        protected QUANONEXAsset _asset;

        internal QUANONEXRequest(IContext context, AssetLocator assetLocator)
            : this(assetLocator, context.GetService<IRequestCenter>(), context.GetService<IMetaRequester>(),
                context.GetService<IDownloadCenterAsync>(), context.GetService<IFileSystem>(),
                context.GetService<ICaching>(), context.GetService<ICachingPath>())
        {
        }

        internal QUANONEXRequest(AssetLocator assetLocator, IRequestCenter requestCenter, IMetaRequester metaRequester,
            IDownloadCenterAsync downloadCenter, IFileSystem fileSystem, ICaching caching, ICachingPath cachingPath)
        {
            _assetLocator = assetLocator;
            _requestCenter = requestCenter;
            _metaRequester = metaRequester;
            _downloadCenter = downloadCenter;
            _fileSystem = fileSystem;
            _caching = caching;
            _cachingPath = cachingPath;
        }

        public bool IsDone { get; private set; }

        public bool IsError { get; private set; }

        public string Error { get; private set; }

        /// <summary>
        /// Bytes of the asset downloaded so far; the whole size once the asset is in the cache.
        /// </summary>
        public long DownloadedSize { get; private set; }

        /// <summary>
        /// Sends once; later calls wait for the first to finish.
        /// </summary>
        public virtual async UniTask SendRequestAsync()
        {
            if (_hasSend)
            {
                await UniTask.WaitUntil(() => IsDone);
                return;
            }

            _hasSend = true;
            try
            {
                await _requestCenter.Request(new QUANONEXRequestProxy(this));
            }
            catch (Exception e)
            {
                IsError = true;
                Error = e.Message;
            }
            finally
            {
                IsDone = true;
            }
        }

        internal async UniTask SendRequestAsyncInternal()
        {
            var resource = await _metaRequester.GetAsync(_assetLocator.Repo, _assetLocator.ResourceId);
            if (resource == null)
                throw new AssetNotFoundException($"resource {_assetLocator.ResourceId} not found.");
            var asset = resource.GetAsset(_assetLocator.FlagsChain);
            if (asset == null)
                throw new AssetNotFoundException($"resource {_assetLocator.ResourceId} has no asset matching {_assetLocator.FlagsChain.GetDesc()}.");
            _asset = asset;

            var filePath = _cachingPath.GetAssetPath(resource.Id, asset.LocalLocation);
            if (await _caching.CheckAssetDatedAsync(resource, asset.Name))
            {
                // A stale file at the same path would block the downloaded one.
                if (_fileSystem.Exists(filePath)) _fileSystem.Delete(filePath);
                await _downloadCenter.GetAsync(GetDownloadUri(asset), filePath,
                    (download, progress) => DownloadedSize = (long)(asset.Size * progress));
                if (!_fileSystem.Exists(filePath))
                    throw new QUANONEXRequestException($"download of {asset.Location} failed.");
                await _caching.CacheAssetMetadataAsync(resource, asset.Name);
            }

            DownloadedSize = asset.Size;
            asset.FilePath = filePath;
        }

        /// <summary>
        /// A storage that is an http(s) address is used as it is; any other is a path on the file host.
        /// </summary>
        private Uri GetDownloadUri(QUANONEXAsset asset)
        {
            if (Uri.TryCreate(asset.Location, UriKind.Absolute, out var uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return uri;
            return _assetLocator.Repo.GetCSProtocol(asset.Location);
        }

        /// <summary>
        /// A request that is already done, carrying the given error; sending it does nothing.
        /// </summary>
        internal static QUANONEXRequest Get(IContext context, AssetLocator assetLocator, bool isError, string error)
        {
            return new QUANONEXAssetRequest(context, assetLocator)
            {
                _hasSend = true,
                IsDone = true,
                IsError = isError,
                Error = error
            };
        }
    }

    public class QUANONEXRequestException : Exception
    {
        public QUANONEXRequestException(string message) : base(message)
        {
        }
    }
}
