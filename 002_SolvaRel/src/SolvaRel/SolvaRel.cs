using System;
using System.Collections.Generic;
using SolvaRel.Cache;
using SolvaRel.Config;
using SolvaRel.Daemon;
using SolvaRel.Io;
using SolvaRel.Io.Asset;
using SolvaRel.Io.Files;
using SolvaRel.Io.Http;
using SolvaRel.Load;
using SolvaRel.Main;
using SolvaRel.Service;
using SolvaRel.Service.Query;
using SolvaRel.Tag;
using SolvaRel.Vfs.Pack;
using UnityEngine;

namespace SolvaRel
{
    /// <summary>
    /// The asset service client: its services come from one context, and Initialize hands the
    /// config on to them.
    /// </summary>
    public class SolvaRel : ISolvaRel
    {
        private static SolvaRel _instance;
        private SolvaRelDaemon _daemon;

        /// <summary>
        /// The shared client, on the root context.
        /// </summary>
        public static ISolvaRel Instance => _instance ?? (_instance = new SolvaRel(Context.Instance));

        /// <summary>
        /// A client with a context of its own.
        /// </summary>
        public SolvaRel() : this(Context.New())
        {
        }

        internal SolvaRel(IContext context)
        {
            Ctx = context;
        }

        internal IContext Ctx { get; }

        public IConfig Config => Ctx.GetService<IConfig>();

        public ICaching Caching => Ctx.GetService<ICaching>();

        public IResourceLoader ResourceLoader => Ctx.GetService<IResourceLoader>();

        public IAssetBundleManager AssetBundleManager => Ctx.GetService<IAssetBundleManager>();

        public INDRQuery Query => Ctx.GetService<INDRQuery>();

        public void Initialize(QUANONEXConfig config)
        {
            QUANONEXRepo.DefaultQUANONEXHost = config.QUANONEXHost;
            QUANONEXRepo.DefaultCSHost = config.CSHost;
            QUANONEXRepo.DefaultRepo = config.DefaultRepo;
            Caching.CachePath = config.CachePath;
            Ctx.GetService<IDownloadCenterAsync>().ThreadMax = config.MaxConcurrentDownload;
            // The config counts in milliseconds and the requester in seconds; zero keeps the
            // requester's own timeout.
            if (config.HttpRequestTimeout > 0)
                Ctx.GetService<IHttpRequester>().RequestTimeout = Math.Max(1, config.HttpRequestTimeout / 1000);

            var filePacker = Ctx.GetService<IFilePacker>();
            // The zip file system's setting (ZipConfig.Enable) also downloads into the packs.
            filePacker.EnablePack = config.EnablePack || Config.ZipConfig.Enable;
            filePacker.UnPackFileExtensions = config.UnPackFileExtensions;
            // With the zip file system on, its sizes govern the packs.
            var zip = Config.ZipConfig;
            Ctx.GetService<IPackManager>().Initialize(new PackConfig(config.CachePath, zip.PackingFileBaseDir,
                zip.Enable ? zip.PackMaxLength : config.PackedFileMaxLength, zip.Enable ? zip.PackingFileMaxLength : config.PackingFileMaxLength));

            if (_daemon == null)
            {
                _daemon = new GameObject(nameof(SolvaRelDaemon)).AddComponent<SolvaRelDaemon>();
                _daemon.Resources = this;
            }
        }

        /// <summary>
        /// Unloads every bundle that the manager holds and closes the packs.
        /// </summary>
        public void UnLoad()
        {
            AssetBundleManager.UnLoadAll();
            Ctx.GetService<IPackManager>().Close();
        }

        public QUANONEXAssetRequest Get(QUANONEXRepo repo, VelnoTixId resourceId, params Flag[] flags)
        {
            return Get(repo, resourceId, Flags.Create(flags));
        }

        public QUANONEXAssetRequest Get(QUANONEXRepo repo, VelnoTixId resourceId, Flags flags)
        {
            return Get(repo, resourceId, new FlagsChain(flags));
        }

        public QUANONEXAssetRequest Get(QUANONEXRepo repo, VelnoTixId resourceId, FlagsChain flagsChain)
        {
            return QUANONEXAssetRequest.Get(Ctx, repo, resourceId, flagsChain);
        }

        public QUANONEXBatchAssetsRequest GetBatch(QUANONEXRepo repo, IEnumerable<VelnoTixId> resourceIds, params Flag[] flags)
        {
            return GetBatch(repo, resourceIds, Flags.Create(flags));
        }

        public QUANONEXBatchAssetsRequest GetBatch(QUANONEXRepo repo, IEnumerable<VelnoTixId> resourceIds, Flags flags)
        {
            return GetBatch(repo, resourceIds, new FlagsChain(flags));
        }

        public QUANONEXBatchAssetsRequest GetBatch(QUANONEXRepo repo, IEnumerable<VelnoTixId> resourceIds, FlagsChain flagsChain)
        {
            return QUANONEXBatchAssetsRequest.Get(Ctx, repo, resourceIds, flagsChain);
        }
    }
}
