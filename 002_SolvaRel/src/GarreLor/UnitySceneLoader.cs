/*
 * Turns a downloaded asset bundle into a GameObject once AbLoaderFinish fires. If the bundle holds
 * scenes, a coroutine loads the first scene additively, merges the previously active scene into
 * it, makes it active and picks its SceneRoot object. For an ordinary bundle it loads the
 * GameObjects and keeps the first one. In both cases the bundle is unloaded and released from
 * AssetBundleMgr before ResLoaderFinish runs.
 */
using SolvaRel.Common;
using SolvaRel.Load;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace GarreLor
{
    class UnitySceneABLoaderData : ABLoaderData
    {
        public GameObject go;
        public GameObject Assset
        {
            get
            {
                return go;
            }
        }

        public override object Get()
        {
            return go;
        }
    }

    class UnitySceneLoader : ABLoader
    {
        GameObject m_go = null;
        /// <summary>
        /// Starts as GameObject and becomes UnityScene only when the bundle holds scene paths;
        /// GetResType and GetLoaderProgress both read it.
        /// </summary>
        LoaderResType m_LoaderResType = LoaderResType.GameObject;
        AsyncOperation m_ao = null;
        AssetBundleRequest m_abr = null;

        public UnitySceneLoader()
        {
            resLoaderData = new UnitySceneABLoaderData();
        }

        public override LoaderResType GetResType()
        {
            return m_LoaderResType;
        }

        protected override void GetLoaderData()
        {
            UnitySceneABLoaderData goLoaderData = resLoaderData as UnitySceneABLoaderData;
            if (goLoaderData != null)
            {
                // m_go is null when the coroutine found no object, whichever branch it took.
                if (m_go != null)
                {
                    goLoaderData.go = m_go;
                    goLoaderData.errorMsg = "";
                }
                else
                {
                    goLoaderData.errorMsg = "m_go is null";
                }
            }
            base.GetLoaderData();
        }

        protected override void AbLoaderFinish()
        {
            CoroutineCenter.StartCoroutine(AsycLoadeAsset(ResLoaderFinish));
        }

        protected IEnumerator AsycLoadeAsset(System.Action TLoaderFinished)
        {
            UnitySceneABLoaderData goLoaderData = resLoaderData as UnitySceneABLoaderData;
            // With no bundle the load finishes at once and m_go stays null, so the result carries
            // an error.
            if (goLoaderData == null || goLoaderData.ab == null)
            {
                TLoaderFinished?.Invoke();
                yield break;
            }
            //异步解压缩加载资源
            string[] scenes = goLoaderData.ab.GetAllScenePaths();
            if (scenes.Length > 0)
            {
                m_LoaderResType = LoaderResType.UnityScene;
                string scPath = scenes[0];
                // The scene name is the text between the last / and the last dot; for example,
                // Assets/Scenes/Room.unity gives Room, and the scene is loaded by that name.
                int beginIndex = scPath.LastIndexOf("/") + 1;
                int endIndex = scPath.LastIndexOf(".");
                string scName = scPath.Substring(beginIndex, endIndex - beginIndex);
                //additive 叠加 ，single替换
                m_ao = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(scName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
                yield return m_ao;
                // The active scene is read after the load. The loop then merges it into each open
                // scene named scName, which moves its objects there and unloads it.
                Scene curScene = SceneManager.GetActiveScene();
                Scene[] allScenes = new Scene[SceneManager.sceneCount];
                for (int i = 0; i < SceneManager.sceneCount; i++)
                {
                    allScenes[i] = SceneManager.GetSceneAt(i);
                }
                // Falls back to the first open scene when no scene's name matches.
                Scene destScene = allScenes[0];
                //将场景“加载的场景”合并到导航场景
                for (int i = 0; i < allScenes.Length; i++)
                {
                    Scene item = allScenes[i];
                    if (item.name.Equals(scName))
                    {
                        destScene = item;
                        SceneManager.MergeScenes(curScene, destScene);
                    }
                }
                //设置暗房光为新场景光源
                SceneManager.SetActiveScene(destScene);
                //获取场景GameObject
                
                GameObject[] ros = (allScenes[allScenes.Length - 1]).GetRootGameObjects();
                // Searches the last scene of the snapshot taken before merging; if no root is
                // named SceneRoot, m_go stays null.
                for (int i = 0; i < ros.Length; i++)
                {
                    GameObject rootGo = ros[i];
                    if (rootGo.name == "SceneRoot")
                    {
                        m_go = rootGo;
                        break;
                    }
                }
            }
            else
            {
                // A streamed-scene bundle with no scene paths is rejected: the bundle is released
                // and the load finishes with m_go null.
                if (goLoaderData.ab.isStreamedSceneAssetBundle)
                {
                    MyDebug.Log("asset format error", LogType.Error);
                    goLoaderData.ab.Unload(false);
                    AssetBundleMgr.GetInstance().UnLoadAssetBundle(resLoaderData.filePath);
                    TLoaderFinished?.Invoke();
                    yield break;
                }
                m_abr = goLoaderData.ab.LoadAllAssetsAsync<GameObject>();
                yield return m_abr;
                if (m_abr.allAssets.Length > 0)
                {
                    m_go = m_abr.allAssets[0] as GameObject;
                }
            }

            if (goLoaderData.ab != null)
            {
                // Unload(false) frees the bundle but keeps the loaded objects, so m_go stays
                // usable.
                goLoaderData.ab.Unload(false);
            }
            AssetBundleMgr.GetInstance().UnLoadAssetBundle(resLoaderData.filePath);
            TLoaderFinished?.Invoke();
        }

        /// <summary>
        /// Returns 0 until the scene load or asset request has started, so time spent downloading
        /// the bundle shows as 0.
        /// </summary>
        public override float GetLoaderProgress()
        {
            if (m_LoaderResType == LoaderResType.UnityScene)
            {
                if (m_ao != null)
                {
                    return m_ao.progress;
                }
            }
            else
            {
                if (m_abr != null)
                {
                    return m_abr.progress;
                }
            }

            return 0f;
        }
    }
}
