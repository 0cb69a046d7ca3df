/*
 * Measures how long it takes, and how much memory is allocated, to load a scene from an asset
 * bundle in streaming assets. useUnityLoad chooses between Unity's AssetBundle API and
 * GarreLor.ResloaderMgr. Both paths wrap their work in BeginProfiler and EndProfiler, which share
 * a stopwatch and a baseline memory field.
 */
using System.IO;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.Profiling;


namespace SolvaRel.Tests
{
    public class LoadSceneTests : MonoBehaviour
    {
        public string assetName = "af6e51adb44cef95fc86d0147a999296.assetbundle";
        public bool useUnityLoad = false;

        private string _assetPath;
        private Stopwatch _stopwatch;
        private float _allocatedRam;


        private void Start()
        {
            // The path is built once in Start; both loaders read it.
            _assetPath = Path.Combine(Application.streamingAssetsPath, assetName);

            if (useUnityLoad)
                StartCoroutine(LoadByUnity());
            else
                LoadByResFactory();
        }

        private IEnumerator LoadByUnity()
        {
            BeginProfiler();
            AssetBundleCreateRequest bundleLoadRequest = AssetBundle.LoadFromFileAsync(_assetPath);
            yield return bundleLoadRequest;

            var myLoadedAssetBundle = bundleLoadRequest.assetBundle;
            // A failed load logs and stops before EndProfiler, so no time or memory line is
            // printed.
            if (myLoadedAssetBundle == null)
            {
                Debug.Log("Failed to load AssetBundle!");
                yield break;
            }

            var scenes = myLoadedAssetBundle.GetAllScenePaths();
            if (scenes.Length > 0)
            {
                var scPath = scenes[0];
                // For a scene path "Assets/Scenes/Level1.unity", the name runs from just after the
                // last slash to the last dot, giving "Level1".
                var beginIndex = scPath.LastIndexOf("/") + 1;
                var endIndex = scPath.LastIndexOf(".");
                var scName = scPath.Substring(beginIndex, endIndex - beginIndex);
                // Only the first scene in the bundle is loaded. It is added to the open scenes,
                // and the coroutine resumes once loading finishes.
                yield return SceneManager.LoadSceneAsync(scName, LoadSceneMode.Additive);

                // Unload(false) releases the bundle but keeps the loaded scene's objects. It runs
                // before EndProfiler, so the unload is part of the measurement.
                myLoadedAssetBundle.Unload(false);
                EndProfiler();
            }
            else
                myLoadedAssetBundle.Unload(false);
        }

        private void BeginProfiler()
        {
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
            // Dividing by 1048576 converts bytes to megabytes. The delta logged in EndProfiler is
            // this baseline subtracted from a later reading, and it can be negative if memory was
            // freed in between.
            _allocatedRam = Profiler.GetTotalAllocatedMemoryLong() / 1048576f;
        }

        private void EndProfiler()
        {
            var allocatedRamAfter = Profiler.GetTotalAllocatedMemoryLong() / 1048576f;
            _stopwatch.Stop();
            Debug.Log($"Time:{_stopwatch.ElapsedMilliseconds} ms");
            Debug.Log($"Ram:{allocatedRamAfter - _allocatedRam} MB");
        }

        private void LoadByResFactory()
        {
            BeginProfiler();
            // Profiling ends in the finish callback; progress reports are ignored.
            GarreLor.ResloaderMgr.Instance.LoadScene(_assetPath,
                (finish) => { EndProfiler(); },
                (progress) => { });
        }
    }
}
