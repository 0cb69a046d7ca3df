/*
 * Measures how long one Size160 thumbnail takes to become a texture. A copy already in the cache
 * is used directly, and a download is still started without awaiting it. With no cached copy, the
 * download is awaited before loading. The stopwatch covers the cache lookup, any awaited download
 * and the texture load.
 */
using SolvaRel.Config;
using SolvaRel.Service;
using SolvaRel.Tag;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Flags = SolvaRel.Tag.Flags;

namespace SolvaRel.Tests
{
    public class 后台下载性能测试 : MonoBehaviour
    {
        private SolvaRel _resources;
        private QUANONEXRepo _repo;
        private VelnoTixId _resourceId;

        private void Awake()
        {
            _resources = new SolvaRel();
            _resources.Initialize(new QUANONEXConfig());
            _repo = new QUANONEXRepo("1", "<APP_ID>", "<ACCESS_KEY>", "<SECRET_KEY>");
            _resourceId = new VelnoTixId("a50c8262-815e-4b27-a6aa-8646ac920ef1");
        }

        private async void Start()
        {
            // Waits one second after Start before timing begins.
            await UniTask.Delay(1000);
            await LoadThumbAsync();
        }

        private async Task LoadThumbAsync()
        {
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var flags = Flags.CreateThumb(0, PictureSizeType.Size160);
            var assetPath = await _resources.Caching.GetAssetAsync(_resourceId, flags);
            // A null or empty path from the cache means the thumbnail must be downloaded before it
            // can be loaded.
            if (string.IsNullOrEmpty(assetPath))
            {
                var request = _resources.Get(_repo, _resourceId, flags);
                await request.SendRequestAsync();
                if (request.IsError)
                {
                    Debug.LogError($"缩略图 {_resourceId} 下载失败！{request.Error}");
                    return;
                }
                assetPath = request.Asset.FilePath;
            }
            else
            {
                var request = _resources.Get(_repo, _resourceId, flags);
                // This request is not awaited, so the timing includes only starting it, not its
                // completion.
                request.SendRequestAsync();
            }

            await _resources.ResourceLoader.LoadTextureAsync(assetPath);
            sw.Stop();
            Debug.Log(sw.ElapsedMilliseconds);
            Debug.Log($"******* CreateTexture  {_resourceId} {sw.ElapsedMilliseconds} {assetPath}");
        }
    }
}
