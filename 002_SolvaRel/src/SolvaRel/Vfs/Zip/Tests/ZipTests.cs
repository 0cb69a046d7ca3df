/*
 * A Unity-driven timing check for the XZip container, plus helpers for test data under
 * StreamingAssets. TestResources builds the paths of a texture and a fixed set of asset bundles,
 * and can put a loaded bundle into the scene. ZipTests.Start, run by Unity when the component
 * starts, copies every bundle into a new container file, disposes the container, deletes the file
 * and logs the elapsed milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SolvaRel.Common;
using SolvaRel.Vfs.Zip;
using SolvaRel.Vfs.Zip.Tests;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace SolvaRel.Vfs.Zip.Tests
{
    public static class TestResources
    {
        public static string GetTexture()
        {
            return Path.Combine(Application.streamingAssetsPath,"Tests/Textures/1.jpeg");
        }

        public static IEnumerable<string> GetAssetBundles()
        {
            // Bundle names are joined to this directory; the files are not checked for existence
            // here.
            var abDir = Path.Combine(Application.streamingAssetsPath,"Tests/AssetBundles");
            return new List<string>
            {
                "child_npc01_skin",
                "child_npc01_skin (1)",
                "child_npc02_skin (1)",
                "child_npc03_skin",
                "child_npc03_skin (1)",
                "paint",
                "scene1",
                "scene2",
                "shineimibicangti_0902_wurenwu",
                "taikongcang_pingmu",
                "xinyi",
                "yisha_mg_xz_2_002",
                "椅子",
                "椅子 (1)",
                "椅子 (2)",
                "椅子 (5)",
                "椅子 (6)",
                "椅子 (7)"
            }.Select(assetBundleName => Path.Combine(abDir,assetBundleName)).ToList();
        }

        public static void InstantiateFrom(AssetBundle assetBundle)
        {
            // Scene bundles load their first scene additively so the current scene stays; other
            // bundles instantiate their first GameObject. Either branch assumes at least one scene
            // or GameObject, since an empty array makes the index throw.
            if (assetBundle.isStreamedSceneAssetBundle)
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(assetBundle.GetAllScenePaths()[0],UnityEngine.SceneManagement.LoadSceneMode.Additive);
            }
            else
            {
                var loadAllAssets = assetBundle.LoadAllAssets<GameObject>();
                Object.Instantiate(loadAllAssets[0]);
            }
        }
    }

    public class ZipTests:MonoBehaviour
    {
        public void Start()
        {
            //压缩所有资源测试
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            var xZipPath = Path.Combine(Application.streamingAssetsPath,"1.bin");
            // The container is disposed at the end of this block, before the file is deleted
            // below.
            using (var xZip = new XZip(xZipPath, 32768))
            {
                // Initialize is called before any entry is created.
                xZip.Initialize();
                foreach (var assetBundle in TestResources.GetAssetBundles())
                {
                    using var fileStream = File.Open(assetBundle,FileMode.Open,FileAccess.Read);
                    // The full path of each bundle is used as its entry name.
                    using var stream = xZip.CreateEntry(assetBundle).Open();
                    fileStream.CopyTo(stream);
                }
            }
            xZipPath.DeleteFile();
            // The elapsed time includes deleting the container file.
            stopWatch.Stop();
            Debug.Log($"打包耗时：{stopWatch.ElapsedMilliseconds}");
        }
    }
}
