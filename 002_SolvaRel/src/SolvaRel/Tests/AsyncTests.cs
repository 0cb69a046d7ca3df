/*
 * Two Unity test behaviours. AsyncPerformanceTests times an asynchronous copy of a test asset
 * bundle from streaming assets into a new file and logs the milliseconds. GameBasedExercises has a
 * chain of nested UniTask methods that log the managed thread id before and after each await, so
 * you can see where each continuation resumes. Its Start launches DownloadAssetsAsync without
 * awaiting it. That method initializes a SolvaRel instance with a beta config, builds a repo and
 * platform/version flags, and starts one asset request per resource id.
 */
using System.IO;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.Events;
using UnityEngine.Networking;
using Cysharp.Threading.Tasks;
using SolvaRel.Config;
using SolvaRel.Io;
using SolvaRel.Main;
using SolvaRel.Service;
using SolvaRel.Tag;

namespace SolvaRel.Tests
{
    internal class AsyncPerformanceTests : MonoBehaviour
    {
        /// <summary>
        /// Unity does not await an async void Start, so frames keep running while the copy is in
        /// progress.
        /// </summary>
        private async void Start()
        {
            var abDir = Path.Combine(Application.streamingAssetsPath, "Tests/AssetBundles");
            var filePath = Path.Combine(abDir, @"child_npc01_skin");

            // The stopwatch starts before either file is opened, so the logged time includes
            // opening both files.
            var sw = new Stopwatch();
            sw.Start();
            using (var srcStream = File.Open(filePath, FileMode.Open, FileAccess.Read))
            {
                // Create truncates an older 4.bin, so none of its bytes outlast the copy.
                using (var fs = File.Open(Path.Combine(Application.streamingAssetsPath, "4.bin"),
                           FileMode.Create))
                {
                    // The await yields until the whole source has been copied. Leaving each using
                    // block then disposes the output stream first and the source stream second.
                    await srcStream.CopyToAsync(fs);
                }
            }

            // Stopping here, after both using blocks, counts the flush and close of the output
            // file in the timing.
            sw.Stop();
            Debug.Log($"异步操作耗时 {sw.ElapsedMilliseconds}");
        }
    }

    public class GameBasedExercises : MonoBehaviour
    {
        /// <summary>
        /// The logs print in the order 00, 10, 20 straight away, then 21, 11, 01 once the web
        /// request completes. Comparing the ids shows which thread each continuation resumed on.
        /// </summary>
        private async UniTask StartAsync()
        {
            DebugCurrentThread("00");
            await Test0Async();
            DebugCurrentThread("01");
        }

        private async UniTask Test0Async()
        {
            DebugCurrentThread("10");
            await Test1Async();
            DebugCurrentThread("11");
        }

        private async UniTask Test1Async()
        {
            DebugCurrentThread("20");
            var webRequest = UnityWebRequest.Get("http://www.baidu.com");
            await webRequest.SendWebRequest();
            DebugCurrentThread("21");
        }

        private static void DebugCurrentThread(string step)
        {
            Debug.Log($"Step {step} {System.Threading.Thread.CurrentThread.ManagedThreadId}");
        }

        private void Start()
        {
            // The returned UniTask is discarded, so Start returns before any download begins.
            DownloadAssetsAsync();
        }

        private async UniTask DownloadAssetsAsync()
        {
            var resources = new SolvaRel();
            var config = new QUANONEXConfig();
            // The beta switch is made on the config before Initialize receives it.
            config.SwitchToBeta();
            resources.Initialize(config);
            var repo = new QUANONEXRepo("YOUR_APP_ID", "YOUR_REPO_ID", "YOUR_ACCESS_KEY",
                "YOUR_SECRET_KEY");

            var resourceIds = new System.Collections.Generic.List<string>
            {
                "2ee24269-9ce7-4365-82ce-c3e144a45f7b",
                "a06524f9-1edb-432b-afe9-680d25621307",
                "16b4848a-fd2c-4eea-b87d-e5d6a81f0de4",
                "4193f8be-7954-4efe-a693-3069455fe3b4",
                "61122857-ceb9-4ecb-983d-9420f6dd697f",
                "855f34e4-ca4d-46c1-8e57-03d9250b0c2f",
                "22ddcf55-1dff-4d06-b39d-30fe0e7b8601",
                "9a2bb82a-1d5a-4e05-896e-7587b56d26b4",
                "ad3d642f-58dc-4d8b-8932-58bf85adb1aa",

                "feaabab1-7ed1-4650-8779-ff7dc5f26e2e",
                "02675799-e9ae-470a-8033-5f7de2a2b4a8",
                "6ea20f08-6136-48af-ba06-132fd3331ef7",
            };
            // All requests share one flag set: the current platform plus the running Unity
            // version.
            var flags = Flags.Create(Flag.CreatePlatform(), Flag.CreateCurrentUnityVersion());

            var downloadedCount = 0;
            // Nothing in the loop is awaited, so every resource's requests start one after another
            // without waiting for earlier ones to finish.
            foreach (var resourceId in resourceIds)
            {
                DownloadAsset(repo, resourceId, flags);
                // UniTask.Void runs the lambda fire-and-forget. C# gives each foreach iteration
                // its own resourceId, so each lambda requests its own id.
                UniTask.Void(async () =>
                {
                    await DownloadAsset(repo, resourceId, flags);
                    downloadedCount++;
                });
            }
        }

        /// <summary>
        /// Builds a request for one resource, awaits it, and logs any error. The request is
        /// returned even when it failed, so callers can inspect IsError themselves.
        /// </summary>
        private static async UniTask<QUANONEXAssetRequest> DownloadAsset(QUANONEXRepo repo, string resourceId, Flags flags)
        {
            var request = QUANONEXAssetRequest.Get(repo, resourceId, flags);
                    await request.SendRequestAsync();
                    if (request.IsError)
                        Debug.LogError(request.Error);
            return request;
        }
    }
}
