// GarreLor's jobs (G1-G18), each run as a program runs it: ResFactory.Instance, then Init, then the job's
// call, with callbacks awaited by running the player's frames; then the two [http] jobs that GarreLor's
// download path drives (S8 metadata by callback, S11 CS downloads).
#pragma warning disable CS0618 // ResFactory is marked obsolete in favour of SolvaRel; it is still offered
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using GarreLor;
using Newtonsoft.Json.Linq;
using SolvaRel.Service;
using SolvaRel.Service.Protocol;
using SolvaRel.Service.Query;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every test reads one ResFactory singleton and one cache folder, both set up once by Factory.
    /// Tests that move the environment, the CS host, the timeout, the update check, the cache path
    /// or the CS thread limit put them back in finally blocks, so the tests after them still find
    /// prod, the test server and s_Cache.
    /// </summary>
    public class GarreLorTests
    {
        /// <summary>
        /// Folder handed to Init on the first Factory read. While it is null, the one-time setup
        /// has not run yet, so it also serves as that flag.
        /// </summary>
        private static string s_Cache;
        /// <summary>
        /// Base URI of the test server without its trailing slash. The setup writes it as both
        /// hosts of the shipped environments, and G1 and G2 compare the factory's hosts with it.
        /// </summary>
        private static string s_Host;
        /// <summary>
        /// URL of a loopback port that was bound and then released, so connections to it are
        /// refused. It is both hosts of Pre_Product.
        /// </summary>
        private static string s_ClosedHost;
        // Takes connections and never answers: the host of the "hang" environment.
        private static TcpListener s_Hang;

        /// <summary>
        /// Starts ResFactory once, on the shipped ResManagerConfig.json with its hosts pointed at the test
        /// server, and two more environments: "Pre_Product" on a port nobody listens on, "hang" on one that
        /// never answers.
        /// </summary>
        private static ResFactory Factory
        {
            get
            {
                // The block below runs once per process. Later reads only call TestPlayer.Start
                // again and return the singleton.
                if (s_Cache == null)
                {
                    var shipped = Path.Combine(AppContext.BaseDirectory, "Player_Data", "StreamingAssets", "ResFactory", "ResManagerConfig.json");
                    var config = JObject.Parse(File.ReadAllText(shipped));
                    s_Host = TestServer.BaseUri.ToString().TrimEnd('/');
                    // Each environment in the shipped file keeps its other keys and gets the test
                    // server as both ndrhost and cshost.
                    foreach (var env in ((JObject)config["Env"]).Properties())
                        env.Value["ndrhost"] = env.Value["cshost"] = s_Host;
                    // Port 0 lets the OS pick a free port. The listener is stopped again at once,
                    // so nothing listens there and requests fail quickly with a refused
                    // connection. G2 expects that as NetError.
                    var closed = new TcpListener(IPAddress.Loopback, 0);
                    closed.Start();
                    s_ClosedHost = "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port;
                    closed.Stop();
                    // This listener stays started for the whole run. The OS accepts connections
                    // into its backlog, but nothing ever reads or answers, so requests to it wait
                    // until the timeout that G18 sets.
                    s_Hang = new TcpListener(IPAddress.Loopback, 0);
                    s_Hang.Start();
                    var hang = "http://127.0.0.1:" + ((IPEndPoint)s_Hang.LocalEndpoint).Port;
                    // These two entries are written after the loop, so they keep their unreachable
                    // hosts instead of the test server.
                    config["Env"]["Pre_Product"] = new JObject { ["ndrhost"] = s_ClosedHost, ["cshost"] = s_ClosedHost };
                    config["Env"]["hang"] = new JObject { ["ndrhost"] = hang, ["cshost"] = hang };
                    // File.WriteAllText does not create folders, so the ResFactory folder is made
                    // first.
                    Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                    File.WriteAllText(ConfigPath, config.ToString());
                    TestPlayer.Start();
                    s_Cache = TestPlayer.TempDir();
                    // Init runs only here, with s_Cache. G1 checks that a later Init with another
                    // folder leaves the cache where this one put it.
                    ResFactory.Instance.Init(s_Cache);
                }
                // The test's thread is the main thread, as callbacks are posted to it.
                TestPlayer.Start();
                return ResFactory.Instance;
            }
        }

        private static string ConfigPath => Path.Combine(Application.streamingAssetsPath, "ResFactory", "ResManagerConfig.json");

        /// <summary>
        /// Turns a callback API into a blocking call. start receives a completion action, and the
        /// player's frames run until that action has been called or the given seconds have passed.
        /// result is set only inside the callback, so if the callback never runs the method gives
        /// default(T), for example null for a DownloadData.
        /// </summary>
        private static T Await<T>(Action<Action<T>> start, double seconds = 20)
        {
            var done = false;
            var result = default(T);
            start(r => { result = r; done = true; });
            TestPlayer.RunUntil(() => done, seconds);
            return result;
        }

        /// <summary>
        /// Registers a resource on the test server under a fresh GUID. fields holds extra metadata
        /// (null for none), and each tuple gives an asset's flag, file name and bytes. A new id for
        /// every call keeps each test's cache entries apart from the others'.
        /// </summary>
        private static string NewResource(object fields, params (string flag, string name, byte[] data)[] assets)
        {
            var id = Guid.NewGuid().ToString();
            TestServer.AddResource(id, fields, assets);
            return id;
        }

        /// <summary>
        /// A resource with a single 4x4 PNG as its source asset.
        /// </summary>
        private static string NewImage() => NewResource(null, ("source", "a.png", TestServer.Png(4, 4)));

        /// <summary>
        /// The dependency's id goes into custom_properties.dependent_resource_ids. The root's own
        /// file is an LOD0 bundle.
        /// </summary>
        private static string WithDependency(string dependency) =>
            NewResource(new { custom_properties = new { dependent_resource_ids = new[] { dependency } } },
                ("pc_u3d2019_lod0", "root.assetbundle", TestServer.Bundle("Root")));

        private static DownloadData Get(string id) => Await<DownloadData>(done => Factory.GetAssetFile(id, d => done(d)));

        /// <summary>
        /// LOD0 with no style and no category, the same shape that Basic builds.
        /// </summary>
        private static DownloadModel Model(string id) => new DownloadModel(id, LODValue.LOD0, ResStyle.NONE, FileCategory.NONE);

        private static List<DownloadModel> Models(params string[] ids) => ids.Select(Model).ToList();

        private static BasicModel Basic(string id) => new BasicModel(id, LODValue.LOD0, ResStyle.NONE, FileCategory.NONE);

        /// <summary>
        /// A part preview logo at Size80, with the final flag false.
        /// </summary>
        private static LogoModel Logo(string id) => new LogoModel(id, LogoType.PartResPreview, CameraPos.NONE, LogoSize.NONE, ImageSize.Size80, false);

        private static ResLoaderData Load(LoaderResType type, string id) => Await<ResLoaderData>(done => Factory.LoadRes(type, id, d => done(d)));

        private static string LocalFile(string text)
        {
            var path = Path.Combine(TestPlayer.TempDir(), "local.txt");
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// The error argument of the callback is dropped. Only the map from new resource id to
        /// cached path comes back.
        /// </summary>
        private static Dictionary<string, string> SaveLocal(params string[] paths) =>
            Await<Dictionary<string, string>>(done => Factory.SaveLocalResourcesToCache(paths.ToList(), (d, e) => done(d), null));

        // G1
        [Fact]
        public void InitReadsTheConfigAndOpensTheCacheDatabaseAndFolders()
        {
            var factory = Factory;
            // After Init, the factory reports the test server as both hosts and has the update
            // check turned on.
            Assert.True(factory.IsInit());
            Assert.Equal(s_Host, factory.GetQUANONEXHost());
            Assert.Equal(s_Host, factory.GetCSHost());
            Assert.True(factory.CurrentIsCheckUpdate());
            // GetCachePath ends with a slash, so the expected value is s_Cache plus "/".
            Assert.Equal(s_Cache + "/", factory.GetCachePath());
            Assert.True(File.Exists(Path.Combine(s_Cache, "ResManagerCache.db")));
            foreach (var folder in new[] { CachePath.File, CachePath.LoGo, CachePath.LocalFile, CachePath.Other, CachePath.Plugin })
                Assert.True(Directory.Exists(factory.GetCachePath(folder)));

            // A second Init with another folder is ignored: the cache path stays the first one.
            factory.Init(TestPlayer.TempDir());
            Assert.Equal(s_Cache + "/", factory.GetCachePath());

            // An environment without hosts makes the config unreadable.
            var good = File.ReadAllText(ConfigPath);
            try
            {
                // Replacing s_Host with an empty string blanks the hosts of every environment that
                // points at the test server. A fresh InitConfiguration must then report false from
                // ReadDataFromConfig.
                File.WriteAllText(ConfigPath, good.Replace(s_Host, ""));
                Assert.False(new InitConfiguration().ReadDataFromConfig());
            }
            finally
            {
                // Restored in finally, so that later Factory reads and configuration reads see a
                // valid file again.
                File.WriteAllText(ConfigPath, good);
            }
        }

        // G2
        [Fact]
        public void ChangeEnvMovesHostsAndKeysToTheChosenEnvironment()
        {
            var factory = Factory;
            // An unknown name returns false and leaves the current hosts as they were.
            Assert.False(factory.ChangeEnv("unknown"));
            Assert.Equal(s_Host, factory.GetQUANONEXHost());
            try
            {
                // Changing the environment moves the hosts, the mark key ("2" here, "1" for prod)
                // and the shared QUANONEXRepo default host together.
                Assert.True(factory.ChangeEnv("Pre_Product"));
                Assert.Equal(s_ClosedHost, factory.GetQUANONEXHost());
                Assert.Equal(s_ClosedHost, factory.GetEnv().CsHost);
                Assert.Equal("2", factory.GetMarkKey());
                Assert.Equal(new Uri(s_ClosedHost), QUANONEXRepo.DefaultQUANONEXHost);
                // Requests now go to that environment, where nothing answers.
                Assert.Equal(ResFactoryErrorCode.NetError, Get(NewImage()).ErrorCode);
            }
            finally
            {
                // Runs in finally, so prod comes back even when an assertion above fails.
                Assert.True(factory.ChangeEnv("prod"));
            }
            Assert.Equal("1", factory.GetMarkKey());
            Assert.Equal(s_Host, factory.GetQUANONEXHost());
            // Back on prod, downloads reach the test server again.
            Assert.True(File.Exists(Get(NewImage()).LocalPath));
        }

        // G2, with the shared CS host moved elsewhere (as SolvaRel's Initialize does): downloads keep the environment's.
        [Fact]
        public void DownloadsKeepTheEnvironmentsCsHost()
        {
            var factory = Factory;
            // DefaultCSHost is static and shared by other tests, so it is saved here and put back
            // in finally.
            var shared = QUANONEXRepo.DefaultCSHost;
            // The shared CS host now points at the refused port. The download below succeeds only
            // if it uses the environment's CS host.
            QUANONEXRepo.DefaultCSHost = new Uri(s_ClosedHost);
            try
            {
                Assert.True(File.Exists(Get(NewImage()).LocalPath));
            }
            finally
            {
                QUANONEXRepo.DefaultCSHost = shared;
            }
        }

        // G3
        [Fact]
        public void LogosDownloadByIdOneSeveralAndInABatch()
        {
            var factory = Factory;
            var thumb = TestServer.Png(8, 8);
            var a = NewResource(null, ("thumb", "t.png", thumb));
            var b = NewResource(null, ("thumb", "t.png", TestServer.Png(9, 9)));
            // A single logo lands under the LoGo folder with exactly the server's bytes.
            var one = Await<DownloadData>(done => factory.GetLogoFile(a, d => done(d)));
            Assert.StartsWith(factory.GetCachePath(CachePath.LoGo), one.LocalPath);
            Assert.Equal(thumb, File.ReadAllBytes(one.LocalPath));

            // This GUID is not on the server. The batch still gives it an entry, marked NetError,
            // instead of leaving it out.
            var unknown = Guid.NewGuid().ToString();
            float progress = -1;
            var batch = Await<List<DownloadData>>(done => factory.GetLogoFiles(new List<string> { a, b, unknown }, l => done(l), ImageSize.Size80, false, p => progress = p));
            Assert.Equal(3, batch.Count);
            Assert.Equal(one.LocalPath, batch.Single(d => d.ResourceId == a).LocalPath);
            Assert.True(File.Exists(batch.Single(d => d.ResourceId == b).LocalPath));
            Assert.Equal(ResFactoryErrorCode.NetError, batch.Single(d => d.ResourceId == unknown).ErrorCode);
            // 0.67 is 2/3 rounded to two places. The batch does not report 1 when one of its three
            // logos fails.
            Assert.Equal(0.67f, progress);

            List<DownloadData> local = null;
            // With two callbacks, the cached logos go to the first and the ones to download go to
            // the second. Both logos are cached by now, so the second list is empty. local is
            // filled before the wait ends.
            var toDownload = Await<List<DownloadData>>(done => factory.GetLogoFiles(new List<string> { a, b }, l => local = l, l => done(l)));
            Assert.Equal(2, local.Count);
            Assert.Empty(toDownload);

            // A new resource, so that GetMultiLogoFiles has to download its Thumb logo instead of
            // finding it cached.
            var c = NewResource(null, ("thumb", "t.png", thumb));
            var several = Await<List<DownLoadLogoData>>(done => factory.GetMultiLogoFiles(
                new List<LogoModel> { new LogoModel(c, LogoType.Thumb, CameraPos.NONE, LogoSize.Size0, ImageSize.Size80, false) }, l => done(l)));
            Assert.Equal(thumb, File.ReadAllBytes(Assert.Single(several).LocalPath));
        }

        // G1: a batch answers once for each logo, for two kinds of logo of one resource, and when the metadata
        // request fails: a cached logo with its cached file, one not cached with a NetError.
        [Fact]
        public void BatchOfLogosAnswersOnceForEachLogo()
        {
            var factory = Factory;
            var id = NewResource(null, ("thumb", "t.png", TestServer.Png(8, 8)));
            List<DownLoadLogoData> Kinds(string of) => Await<List<DownLoadLogoData>>(done => factory.GetMultiLogoFiles(
                new List<LogoModel> { Logo(of), new LogoModel(of, LogoType.Thumb, CameraPos.NONE, LogoSize.Size0, ImageSize.Size80, false) }, l => done(l)));
            // Two kinds of logo for one id give one answer each. The kinds are sorted because the
            // batch's order is not asserted.
            Assert.Equal(new[] { LogoType.PartResPreview, LogoType.Thumb }, Kinds(id).Select(k => k.logoModel.MultiLogoType).OrderBy(t => t));
            // An id the server lacks still answers once for each of its two models.
            Assert.Equal(2, Kinds(Guid.NewGuid().ToString()).Count);

            // The cached path is read before switching to Pre_Product, where every metadata
            // request is refused.
            var cached = factory.GetLogoPathByModel(Logo(id));
            Assert.True(factory.ChangeEnv("Pre_Product"));
            try
            {
                // id has a cached logo, so its cached path comes back. The fresh image has none,
                // so it gets NetError.
                var batch = Await<List<DownloadData>>(done => factory.GetLogoFiles(new List<string> { id, NewImage() }, l => done(l)));
                Assert.Equal(2, batch.Count);
                Assert.Equal(cached, batch.Single(d => d.ResourceId == id).LocalPath);
                Assert.Equal(ResFactoryErrorCode.NetError, batch.Single(d => d.ResourceId != id).ErrorCode);
            }
            finally
            {
                Assert.True(factory.ChangeEnv("prod"));
            }
        }

        // G3: a forced batch of logos that are all cached, and newer on the server, answers with the cached ones,
        // then refreshes them.
        [Fact]
        public void ForcedBatchOfCachedLogosFinishesAndRefreshesThem()
        {
            var factory = Factory;
            var ids = new List<string> { NewResource(null, ("thumb", "t.png", TestServer.Png(8, 8))), NewResource(null, ("thumb", "t.png", TestServer.Png(8, 8))) };
            // The first, unforced batch caches both logos.
            Await<List<DownloadData>>(done => factory.GetLogoFiles(ids, l => done(l)));
            var newer = TestServer.Png(9, 9);
            foreach (var id in ids)
                TestServer.AddResource(id, new { update_time = "2024-05-01T10:00:00Z" }, ("thumb", "t.png", newer));
            float progress = 0;
            // The forced batch answers with the cached logos right away, and progress reaches 1.
            // The refresh runs after that answer, so the next line waits for the files on disk to
            // hold the newer bytes.
            Assert.Equal(2, Await<List<DownloadData>>(done => factory.GetLogoFiles(ids, l => done(l), ImageSize.Size80, true, p => progress = p)).Count);
            Assert.Equal(1f, progress);
            TestPlayer.RunUntil(() => ids.All(id => File.ReadAllBytes(factory.GetLogoPathByModel(Logo(id))).SequenceEqual(newer)));

            // A forced batch that finds the same version asks the server again the next time.
            Await<List<DownloadData>>(done => factory.GetLogoFiles(ids, l => done(l), ImageSize.Size80, true));
            var newest = TestServer.Png(10, 10);
            foreach (var id in ids)
                TestServer.AddResource(id, new { update_time = "2024-06-01T10:00:00Z" }, ("thumb", "t.png", newest));
            Await<List<DownloadData>>(done => factory.GetLogoFiles(ids, l => done(l), ImageSize.Size80, true));
            TestPlayer.RunUntil(() => ids.All(id => File.ReadAllBytes(factory.GetLogoPathByModel(Logo(id))).SequenceEqual(newest)));
        }

        // G4
        [Fact]
        public void AssetFileDownloadsByIdByContainerAndWithLod()
        {
            var factory = Factory;
            var lod0 = TestServer.Bundle("Cube");
            var lod1 = TestServer.Bundle("CubeLow");
            var id = NewResource(null, ("pc_u3d2019_lod0", "cube0.assetbundle", lod0), ("pc_u3d2019_lod1", "cube1.assetbundle", lod1));
            double progress = 0;
            // The progress callback receives a function, and calling it gives the current
            // fraction. The last value read must be 1.
            var got = Await<DownloadData>(done => factory.GetAssetFile(id, d => done(d), p => progress = p()));
            Assert.Equal(lod0, File.ReadAllBytes(got.LocalPath));
            Assert.Equal(1, progress);
            // The path lookup by resource id gives the file just downloaded.
            Assert.Equal(got.LocalPath, factory.GetFilePathByResourceId(id));

            // Asking for LOD1 gives the second bundle, not the LOD0 file that is already cached.
            var low = Await<DownloadData>(done => factory.GetAssetFileWithLod(id, LODValue.LOD1, d => done(d)));
            Assert.Equal(lod1, File.ReadAllBytes(low.LocalPath));

            var other = NewImage();
            var byContainer = Await<DownloadData>(done => factory.GetAssetFileByContainer(other, "tenant", "container", d => done(d)));
            Assert.Equal(TestServer.Png(4, 4), File.ReadAllBytes(byContainer.LocalPath));

            // A well-formed GUID that the server lacks fails as NetError. A malformed id fails as
            // ParameterError instead.
            Assert.Equal(ResFactoryErrorCode.NetError, Get(Guid.NewGuid().ToString()).ErrorCode);
            Assert.Equal(ResFactoryErrorCode.ParameterError, Get("not-a-guid").ErrorCode);
        }

        // G4 with ResFactory.SetResRepo: that id is asked for under the repository's tenant, others under the environment's.
        [Fact]
        public void SetResRepoAsksForThatResourceUnderTheRepositorysTenant()
        {
            var factory = Factory;
            // This resource lives under tenant "other". The second one lives under "tenant", the
            // tenant that the container download above also names.
            var id = NewResource(new { tenant_id = "other" }, ("source", "a.png", TestServer.Png(4, 4)));
            var environments = NewResource(new { tenant_id = "tenant" }, ("source", "a.png", TestServer.Png(4, 4)));
            // Before SetResRepo, the request goes out under the environment's tenant and finds
            // nothing there.
            Assert.Equal(ResFactoryErrorCode.NetError, Get(id).ErrorCode);
            // The repository applies to this id alone. The next line fetches it under "other", and
            // the one after still fetches the other resource under the environment's tenant.
            factory.SetResRepo(id, new QUANONEXRepo("other", "container", "ak", "sk"));
            Assert.True(File.Exists(Get(id).LocalPath));
            Assert.True(File.Exists(Get(environments).LocalPath));
        }

        // G3, G4: a cached file and logo whose server version is the same date written another way are the cached ones.
        [Fact]
        public void VersionOfTheSameDateWrittenOtherwiseKeepsTheCachedFileAndLogo()
        {
            var factory = Factory;
            var id = NewResource(null, ("thumb", "t.png", TestServer.Png(8, 8)), ("source", "a.png", TestServer.Png(4, 4)));
            var file = Get(id);
            var logo = Await<DownloadData>(done => factory.GetLogoFile(id, d => done(d)));
            // The server's version becomes the same instant as the default version, written with
            // milliseconds. The cached file and logo are kept, so versions are compared as times
            // rather than as text.
            TestServer.AddResource(id, new { update_time = "2024-03-01T10:00:00.000Z" }, ("thumb", "t.png", TestServer.Png(8, 8)), ("source", "a.png", TestServer.Png(4, 4)));
            Assert.Equal(file.LocalPath, Get(id).LocalPath);
            Assert.Equal(logo.LocalPath, Await<DownloadData>(done => factory.GetLogoFile(id, d => done(d))).LocalPath);
        }

        // G5
        [Fact]
        public void SeveralFilesSplitIntoCachedAndToDownload()
        {
            var factory = Factory;
            string cached = NewImage(), fresh = NewImage();
            // Only cached is downloaded beforehand, so the split below has one id on each side.
            Get(cached);
            List<DownloadData> local = null;
            // The first callback gets the entries already cached and the second gets the ones it
            // downloaded. Each downloaded entry's file exists by the time it is reported.
            var toDownload = Await<List<DownloadData>>(done => factory.GetAssetFiles(Models(cached, fresh), l => local = l, l => done(l)));
            Assert.Equal(cached, Assert.Single(local).ResourceId);
            Assert.Equal(fresh, Assert.Single(toDownload).ResourceId);
            Assert.True(File.Exists(toDownload[0].LocalPath));

            float progress = 0;
            // This overload reports all three ids through one callback, cached or not, and ends
            // with progress 1.
            var all = Await<List<DownloadData>>(done => factory.GetAssetFiles(Models(cached, fresh, NewImage()), l => done(l), false, p => progress = p));
            Assert.Equal(3, all.Count);
            Assert.All(all, d => Assert.True(File.Exists(d.LocalPath)));
            Assert.Equal(1f, progress);
        }

        // G6
        [Fact]
        public void AnyUrlIsDownloadedIntoTheCache()
        {
            var factory = Factory;
            var name = Guid.NewGuid() + ".txt";
            // Files written under files/docs on the test server are served at v0.1/static/docs/.
            TestServer.Write(Path.Combine("files", "docs", name), Encoding.UTF8.GetBytes("hello"));
            var url = TestServer.BaseUri + "v0.1/static/docs/" + name;
            var got = Await<DownloadData>(done => factory.GetFileByUrl(url, d => done(d)));
            Assert.StartsWith(factory.GetCachePath(CachePath.Other), got.LocalPath);
            Assert.Equal("hello", File.ReadAllText(got.LocalPath));
            // A second request for the same URL answers with the same cached path.
            Assert.Equal(got.LocalPath, Await<DownloadData>(done => factory.GetFileByUrl(url, d => done(d))).LocalPath);
            // GetAllUrlFileInfo maps each cached URL to its local path.
            Assert.Equal(got.LocalPath, factory.GetAllUrlFileInfo()[url]);
            TestServer.Write(Path.Combine("files", "docs", name), Encoding.UTF8.GetBytes("hello again"));
            // The fourth argument true makes the factory download again, so the new content
            // replaces the cached copy.
            got = Await<DownloadData>(done => factory.GetFileByUrl(url, d => done(d), null, true));
            Assert.Equal("hello again", File.ReadAllText(got.LocalPath));
            // Deleting the URL's cache entry also deletes its file.
            Assert.True(factory.DelUrlCache(url));
            Assert.False(File.Exists(got.LocalPath));

            // A URL that the server does not serve fails as DownLoadError. A resource id the
            // server lacks fails as NetError instead.
            var missing = Await<DownloadData>(done => factory.GetFileByUrl(TestServer.BaseUri + "v0.1/static/docs/none.txt", d => done(d)));
            Assert.Equal(ResFactoryErrorCode.DownLoadError, missing.ErrorCode);
        }

        // G7
        [Fact]
        public void PreDownloadFetchesAResourceWithItsDependencies()
        {
            var factory = Factory;
            var dependency = NewImage();
            var root = WithDependency(dependency);
            var progress = new List<double>();
            // The progress callback receives an object whose progress field ends at 1 when the
            // root and its dependency are both fetched.
            Assert.True(Await<bool>(done => factory.PreDownload(Model(root), b => done(b), p => progress.Add(p.progress))));
            Assert.Equal(1, progress.Last());
            Assert.NotEmpty(factory.GetFilePathByResourceId(root));
            Assert.NotEmpty(factory.GetFilePathByResourceId(dependency));

            // Deleting the pre-download removes the dependency's cache entry along with the
            // root's.
            Assert.True(Await<bool>(done => factory.DelPreDownloadCache(Basic(root), b => done(b))));
            Assert.Empty(factory.GetFilePathByResourceId(root));
            Assert.Empty(factory.GetFilePathByResourceId(dependency));

            // A dependency the server does not hold fails the whole pre-download.
            var broken = WithDependency(Guid.NewGuid().ToString());
            Assert.False(Await<bool>(done => factory.PreDownload(Model(broken), b => done(b), p => { })));
        }

        // G8
        [Fact]
        public void DownloadTasksPauseContinueAndStopWithTheirListeners()
        {
            var factory = Factory;
            // 40 MB of random bytes makes the download span many progress reports, long enough to
            // pause it midway. The seed keeps the data the same on every run.
            var data = new byte[40_000_000];
            new System.Random(7).NextBytes(data);
            var id = NewResource(null, ("source", "big.bin", data));
            var finished = new List<DownloadData>();
            var states = new List<ResDownloadStatus>();
            var speeds = new List<double>();
            bool? paused = null;
            string task = null;
            // The lambda reads task, which is assigned from the return value. Progress reports
            // arrive on later frames, after the assignment. paused stays null until Pause answers,
            // so the check stops further pause requests only after that.
            task = factory.GetAssetFile(id, finished.Add, p =>
            {
                if (paused == null && p() > 0 && p() < 1)
                    factory.DownloadTaskPause(task, ok => paused = ok);
            });
            // Listeners can be added after the task has started. Both calls return true for a
            // known task.
            Assert.True(factory.AddTaskStatusUpdateListener(task, states.Add));
            Assert.True(factory.AddTaskNetSpeedListener(task, speeds.Add));
            TestPlayer.RunUntil(() => finished.Count > 0);
            // Running frames for 1.1 seconds with a condition that is never true lets reports that
            // depend on time arrive, such as the speed listener's.
            UnityEngine.StandIn.Player.RunUntil(() => false, 1.1);
            Assert.True(paused);
            // The pause ends the original GetAssetFile call with a single result that carries the
            // library's interruption error text.
            Assert.Equal("下载任务中断", Assert.Single(finished).Error);
            Assert.Contains(speeds, s => s > 0);
            var info = factory.GetTaskInfo(task);
            Assert.Equal(ResDownloadStatus.Pause, info.TaskState);
            // The paused task has downloaded more than nothing and less than the whole file.
            Assert.InRange(info.TaskProgress.downloadedBytes, 1, data.Length - 1);
            // Pausing keeps the part downloaded, for Continue to resume from.
            Assert.Contains(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Temp")),
                part => new FileInfo(part).Length >= info.TaskProgress.downloadedBytes);
            ProgressData listened = null;
            // Adding a progress listener to a paused task answers at once with the progress kept
            // so far, without running any frames.
            Assert.True(factory.AddProgressListener(task, p => listened = p));
            Assert.Equal(info.TaskProgress.downloadedBytes, listened.downloadedBytes);
            // Pausing a task that is already paused answers false.
            Assert.False(Await<bool>(done => factory.DownloadTaskPause(task, done)));

            long total = 0;
            // The global speed callback is summed, so total shows whether any speed was reported
            // while the task continued.
            factory.GetDownloadNetSpeed(s => total += s);
            var progress = new List<double>();
            // Continue resumes from the kept part. It gets 60 seconds because the rest of the 40
            // MB still has to arrive.
            var result = Await<ContinueDatas>(done => factory.DownloadTaskContinue(task, d => done(d), p => progress.Add(p.progress)), 60);
            Assert.Empty(result.Error);
            Assert.Equal(data, File.ReadAllBytes(Assert.Single(result.DataInfos).LocalPath));
            Assert.Equal(1, progress.Last());
            // Leaving out Request, the distinct statuses must come in this order: Pause, then
            // Continue, then Success.
            Assert.Equal(new[] { ResDownloadStatus.Pause, ResDownloadStatus.Continue, ResDownloadStatus.Success },
                states.Where(s => s != ResDownloadStatus.Request).Distinct());
            UnityEngine.StandIn.Player.RunUntil(() => false, 1.1);
            Assert.True(total > 0);

            // A stopped task ends for good.
            var other = NewResource(null, ("source", "big.bin", data));
            bool? stopped = null;
            finished.Clear();
            task = factory.GetAssetFile(other, finished.Add, p =>
            {
                // The same pattern as the pause above, but Stop ends the task for good.
                if (stopped == null && p() > 0 && p() < 1)
                    factory.DownloadTaskStop(task, ok => stopped = ok);
            });
            TestPlayer.RunUntil(() => finished.Count > 0);
            Assert.True(stopped);
            Assert.Equal(ResDownloadStatus.Stop, factory.GetTaskInfo(task).TaskState);
            // Continuing a stopped task gives an error, and no cache entry is made for its
            // resource.
            Assert.NotEmpty(Await<ContinueDatas>(done => factory.DownloadTaskContinue(task, d => done(d), null)).Error);
            Assert.Empty(factory.GetFilePathByResourceId(other));
        }

        // G9
        [Fact]
        public void TotalSizeOfSeveralResources()
        {
            var factory = Factory;
            var a = NewResource(null, ("source", "a.bin", new byte[10]));
            var b = NewResource(null, ("source", "b.bin", new byte[20]));
            var size = Await<FilesByteSize>(done => factory.GetFilesSize(Models(a, b), s => done(s)));
            // 10 + 20 bytes gives 30, summed from the source assets' sizes.
            Assert.Equal(30, size.TotalBytesSize);
            Assert.Empty(size.ErrorMsg);

            var unknown = Guid.NewGuid().ToString();
            // The unknown id adds nothing to the total, which stays at a's 10 bytes. It sets
            // ErrorMsg and its own model's Error.
            var partial = Await<FilesByteSize>(done => factory.GetFilesSize(Models(a, unknown), s => done(s)));
            Assert.Equal(10, partial.TotalBytesSize);
            Assert.NotEmpty(partial.ErrorMsg);
            Assert.NotEmpty(partial.listModels.Single(m => m.ResourceID == unknown).Error);
        }

        // G10
        [Fact]
        public void ResourcesExistAndNeedAnUpdateWhenTheServerHasANewerOne()
        {
            var factory = Factory;
            var id = NewImage();
            // A resource counts as existing only once it has been downloaded.
            Assert.False(factory.IsSingleResExsit(Basic(id)));
            Get(id);
            Assert.True(factory.IsSingleResExsit(Basic(id)));
            // Cached and equal to the server's version, so no update is needed.
            Assert.False(Await<bool>(done => factory.CheckResIsNeedUpdate(Basic(id), b => done(b))));

            var newer = TestServer.Png(6, 6);
            // A newer version on the server makes the check answer true, and Get then downloads
            // the new bytes.
            TestServer.AddResource(id, new { update_time = "2024-05-01T10:00:00Z" }, ("source", "a.png", newer));
            Assert.True(Await<bool>(done => factory.CheckResIsNeedUpdate(Basic(id), b => done(b))));
            var again = Get(id);
            Assert.Equal(newer, File.ReadAllBytes(again.LocalPath));
            // The update was stored: reloading the cache from its database finds the new file.
            factory.RefreshCache();
            Assert.Equal(again.LocalPath, factory.GetFilePathWithInfo(Basic(id)));
            // The stored update matches the server again, so the check answers false.
            Assert.False(Await<bool>(done => factory.CheckResIsNeedUpdate(Basic(id), b => done(b))));

            var dependency = NewImage();
            var root = WithDependency(dependency);
            Assert.True(Await<bool>(done => factory.PreDownload(Model(root), b => done(b), p => { })));
            // Combined existence covers the dependencies too. Deleting the dependency's cache
            // alone turns the answer false.
            Assert.True(Await<bool>(done => factory.IsCombinResExsit(Basic(root), b => done(b))));
            Assert.True(factory.DelFileCacheWithInfo(Basic(dependency)));
            Assert.False(Await<bool>(done => factory.IsCombinResExsit(Basic(root), b => done(b))));
        }

        // G10: with one dependency missing here and one the server does not hold, the answer comes once: an update.
        [Fact]
        public void NeedForAnUpdateIsAnsweredOnceForSeveralDependencies()
        {
            var factory = Factory;
            // One dependency is on the server but never downloaded here, and the other is a GUID
            // the server lacks.
            var root = NewResource(new { custom_properties = new { dependent_resource_ids = new[] { NewImage(), Guid.NewGuid().ToString() } } },
                ("pc_u3d2019_lod0", "root.assetbundle", TestServer.Bundle("Root")));
            Get(root);
            var answers = new List<bool>();
            // answers.Add is passed directly, instead of going through Await, so that every call
            // of the callback is counted.
            factory.CheckResIsNeedUpdate(Basic(root), answers.Add);
            TestPlayer.RunUntil(() => answers.Count > 0);
            // One more second of frames catches a second answer that arrives late.
            UnityEngine.StandIn.Player.RunUntil(() => false, 1);
            Assert.Equal(new[] { true }, answers);
        }

        // G11
        [Fact]
        public void CachedPathsAndMd5sAreLookedUp()
        {
            var factory = Factory;
            var id = NewResource(null, ("thumb", "t.png", TestServer.Png(8, 8)), ("source", "a.png", TestServer.Png(4, 4)));
            var file = Get(id);
            var logo = Await<DownloadData>(done => factory.GetLogoFile(id, d => done(d)));
            Assert.Equal(file.LocalPath, factory.GetFilePathWithInfo(Basic(id)));
            // The list keeps its input order. LOD1 of this id is not cached, so it gives an empty
            // string in that position.
            Assert.Equal(new List<string> { file.LocalPath, "" },
                factory.GetFilePathWithListInfo(new List<BasicModel> { Basic(id), new BasicModel(id, LODValue.LOD1, ResStyle.NONE, FileCategory.NONE) }));
            Assert.Equal(logo.LocalPath, factory.GetLogoPathByModel(Logo(id)));

            var text = "md5 of " + Guid.NewGuid();
            var local = SaveLocal(LocalFile(text)).Keys.Single();
            // The MD5 is the lowercase hex of the text's UTF-8 bytes, so the imported file holds
            // exactly those bytes.
            Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant(), factory.GetLocalResFileMd5(local));
        }

        // G12
        [Fact]
        public void CacheEntriesAreDeletedAndCleared()
        {
            var factory = Factory;
            var id = NewResource(null, ("thumb", "t.png", TestServer.Png(8, 8)), ("source", "a.png", TestServer.Png(4, 4)));
            var file = Get(id);
            var logo = Await<DownloadData>(done => factory.GetLogoFile(id, d => done(d)));
            Assert.True(factory.DelFileCacheWithInfo(Basic(id)));
            Assert.False(File.Exists(file.LocalPath));
            // Deleting an entry that is already gone answers false.
            Assert.False(factory.DelFileCacheWithInfo(Basic(id)));
            Assert.True(factory.DelLogoRes(Logo(id)));
            Assert.False(File.Exists(logo.LocalPath));
            // A logo that is not cached gives an empty path, not null.
            Assert.Empty(factory.GetLogoPathByModel(Logo(id)));

            // Clearing the data forgets the entries, in the database too, and keeps the files.
            var kept = Get(NewImage());
            // CleanCacheDate drops the entries of the File folder but leaves its files on disk.
            factory.CleanCacheDate(CachePath.File);
            Assert.True(File.Exists(kept.LocalPath));
            // Reloading from the database shows that the database forgot the entry as well.
            factory.RefreshCache();
            Assert.Empty(factory.GetFilePathByResourceId(kept.ResourceId));

            // ClearCaches empties the File and LoGo folders on disk.
            factory.ClearCaches();
            Assert.Empty(Directory.GetFileSystemEntries(factory.GetCachePath(CachePath.File)));
            Assert.Empty(Directory.GetFileSystemEntries(factory.GetCachePath(CachePath.LoGo)));
        }

        // G13
        [Fact]
        public void LocalFilesAreImportedIntoTheCache()
        {
            var factory = Factory;
            var path = LocalFile("alpha " + Guid.NewGuid());
            // The callback gets the map of new id to cached path, and an error text that is
            // dropped here.
            var one = Await<Dictionary<string, string>>(done => factory.SaveLocalResourceToCache(path, (d, e) => done(d), null));
            var (id, cached) = one.Single();
            Assert.StartsWith(factory.GetCachePath(CachePath.LocalFile), cached);
            Assert.Equal(File.ReadAllText(path), File.ReadAllText(cached));
            Assert.Equal(cached, factory.GetFilePathByResourceId(id));
            // The same content is found again by its MD5, not copied again.
            Assert.Equal(one, SaveLocal(path));

            // The path that does not exist is skipped, so only the two real files are imported.
            var several = SaveLocal(LocalFile("beta " + Guid.NewGuid()), LocalFile("gamma " + Guid.NewGuid()), "/no/such/file");
            Assert.Equal(2, several.Count);
            Assert.All(several, pair => Assert.Equal(pair.Value, factory.GetFilePathByResourceId(pair.Key)));
            // Importing only that missing path gives this error text in the callback's second
            // argument.
            Assert.Equal("资源路径不存在", Await<string>(done => factory.SaveLocalResourceToCache("/no/such/file", (d, e) => done(e), null)));

            // After the cache moves, imports go to the new one.
            var moved = TestPlayer.TempDir();
            // ResetCachePath moves the cache. The finally block moves it back to s_Cache for the
            // other tests.
            Assert.True(factory.ResetCachePath(moved));
            try
            {
                var there = SaveLocal(LocalFile("delta " + Guid.NewGuid())).Single();
                Assert.StartsWith(moved, there.Value);
                Assert.Equal(there.Value, factory.GetFilePathByResourceId(there.Key));
            }
            finally
            {
                Assert.True(factory.ResetCachePath(s_Cache));
            }
            // Once the cache is back at s_Cache, the first import is found again under its old id.
            Assert.Equal(cached, factory.GetFilePathByResourceId(id));
        }

        // G13, then the cache opened again: a file gone from it drops its own entry, not the others imported with it.
        [Fact]
        public void AMissingImportedFileDropsOnlyItsOwnEntry()
        {
            var factory = Factory;
            // Both files are imported by one call.
            var imported = SaveLocal(LocalFile("zeta " + Guid.NewGuid()), LocalFile("eta " + Guid.NewGuid())).Keys.ToList();
            File.Delete(factory.GetFilePathByResourceId(imported[0]));
            // Moving the cache away and back reopens it from its database, and RefreshCache
            // reloads the entries from there.
            Assert.True(factory.ResetCachePath(TestPlayer.TempDir()));
            Assert.True(factory.ResetCachePath(s_Cache));
            factory.RefreshCache();
            // Only the entry whose file was deleted is dropped. Its sibling from the same import
            // stays.
            Assert.Empty(factory.GetFilePathByResourceId(imported[0]));
            Assert.NotEmpty(factory.GetFilePathByResourceId(imported[1]));
        }

        // An update of one LOD of a cache entry changes that LOD alone, with its category, in memory as in the database.
        [Fact]
        public void AnUpdateChangesOnlyThatLodOfTheEntry()
        {
            // Reading Factory makes sure Init has run before a FileCacheClient is used on its own.
            _ = Factory;
            var client = new FileCacheClient();
            string id = Guid.NewGuid().ToString(), resource = Guid.NewGuid().ToString();
            // Two rows share one id and differ only by LOD, 0 and 1.
            client.AddFileCache(id, resource, LODValue.LOD0, "SOURCE_FILE", "pc", "cache/file/a", "1", "", false, false, ResStyle.NONE);
            client.AddFileCache(id, resource, LODValue.LOD1, "SOURCE_FILE", "pc", "cache/file/b", "1", "", false, false, ResStyle.NONE);
            // The update names LOD1 with a new path, version and category. The LOD0 row must stay
            // as it was.
            client.UpdateCache(id, LODValue.LOD1, "cache/file/c", "2", ResStyle.NONE, "CONFIG_FILE");
            // Each row of this id, in LOD order, shown as path, version and category.
            string Rows() => string.Join(" ", client.GetAllCacheDatas().Where(d => d.Id == id).OrderBy(d => d.LodValue).Select(d => $"{d.FilePath},{d.Version},{d.Category}"));
            Assert.Equal("cache/file/a,1,SOURCE_FILE cache/file/c,2,CONFIG_FILE", Rows());
            // After reloading from the database the rows are the same, so the update was written
            // there as well as in memory.
            client.RefreshCache();
            Assert.Equal("cache/file/a,1,SOURCE_FILE cache/file/c,2,CONFIG_FILE", Rows());
        }

        // G14
        [Fact]
        public void CacheIsExportedAndImportedAgain()
        {
            var factory = Factory;
            var id = NewImage();
            Get(id);
            var local = SaveLocal(LocalFile("epsilon " + Guid.NewGuid())).Keys.Single();
            var localText = File.ReadAllText(factory.GetFilePathByResourceId(local));
            var folder = TestPlayer.TempDir();
            // The export returns the ids it wrote and writes ResCacheData.xml into the folder.
            var exported = Await<List<string>>(done => factory.ExportResFromCache(new List<string> { id, local }, folder, (l, e) => done(l), null));
            Assert.Equal(new[] { id, local }.OrderBy(x => x), exported.OrderBy(x => x));
            Assert.True(File.Exists(Path.Combine(folder, "ResCacheData.xml")));

            // ClearCaches empties the cache, so the import below has to bring both files back.
            factory.ClearCaches();
            Assert.Empty(factory.GetFilePathByResourceId(id));
            var imported = Await<List<string>>(done => factory.ImportResToCache(folder, (l, e) => done(l), null));
            Assert.Equal(exported.OrderBy(x => x), imported.OrderBy(x => x));
            Assert.Equal(TestServer.Png(4, 4), File.ReadAllBytes(factory.GetFilePathByResourceId(id)));
            Assert.Equal(localText, File.ReadAllText(factory.GetFilePathByResourceId(local)));

            factory.ClearCaches();
            // An import of chosen resources brings back only the models listed. The local file
            // stays out of the cache.
            var chosen = Await<List<BasicModel>>(done => factory.ImportAppointedResToCache(folder, new List<BasicModel> { Basic(id) }, (l, e) => done(l), null));
            Assert.Equal(id, Assert.Single(chosen).ResourceId);
            Assert.NotEmpty(factory.GetFilePathByResourceId(id));
            Assert.Empty(factory.GetFilePathByResourceId(local));

            // A folder without ResCacheData.xml gives this error text.
            Assert.Equal("资源缓存信息文件不存在", Await<string>(done => factory.ImportResToCache(TestPlayer.TempDir(), (l, e) => done(e), null)));
        }

        // G14: a file that fails to copy fails the export or import, one resource or several
        private static string LocalDir(int size)
        {
            // Each folder holds sub/a.txt, filled with size 'a' characters.
            var dir = TestPlayer.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "sub", "a.txt"), new string('a', size));
            return dir;
        }

        /// <summary>
        /// Gives only the export's error text. An empty text means it succeeded.
        /// </summary>
        private static string Export(string folder, params string[] ids) =>
            Await<string>(done => Factory.ExportResFromCache(ids.ToList(), folder, (l, e) => done(e), null));

        /// <summary>
        /// Gives only the import's error text. The two trailing false arguments make it an import
        /// that does not cover files already in the cache.
        /// </summary>
        private static string ImportWithoutCover(string folder, params string[] ids) =>
            Await<string>(done => Factory.ImportAppointedResToCache(folder, ids.Select(Basic).ToList(), (l, e) => done(e), null, false, false));

        [Fact]
        public void AFileInASubfolderThatFailsToCopyFailsTheImport()
        {
            var factory = Factory;
            // Sizes 3001 and 3002 give different contents, so the two folders are not found again
            // as one entry by MD5.
            var ids = SaveLocal(LocalDir(3001), LocalDir(3002)).Keys.ToArray();
            var one = TestPlayer.TempDir();
            var both = TestPlayer.TempDir();
            // Both exports succeed: one with a single resource and one with both.
            Assert.Empty(Export(one, ids[0]));
            Assert.Empty(Export(both, ids));
            // The cache forgets them and keeps their folders, so each sub/a.txt is there already.
            factory.CleanCacheDate(CachePath.LocalFile);
            // Each sub/a.txt is still in the cache folder, so an import that does not cover fails
            // for one resource and for several.
            Assert.NotEmpty(ImportWithoutCover(one, ids[0]));
            Assert.NotEmpty(ImportWithoutCover(both, ids));
        }

        [Fact]
        public void AFileThatFailsToCopyAloneFailsTheJob()
        {
            var id = NewImage();
            var cached = Get(id).LocalPath;
            var folder = TestPlayer.TempDir();
            Assert.Empty(Export(folder, id));
            // The cache entry is still present, and its file now holds other bytes.
            File.WriteAllText(cached, "kept");
            // The import that does not cover fails, and the cached file keeps its bytes.
            Assert.NotEmpty(ImportWithoutCover(folder, id));
            Assert.Equal("kept", File.ReadAllText(cached));

            // A folder stands where the exported file would go.
            var blocked = TestPlayer.TempDir();
            // A folder with the file's name stands in the export folder, so copying the file there
            // fails the export.
            Directory.CreateDirectory(Path.Combine(blocked, Path.GetFileName(cached)));
            Assert.NotEmpty(Export(blocked, id));
        }

        // G14: an import that is not to cover leaves the files already in the cache as they are.
        [Fact]
        public void ImportWithoutCoverKeepsTheFilesInTheCache()
        {
            var factory = Factory;
            string a = NewImage(), b = NewImage();
            Get(a);
            Get(b);
            var folder = TestPlayer.TempDir();
            Await<List<string>>(done => factory.ExportResFromCache(new List<string> { a, b }, folder, (l, e) => done(l), null));
            var path = factory.GetFilePathByResourceId(a);
            // The cache forgets both entries but keeps their files. a's file is then overwritten.
            factory.CleanCacheDate(CachePath.File);
            File.WriteAllText(path, "kept");
            // With the single false argument, the import leaves a's file as it is.
            Await<string>(done => factory.ImportResToCache(folder, (l, e) => done(e), null, false));
            Assert.Equal("kept", File.ReadAllText(path));
        }

        // G15
        [Fact]
        public void CachedResourcesLoadAsObjects()
        {
            var factory = Factory;
            var bundle = NewResource(null, ("pc_u3d2019_lod0", "cube.assetbundle", TestServer.Bundle("Cube")));
            var texture = NewResource(null, ("thumb", "t.png", TestServer.Png(8, 8)), ("source", "a.png", TestServer.Png(16, 8)));
            var audio = NewResource(null, ("source", "a.wav", new byte[] { 1, 2, 3, 4 }));
            var text = NewResource(null, ("source", "a.txt", Encoding.UTF8.GetBytes("hello")));
            // Every resource is downloaded first, so the loads below read from the cache.
            foreach (var id in new[] { bundle, texture, audio, text })
                Get(id);
            Assert.Equal("Cube", ((GameObject)Load(LoaderResType.GameObject, bundle).Get()).name);
            // The source image is 16x8 and the thumb 8x8, so the size shows which file was loaded.
            var image = (Texture2D)Load(LoaderResType.Texture2D, texture).Get();
            Assert.Equal((16, 8), (image.width, image.height));
            Assert.IsType<AudioClip>(Load(LoaderResType.AudioClip, audio).Get());
            Assert.Equal("hello", Load(LoaderResType.Text, text).Get());

            var byPath = Await<ResLoaderData>(done => factory.LoadResByPath(LoaderResType.Texture2D, factory.GetFilePathByResourceId(texture), d => done(d)));
            Assert.IsType<Texture2D>(byPath.Get());
            // A prefab under Resources loads by its path, less only the extension after the last dot.
            var resources = Path.Combine(Application.dataPath, "Resources", "UI");
            Directory.CreateDirectory(resources);
            File.WriteAllText(Path.Combine(resources, "Panel.v2.prefab"), "");
            File.WriteAllText(Path.Combine(resources, "Plain.prefab"), "");
            foreach (var path in new[] { "Assets/Resources/UI/Panel.v2.prefab", "Assets/Resources/UI/Plain" })
                Assert.NotNull(Await<ResLoaderData>(done => factory.LoadResByPath(LoaderResType.Prefab, path, d => done(d))).Get());
            // A list load gives one result for each LoadData it was asked for.
            var list = Await<List<ResLoaderData>>(done => factory.LoadResList(new List<LoadData>
            {
                new LoadData(LoaderResType.Text, text, LODValue.LOD0, ResStyle.NONE, false, "", false, null, null, false),
                new LoadData(LoaderResType.GameObject, bundle, LODValue.LOD0, ResStyle.NONE, false, "", false, null, null, false),
            }, l => done(l)));
            Assert.Equal(2, list.Count);
            Await<DownloadData>(done => factory.GetLogoFile(texture, d => done(d)));
            // The logo load gives the 8-wide thumb, not the 16x8 source.
            var logo = (Texture2D)Await<ResLoaderData>(done => factory.LoadLogo(Logo(texture), d => done(d))).Get();
            Assert.Equal(8, logo.width);

            // A resource that is not cached gives an error text and no object.
            var missing = Load(LoaderResType.Text, Guid.NewGuid().ToString());
            Assert.NotEmpty(missing.errorMsg);
            Assert.Null(missing.Get());
        }

        [Fact]
        public void TextureLoadsMakeOneTextureAndReleaseTheirBundle()
        {
            var image = NewImage();
            var list = NewResource(null, ("pc_u3d2019_lod0", "textures.assetbundle", TestServer.Bundle("a.png", "b.png")));
            Get(image);
            Get(list);
            // Exactly one Texture2D is created for a single texture load.
            var created = Texture2D.createdCount;
            Assert.NotNull(Load(LoaderResType.Texture2D, image).Get());
            Assert.Equal(1, Texture2D.createdCount - created);
            // Loading a bundle's two textures leaves the count of loaded bundles where it was
            // before, so the bundle has been unloaded again.
            var loaded = AssetBundle.loadedCount;
            Assert.Equal(2, ((Texture[])Load(LoaderResType.TextureList, list).Get()).Length);
            Assert.Equal(loaded, AssetBundle.loadedCount);
        }

        [Fact]
        public void ByteLoadOfAMissingFileReportsAnError()
        {
            var missing = Await<ResLoaderData>(done => Factory.LoadResByPath(LoaderResType.Buffer, Path.Combine(TestPlayer.TempDir(), "a.bin"), d => done(d)));
            Assert.NotEmpty(missing.errorMsg);
            Assert.Null(missing.Get());
        }

        [Fact]
        public void AssetBundleMgrKeepsALateBundleAndEndsAFailedWait()
        {
            TestPlayer.Start();
            var path = Path.Combine(TestPlayer.TempDir(), "a.assetbundle");
            File.WriteAllBytes(path, TestServer.Bundle("Cube"));
            var bundle = AssetBundle.LoadFromFile(path);
            AssetBundleMgr.GetInstance().AddAssetBundle(path, bundle);
            // The manager gives back the very bundle it was given for that path.
            Assert.Same(bundle, AssetBundleMgr.GetInstance().GetAssetbundle(path));
            AssetBundleMgr.GetInstance().UnLoadAssetBundle(path, true);
            // With Unity's equality, an unloaded bundle compares equal to null.
            Assert.True(bundle == null);

            // The file no longer holds a bundle, so the asynchronous load fails. MoveNext
            // returning false means the wait ends at once instead of running on.
            File.WriteAllText(path, "broken");
            Assert.False(new AssetBundleMgr.ABIEnumerator(AssetBundle.LoadFromFileAsync(path)).MoveNext());
        }

        // G16
        [Fact]
        public void CachedScenesLoadAndActivate()
        {
            var factory = Factory;
            var id = NewResource(null, ("pc_u3d2019_lod0", "level.assetbundle", TestServer.Bundle("Level.unity")));
            Get(id);
            var loaded = Await<ResLoaderData>(done => factory.LoadScene(id, d => done(d)));
            // The loaded scene's name is the bundle's scene file name without its extension.
            Assert.Equal("Level", loaded.GetScene().name);
            Assert.True(factory.SetSceneActive(loaded.GetScene()));
            Assert.Equal("Level", SceneManager.GetActiveScene().name);
            // An id that is not cached gives an error text rather than a scene.
            Assert.NotEmpty(Await<ResLoaderData>(done => factory.LoadScene(Guid.NewGuid().ToString(), d => done(d))).errorMsg);
        }

        // G17
        [Fact]
        public void ThirdPluginsPrefabLoadsFromStreamingAssets()
        {
            // LoadThirdPluginsRes is static and reads StreamingAssets directly, so the player is
            // started without going through Factory.
            TestPlayer.Start();
            var folder = Path.Combine(Application.streamingAssetsPath, "ThirdPlugins");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "Panel.ab"), TestServer.Bundle("Panel"));
            // The "(Clone)" suffix shows that the prefab is instantiated, not only loaded.
            Assert.Equal("Panel(Clone)", ResFactory.LoadThirdPluginsRes("ThirdPlugins/Panel").name);
            Assert.Null(ResFactory.LoadThirdPluginsRes("ThirdPlugins/Missing"));
        }

        // G18
        [Fact]
        public void SettingsTurnOffUpdateChecksAndTimeRequestsOut()
        {
            var factory = Factory;
            var id = NewImage();
            var first = Get(id);
            var newer = TestServer.Png(6, 6);
            TestServer.AddResource(id, new { update_time = "2024-06-01T10:00:00Z" }, ("source", "a.png", newer));
            // With the update check off, the cached file comes back even though the server holds a
            // newer version.
            factory.IsCheckUpdate(false);
            try
            {
                Assert.Equal(first.LocalPath, Get(id).LocalPath);
            }
            finally
            {
                factory.IsCheckUpdate(true);
            }
            // With the check back on, the same Get downloads the newer bytes.
            Assert.Equal(newer, File.ReadAllBytes(Get(id).LocalPath));

            // With the timeout set to 1, the request to the host that never answers must end as
            // NetError within 0.5 to 10 seconds. Without the timeout it would wait until Await
            // gives up.
            factory.SetRequestTimeout(1);
            try
            {
                Assert.True(factory.ChangeEnv("hang"));
                var clock = Stopwatch.StartNew();
                Assert.Equal(ResFactoryErrorCode.NetError, Get(NewImage()).ErrorCode);
                Assert.InRange(clock.Elapsed.TotalSeconds, 0.5, 10);
            }
            finally
            {
                // Both settings are put back in finally, so other tests get the normal timeout and
                // prod.
                factory.SetRequestTimeout(60);
                Assert.True(factory.ChangeEnv("prod"));
            }
        }

        // S8, as GarreLor's download path asks for metadata
        [Fact]
        public void MetadataComesBackByCallbackAndUnknownIdsAsErrors()
        {
            _ = Factory;
            // The tenant comes from the tenant manager, the one GarreLor's download path asks
            // under.
            var tenant = TenantInfoMgr.Instance.GetTenantInfo().tenant_id;
            var service = SolvaRel.Main.Context.Instance.GetService<INDRService>();
            string id = NewImage(), other = NewImage(), unknown = Guid.NewGuid().ToString();
            // GetMeta calls back with the metadata and an error text. Both are kept here as a
            // tuple.
            var (meta, error) = Await<(VelnoTix, string)>(done => service.GetMeta(id, tenant, "container", (v, e) => done((v, e))));
            Assert.Equal(id, meta.Id.ToString());
            // A resource added without update_time gets the server's default version string.
            Assert.Equal("2024-03-01T10:00:00Z", meta.Version);
            // The single asset's location ends with its file name.
            Assert.EndsWith("/a.png", Assert.Single(meta.Assets).Location);
            Assert.Empty(error);
            // An unknown id calls back with null metadata.
            Assert.Null(Await<VelnoTix>(done => service.GetMeta(unknown, tenant, "container", (v, e) => done(v))));

            // The batch call splits the ids into metadata found and per-id errors, and adds an
            // error text for the whole batch.
            var (found, failed, batchError) = Await<(List<VelnoTix>, List<BatchMetasRequestError>, string)>(done =>
                service.GetMetas(new List<string> { other, unknown }, tenant, "container", (f, x, e) => done((f, x, e))));
            Assert.Equal(other, Assert.Single(found).Id.ToString());
            Assert.Equal(unknown, Assert.Single(failed).resource_id);
            Assert.NotEmpty(batchError);
        }

        // S11, with progress reported to GarreLor's task queue
        [Fact]
        public void CsServiceDownloadsWithProgressUnderItsThreadLimit()
        {
            _ = Factory;
            var folder = TestPlayer.TempDir();
            var data = new byte[20_000_000];
            new System.Random(11).NextBytes(data);
            var log = new List<(string name, double progress)>();
            var errors = new List<string>();
            // A limit of 1 makes the two downloads run one after the other. The finally block sets
            // it back to 10.
            CSService.Instance.SetDownloadThreadMax(1);
            try
            {
                foreach (var name in new[] { "a", "b" })
                {
                    var file = Guid.NewGuid() + ".bin";
                    TestServer.Write(Path.Combine("files", "cs", file), data);
                    string task = Guid.NewGuid().ToString(), id = Guid.NewGuid().ToString();
                    // The task is registered with the queue first, so progress from the CS
                    // download reaches this callback, which reads it by calling p().
                    DownloadQueueMgr.Instance.AddDownLoadObject(task, id, ResType.URL, "", p => log.Add((name, p())), InterFaceType.SingleDownLoad);
                    var info = new DownloadInfo(id) { TaskID = task, Url = TestServer.BaseUri + "v0.1/static/cs/" + file };
                    // The callback gets the error text. An empty text is a success, which the
                    // assertions after the loop check for both files.
                    CSService.Instance.Download(info, Path.Combine(folder, name), errors.Add);
                }
                // Waits until both downloads have called back, with 60 seconds allowed for the 20
                // MB each.
                TestPlayer.RunUntil(() => errors.Count == 2, 60);
            }
            finally
            {
                CSService.Instance.SetDownloadThreadMax(10);
            }
            Assert.All(errors, e => Assert.Empty(e));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "a")));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "b")));
            // Each file's last progress report is 1, and the assertion after these shows that some
            // reports came in between 0 and 1.
            Assert.Equal(1, log.Last(e => e.name == "a").progress);
            Assert.Equal(1, log.Last(e => e.name == "b").progress);
            Assert.Contains(log, e => e.progress > 0 && e.progress < 1);
            // One at a time: b moves only once a has stopped moving.
            var partial = log.Where(e => e.progress < 1).ToList();
            // a's last partial report comes before b's first one.
            Assert.True(partial.FindLastIndex(e => e.name == "a") < partial.FindIndex(e => e.name == "b"));
        }
    }
}
