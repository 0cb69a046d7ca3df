/*
 * Routes resource requests either straight to the factory loader or through a coroutine that first
 * checks AssetsCacheMgr for a finished copy. A usable cached object is handed to the request's
 * finish callback, and progress is reported as complete. While another request for the same path
 * is marked Loading, the coroutine waits frame by frame. Otherwise DoLoadResource marks the path
 * Loading and then asks ResLoaderFactory to load it. Scenes go straight to the factory.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarreLor
{

    internal class ResloaderMgr
    {
        private static ResloaderMgr instance;

        public static ResloaderMgr Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ResloaderMgr();
                }
                return instance;
            }
        }

        private List<LoadData> loadingDataList;
        public ResloaderMgr()
        {
            loadingDataList = new List<LoadData>();
        }

        public void LoadResource(LoadData loadData)
        {

            // Requests flagged as always new, and scenes, skip the cache lookup entirely.
            if (loadData.isAlwaysNew || loadData.LoaderType == LoaderResType.UnityScene)
            {
                DoLoadResource(loadData);
            }
            else
            {
                SolvaRel.Common.CoroutineCenter.StartCoroutine(ILoadResource(loadData));
            }


        }
        IEnumerator ILoadResource(LoadData loadData)
        {
            string path = loadData.Path;
            // A missing entry gets a fresh object in Waiting state, which leads to a real load
            // below.
            LoadObject loadObj = AssetsCacheMgr.Instance.GetAssetCache(path);
            if (loadObj == null)
            {
                loadObj = new LoadObject();
                loadObj.LoadStatus = LoadStatus.Waiting;
            }
            else if (loadObj.LoadStatus == LoadStatus.Finished)
            {
                // A finished entry with no object, or with an empty string for a text request, is
                // treated as not loaded.
                if (loadObj.LoadObj == null || (loadData.LoaderType == LoaderResType.Text && string.IsNullOrEmpty(loadObj.LoadObj as string)))
                {
                    loadObj.LoadStatus = LoadStatus.Waiting;
                }
            }


            // Polls once per frame, so a second request for a path already being loaded waits
            // instead of starting its own load.
            while (AssetsCacheMgr.Instance.GetLoadStatus(path) == LoadStatus.Loading)
            {
                yield return null;
            }

            if (loadObj.LoadStatus == LoadStatus.Finished)
            {
                CacheResLoaderData objData = new CacheResLoaderData();
                objData.data = loadObj.LoadObj;
                // A cached object that compares equal to null, as a destroyed Unity object does,
                // is reloaded instead of being returned.
                if (!objData.data.Equals(null))
                {
                    objData.filePath = path;
                    loadData?.DgLoadFinished?.Invoke(objData);
                    if (loadData.ProgressAction != null)
                    {
                        // A cache hit has no real progress, so the reported progress is fixed at
                        // 1.
                        loadData.ProgressAction(new LoadProgress(() => { return 1; }));
                    }

                }
                else
                {
                    loadObj.LoadStatus = LoadStatus.Loading;
                    DoLoadResource(loadData);
                }
            }
            else
            {
                DoLoadResource(loadData);
            }


        }

        void DoLoadResource(LoadData loadData)
        {

            // The path is marked Loading before the factory starts, which is what makes concurrent
            // coroutines wait at the loop above.
            AssetsCacheMgr.Instance.SaveAssetCache(loadData.Path, null, LoadStatus.Loading);
            ResLoaderFactory.Instance.LoadResource(loadData);
        }

        public void LoadScene(string path, DelegateLoadFinished dgLoadFinished, System.Action<LoadProgress> progressAction = null)
        {
            LoadData loadData = new LoadData(LoaderResType.UnityScene, path, true, dgLoadFinished, progressAction);
            // Scene loads bypass the cache and the Loading mark, and go directly to the factory's
            // scene loader.
            ResLoaderFactory.Instance.LoadScene(loadData.LoaderType, loadData.Path, loadData.DgLoadFinished, loadData.ProgressAction);
        }

    }
}
