/*
 * Holds the ordered list of service registrations that a Context resolves from. Default builds a
 * new list of creator delegates, one for each service interface, and each delegate builds its
 * implementation from the context when that service is first requested. Context.GetService returns
 * the first entry that matches, so the list order decides precedence. The asset bundle manager
 * entry returns the shared static instance instead of a new object.
 */
using System;

namespace SolvaRel.Main
{
    internal partial class Configuration : IConfiguration
    {
        static T Instance<T>(T instance)
        {
            return instance;
        }

        /// <summary>
        /// Returns the delegate unchanged. The cast inside each lambda makes T the interface type,
        /// so the stored delegate is a Func&lt;IContext, interface&gt; that Context.GetService for
        /// that interface can match.
        /// </summary>
        static Func<IContext, T> Creator<T>(Func<IContext, T> creator)
        {
            return creator;
        }

        /// <summary>
        /// Each read of Default builds a new Configuration with new delegates, so separate contexts
        /// create separate service instances, except for the shared asset bundle manager.
        /// </summary>
        public static IConfiguration Default =>
            new Configuration(
                Creator((ctx) => new Io.Files.DownloaderFactory(ctx) as Io.Files.IDownloaderFactory),
                Creator((ctx) => new Io.Files.DownloadCenterAsync(ctx) as Io.Files.IDownloadCenterAsync),

                Creator((ctx) => new Config.DefaultConfig() as Config.IConfig),
                Creator((ctx) => new Cache.CachingPath() as Cache.ICachingPath),
                Creator((ctx) => new Io.Http.HttpRequester() as Io.Http.IHttpRequester),
                Creator((ctx) => new Vfs.Pack.PathTransfer() as Vfs.Pack.IPathTransfer),
                Creator((ctx) => new Io.Files.NDHttpClientFileRequester() as Io.Files.IFileRequester),
                Creator((ctx) => new Io.Request.RequestCenter() as Io.Request.IRequestCenter),
                Creator((ctx) => new Cache.DefaultCaching(ctx) as Cache.ICaching),
                Creator((ctx) => new Service.Query.MetaRequester(ctx) as Service.Query.IMetaRequester),

                Creator((ctx) => new Service.QUANONEXServiceRequest(ctx) as Service.INDRServiceRequest),
                Creator((ctx) => new Service.Query.QUANONEXService(ctx) as Service.Query.INDRService),
                Creator((ctx) => new Vfs.Pack.PackManager(ctx) as Vfs.Pack.IPackManager),

                Creator((ctx) => new Vfs.Pack.FilePacker(ctx) as Vfs.Pack.IFilePacker),
                Creator((ctx) => new Vfs.ZipSystem(ctx) as Vfs.IZipSystem),
                Creator((ctx) => new FileSystem.FileSystem(ctx) as FileSystem.IFileSystem),

                Creator((ctx) => new Load.ResourceLoader(ctx) as Load.IResourceLoader),
                Creator((ctx) => new Service.Query.QUANONEXQuery(ctx) as Service.Query.INDRQuery),
                Creator((ctx) => Load.AssetBundleManager.Instance as Load.IAssetBundleManager)
            );

        public System.Collections.Generic.IEnumerable<object> Services { get; }

        /// <summary>
        /// The params array is passed on as a sequence, so both constructors end in the same copy.
        /// </summary>
        public Configuration(params object[] services) : this((System.Collections.Generic.IEnumerable<object>)services)
        {
        }

        public Configuration(System.Collections.Generic.IEnumerable<object> services)
        {
            // Copied, so the lazy sequences that the extensions build are read only once.
            Services = System.Linq.Enumerable.ToList(services);
        }
    }
}
