/*
 * Loads a scene asset bundle and opens its first scene additively. ABLoader loads the bundle and
 * fills the data's bundle field, then AbLoaderFinish starts AsycLoadeAsset, which loads the scene
 * by its file name. It picks the open instance that SceneMgr.Scenes does not yet hold and unloads
 * the bundle. It then drops the bundle's cache entry before ResLoaderFinish hands the Scene to the
 * callback.
 */
using SolvaRel.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarreLor
{
    /// <summary>
    /// SingleUnityScene 场景类型加载器
    /// </summary>
    internal class SingleUnitySceneABLoaderData : ABLoaderData
    {
        public Scene go;
        public Scene Assset
        {
            get
            {
                return go;
            }
        }
        public override Scene GetScene()
        {
            return go;
        }
    }

    /// <summary>
    /// SingleUnityScene 通用加载器
    /// </summary>
    internal class SingleUnitySceneLoader : ABLoader
    {
        Scene m_go = default(Scene);
        LoaderResType m_LoaderResType = LoaderResType.UnityScene;
        AsyncOperation m_ao = null;
        AssetBundleRequest m_abr = null;
        public SingleUnitySceneLoader()
        {
            resLoaderData = new SingleUnitySceneABLoaderData();
        }
        public override LoaderResType GetResType()
        {
            return m_LoaderResType;
        }
        /// <summary>
        /// Runs twice: once from ABLoader before the scene loads, when the unnamed default Scene
        /// sets the error, and once before the callback, when a loaded scene clears it.
        /// </summary>
        protected override void GetLoaderData()
        {
            base.GetLoaderData();
            SingleUnitySceneABLoaderData goLoader = resLoaderData as SingleUnitySceneABLoaderData;
            if (goLoader != null)
            {
                if (string.IsNullOrEmpty(m_go.name))
                {
                    goLoader.errorMsg = "m_go is null";
                }
                else
                {
                    goLoader.errorMsg = "";
                    goLoader.go = m_go;
                }
            }
        }

        protected override void AbLoaderFinish()
        {
            CoroutineCenter.StartCoroutine(AsycLoadeAsset(ResLoaderFinish));
        }

        protected IEnumerator AsycLoadeAsset(System.Action TLoaderFinished)
        {
            SingleUnitySceneABLoaderData goLoaderData = resLoaderData as SingleUnitySceneABLoaderData;
            if (goLoaderData == null || goLoaderData.ab == null)
            {
                if (TLoaderFinished != null)
                {
                    TLoaderFinished();
                }
                yield break;
            }

            string[] scenes = goLoaderData.ab.GetAllScenePaths();
            if (scenes.Length >= 1)
            {
                m_LoaderResType = LoaderResType.UnityScene;
                // For "Assets/Maps/Town.unity" the name runs from after the last slash to the last
                // dot, giving "Town".
                string scPath = scenes[0];
                int beginIndex = scPath.LastIndexOf("/") + 1;
                int endIndex = scPath.LastIndexOf(".");
                string scName = scPath.Substring(beginIndex, endIndex - beginIndex);
                // Additive mode keeps the scenes already open.
                m_ao = SceneManager.LoadSceneAsync(scName, LoadSceneMode.Additive);
                yield return m_ao;
                Scene[] allScenes = new Scene[SceneManager.sceneCount];
                for (int i = 0; i < SceneManager.sceneCount; i++)
                {
                    allScenes[i] = SceneManager.GetSceneAt(i);
                }

                // If no open scene matches, the first open scene is used.
                Scene destScene = allScenes[0];

                foreach (Scene s in allScenes)
                {
                    // Every open scene with this name that the list does not hold is added; the
                    // last such one becomes the result, so with one copy already recorded the new
                    // copy is chosen.
                    if (s.name.Equals(scName) && (SceneMgr.Scenes == null || !SceneMgr.Scenes.Contains(s)))
                    {
                        destScene = s;
                        if (SceneMgr.Scenes == null)
                        {
                            SceneMgr.Scenes = new List<Scene>();
                        }
                        SceneMgr.Scenes.Add(s);
                    }
                }
                m_go = destScene;
            }
            else
            {
                MyDebug.Log("Your Scene asset format error", LogType.Error);
                // A bundle without scenes is unloaded and its entry dropped, and the callback runs
                // with no scene set.
                goLoaderData.ab.Unload(false);
                AssetBundleMgr.GetInstance().UnLoadAssetBundle(resLoaderData.filePath, true);
                if (TLoaderFinished != null)
                {
                    TLoaderFinished();
                }
                yield break;
            }

            if (goLoaderData?.ab != null)
            {
                goLoaderData?.ab.Unload(false);
            }
            // Forced, so the entry goes whatever its reference count.
            AssetBundleMgr.GetInstance().UnLoadAssetBundle(resLoaderData.filePath, true);
            if (TLoaderFinished != null)
            {
                TLoaderFinished();
            }
        }

        /// <summary>
        /// Only the scene load is reported, so progress stays 0 while the bundle itself loads.
        /// </summary>
        public override float GetLoaderProgress()
        {
            if (m_ao != null)
            {
                return m_ao.progress;
            }
            return 0;
        }
    }
}
