/*
 * Loads an asset bundle file asynchronously and shares requests for the same path through the
 * AssetBundleMgr singleton. LoadResource stores the path and callback, then a coroutine checks the
 * file and its suffix. It then either starts and registers a new LoadFromFileAsync request or
 * waits on the one already registered. Last, it copies the bundle into ABLoaderData and calls
 * AbLoaderFinish, which subclasses override to read assets out of the bundle.
 */
using SolvaRel.Common;
using System.Collections;
using UnityEngine;

namespace GarreLor
{
    /// <summary>
    /// assetbundle 资源类型加载器
    /// </summary>
   internal class ABLoaderData : ResLoaderData
    {
        public AssetBundle ab;
        public override object Get()
        {
            return ab;
        }
    }

    /// <summary>
    /// assetbundle 通用加载器
    /// </summary>
   internal class ABLoader : ResLoader
    {
        protected AssetBundle m_Ab = null;
        protected ABLoader()
        {
            resLoaderData = new ABLoaderData();
        }

        public override LoaderResType GetResType()
        {
            return LoaderResType.None;
        }

        protected override void GetLoaderData()
        {
            base.GetLoaderData();
            // The bundle and a cleared error are written only when a bundle was loaded; otherwise
            // the data keeps its earlier values.
            ABLoaderData abLoader = resLoaderData as ABLoaderData;
            if (abLoader != null)
            {
                if (m_Ab != null)
                {
                    abLoader.ab = m_Ab;
                    abLoader.errorMsg = "";
                }
            }
        }

        public override void LoadResource(string path, DelegateLoadFinished dgLoadFinished)
        {
            SetDelegate(path, dgLoadFinished);
            CoroutineCenter.StartCoroutine(AsycLoadAB(path, AbLoaderFinish));
        }
        protected override void ResLoaderFinish()
        {
            ExecuteDelegate();
        }

        protected virtual void AbLoaderFinish()
        {
            ResLoaderFinish();
        }

        /// <summary>
        /// Hook called right after a new request is registered and before it is awaited; it is not
        /// called when an existing request is reused.
        /// </summary>
        protected virtual void AddBundleAssetsCach(string path,AssetBundleCreateRequest abcr)
        {
        }

        IEnumerator AsycLoadAB(string path, System.Action abLoaderFinish)
        {
            // The existence check runs only on platforms other than Android and iOS; on those two
            // a missing file is left to the bundle load.
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                if (!System.IO.File.Exists(path))
                {
                    Debug.LogError(path + "== not exist");
                    if (abLoaderFinish != null)
                    {
                        abLoaderFinish();
                    }
                    yield break;
                }
            }
            // EndsWith is case-sensitive here, so a name ending in ".AssetBundle" is rejected;
            // both early exits skip GetLoaderData, so the data's bundle stays null.
            if (!path.EndsWith(".assetbundle"))
            {
                if (abLoaderFinish != null)
                {
                    abLoaderFinish();
                }
                yield break;
            }

            AssetBundleMgr.AssetBundleCach abGet = AssetBundleMgr.GetInstance().GetAbCreateRequest(path);

            if (abGet == null || abGet.abcr == null)
            {
                // Drops any cache entry for this path so the new request starts a fresh entry with
                // a reference count of zero.
                AssetBundleMgr.GetInstance().UnLoadAssetBundle(path, true);
                AssetBundleCreateRequest abCreateRequest = AssetBundle.LoadFromFileAsync(path);
                AssetBundleMgr.GetInstance().AddAssetBundleCreateRequest(path, abCreateRequest);
                AddBundleAssetsCach(path, abCreateRequest);
                yield return abCreateRequest;
                m_Ab = abCreateRequest.assetBundle;
                AssetBundleMgr.GetInstance().AddAssetBundle(path, m_Ab);
            }
            else
            {
                // Reuses the other loader's request and waits until it is done.
                yield return CoroutineCenter.StartCoroutine(new AssetBundleMgr.ABIEnumerator(abGet.abcr));
                m_Ab = abGet.ab;
            }
            // GetLoaderData runs before the finish action so subclasses find the bundle in
            // resLoaderData.
            if (abLoaderFinish != null)
            {
                GetLoaderData();
                abLoaderFinish();
            }
        }
    }

}
