/*
 * Benchmarks thumbnail downloading and texture loading through the SolvaRel singleton, timing
 * sequential, concurrent and cache-service variants from UI buttons and writing elapsed
 * milliseconds into matching text fields. Each Get handler fills a shared field (_imageRequests or
 * _imagePaths) that the matching Load handler reads, so a Get must finish before its Load is
 * pressed; a Load on a still-null field throws. Loaded textures replace those on the child
 * RawImages, and the clean button destroys them. One stopwatch serves every handler, so a timing
 * is meaningful only when one handler runs at a time.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using SolvaRel.Config;
using SolvaRel.Load;
using SolvaRel.Service;
using SolvaRel.Tag;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;

namespace SolvaRel.Tests
{
    internal class SolvaRelGettingStarted : MonoBehaviour
    {
        public string[] imageIds;

        public Button btnConGet;
        public Button btnConLoad;

        public Button btnSeqGet;
        public Button btnSeqLoad;

        public Button btnCachingGet;
        public Button btnCachingLoad;

        public Text txtConGet;
        public Text txtConLoad;
        public Text txtSeqGet;
        public Text txtSeqLoad;
        public Text txtCachingGet;
        public Text txtCachingLoad;

        public Button btnCleanImages;

        private readonly Stopwatch _stopwatch = new Stopwatch();
        private ISolvaRel _resources;
        private RawImage[] _rawImages;

        /// <summary>
        /// Filled by either request-based Get handler and read by both request-based Load handlers,
        /// so either Load works after either Get.
        /// </summary>
        private global::SolvaRel.Io.QUANONEXAssetRequest[] _imageRequests;
        /// <summary>
        /// Holds an array, not a lazy query: enumerating a lazy Select again in LoadImagesCaching
        /// would call GetAssetAsync a second time.
        /// </summary>
        private IEnumerable<Task<string>> _imagePaths;

        private QUANONEXRepo _repo;
        
        private void Awake()
        {
            // Collected once, in hierarchy order; the Load handlers fill these images by index.
            _rawImages = GetComponentsInChildren<RawImage>();
            InitializeResources();
        }

        private void InitializeResources()
        {
            _resources = SolvaRel.Instance;
            _resources.Initialize(GetConfig());
        }

        private QUANONEXConfig GetConfig()
        {
            QUANONEXConfig config = new QUANONEXConfig
            {
                CachePath = Path.Combine(Application.streamingAssetsPath, "QUANONEXCache"),
            };
            config.SwitchToRelease();
            // The release config's default repository is kept for every _resources.Get call below.
            _repo = config.DefaultRepo;
            return config;
        }

        private void Start()
        {
            btnSeqGet.onClick.AddListener(GetImagesSeq);
            btnSeqLoad.onClick.AddListener(LoadImagesSeq);
            btnConGet.onClick.AddListener(GetImagesCon);
            btnConLoad.onClick.AddListener(LoadImagesCon);
            btnCachingGet.onClick.AddListener(GetImagesCaching);
            btnCachingLoad.onClick.AddListener(LoadImagesCaching);

            // Empty images are skipped; filled ones are cleared and their textures destroyed, so a
            // later load starts from empty images.
            btnCleanImages.onClick.AddListener(() =>
            {
                foreach (RawImage rawImage in _rawImages)
                {
                    Texture tex = rawImage.texture;
                    if (tex == null)
                    {
                        continue;
                    }
                    rawImage.texture = null;
                    Destroy(tex);
                }
            });
        }

        private async void GetImagesSeq()
        {
            _stopwatch.Restart();
            // ToArray creates all requests up front so these same request objects are later read
            // by a Load handler; sending happens in the loop below.
            _imageRequests = imageIds.Select(resource =>
                _resources.Get(_repo, resource, Flags.CreateThumb()))
                .ToArray();

            foreach (global::SolvaRel.Io.QUANONEXAssetRequest request in _imageRequests)
            {
                // Each request is awaited before the next is sent, so the elapsed time is roughly
                // the sum of all downloads.
                await request.SendRequestAsync();
            }
            _stopwatch.Stop();
            txtSeqGet.text = $"耗时：{_stopwatch.ElapsedMilliseconds} ms";
        }

        private async void LoadImagesSeq()
        {
            _stopwatch.Restart();
            List<Texture2D> texture2Ds = new List<Texture2D>();
            // request.Asset is read with no IsError check, so every request must have succeeded.
            IEnumerable<string> assets = _imageRequests.Select(request => request.Asset.FilePath);
            foreach (string asset in assets)
            {
                // Loads are awaited one at a time, in the same order as imageIds.
                texture2Ds.Add(await _resources.ResourceLoader.LoadTextureAsync(asset));
            }
            // The loop stops at the shorter list: with 5 images and 7 textures, images 0 to 4 get
            // textures 0 to 4.
            for (int i = 0; i < _rawImages.Length && i < texture2Ds.Count; i++)
            {
                // An earlier load's texture is freed here, as a dropped reference does not free it.
                Destroy(_rawImages[i].texture);
                _rawImages[i].texture = texture2Ds[i];
            }
            // Textures beyond the images are never shown, so they are freed at once.
            for (int i = _rawImages.Length; i < texture2Ds.Count; i++)
                Destroy(texture2Ds[i]);

            _stopwatch.Stop();
            txtSeqLoad.text = $"耗时：{_stopwatch.ElapsedMilliseconds} ms";
        }

        private async void GetImagesCon()
        {
            _stopwatch.Restart();
            _imageRequests = imageIds.Select(resource =>
                    _resources.Get(_repo, resource, Flags.CreateThumb()))
                .ToArray();
            
            // Lazy Select: the requests are sent only when WhenAll enumerates it, and then all
            // together, so the time tracks the slowest download.
            IEnumerable<UniTask> requestsAsync = _imageRequests
                .Select(request => request.SendRequestAsync());
            
            await UniTask.WhenAll(requestsAsync);
            _stopwatch.Stop();
            txtConGet.text = $"耗时：{_stopwatch.ElapsedMilliseconds} ms";
        }

        private async void LoadImagesCon()
        {
            _stopwatch.Restart();
            IEnumerable<string> assets = _imageRequests.Select(request => request.Asset.FilePath);
            IEnumerable<UniTask<Texture2D>> loads = assets
                .Select(asset => _resources.ResourceLoader.LoadTextureAsync(asset));
            // WhenAll returns textures in source order, so texture i still matches imageIds[i]
            // even when loads finish out of order.
            Texture2D[] texture2Ds = await UniTask.WhenAll(loads);
            for (int i = 0; i < _rawImages.Length && i < texture2Ds.Length; i++)
            {
                Destroy(_rawImages[i].texture);
                _rawImages[i].texture = texture2Ds[i];
            }
            for (int i = _rawImages.Length; i < texture2Ds.Length; i++)
                Destroy(texture2Ds[i]);
            
            _stopwatch.Stop();
            txtConLoad.text = $"耗时：{_stopwatch.ElapsedMilliseconds} ms";
        }

        private async void GetImagesCaching()
        {
            _stopwatch.Restart();
            // The cache service is asked by id only, with no repository, unlike the request-based
            // handlers.
            _imagePaths = imageIds.Select(resource =>
                _resources.Caching.GetAssetAsync(resource, Flags.CreateThumb()))
                .ToArray();
            // Task.WhenAll is used because GetAssetAsync returns standard tasks; afterwards every
            // task in _imagePaths has completed.
            await Task.WhenAll(_imagePaths);
            _stopwatch.Stop();
            txtCachingGet.text = $"耗时：{_stopwatch.ElapsedMilliseconds} ms";
        }

        private async void LoadImagesCaching()
        {
            _stopwatch.Restart();
            IEnumerable<UniTask<Texture2D>> loads = _imagePaths.Select(asset =>
                _resources.ResourceLoader.LoadTextureAsync(asset.GetAwaiter().GetResult()));
            Texture2D[] texture2Ds = await UniTask.WhenAll(loads);
            for (int i = 0; i < _rawImages.Length && i < texture2Ds.Length; i++)
            {
                Destroy(_rawImages[i].texture);
                _rawImages[i].texture = texture2Ds[i];
            }
            for (int i = _rawImages.Length; i < texture2Ds.Length; i++)
                Destroy(texture2Ds[i]);

            _stopwatch.Stop();
            txtCachingLoad.text = $"耗时：{_stopwatch.ElapsedMilliseconds} ms";
        }

        /// <summary>
        /// Sends thumbnail requests for a fixed list of ids concurrently; the results are neither
        /// kept nor checked.
        /// </summary>
        private async void StartAsync()
        {
            await LoadThumbsAsync(new []
            {
                "a8ff61d3-e82e-430a-bed4-7780828dc4cb",
                "7247e4e2-6c0b-4482-a537-0d4c987fc2d0",
                "e3d7f3e9-bc29-4e5a-8642-9ac9775f771b",
                "6cb075d1-b0d3-47b6-a424-330b11443c67",
                "f2288d39-1ace-428d-ba72-cbc563c085c3",
                "03adfe28-d2c0-4cc2-9941-fb827d08fc22",
                "456158fc-e7ba-4103-ae53-610fc8632867",
            });
        }

        private async Task LoadThumbsAsync(IEnumerable<string> resources)
        {
            // Uses the static Get overload that takes no repository, unlike the handlers, which
            // pass _repo through _resources.Get.
            List<global::SolvaRel.Io.QUANONEXAssetRequest> requests = resources.Select(
                    resource => global::SolvaRel.Io.QUANONEXAssetRequest.Get(resource, Flags.CreateThumb()))
                .ToList();
            
            IEnumerable<UniTask> requestsAsync = requests
                .Select(request => request.SendRequestAsync());
            
            await UniTask.WhenAll(requestsAsync);
        }

        private async UniTask LoadAssetAsync(string resourceId)
        {
            // Requests the full asset instead of a thumbnail, tagged with a platform flag and a
            // Unity version flag; a failure is logged, not thrown.
            var platformFlag = Flag.CreatePlatform();
            var unityVerFlag = Flag.CreateUnityVersion("2019");
            Flags flags = Flags.Create(platformFlag, unityVerFlag);
            global::SolvaRel.Io.QUANONEXAssetRequest request = _resources.Get(_repo, resourceId, flags);
            await request.SendRequestAsync();
            
            if (request.IsError)
            {
                Debug.LogError($"资源 {resourceId} 下载失败！{request.Error}");
            }
        }

        /// <summary>
        /// Same as LoadAssetAsync but with only the thumbnail flag.
        /// </summary>
        private async UniTask LoadThumbAsync(string resourceId)
        {
            global::SolvaRel.Io.QUANONEXAssetRequest request = _resources.Get(_repo, resourceId, Flags.CreateThumb());
            await request.SendRequestAsync();
            
            if (request.IsError)
            {
                Debug.LogError($"缩略图 {resourceId} 下载失败！{request.Error}");
            }
        }

        private async UniTask LoadAssetsAsync(IEnumerable<string> resources)
        {
            // Each request carries one flag taken from the running Application.platform, and all
            // are sent concurrently without checking errors.
            List<global::SolvaRel.Io.QUANONEXAssetRequest> requests = resources.Select(
                    resource => global::SolvaRel.Io.QUANONEXAssetRequest.Get(resource, Flags.Create(Application.platform.GetFlag())))
                .ToList();

            IEnumerable<UniTask> requestsAsync = requests
                .Select(request => request.SendRequestAsync());

            await UniTask.WhenAll(requestsAsync);
        }
    }
}
