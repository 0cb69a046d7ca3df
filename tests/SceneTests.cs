/*
 * Runs the player's scene scripts that no other test drives and checks what they leave behind.
 * These are the pool example scenes, the ZipTests packer, a scene loaded from a bundle, a sized
 * thumbnail download and downloads packed by the zip setting. Resources are registered with
 * TestServer.AddResource before a client asks for them. Each test steps frames with
 * TestPlayer.RunUntil and destroys the scene roots or daemons it created, so they do not remain
 * for later tests in the same player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SolvaRel.Config;
using SolvaRel.Service;
using SolvaRel.Tag;
using SolvaRel.Tests;
using SolvaRel.Vfs.Zip.Tests;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>What the scenes hold that no other job runs: the pool examples' button, ZipTests packing the
    /// bundles that ship beside the player, and the assets that 后台下载性能测试 and ZipTinyFileTests ask for.</summary>
    public class SceneTests
    {
        /// <summary>
        /// One repo value, shared by the thumbnail test and the zip download test for every Get
        /// they send.
        /// </summary>
        private static readonly QUANONEXRepo Repo = new QUANONEXRepo("tenant", "container", "ak", "sk");

        /// <summary>
        /// Gathers the root objects of every loaded scene whose names end in "(Clone)", the suffix
        /// Unity gives to copies made by Instantiate. The pool test compares this against a
        /// snapshot to find what Create made.
        /// </summary>
        private static GameObject[] Clones() => Enumerable.Range(0, SceneManager.sceneCount)
            .SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects()).Where(o => o.name.EndsWith("(Clone)")).ToArray();

        [Theory]
        [InlineData("NDGameObjectPoolExample")]
        [InlineData("NDObjectPoolExample")]
        public void PoolExampleCreateTakesObjectsThatGoBackToThePool(string scene)
        {
            var before = Clones();
            TestPlayer.Start();
            PlayerHost.Scenes.All[scene](Array.Empty<string>());
            // Only clones that appeared after the snapshot taken before the scene started count as
            // this scene's objects.
            GameObject[] Created() => Clones().Except(before).ToArray();
            // The objects in the pool (inactive), as the screen shows them; those that Create took are out of it (active).
            int InPool() => int.Parse(Player.ScreenText.Split('\n')[0].Substring("Pool size: ".Length));
            // There are two rounds, and each waits for two things. First the shown pool size must
            // drop below the number of clones, because Create took objects out. Then it must climb
            // back to equal that number, because they were returned. In round 0 the pool starts
            // empty. In round 1 the size must also fall below the old clone count, which proves
            // objects were reused from the pool.
            for (var round = 0; round < 2; round++)
            {
                var old = Created();
                Player.Click("Create");
                TestPlayer.RunUntil(() => InPool() < Created().Length);
                if (round > 0)
                    TestPlayer.RunUntil(() => InPool() < old.Length); // taken again from the pool
                TestPlayer.RunUntil(() => InPool() == Created().Length, 5);
                Assert.StartsWith($"Pool size: {Created().Length}\n", Player.ScreenText);
            }
            // Destroys the example's root object, which is named after the scene, so its objects
            // do not stay into later tests.
            UnityEngine.Object.Destroy(SceneManager.GetActiveScene().GetRootGameObjects().Single(o => o.name == scene));
        }

        [Fact]
        public void ZipTestsPacksEveryBundleThatShipsWithThePlayer()
        {
            // Copies each bundle shipped next to the built player, overwriting any existing copy,
            // into the Tests/AssetBundles folder under streamingAssetsPath before ZipTests runs.
            var shipped = Path.Combine(AppContext.BaseDirectory, "Player_Data", "StreamingAssets", "Tests", "AssetBundles");
            var bundles = Path.Combine(Application.streamingAssetsPath, "Tests", "AssetBundles");
            Directory.CreateDirectory(bundles);
            foreach (var file in Directory.GetFiles(shipped))
                File.Copy(file, Path.Combine(bundles, Path.GetFileName(file)), true);
            TestPlayer.Start();
            // Start is called directly instead of waiting for a frame. The assertion then checks
            // that no 1.bin was left at the streaming assets root.
            new GameObject("ZipTests").AddComponent<ZipTests>().Start();
            Assert.False(File.Exists(Path.Combine(Application.streamingAssetsPath, "1.bin")));
        }

        [Fact]
        public void ZipTinyFileTestsLoadsTheSceneOfASceneBundle()
        {
            // GetQuanonexResources is private and static, so reflection reads the ids the scene
            // will request. Each id gets a 2x2 thumbnail and a pc_u3d2019 bundle holding
            // Assets/Town.unity.
            var ids = (IEnumerable<string>)typeof(ZipTinyFileTests).GetMethod("GetQuanonexResources", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            foreach (var id in ids)
                TestServer.AddResource(id, null, ("thumb", "t.png", TestServer.Png(2, 2)), ("pc_u3d2019", "town.assetbundle", TestServer.Bundle("Assets/Town.unity")));
            TestPlayer.Start();
            PlayerHost.Scenes.All["ZipTinyFileTests"](Array.Empty<string>());
            // The result is only asserted after clean-up. That way a failed wait still turns the
            // shared client's zip setting off and destroys the scene root.
            var loaded = Player.RunUntil(() => SceneManager.GetSceneByName("Town").isLoaded, 20);
            ((global::SolvaRel.SolvaRel)global::SolvaRel.SolvaRel.Instance).Config.ZipConfig.Enable = false;
            UnityEngine.Object.Destroy(SceneManager.GetActiveScene().GetRootGameObjects().Single(o => o.name == "ZipTinyFileTests"));
            Assert.True(loaded);
        }

        [Fact]
        public void ASizedThumbnailIsTheThumbnailAtThatSize()
        {
            // An 8x8 thumbnail is stored. Asking for it at Size160 must give a location ending in
            // ?size=160 and a file written to disk.
            const string id = "c0000002-0000-4000-8000-000000000001";
            TestServer.AddResource(id, null, ("thumb", "t.png", TestServer.Png(8, 8)));
            var request = SolvaRelRequestTests.Client().Get(Repo, id, Flags.CreateThumb(0, PictureSizeType.Size160));
            request.SendRequestAsync();
            TestPlayer.RunUntil(() => request.IsDone);
            Assert.False(request.IsError, request.Error);
            Assert.EndsWith("t.png?size=160", request.Asset.Location);
            Assert.True(File.Exists(request.Asset.FilePath));
        }

        [Fact]
        public void TheZipFileSystemSettingPacksDownloads()
        {
            TestPlayer.Start();
            const string id = "c0000002-0000-4000-8000-000000000002";
            const string large = "c0000002-0000-4000-8000-000000000003";
            TestServer.AddResource(id, null, ("thumb", "t.png", TestServer.Png(5, 3)));
            // The large thumbnail has 5000 zero bytes appended. This puts it over the 1024-byte
            // PackingFileMaxLength set below, while the plain 5x3 image is expected to stay under
            // it.
            TestServer.AddResource(large, null, ("thumb", "t.png", TestServer.Png(5, 3).Concat(new byte[5000]).ToArray()));
            // A separately constructed client, so the zip settings made on it before Initialize
            // apply to this test's downloads.
            var client = new global::SolvaRel.SolvaRel();
            client.Config.ZipConfig.Enable = true;
            client.Config.ZipConfig.PackingFileMaxLength = 1024;
            client.Initialize(new QUANONEXConfig { CachePath = TestPlayer.TempDir(), DefaultRepo = Repo });
            var request = client.Get(Repo, id, Flags.CreateThumb());
            var largeRequest = client.Get(Repo, large, Flags.CreateThumb());
            request.SendRequestAsync();
            largeRequest.SendRequestAsync();
            TestPlayer.RunUntil(() => request.IsDone && largeRequest.IsDone);
            Assert.False(request.IsError, request.Error);
            Assert.False(File.Exists(request.Asset.FilePath)); // in a pack, not beside it
            Assert.True(File.Exists(largeRequest.Asset.FilePath)); // past ZipConfig's file size, beside the packs
            // The texture is loaded by a path where no loose file exists. This shows the resource
            // loader reads it out of the pack.
            var load = client.ResourceLoader.LoadTextureAsync(request.Asset.FilePath);
            Texture2D texture = null;
            // Polls the awaiter on each frame and keeps the texture once the load has completed.
            TestPlayer.RunUntil(() => (texture = load.GetAwaiter().IsCompleted ? load.GetAwaiter().GetResult() : null) != null);
            Assert.Equal((5, 3), (texture.width, texture.height));
            // Destroys the daemon object bound to this client so that it does not keep running
            // after the test.
            UnityEngine.Object.Destroy(global::SolvaRel.Daemon.SolvaRelDaemons.Daemons.Single(d => d.Resources == client).gameObject);
        }
    }
}
