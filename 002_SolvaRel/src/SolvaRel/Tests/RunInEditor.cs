/*
 * Downloads one thumbnail through the SolvaRel singleton on start, loads it into the texture
 * field, and clears the cache directory on destroy; both steps can also be run from the
 * component's context menu. Reading the Resources property initializes the singleton and, as a
 * side effect of building the config, sets the cache path.
 */
using System.IO;
using SolvaRel.Config;
using SolvaRel.Io;
using SolvaRel.Load;
using SolvaRel.Service;
using SolvaRel.Tag;
using UnityEngine;
using Flags = SolvaRel.Tag.Flags;

namespace SolvaRel.Tests
{
    internal class RunInEditor : MonoBehaviour
    {
        public Texture texture;

        private ISolvaRel _resources;
        private string _cachePath;
        
        /// <summary>
        /// The first read initializes the shared singleton with this component's config and keeps
        /// it; later reads return the kept instance.
        /// </summary>
        private ISolvaRel Resources
        {
            get 
            {
                if (_resources != null) 
                    return _resources;

                _resources = SolvaRel.Instance;
                _resources.Initialize(SetupConfig());

                return _resources;
            }
        }

        private void Start()
        {
            下载();
        }
        
        private void OnDestroy()
        {
            清理();
        }
        
        [ContextMenu("下载")]
        public void 下载()
        {
            // Read only for its side effect: the thumbnail method uses the _resources field
            // directly, which stays null until this property has been read.
            ISolvaRel resources = Resources;
            下载并加载单个缩略图();
        }
        
        [ContextMenu("清理")]
        public void 清理()
        {
            清除路径下的所有文件(_cachePath);
        }

        private QUANONEXConfig SetupConfig()
        {
            _cachePath = Path.Combine(Application.streamingAssetsPath, "Tests/QUANONEXCache");
            QUANONEXConfig config = new QUANONEXConfig
            {
                CachePath = _cachePath,
            };
            config.SwitchToRelease();
            return config;
        }

        private async void 下载并加载单个缩略图()
        {
            QUANONEXRepo repo = QUANONEXRepo.ReleaseNewMaterialRepo;
            VelnoTixId resourceId = new VelnoTixId("5e3f2467-a10e-49ff-b00a-a7e115e7d188");
            QUANONEXAssetRequest request = QUANONEXAssetRequest.Get(repo, resourceId, Flags.CreateThumb());
            await request.SendRequestAsync();
            
            if (request.IsError)
            {
                Debug.LogError($"缩略图 {resourceId} 下载失败！{request.Error}");
                return;
            }
            
            Debug.Log(request.Asset.FilePath);
            IResourceLoader loader = _resources.ResourceLoader;
            texture = await loader.LoadTextureAsync(request.Asset.FilePath);
        }
        
        /// <summary>
        /// If the directory is missing it is created and the method returns; otherwise its
        /// top-level files are deleted and the directory itself is removed, so it does not exist
        /// afterwards.
        /// </summary>
        private static void 清除路径下的所有文件(string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
                return;
            }

            string[] fileNames = Directory.GetFiles(dir);
            
            foreach (string fileName in fileNames)
                File.Delete(fileName);

            Directory.Delete(dir, true);
        }
    }
}
