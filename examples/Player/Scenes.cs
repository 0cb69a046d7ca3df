// The scenes that the host can start, built in code as a Unity scene would hold them: GameObjects,
// their components and the fields that the scene sets. A scene returns its own input handler (or null):
// it gets each typed line first, and returns true when it took it.
using System;
using System.Collections;
using System.Collections.Generic;
using nd;
using PrileTia.Io;
using SolvaRel.Pool.Example;
using SolvaRel.Tests;
using SolvaRel.Vfs.Zip.Tests;
using UnityEngine;

namespace PlayerHost
{
    public static partial class Scenes
    {
        public static readonly Dictionary<string, Func<string[], Func<string, bool>>> All =
            new Dictionary<string, Func<string[], Func<string, bool>>>
            {
                ["SceenLog"] = SceenLogScene,
                ["AssetBundleLoader"] = AssetBundleLoaderScene,
                ["SolvaRelGettingStarted"] = SolvaRelGettingStartedScene,
                ["AsyncPerformanceTests"] = _ => Scene<AsyncPerformanceTests>(),
                ["GameBasedExercises"] = _ => Scene<GameBasedExercises>(),
                ["LoadSceneTests"] = LoadSceneTestsScene,
                ["ReCompressAssetBundleTests"] = _ => Scene<ReCompressAssetBundleTests>(),
                ["RunInEditor"] = _ => Scene<RunInEditor>(),
                ["SolvaRelInternetSpeed"] = _ => Scene<SolvaRelInternetSpeed>(),
                ["TriangleTests"] = TriangleTestsScene,
                ["UnityWebRequestFileTests"] = args => Scene<UnityWebRequestFileTests>(t => t.address = FileUrl(args)),
                ["UnityWebRetryRequestTests"] = args => Scene<UnityWebRetryRequestTests>(t => t.address = FileUrl(args)),
                ["ZipTinyFileTests"] = _ => Scene<ZipTinyFileTests>(),
                ["后台下载性能测试"] = _ => Scene<后台下载性能测试>(),
                ["ZipTests"] = _ => Scene<ZipTests>(),
                ["NDGameObjectPoolExample"] = _ => Scene<NDGameObjectPoolExample>(),
                ["NDObjectPoolExample"] = _ => Scene<NDObjectPoolExample>(),
            };

        /// <summary>SceenLog shows the last lines; each typed line is logged to it.</summary>
        private static Func<string, bool> SceenLogScene(string[] args)
        {
            var log = new GameObject("SceenLog").AddComponent<SceenLog>();
            log.enable = true;
            if (args.Length > 0)
                SceenLog.maxLogCount = int.Parse(args[0]);
            return line =>
            {
                SceenLog.AddLog(line);
                return true;
            };
        }

        /// <summary>Loads the bundle at the path or URL given, and shows on SceenLog what it holds.</summary>
        private static Func<string, bool> AssetBundleLoaderScene(string[] args)
        {
            var log = new GameObject("SceenLog").AddComponent<SceenLog>();
            log.enable = true;
            var loader = new AssetBundleLoader(Guid.NewGuid().ToString(), args[0]);
            log.StartCoroutine(loader.SendRequest(OnLoaded));
            return null;
        }

        private static IEnumerator OnLoaded(bool isSuccess, AssetBundle bundle)
        {
            SceenLog.AddLog(bundle != null ? $"Loaded bundle {bundle.name} (success: {isSuccess})" : $"No bundle (success: {isSuccess})");
            yield break;
        }
    }
}
