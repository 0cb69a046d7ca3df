/*
 * Test component that runs two passes over fifty fixed resource ids against the release material
 * repo. Awake switches the zip option on in the SolvaRel singleton's config, then initializes the
 * singleton with a release config. Start first downloads the thumbnail of every id and loads the
 * results into thumbs. It then downloads each id with the current platform flag, loads the results
 * as asset bundles, and either opens a scene bundle additively or instantiates a GameObject from
 * it. Each pass builds all its requests, sends them together and waits for every one before
 * loading.
 */
using SolvaRel.Config;
using SolvaRel.Io;
using SolvaRel.Load;
using SolvaRel.Service;
using SolvaRel.Tag;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Flags = SolvaRel.Tag.Flags;

namespace SolvaRel.Tests
{
    public class ZipTinyFileTests : MonoBehaviour
    {
        private readonly QUANONEXRepo _repo = QUANONEXRepo.ReleaseNewMaterialRepo;
        public Texture2D[] thumbs;
        private ISolvaRel _resources;

        private void Awake()
        {
            Initialize();
            
        }

        private void Initialize()
        {
            _resources = SolvaRel.Instance;
            // ConfigPack edits the instance's own Config before Initialize runs, and changes
            // nothing in the QUANONEXConfig built by GetConfig.
            ConfigPack();
            _resources.Initialize(GetConfig());
        }

        private QUANONEXConfig GetConfig()
        {
            var config = new QUANONEXConfig();
            config.SwitchToRelease();
            // This is the same repo that every request in both passes names explicitly.
            config.DefaultRepo= _repo;
            return config;
        }
        
        private void ConfigPack()
        {
            // Config is reached through the concrete SolvaRel type; the cast throws
            // InvalidCastException if Instance is some other ISolvaRel.
            var packConfig = ((SolvaRel)_resources).Config.ZipConfig;
            packConfig.Enable = true;
        }

        private async void Start()
        {
            // The asset pass begins only after every thumbnail texture has loaded.
            await DownloadAndLoadThumb();
            await DownloadAndLoadAsset();
        }

        private async Task DownloadAndLoadThumb()
        {
            await DownloadAndLoadThumbAsync();
        }
        
        private async Task DownloadAndLoadThumbAsync()
        {
            // ToList fixes the request objects, so the ones read after WhenAll are the ones that
            // were sent; a lazy query would build new requests on each enumeration.
            var requests = GetQuanonexResources()
                .Select(resource => _resources.Get(_repo, resource, Flags.CreateThumb()))
                .ToList();
            // WhenAll enumerates this query once, which starts all fifty sends before it waits.
            var requestsAsync = requests.Select(request => request.SendRequestAsync());
            await UniTask.WhenAll(requestsAsync);
            // WhenAll keeps input order, so thumbs[i] belongs to the i-th id from GetQuanonexResources.
            var assets = requests.Select(request => request.Asset.FilePath).ToList();
            var loads = assets.Select(asset => _resources.ResourceLoader.LoadTextureAsync(asset)).ToList();
            // The loaded textures replace whatever array thumbs held before.
            thumbs = await UniTask.WhenAll(loads);
        }
        
        private IEnumerator DownloadAndLoadAsset()
        {
            // ToCoroutine lets the UniTask run inside an IEnumerator, which Start then awaits.
            yield return DownloadAndLoadAssetAsync().ToCoroutine();
        }
        
        private async UniTask DownloadAndLoadAssetAsync()
        {
            // One request per id, carrying only the current platform's flag; an unmapped platform
            // makes GetFlag throw before any request exists.
            var requests = GetQuanonexResources()
                .Select(resource => _resources.Get(_repo, resource, Flags.Create(
                        FlagExtension.GetFlag(Application.platform))))
                .ToList();

            var requestsAsync = requests.Select(request => request.SendRequestAsync()).ToList();
            await UniTask.WhenAll(requestsAsync);

            var assets = requests.Select(assetRequest => assetRequest.Asset.FilePath).ToList();
            // The loads run concurrently, and WhenAll returns the bundle wrappers in id order.
            var loads = assets.Select(asset => _resources.ResourceLoader.LoadFromFileAsync(asset)).ToList();
            var assetBundles = await UniTask.WhenAll(loads);

            foreach (var ndResBundle in assetBundles)
            {
                // Null wrappers or bundles are skipped, so one bad entry does not stop the rest.
                if (ndResBundle == null || ndResBundle.AssetBundle == null)
                {
                    continue;
                }
                var assetBundle = ndResBundle.AssetBundle;
                if (assetBundle.isStreamedSceneAssetBundle)
                {
                    // Only the first scene in a scene bundle is opened, added to the open scenes
                    // rather than replacing them; the bundle stays loaded until it has loaded.
                    await UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(assetBundle.GetAllScenePaths()[0],
                        UnityEngine.SceneManagement.LoadSceneMode.Additive);
                }
                else
                {
                    // Every GameObject in the bundle is loaded, but only the first one is
                    // instantiated.
                    var asset = assetBundle.LoadAllAssets<GameObject>();
                    if (asset == null || asset.Length == 0)
                    {
                        // Continuing here also skips the Unload below for a bundle that has no
                        // GameObjects.
                        continue;
                    }
                
                    Instantiate(asset[0]);
                }
                // Reached only after the scene load has finished or the object has been
                // instantiated.
                ndResBundle.Unload(false);
            }
        }

        /// <summary>
        /// The order of these ids sets the order of thumbs.
        /// </summary>
        private static IEnumerable<string> GetQuanonexResources()
        {
            return new List<string>
            {
                "5e3f2467-a10e-49ff-b00a-a7e115e7d188",
                "a8ff61d3-e82e-430a-bed4-7780828dc4cb",
                "7247e4e2-6c0b-4482-a537-0d4c987fc2d0",
                "e3d7f3e9-bc29-4e5a-8642-9ac9775f771b",
                "6cb075d1-b0d3-47b6-a424-330b11443c67",
                "f2288d39-1ace-428d-ba72-cbc563c085c3",
                "03adfe28-d2c0-4cc2-9941-fb827d08fc22",
                "456158fc-e7ba-4103-ae53-610fc8632867",
                "94af531e-75a9-40ed-8e6d-575bb5428880",
                "11ed5b92-cce7-4280-9620-dfe7d512d040",
                "e8b959b9-8312-429a-ba75-d52b571bfc23",
                "ce2bd005-d567-4c6f-a380-b6cd88b1f561",
                "21eb7f0a-b6c1-4920-80f3-2f3d3d9e3b20",
                "7b34c073-ed51-4486-ac33-2b1fc69bb7be",
                "1eb95ba7-d769-4c8f-93ac-1fb204511e24",
                "503ea637-cb06-4416-b46a-833f5f99b701",
                "e58833e9-4795-410b-a9f5-0c117a3f1c56",
                "5507dd64-1b1c-4c14-9ea4-cd10e4f5a513",
                "82ca156b-6b58-4ac2-900f-99004cc8367e",
                "cc088d14-6213-4a36-94a8-7dc5d7fbff5b",
                "79f8f4b2-6f70-4f6e-b1bd-6546a241d330",
                "d6346881-6e45-4cf1-bd87-792ef70410c3",
                "fa54b19e-4356-4aa6-9faa-6f31d47b0f8c",
                "be84a72d-91f5-4cc7-a941-f6089fe21870",
                "40f44649-fb43-4e61-a3ce-053df99f4d76",
                "142676ae-3275-4032-be19-11190b597136",
                "8b70b1b3-fea0-4e30-8fe4-8cda556cb4a5",
                "02a22b6e-6c0e-4a9a-9d1e-d75fe5c7ccb7",
                "ec8126d5-bf82-4e8f-8554-62c85045a6fc",
                "845a3efb-2db8-40c5-842c-8bce85d10b1f",
                "88250927-4fa1-47f0-95a2-40ad82f8d800",
                "77f923c3-fb0f-4520-a18d-86b0bca9851f",
                "cf00c950-98ea-4d3b-be43-1b5ac431c8cb",
                "d65755ba-8ab0-4379-88cd-d317153f25d2",
                "ceee0865-77c2-4ab0-9fa5-18074bd93bf0",
                "646229a4-6185-4049-b644-e2c40644e911",
                "990c7c42-e4a3-45aa-8af1-a72abd8a4ee5",
                "92e585f4-a69f-4bc3-87b9-188b79e9491d",
                "fbca64ac-5d9d-4932-b067-d8a8f80171b7",
                "5f4cbf60-f89e-4eca-ad73-c9cbb20f0d02",
                "e80c591a-6779-4ad9-a802-86f10e0a9e69",
                "06c4e804-907a-4533-a40e-2cd6e0b9a51b",
                "4be59519-606c-4086-b7eb-11af7c26886b",
                "c9966e86-7e44-4514-a1f3-667199f2a049",
                "fae09c46-4cde-47a9-8594-a0377456d928",
                "28e46f34-0e79-4d9d-a566-891398bc1ae9",
                "06c0c16c-e441-4af9-8048-78398ffef6b1",
                "84b19656-657f-4037-82eb-0e1381328315",
                "1f751910-9dee-4861-a7e2-64387971d66e",
                "15c33cd2-a8a5-4aa2-b346-2556b95115e6",
                
            };
        }
    }
}
