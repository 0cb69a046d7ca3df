/*
 * Exercises the client's asset requests end to end against the test server. A static constructor
 * registers three resources. Client starts the player loop and initializes the shared instance
 * with one cache folder and a default repo, and Get sends a request and pumps the player until it
 * is done. The tests cover cache reuse, errors for unknown ids, flags and missing files, batch
 * progress, pausing of the async and coroutine downloaders, cache lookups once a server is gone,
 * and unloading when the daemon is destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using SolvaRel;
using SolvaRel.Config;
using SolvaRel.Io;
using SolvaRel.Io.Files;
using SolvaRel.Service;
using SolvaRel.Tag;
using Xunit;

namespace Tests
{
    /// <summary>The asset requests of SolvaRel against the stand-in server, from Initialize on.</summary>
    public class SolvaRelRequestTests
    {
        /// <summary>
        /// Ids the static constructor registers: Apple has a source and a thumbnail, Pear only a
        /// thumbnail, and Cube only an asset bundle item.
        /// </summary>
        private const string Apple = "a0000001-0000-4000-8000-000000000001";
        private const string Pear = "a0000001-0000-4000-8000-000000000002";
        private const string Cube = "a0000001-0000-4000-8000-000000000003";
        /// <summary>
        /// Kept in a field so the tests can compare downloaded bytes with exactly what the server
        /// holds.
        /// </summary>
        private static readonly byte[] AppleThumb = TestServer.Png(8, 8);
        /// <summary>
        /// Tenant, container and keys equal those in TestServer.Repo, the value written into every
        /// built-in repo setting.
        /// </summary>
        private static readonly QUANONEXRepo Repo = new QUANONEXRepo("tenant", "container", "ak", "sk");
        /// <summary>
        /// One cache folder for the whole class: every Client call reinitializes with it, so
        /// whatever one test caches stays visible to later tests.
        /// </summary>
        private static readonly string CachePath = TestPlayer.TempDir();

        static SolvaRelRequestTests()
        {
            // The extra resource_type_code field is merged into Apple's JSON; its source entry
            // becomes a ti_item and its thumb entry a thumbnail.
            TestServer.AddResource(Apple, new { resource_type_code = "image" }, ("source", "apple.png", TestServer.Png(16, 16)), ("thumb", "thumb_0.png", AppleThumb));
            TestServer.AddResource(Pear, null, ("thumb", "thumb_0.png", TestServer.Png(4, 4)));
            // The ti_file_flag is the string that Flags.CreateAssetBundle renders to, so a request
            // built with the same flags matches this item.
            TestServer.AddResource(Cube, null, (Flags.CreateAssetBundle("2019", LODType.LOD0).ToString(), "cube.bundle", TestServer.Bundle("Cube")));
        }

        /// <summary>
        /// Starts the request without awaiting it, then pumps player frames until IsDone; RunUntil
        /// fails the test if its 20 second default runs out first.
        /// </summary>
        private static QUANONEXAssetRequest Get(ISolvaRel client, QUANONEXRepo repo, string id, Flags flags)
        {
            var request = client.Get(repo, id, flags);
            request.SendRequestAsync();
            TestPlayer.RunUntil(() => request.IsDone);
            return request;
        }

        /// <summary>
        /// TestPlayer.Start runs first so the test thread is the player's main thread before any
        /// async work; Initialize is then called on Instance with the same config each time.
        /// </summary>
        internal static ISolvaRel Client()
        {
            TestPlayer.Start();
            var client = global::SolvaRel.SolvaRel.Instance;
            var config = new QUANONEXConfig { CachePath = CachePath, DefaultRepo = Repo };
            client.Initialize(config);
            return client;
        }

        [Fact]
        public void GetDownloadsTheAssetIntoTheCacheOnceWhileItIsCurrent()
        {
            var request = Get(Client(), Repo, Apple, Flags.CreateThumb());
            Assert.False(request.IsError, request.Error);
            // The file lies under the cache folder, not under the server's data folder.
            Assert.StartsWith(CachePath, request.Asset.FilePath);
            Assert.Equal(AppleThumb, File.ReadAllBytes(request.Asset.FilePath));
            Assert.Equal(request.Asset.Size, request.DownloadedSize);

            // The metadata is unchanged, so the cached copy serves: the file host is not asked again.
            File.Delete(Path.Combine(TestServer.Server.DataDir, "files", Apple, "thumb_0.png"));
            // Success with the same path, although the server file is gone, shows that the answer
            // came from the cache.
            var again = Get(Client(), Repo, Apple, Flags.CreateThumb());
            Assert.False(again.IsError, again.Error);
            Assert.Equal(request.Asset.FilePath, again.Asset.FilePath);
            // Puts the file back so that later fetches of Apple's thumbnail from the server still
            // find it.
            TestServer.Write(Path.Combine("files", Apple, "thumb_0.png"), AppleThumb);
        }

        [Fact]
        public void StaticGetUsesTheSharedClientAndDefaultRepo()
        {
            // Only initializes the shared instance; the static Get below relies on its default
            // repo.
            Client();
#pragma warning disable CS0618
            var request = QUANONEXAssetRequest.Get((VelnoTixId)Cube, Flags.CreateAssetBundle("2019", LODType.LOD0));
#pragma warning restore CS0618
            request.SendRequestAsync();
            TestPlayer.RunUntil(() => request.IsDone);
            Assert.False(request.IsError, request.Error);
            // Matching bytes show that the asset bundle flag picked the cube.bundle item.
            Assert.Equal(TestServer.Bundle("Cube"), File.ReadAllBytes(request.Asset.FilePath));
        }

        [Fact]
        public void UnknownIdOrFlagsGiveAnErrorInsteadOfAnAsset()
        {
            // No resource exists for this id, so the error names the id and reading Asset throws
            // instead of returning null.
            var missing = Get(Client(), Repo, "a0000001-0000-4000-8000-0000000000ff", Flags.CreateThumb());
            Assert.True(missing.IsError);
            Assert.Contains("a0000001-0000-4000-8000-0000000000ff", missing.Error);
            Assert.Throws<QUANONEXRequestException>(() => missing.Asset);

            // Pear has only a thumbnail, so asking for the source flag fails with an error that
            // names the flag.
            var noMatch = Get(Client(), Repo, Pear, Flags.CreateSource());
            Assert.True(noMatch.IsError);
            Assert.Contains("source", noMatch.Error);
            // The malformed id throws ArgumentException from the Get call itself, with no
            // SendRequestAsync.
            Assert.Throws<ArgumentException>(() => Client().Get(Repo, "not-an-id", Flags.CreateThumb()));

            // The file host has no such file: nothing is cached in its place.
            var lost = "a0000001-0000-4000-8000-000000000005";
            // The resource JSON stays, so the metadata lookup succeeds and only the file download
            // can fail.
            TestServer.AddResource(lost, null, ("thumb", "thumb_0.png", AppleThumb));
            File.Delete(Path.Combine(TestServer.Server.DataDir, "files", lost, "thumb_0.png"));
            var notFound = Get(Client(), Repo, lost, Flags.CreateThumb());
            Assert.True(notFound.IsError);
            // A null here shows that the failed download left no resource entry in the cache
            // either.
            Assert.Null(Client().Caching.GetResource(lost));
        }

        [Fact]
        public void GetBatchFetchesEachIdAndReportsProgressOverTheWholeSize()
        {
            var big = "a0000001-0000-4000-8000-000000000004";
            // 8 << 20 is 8,388,608 zero bytes after the PNG head, about 8 MiB, so the transfer
            // lasts long enough for a partial progress to be seen.
            TestServer.AddResource(big, null, ("thumb", "thumb_0.png", TestServer.Png(8, 8).Concat(new byte[8 << 20]).ToArray()));
            // Fetched first so that Pear is already cached when the batch starts.
            Assert.False(Get(Client(), Repo, Pear, Flags.CreateThumb()).IsError);
            var unknown = "a0000001-0000-4000-8000-0000000000fe";
            // unknown has no resource, so the third request fails while the batch as a whole does
            // not.
            var batch = Client().GetBatch(Repo, new VelnoTixId[] { Pear, big, unknown }, Flags.CreateThumb());
            batch.SendRequestAsync();
            // The cached asset counts as done while the big one downloads: progress is between 0 and 1.
            var partial = false;
            // The && false means the first clause can never end the wait: it only records, through
            // |=, whether progress was once strictly between 0 and 1, and IsDone alone stops the
            // loop.
            TestPlayer.RunUntil(() => (partial |= batch.Progress > 0 && batch.Progress < 1) && false || batch.IsDone);
            Assert.True(partial);
            Assert.False(batch.IsError, batch.Error);
            // Progress ends at exactly 1 even though one member failed.
            Assert.Equal(1f, batch.Progress);
            // DownloadSize equals the sizes of the two found assets; the failed request adds
            // nothing.
            Assert.Equal(batch.AssetRequests.Take(2).Sum(r => r.Asset.Size), batch.DownloadSize);
            Assert.True(batch.AssetRequests[2].IsError);
            Assert.All(batch.AssetRequests.Take(2), r => Assert.True(File.Exists(r.Asset.FilePath)));
        }

        /// <summary>
        /// Polls the awaiter instead of awaiting, so this thread keeps pumping player frames while
        /// the task runs.
        /// </summary>
        private static void Wait(UniTask task) => TestPlayer.RunUntil(() => task.GetAwaiter().IsCompleted);

        /// <summary>A file big enough that a pause lands while it is still being sent.</summary>
        private static Uri BigFile(string name)
        {
            // Served from files/io on the server under the v0.1/static/io/ path built below.
            TestServer.Write(Path.Combine("files", "io", name), TestServer.Png(8, 8).Concat(new byte[8 << 20]).ToArray());
            return new Uri(TestServer.BaseUri, "v0.1/static/io/" + name);
        }

        [Fact]
        public void AsyncDownloadsStopAgainAfterContinueAndReplaceAnOlderFile()
        {
            TestPlayer.Start();
            var uri = BigFile("async.png");
            var thumb = new Uri(TestServer.BaseUri, $"v0.1/static/{Apple}/thumb_0.png");
            var dir = TestPlayer.TempDir();
            var old = new byte[] { 1 };
            // Both downloader types go through the same pause, continue and pause sequence.
            foreach (var download in new IDownloadAsync[] { new DefaultFileDownloaderAsync(uri, Path.Combine(dir, "a.png")), new HttpClientFileDownloaderAsync(uri, Path.Combine(dir, "b.png")) })
            {
                // A one-byte older file sits at the target first, so the test can see whether it
                // gets replaced.
                File.WriteAllBytes(download.DownloadedPath, old);
                download.SendRequestAsync();
                // Pause comes right after the start; Continue returns the resumed task, and a
                // second Pause stops that one before it is waited on.
                Wait(download.Pause());
                var resumed = download.Continue();
                Wait(download.Pause());
                Wait(resumed);
                // The resumed download was stopped too: the older file is still in place.
                Assert.Equal(old, File.ReadAllBytes(download.DownloadedPath));
            }

            // A whole download replaces the older file.
            foreach (var download in new IDownloadAsync[] { new DefaultFileDownloaderAsync(thumb, Path.Combine(dir, "c.png")), new HttpClientFileDownloaderAsync(thumb, Path.Combine(dir, "d.png")) })
            {
                File.WriteAllBytes(download.DownloadedPath, old);
                // This time the download runs to completion with no pause.
                Wait(download.SendRequestAsync());
                Assert.Equal(AppleThumb, File.ReadAllBytes(download.DownloadedPath));
            }
        }

        [Fact]
        public void CoroutineDownloadPausesWithoutFailingAndNeedsNoLength()
        {
            TestPlayer.Start();
            var uri = BigFile("coroutine.png");
            var dir = TestPlayer.TempDir();
            var finished = new List<bool>();
            var downloaded = false;
            var progressed = false;
            DefaultDownloader paused = null;
            // Declared as null first so that the OnProgress lambda can refer to paused.
            paused = new DefaultDownloader(uri, Path.Combine(dir, "paused.png"))
            {
                OnFinished = (ok, error) => finished.Add(ok),
                OnDownloaded = _ => downloaded = true,
                // Paused at the first progress, however far the transfer got; the aborted transfer
                // ends before the coroutine looks again.
                OnProgress = (done, total) =>
                {
                    // Only the first progress callback acts; later ones return at once.
                    if (progressed) return;
                    progressed = true;
                    paused.Pause();
                    Thread.Sleep(1000);
                }
            };
            paused.Send();
            // Waits on OnDownloaded, because the paused download never calls OnFinished, as the
            // next assert checks.
            TestPlayer.RunUntil(() => downloaded);
            Assert.Empty(finished);

            // A server that sends no length on HEAD.
            var noLength = new DefaultDownloader(new Uri(TestServer.BaseUri, $"v0.1/static/{Apple}/thumb_0.png?chunked=1"), Path.Combine(dir, "thumb.png"))
            {
                OnFinished = (ok, error) => finished.Add(ok)
            };
            noLength.Send();
            // The ?chunked=1 request gets a 10 second limit instead of the default 20.
            TestPlayer.RunUntil(() => finished.Count > 0, 10);
            // A single true: the paused download added nothing and this one succeeded.
            Assert.Equal(new[] { true }, finished);
            Assert.Equal(AppleThumb, File.ReadAllBytes(noLength.DownloadedPath));
        }

        [Fact]
        public void CacheAnswersForWhatWasFetchedWithTheServerStopped()
        {
            var client = Client();
            var dataDir = TestPlayer.TempDir();
            var id = "a0000001-0000-4000-8000-000000000010";
            string path;
            // A second server over its own data folder, disposed at the end of the block so that
            // later lookups cannot reach it.
            using (var server = AssetServer.Server.Start(dataDir))
            {
                var repo = new QUANONEXRepo("tenant", "container", "ak", "sk") { QUANONEXHost = server.BaseUri, CSHost = server.BaseUri };
                var resource = Path.Combine(TestServer.Server.DataDir, "resources", Apple + ".json");
                Directory.CreateDirectory(Path.Combine(dataDir, "resources"));
                Directory.CreateDirectory(Path.Combine(dataDir, "files", id));
                // Copies Apple's resource JSON with every occurrence of Apple's id replaced by the
                // new id.
                File.WriteAllText(Path.Combine(dataDir, "resources", id + ".json"), File.ReadAllText(resource).Replace(Apple, id));
                File.WriteAllBytes(Path.Combine(dataDir, "files", id, "thumb_0.png"), AppleThumb);
                var request = Get(client, repo, id, Flags.CreateThumb());
                Assert.False(request.IsError, request.Error);
                path = request.Asset.FilePath;
            }

            // With that server stopped, the cache alone returns the path the request produced.
            var cached = client.Caching.GetAssetAsync(id, Flags.CreateThumb());
            TestPlayer.RunUntil(() => cached.IsCompleted);
            Assert.Equal(path, cached.Result);
            Assert.NotNull(client.Caching.GetResource(id));
            var none = client.Caching.GetAssetAsync(id, Flags.CreateSource());
            TestPlayer.RunUntil(() => none.IsCompleted);
            // A flag never fetched yields an empty string, not null or an exception.
            Assert.Equal(string.Empty, none.Result);
        }

        [Fact]
        public void DestroyingTheDaemonUnloadsTheClient()
        {
            var client = Client();
            // Single also asserts that exactly one daemon exists after Client.
            var daemon = global::SolvaRel.Daemon.SolvaRelDaemons.Daemons.Single();
            Assert.Same(client, daemon.Resources);
            var path = Path.Combine(TestPlayer.TempDir(), "d.bundle");
            File.WriteAllBytes(path, TestServer.Bundle("D"));
            var bundle = client.AssetBundleManager.Load(path);
            // Destroying the daemon's game object unloads the bundle and removes the daemon from
            // the list.
            UnityEngine.Object.Destroy(daemon.gameObject);
            // Unity's overloaded == reports a destroyed object as null.
            Assert.True(bundle == null, "the bundle is unloaded");
            Assert.Empty(global::SolvaRel.Daemon.SolvaRelDaemons.Daemons);
            // Client creates the daemon again, exactly one.
            Client();
            Assert.Single(global::SolvaRel.Daemon.SolvaRelDaemons.Daemons);
        }
    }
}
