/*
 * Exercises SolvaRel's local layers without the network. It covers packing files and reading them
 * back through ZipSystem, chunk addresses in a large pack file, and the resource loader over disk
 * and packs. It also covers asset bundle reference counts, the request queue, object pools, flag
 * matching and the metadata cache. The Wait helpers turn UniTask and Task results into plain
 * values by stepping player frames until the task completes, so async work that continues on the
 * player loop can finish. Files go into TestPlayer.TempDir folders.
 */
using System;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using SolvaRel.Cache;
using SolvaRel.FileSystem;
using SolvaRel.Load;
using SolvaRel.Main;
using SolvaRel.Pool;
using SolvaRel.Service;
using SolvaRel.Tag;
using SolvaRel.Vfs;
using SolvaRel.Vfs.Pack;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>SolvaRel's local jobs: packs, file system and loading, bundles, pools, flags, cache.</summary>
    public class SolvaRelLocalTests
    {
        /// <summary>
        /// Steps frames instead of blocking the thread, so work scheduled on the player loop gets
        /// to run. GetResult then gives the value or throws the task's exception.
        /// </summary>
        private static T Wait<T>(UniTask<T> task)
        {
            var awaiter = task.GetAwaiter();
            TestPlayer.RunUntil(() => awaiter.IsCompleted);
            return awaiter.GetResult();
        }

        /// <summary>
        /// Once the task is completed, Result returns at once. For a faulted task it throws an
        /// AggregateException.
        /// </summary>
        private static T Wait<T>(System.Threading.Tasks.Task<T> task)
        {
            TestPlayer.RunUntil(() => task.IsCompleted);
            return task.Result;
        }

        /// <summary>
        /// task.Wait on an already finished task only surfaces its exception, wrapped in an
        /// AggregateException.
        /// </summary>
        private static void Wait(System.Threading.Tasks.Task task)
        {
            TestPlayer.RunUntil(() => task.IsCompleted);
            task.Wait();
        }

        /// <summary>
        /// Creates any missing parent folders, so names like sub/a.bin work, and returns the full
        /// path.
        /// </summary>
        private static string WriteFile(string dir, string name, byte[] data)
        {
            var path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Packs go into a packs subfolder of fileDir. The default fileMaxLength is 16 &lt;&lt; 20
        /// = 16,777,216 bytes (16 MiB), and 512 &lt;&lt; 20 is passed as the third value.
        /// </summary>
        private static PackManager Packs(string fileDir, int fileMaxLength = 16 << 20)
        {
            var packManager = new PackManager(new PathTransfer());
            packManager.Initialize(new PackConfig(fileDir, Path.Combine(fileDir, "packs"), 512 << 20, fileMaxLength));
            return packManager;
        }

        [Fact]
        public void FilePackerPacksFilesThatZipSystemReadsListsMovesAndDeletes()
        {
            TestPlayer.Start();
            var dir = TestPlayer.TempDir();
            // 3000 and 20000 bytes, both under the default limit. Their byte patterns differ by
            // position, so reading from a wrong offset shows up as a content mismatch.
            var small = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            var large = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
            var a = WriteFile(dir, "sub/a.bin", small);
            var b = WriteFile(dir, "sub/b.bin", large);
            var packManager = Packs(dir);
            var pathTransfer = new PathTransfer { BaseDir = dir + "/" };
            var packer = new FilePacker(packManager, pathTransfer);
            var zip = new ZipSystem(packManager, pathTransfer);

            // Passing true makes packing remove the loose file. b is packed through PackAsync,
            // which is awaited by stepping frames.
            Assert.True(packer.Pack(a, true));
            Assert.False(File.Exists(a));
            Assert.True(Wait(packer.PackAsync(b)));
            using (var stream = zip.OpenFile(a))
                Assert.Equal(small, ReadAll(stream));
            // GetFiles lists packed entries under the folder by their full disk paths, so both a
            // and b are listed.
            Assert.Equal(new[] { a, b }, zip.GetFiles(Path.Combine(dir, "sub")).OrderBy(f => f));
            Assert.True(packer.Pack(b), "packing again replaces the entry");

            // After the move, a no longer exists, and b is deleted from the pack, so neither name
            // is found.
            var c = Path.Combine(dir, "sub/c.bin");
            zip.MoveFile(a, c);
            zip.DeleteFileFromZip(b);
            Assert.False(zip.Exists(a));
            Assert.False(zip.Exists(b));
            // The first manager is closed before a second manager opens the same folder and reads
            // the moved entry.
            packManager.Close();

            // The pack keeps its head: another manager over the same folder finds the moved entry.
            var reopened = new ZipSystem(Packs(dir), pathTransfer);
            using (var stream = reopened.OpenFile(c))
                Assert.Equal(small, ReadAll(stream));
            Assert.Null(reopened.OpenFile(a));

            var tooLarge = WriteFile(dir, "big.bin", large);
            // With a 1000-byte limit the 20000-byte file is refused. Pack returns false and the
            // file stays on disk even though true was passed.
            Assert.False(new FilePacker(Packs(TestPlayer.TempDir(), 1000), pathTransfer).Pack(tooLarge, true));
            Assert.True(File.Exists(tooLarge));
        }

        [Fact]
        public void MovingAnEntryOntoAnotherKeepsBoth()
        {
            var dir = TestPlayer.TempDir();
            var packManager = Packs(dir);
            var pathTransfer = new PathTransfer { BaseDir = dir + "/" };
            var packer = new FilePacker(packManager, pathTransfer);
            var a = WriteFile(dir, "a.bin", new byte[] { 1 });
            var b = WriteFile(dir, "b.bin", new byte[] { 2 });
            Assert.True(packer.Pack(a, true) && packer.Pack(b, true));
            var zip = new ZipSystem(packManager, pathTransfer);
            // Moving onto an entry that already exists throws ArgumentException, and both entries
            // keep their own bytes.
            Assert.Throws<ArgumentException>(() => zip.MoveFile(a, b));
            using (var stream = zip.OpenFile(a))
                Assert.Equal(new byte[] { 1 }, ReadAll(stream));
            using (var stream = zip.OpenFile(b))
                Assert.Equal(new byte[] { 2 }, ReadAll(stream));
        }

        [Fact]
        public void ChunksPastTwoGigabytesKeepTheirAddresses()
        {
            // A sparse file: the chunk past 4 GiB grows it without writing the gigabytes.
            var path = Path.Combine(TestPlayer.TempDir(), "big.bin");
            // Chunk 4096 times 1 << 20 bytes gives 4096 × 1,048,576 = 4,294,967,296, which is 4L
            // << 30. Computed in int, the address would overflow past 2 GiB.
            using var chunks = new SolvaRel.Vfs.Zip.Chunk.ChunkManager(File.Open(path, FileMode.Create), 0, 1 << 20);
            // Allocating that chunk grows Size to its address plus one chunk, (4L << 30) + (1 <<
            // 20).
            Assert.Equal(4L << 30, chunks.GetChunkAddress(4096));
            chunks.AllocChunks(new[] { 4096 });
            Assert.Equal((4L << 30) + (1 << 20), chunks.Size);
        }

        /// <summary>
        /// Copies the stream from its current position to the end into memory and returns the
        /// bytes.
        /// </summary>
        private static byte[] ReadAll(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }

        [Fact]
        public void ResourceLoaderLoadsTexturesAndBundlesFromDiskAndFromPacks()
        {
            TestPlayer.Start();
            var dir = TestPlayer.TempDir();
            // Context.New gives a fresh service container. Its pack manager is initialized with
            // the test folder before the loader and packer are used.
            var ctx = Context.New();
            ctx.GetService<IPackManager>().Initialize(new PackConfig(dir, Path.Combine(dir, "packs")));
            var loader = ctx.GetService<IResourceLoader>();
            var onDisk = WriteFile(dir, "disk.png", TestServer.Png(5, 7));
            var packedPng = WriteFile(dir, "packed.png", TestServer.Png(9, 3));
            var packedBundle = WriteFile(dir, "packed.bundle", TestServer.Bundle("Tree"));
            var packer = ctx.GetService<IFilePacker>();
            // The png and the bundle are moved into packs, so the loader has to find them there,
            // while disk.png stays loose.
            Assert.True(packer.Pack(packedPng, true) && packer.Pack(packedBundle, true));

            var texture = Wait(loader.LoadTextureAsync(onDisk));
            Assert.Equal((5, 7), (texture.width, texture.height));
            texture = Wait(loader.LoadTextureAsync(packedPng));
            Assert.Equal((9, 3), (texture.width, texture.height));
            Assert.True(loader.Exists(packedBundle));
            var bundle = Wait(loader.LoadFromFileAsync(packedBundle));
            Assert.NotNull(bundle.AssetBundle);
            Assert.Equal("Tree", bundle.AssetBundle.LoadAllAssets<GameObject>().Single().name);
            bundle.Unload(true);
            Assert.True(bundle.IsUnloaded);
            using (var stream = Wait(loader.OpenFileAsync(packedPng)))
                Assert.Equal(TestServer.Png(9, 3), ReadAll(stream));
            // A missing file yields null rather than an exception.
            Assert.Null(Wait(loader.LoadTextureAsync(Path.Combine(dir, "none.png"))));
        }

        [Fact]
        public void AssetBundleManagerCountsReferencesAndUnloadsByTag()
        {
            TestPlayer.Start();
            var dir = TestPlayer.TempDir();
            var manager = new AssetBundleManager();
            var path = WriteFile(dir, "a.bundle", TestServer.Bundle("A"));
            // Loading the same path twice returns the same bundle and holds two references. The
            // first UnLoad only drops the count and returns false. The second releases the bundle
            // and returns true, after which the Unity object compares equal to null.
            var bundle = manager.Load(path);
            Assert.Same(bundle, manager.Load(path));
            Assert.False(manager.UnLoad(bundle, false));
            Assert.True(manager.UnLoad(bundle, false));
            Assert.True(bundle == null, "unloaded with the last reference");

            var tagged = Wait(manager.LoadAsync(WriteFile(dir, "b.bundle", TestServer.Bundle("B"))));
            // The tag lets UnLoad(string) release every bundle carrying it in one call.
            manager.Tag(tagged, "level");
            Assert.Equal("level", manager.GetTag(tagged));
            Assert.True(manager.UnLoad("level"));
            Assert.True(tagged == null);
            // A missing path and a three-byte file that is not a bundle both give null.
            Assert.Null(manager.Load(Path.Combine(dir, "none.bundle")));
            Assert.Null(manager.Load(WriteFile(dir, "text.bundle", new byte[] { 1, 2, 3 })));

            // c.bundle is written and loaded twice, so it holds two references, yet
            // UnLoadAll(false) still unloads it.
            var kept = manager.Load(WriteFile(dir, "c.bundle", TestServer.Bundle("C")));
            manager.Load(WriteFile(dir, "c.bundle", TestServer.Bundle("C")));
            manager.UnLoadAll(false);
            Assert.True(kept == null);
        }

        /// <summary>
        /// A request that records its index when it starts and counts how many are running at once.
        /// It finishes two frames later. The counters are static, so they are shared by every Step.
        /// </summary>
        private class Step : SolvaRel.Io.Request.IRequest
        {
            public static int Running, MaxRunning;
            public static readonly System.Collections.Generic.List<int> Order = new System.Collections.Generic.List<int>();
            private readonly int _index;

            public Step(int index) => _index = index;

            public bool IsDone { get; private set; }

            public async UniTask SendRequestAsync()
            {
                Order.Add(_index);
                MaxRunning = Math.Max(MaxRunning, ++Running);
                await UniTask.DelayFrame(2);
                Running--;
                IsDone = true;
            }
        }

        [Fact]
        public void RequestCenterRunsRequestsInOrderUpToItsMaximum()
        {
            // Five steps are queued with RequestMaxCount 2. At most two run at any time, and they
            // start in queue order 0 to 4.
            var center = new SolvaRel.Io.Request.RequestCenter { RequestMaxCount = 2 };
            TestPlayer.Start();
            var steps = Enumerable.Range(0, 5).Select(i => new Step(i)).ToArray();
            foreach (var step in steps)
                center.Request(step);
            TestPlayer.RunUntil(() => steps.All(s => s.IsDone));
            Assert.Equal(2, Step.MaxRunning);
            Assert.Equal(Enumerable.Range(0, 5), Step.Order);
        }

        /// <summary>Counts its Updates, which the player sends only while its GameObject is active.</summary>
        private class Pooled : MonoBehaviour
        {
            public int Updates;

            private void Update() => Updates++;
        }

        [Fact]
        public void PoolsReuseReclaimedObjectsUpToTheirSize()
        {
            var created = 0;
            var destroyed = 0;
            // The factory builds object[created++], so each call makes a distinct object and
            // created counts the calls. maxSize 1 lets the pool hold a single inactive item.
            var pool = new NDObjectPool<object>(() => new object[created++], actionOnDestroy: _ => destroyed++, maxSize: 1);
            var first = pool.Get();
            var second = pool.Get();
            // Reclaiming first fills the one slot, and reclaiming it a second time throws.
            // Reclaiming second then finds the pool full, so actionOnDestroy runs, giving (1, 1).
            // The next Get returns first again.
            pool.Reclaim(first);
            Assert.Throws<InvalidOperationException>(() => pool.Reclaim(first));
            pool.Reclaim(second);
            Assert.Equal((1, 1), (pool.CountInactive, destroyed));
            Assert.Same(first, pool.Get());
            pool.Reclaim(first);
            // Clear destroys the one pooled item, so destroyed becomes 2. created stays 2 because
            // Get reused first.
            pool.Clear();
            Assert.Equal((0, 2, 2), (pool.CountInactive, destroyed, created));

            // A Get after Reclaim receives an empty list, so reclaimed lists do not carry their
            // old items back out.
            var list = NDListPool<int>.Get();
            list.Add(1);
            NDListPool<int>.Reclaim(list);
            Assert.Empty(NDListPool<int>.Get());

            var prefab = new GameObject("prefab").AddComponent<Pooled>();
            // Get instantiates copies of the prefab into a scene named GameObject Pool. Reclaim
            // deactivates them, which the Updates counter shows, and Clear destroys them.
            var objects = new NDGameObjectPool<Pooled>(prefab, 2);
            var pooled = objects.Get();
            Assert.NotSame(prefab, pooled);
            Assert.Contains(pooled.gameObject, SceneManager.GetSceneByName("GameObject Pool").GetRootGameObjects());
            objects.Reclaim(pooled);
            // A frame is stepped after Reclaim, and Updates staying at 0 shows the object was
            // deactivated.
            TestPlayer.RunUntil(() => true);
            Assert.Equal(0, pooled.Updates); // inactive
            Assert.Same(pooled, objects.Get());
            TestPlayer.RunUntil(() => pooled.Updates > 0); // active again
            objects.Reclaim(pooled);
            objects.Clear();
            Assert.True(pooled == null);
        }

        [Fact]
        public void FlagsAndChainsPickTheClosestAsset()
        {
            // Flags.Create accepts either word order and case and returns the same instance for
            // both. A full version such as 2017.4.5f1 is cut to u3d2017.
            Assert.Same(Flags.Create("pc_u3d2019"), Flags.Create("U3D2019-pc"));
            Assert.Equal("pc_u3d2017", Flags.Create("pc_u3d2017.4.5f1").ToString());
            Assert.Equal("pic_thumb_1_size80", Flags.CreateThumb(1, PictureSizeType.Size80).ToString());
            Assert.Equal("pc_lod1_u3d2019_pixar", Flags.CreateAssetBundle("2019.4", LODType.LOD1, ResourceStyle.Pixar).ToString());

            var resource = new VelnoTix(VelnoTixId.New());
            foreach (var flag in new[] { "pc_u3d2019_lod0", "pc_u3d2019", "source", "android_u3d2019" })
                resource.AddAsset(new QUANONEXAsset($"cs/x/{flag}.ab", "ab", 1, flag, flag));
            // The platform flag matches pc_u3d2019 exactly. A chain for LOD2 finds no lod2 asset
            // and falls back to plain pc_u3d2019. For 2018 no platform asset exists: source is
            // taken when the last argument is false, and nothing is returned when it is true. No
            // config asset exists, so that gives null.
            Assert.Equal("pc_u3d2019", resource.GetAsset(Flags.Create(Flag.CreatePlatform())).Flag);
            Assert.Equal("pc_u3d2019_lod0", resource.GetAsset(FlagsChain.Create(GarreLor.FileCategory.PLATFORM_FILE, "2019", LODType.LOD0, ResourceStyle.None, true)).Flag);
            Assert.Equal("pc_u3d2019", resource.GetAsset(FlagsChain.Create(GarreLor.FileCategory.PLATFORM_FILE, "2019", LODType.LOD2, ResourceStyle.None, true)).Flag);
            Assert.Equal("source", resource.GetAsset(FlagsChain.Create(GarreLor.FileCategory.PLATFORM_FILE, "2018", LODType.None, ResourceStyle.None, false)).Flag);
            Assert.Null(resource.GetAsset(FlagsChain.Create(GarreLor.FileCategory.PLATFORM_FILE, "2018", LODType.None, ResourceStyle.None, true)));
            Assert.Null(resource.GetAsset(Flags.CreateConfig()));
        }

        [Fact]
        public void DeleteEmptyDirRemovesNestedEmptyFoldersOnly()
        {
            var dir = TestPlayer.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "a", "b", "c"));
            WriteFile(dir, "d/e/f.txt", new byte[1]);
            // Removes a/b/c and its emptied parents. It keeps d and d/e because they lead to a
            // file, and the root folder itself stays.
            SolvaRel.Common.IOExtensions.DeleteEmptyDir(dir);
            Assert.Equal(new[] { Path.Combine(dir, "d"), Path.Combine(dir, "d", "e") },
                Directory.GetDirectories(dir, "*", SearchOption.AllDirectories).OrderBy(d => d));
        }

        [Fact]
        public void CachingFindsCachedAssetsAndReplacesStaleOnes()
        {
            TestPlayer.Start();
            // The cache lives under a temp folder, and DefaultCaching reaches the disk through
            // OsFileSystem.
            var cachingPath = new CachingPath { CachePath = TestPlayer.TempDir() };
            var caching = new DefaultCaching(new OsFileSystem(), cachingPath);
            var id = VelnoTixId.New();
            var resource = new VelnoTix(id) { Version = "v1" };
            resource.AddAsset(new QUANONEXAsset("cs/x/a.png", "png", 3, "md5old", "source"));
            // With nothing cached yet, the asset counts as dated, so the check returns true.
            Assert.True(Wait(caching.CheckAssetDatedAsync(resource, "source")));

            // The cached file is named after the asset's md5 and extension inside the resource's
            // folder. Once its metadata is stored, GetAsset returns that path and the asset is no
            // longer dated.
            var oldFile = WriteFile(cachingPath.GetResourceDir(id), "md5old.png", new byte[3]);
            Wait(caching.CacheAssetMetadataAsync(resource, "source"));
            Assert.Equal(oldFile, caching.GetAsset(id, "source"));
            Assert.False(Wait(caching.CheckAssetDatedAsync(resource, "source")));

            var newer = new VelnoTix(id) { Version = "v2" };
            newer.AddAsset(new QUANONEXAsset("cs/x/a.png", "png", 4, "md5new", "source"));
            // Version v2 with a new md5 is dated again. Caching its metadata deletes md5old.png,
            // and because md5new.png is not on disk, GetAsset gives an empty string.
            Assert.True(Wait(caching.CheckAssetDatedAsync(newer, "source")));
            Wait(caching.CacheAssetMetadataAsync(newer, "source"));
            Assert.False(File.Exists(oldFile), "the superseded file is deleted");
            Assert.Equal(string.Empty, caching.GetAsset(id, "source"));

            // ClearCache returns true and drops the resource, so GetResource then returns null.
            Assert.True(caching.ClearCache(id));
            Assert.Null(caching.GetResource(id));
        }
    }
}
