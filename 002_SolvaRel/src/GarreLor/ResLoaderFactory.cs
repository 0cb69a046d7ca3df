/*
 * Schedules resource loads on Unity's frame loop. LoadResource puts a request in either an
 * asset-bundle queue or a general queue. Update starts at most one request per queue each frame,
 * and only while the running count for that kind is below its limit. LoadRes then picks a concrete
 * ResLoader by type. Its completion callback frees the slot, reports progress 1.0, records the
 * result in AssetsCacheMgr and then calls the caller's DgLoadFinished. Scene loads take a separate
 * path through SingleUnitySceneLoader and never touch the cache.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace GarreLor
{
    class ResLoaderFactory : MonoBehaviour
    {
        private static ResLoaderFactory s_LoaderFactory = null;

        /// <summary>
        /// Created lazily on first access, on a new GameObject marked DontDestroyOnLoad, so the
        /// queues and counters outlive scene changes.
        /// </summary>
        public static ResLoaderFactory Instance
        {
            get
            {
                if (s_LoaderFactory == null)
                {
                    s_LoaderFactory = new GameObject("ResLoaderFactory").AddComponent<ResLoaderFactory>();
                    DontDestroyOnLoad(s_LoaderFactory.gameObject);
                }
                return s_LoaderFactory;
            }
        }
        /// <summary>
        /// Pending requests, kept in arrival order; an item leaves its list when Update hands it to
        /// LoadRes or LoadScene.
        /// </summary>
        List<LoadData> ListAbLoaderDatas = new List<LoadData>();
        List<LoadData> ListOtherloaderDatas = new List<LoadData>();
        List<LoadData> ListScenes = new List<LoadData>();

        /// <summary>
        /// Concurrency limits: two bundle loads can run when important requests are waiting, but a
        /// non-important bundle load starts only when none is running.
        /// </summary>
        int maxAbLoadCount = 2;
        int maxNotImportantAbLoadCount = 1;
        int maxSceneLoadCount = 1;
        int maxOtherloadCount = 3;

        /// <summary>
        /// Running counts are raised when a load starts and lowered in its completion callback.
        /// </summary>
        int curAbloadCount = 0;
        int curSceneloadCount = 0;
        int curOtherLoadCount = 0;

        /// <summary>
        /// Each frame starts at most one request per queue, so N queued items need at least N
        /// frames to drain even when slots are free.
        /// </summary>
        void Update()
        {
            if (curOtherLoadCount < maxOtherloadCount)
            {
                if (ListOtherloaderDatas.Count > 0)
                {
                    LoadData loadData = ListOtherloaderDatas[0];
                    ListOtherloaderDatas.RemoveAt(0);
                    LoadRes(loadData);
                }
            }
            if (curAbloadCount < maxAbLoadCount)
            {
                // An important bundle request jumps the queue wherever it sits. Example: with one
                // bundle load running, an important item starts and the count becomes 2, but a
                // non-important item waits, because 1 is not below maxNotImportantAbLoadCount.
                bool foundImportant = false;
                if (ListAbLoaderDatas.Count > 0)
                {
                    //加载重要的
                    for (int i = 0; i < ListAbLoaderDatas.Count; i++)
                    {
                        if (ListAbLoaderDatas[i].Important)
                        {
                            foundImportant = true;
                            LoadData loadData = ListAbLoaderDatas[i];
                            ListAbLoaderDatas.RemoveAt(i);
                            LoadRes(loadData);
                            break;
                        }
                    }
                    //如果没有重要的，且非重要的加载的小于1个,加载非重要的
                    if (!foundImportant && curAbloadCount < maxNotImportantAbLoadCount)
                    {
                        LoadData loadData = ListAbLoaderDatas[0];
                        ListAbLoaderDatas.RemoveAt(0);
                        LoadRes(loadData);
                    }
                }
            }
            if (curSceneloadCount < maxSceneLoadCount)
            {
                if (ListScenes.Count > 0)
                {
                    LoadData loadData = ListScenes[0];
                    ListScenes.RemoveAt(0);
                    LoadScene(loadData);
                }
            }
        }

        /// <summary>
        /// This only queues the request; nothing starts until the next Update. A null request is
        /// dropped, and the type decides which queue, and so which limit, applies.
        /// </summary>
        public void LoadResource(LoadData loadData)
        {
            if (loadData == null)
                return;
            if (IsAbLoader(loadData.LoaderType))
            {
                ListAbLoaderDatas.Add(loadData);
            }
            else
            {
                ListOtherloaderDatas.Add(loadData);
            }
        }

        void LoadRes(LoadData loadData)
        {
            if (loadData == null)
                return;
            // A None type never gets a loader; the completion callback gets the error.
            if (loadData.LoaderType == LoaderResType.None)
            {
                Debug.LogError("ResLoaderFactory LoadRes Error! LoadData.LoaderType Can not be None!");
                if (loadData.ProgressAction != null)
                {
                    loadData.ProgressAction.Invoke(new LoadProgress(() => { return 1.0f; }));
                }
                ResLoaderData rld = new ResLoaderData();
                rld.errorMsg = "ResLoaderFactory LoadRes Error! LoadData.LoaderType Can not be None!";
                loadData.DgLoadFinished?.Invoke(rld);
                return;
            }
            // The slot is taken before the loader starts and given back in the completion callback
            // below; the None case above returns without taking one.
            if (IsAbLoader(loadData.LoaderType))
            {
                curAbloadCount++;
            }
            else
            {
                curOtherLoadCount++;
            }
            
            ResLoader loader = null;
            //加载方式
            switch (loadData.LoaderType)
            {
                case LoaderResType.Texture2D:
                    loader = new TextureLoader();
                    break;
                case LoaderResType.AudioClip:
                    loader = new AudioLoader();
                    break;
                case LoaderResType.Animation:
                    loader = new AnimationABLoader();
                    break;
                case LoaderResType.AnimationArray:
                    loader = new AnimationArrayABLoader();
                    break;
                case LoaderResType.Buffer:
                    loader = new ByteLoader();
                    break;
                case LoaderResType.Text:
                    loader = new StringLoader();
                    break;
                case LoaderResType.Prefab:
                    loader = new UnityGameObjectPrefabLoader();
                    break;
                case LoaderResType.GameObject:
                    loader = new GameObjectABLoader();
                    break;
                case LoaderResType.Font:
                    loader = new FontABLoader();
                    break;
                case LoaderResType.Texture2DAB:
                    loader = new Texture2DABLoader();
                    break;
                case LoaderResType.Shader:
                    loader = new ShaderABLoader();
                    break;
                case LoaderResType.PPT:
                    loader = new PPTLoader();
                    break;
                case LoaderResType.UnityScene:
                    loader = new UnitySceneLoader();
                    break;
                case LoaderResType.SkinMateria:
                    loader = new MateriaABLoader();
                    break;
                case LoaderResType.TextureList:
                    loader = new TextureListLoader();
                    break;
                // Types with no case here, such as VoxTerrain, fall back to a plain ResLoader.
                default:
                    loader = new ResLoader();
                    break;
            }
            // The caller gets a LoadProgress that polls the loader. It is handed over before
            // LoadResource, so a synchronous loader such as the prefab loader still delivers it
            // first.
            if(loadData.ProgressAction!=null) 
                loadData.ProgressAction.Invoke(new LoadProgress(loader.GetLoaderProgress));
            
            loader.LoadResource(loadData.Path, (ResLoaderData finished) =>
            {
                if (IsAbLoader(loadData.LoaderType))
                {
                    // Clamped at zero, so an extra completion cannot push the count negative and
                    // allow more loads than the limit.
                    curAbloadCount = (curAbloadCount - 1) > 0 ? (curAbloadCount - 1) : 0;
                }
                else
                {
                    curOtherLoadCount = (curOtherLoadCount - 1) > 0 ? (curOtherLoadCount - 1) : 0;
                }

                if (loadData.ProgressAction != null)
                    loadData.ProgressAction.Invoke(new LoadProgress(() => { return 1.0f; }));
                // Only a non-null asset from a request that is neither a scene nor isAlwaysNew is
                // cached. Every other outcome, failure included, still records the path as
                // Finished with a null asset.
                if (finished != null && finished.Get()!=null && loadData.LoaderType != LoaderResType.UnityScene && !loadData.isAlwaysNew)
                {
                    AssetsCacheMgr.Instance.SaveAssetCache(loadData.Path, finished.Get(), LoadStatus.Finished);
                }
                else
                {
                    AssetsCacheMgr.Instance.SaveAssetCache(loadData.Path, null, LoadStatus.Finished);
                }
                // Runs only after SaveAssetCache has been called for this path.
                loadData?.DgLoadFinished?.Invoke(finished);
            });
        }

        //------------------------------Scene-----------------------------
        public void LoadScene(LoaderResType loaderType, string path, DelegateLoadFinished dgLoadFinished, System.Action<LoadProgress> progressAction = null)
        {
            // A null or empty path returns without calling back, so dgLoadFinished never fires for
            // it.
            if (string.IsNullOrEmpty(path))
                return;
            // Starts at once instead of going through ListScenes, so Update's scene limit does not
            // gate this call.
            LoadData loadData = new LoadData(loaderType, path, true, dgLoadFinished, progressAction);
            LoadScene(loadData);
        }

        void LoadScene(LoadData loadData)
        {
            if (loadData == null)
                return;
            curSceneloadCount++;
            ResLoader loader = new SingleUnitySceneLoader();
            if (loadData.ProgressAction != null)
                loadData.ProgressAction.Invoke(new LoadProgress(loader.GetLoaderProgress));
            loader.LoadResource(loadData.Path, (ResLoaderData finished) =>
            {
                curSceneloadCount = (curSceneloadCount - 1) > 0 ? (curSceneloadCount - 1) : 0;
                if (loadData.ProgressAction != null)
                    loadData.ProgressAction.Invoke(new LoadProgress(() => { return 1.0f; }));

                loadData?.DgLoadFinished?.Invoke(finished);
            }
            );
        }

        /// <summary>
        /// These ten types share the bundle queue and limit. All others, including None, Texture2D,
        /// AudioClip, Buffer, Text and Prefab, use the general ones.
        /// </summary>
        bool IsAbLoader(LoaderResType loaderType)
        {
            switch (loaderType)
            {
                case LoaderResType.Animation:
                case LoaderResType.AnimationArray:
                case LoaderResType.GameObject:
                case LoaderResType.Font:
                case LoaderResType.Texture2DAB:
                case LoaderResType.Shader:
                case LoaderResType.PPT:
                case LoaderResType.UnityScene:
                case LoaderResType.SkinMateria:
                case LoaderResType.TextureList:
                    return true;
                default:
                    return false;
            }
        }
    }
}
