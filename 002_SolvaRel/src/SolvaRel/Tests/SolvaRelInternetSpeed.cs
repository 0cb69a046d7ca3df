/*
 * Initializes the SolvaRel singleton with a release config in Awake, then in Start sends one
 * full-asset request from the new-material release repository, tagged with platform and Unity
 * version flags. Start discards the returned UniTask, so the request completes in the background
 * and its result and errors are neither checked nor logged.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using SolvaRel.Config;
using SolvaRel.Service;
using SolvaRel.Tag;
using UnityEngine;

namespace SolvaRel.Tests
{
    internal class SolvaRelInternetSpeed : MonoBehaviour
    {
        private ISolvaRel _resources;

        private void Awake()
        {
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
            return config;
        }

        private void Start()
        {
            LoadAsync();
        }

        private async UniTask LoadAsync()
        {
            QUANONEXRepo repo = QUANONEXRepo.ReleaseNewMaterialRepo;
            VelnoTixId resourceId = new VelnoTixId("d71494d5-79dd-4e50-be02-58df42f09a21");
            Flag platformFlag = Flag.CreatePlatform();
            Flag unityVerFlag = Flag.CreateUnityVersion("2019");

            Flags flags = Flags.Create(platformFlag, unityVerFlag);
            // The repository is chosen in this method rather than read from the config.
            global::SolvaRel.Io.QUANONEXAssetRequest request = _resources.Get(repo, resourceId, flags);
            await request.SendRequestAsync();
        }
    }
}
