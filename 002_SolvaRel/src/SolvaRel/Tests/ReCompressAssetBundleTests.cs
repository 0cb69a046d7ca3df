/*
 * Recompresses a scene bundle in StreamingAssets into a second file with LZ4 runtime compression
 * when the component starts. The operation begins at the call, then the code waits one frame and
 * awaits its completion.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace SolvaRel.Tests
{
    public class ReCompressAssetBundleTests : MonoBehaviour
    {
        private async void Start()
        {
            string sourcePath = Path.Combine(Application.streamingAssetsPath, "TestScene.unityscene");
            string destPath = Path.Combine(Application.streamingAssetsPath, "TestScene_Compress.unityscene");
            AssetBundleRecompressOperation task = AssetBundle.RecompressAssetBundleAsync(sourcePath, destPath, BuildCompression.LZ4Runtime);
            await UniTask.DelayFrame(1);
            await task;
        }
    }
}
