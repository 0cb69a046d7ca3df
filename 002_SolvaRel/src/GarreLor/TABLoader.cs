/*
 * Loads assets of one type T out of an asset bundle in two stages. ABLoader first loads the bundle
 * and fills the data's bundle field, then the overridden AbLoaderFinish starts AsycLoadeAsset.
 * That coroutine rejects scene bundles, loads every asset of type T and keeps the first. It
 * unloads the bundle while keeping loaded objects and force-drops its cache entry before
 * ResLoaderFinish reaches the callback. TABArrayLoader keeps the whole asset array instead.
 */
using SolvaRel.Common;
using System.Collections;
using UnityEngine;

namespace GarreLor
{
    /// <summary>
    /// 泛型AB Pool资源类型加载
    /// </summary>
   internal class TABLoaderData<T> : ABLoaderData where T : class
    {
        /// <summary>
        /// Held as object so the array loader can store an asset array here.
        /// </summary>
        public object t;
        /// <summary>
        /// Casts t with as, so it is null when t holds an array rather than a single T; array
        /// results are read through Get.
        /// </summary>
        public T Assset
        {
            get
            {
                return t as T;
            }
        }
        public override object Get()
        {
            return t;
        }
    }

    /// <summary>
    /// 泛型AB Pool资源加载器 string 获取不到 byte
    /// </summary>
   internal class TABLoader<T> : ABLoader where T : class
    {
        protected object m_t;
        protected AssetBundleRequest m_abr = null;
        protected TABLoader():base()
        {
            resLoaderData = new TABLoaderData<T>();
        }

        public override LoaderResType GetResType()
        {
            return LoaderResType.None;
        }
        /// <summary>
        /// Called once by ABLoader before assets load, while m_t is still null and the error is
        /// set, and again before the callback with the final result.
        /// </summary>
        protected override void GetLoaderData()
        {
            base.GetLoaderData();
            TABLoaderData<T> dataLoader = resLoaderData as TABLoaderData<T>;
            if (dataLoader != null)
            {
                dataLoader.t = m_t as T;
                if (m_t != null)
                {
                    dataLoader.errorMsg = "";
                }
                else
                {
                    dataLoader.errorMsg = "m_t is null";
                }
            }
        }
        public override void LoadResource(string path, DelegateLoadFinished dgLoadFinished)
        {
            SetDelegate(path, dgLoadFinished);
            base.LoadResource(path, dgLoadFinished);
        }

        protected override void AbLoaderFinish()
        {
            CoroutineCenter.StartCoroutine(AsycLoadeAsset(ResLoaderFinish));
        }

        protected IEnumerator AsycLoadeAsset(System.Action TLoaderFinished)
        {
            TABLoaderData<T> goLoaderData = resLoaderData as TABLoaderData<T>;
            if (goLoaderData == null || goLoaderData.ab == null)
            {
                MyDebug.Log("asset plateform format error：" + resLoaderData.filePath, LogType.Error);
                if (TLoaderFinished != null)
                {
                    TLoaderFinished.Invoke();
                }
                yield break;
            }

            // Scene bundles are refused: the bundle is unloaded, its entry dropped and the result
            // stays null.
            if (goLoaderData.ab.isStreamedSceneAssetBundle)
            {
                MyDebug.Log("asset format error：" + resLoaderData.filePath, LogType.Error);
                goLoaderData.ab.Unload(false);
                AssetBundleMgr.GetInstance().UnLoadAssetBundle(resLoaderData.filePath, true);
                if (TLoaderFinished != null)
                {
                    TLoaderFinished.Invoke();
                }
                yield break;
            }

            m_abr = goLoaderData.ab.LoadAllAssetsAsync<T>();
            yield return m_abr;

            // When several assets match, only the first in allAssets is kept, for example the
            // first of three clips.
            if (m_abr.allAssets.Length > 0)
            {
                m_t = m_abr.allAssets[0] as T;
            }
            else
            {
                MyDebug.Log("load res T type error: " + resLoaderData.filePath + "   is not type :" + typeof(T).ToString(), LogType.Error);
            }
            goLoaderData.ab.Unload(false);
            // Forced, so the entry is removed whatever its reference count; a later load of the
            // path opens the bundle again.
            AssetBundleMgr.GetInstance().UnLoadAssetBundle(resLoaderData.filePath, true);
            if (TLoaderFinished != null)
            {
                TLoaderFinished.Invoke();
            }
        }

        protected override void ResLoaderFinish()
        {
            ExecuteDelegate();
        }

        /// <summary>
        /// Reports only the asset stage; while the bundle itself loads, progress is 0.
        /// </summary>
        public override float GetLoaderProgress()
        {
            if (m_abr!=null)
            {
                return m_abr.progress;
            }
            return 0;
        }
    }

    /// <summary>
    /// 泛型AB Array资源加载器 string 可获取当前资源类路径
    /// </summary>
    internal class TABArrayLoader<T> : TABLoader<T> where T : class
    {
        /// <summary>
        /// Does not call the base versions: it sets t to the asset array and ab to this loader's
        /// bundle, and a null result only logs a warning, leaving errorMsg as it was.
        /// </summary>
        protected override void GetLoaderData()
        {
            TABLoaderData<T> tArray = resLoaderData as TABLoaderData<T>;
            if (tArray != null)
            {
                tArray.t = m_t;
                tArray.ab = m_Ab;
                if (m_t != null)
                {
                    tArray.errorMsg = "";
                }
                else
                {
                    MyDebug.Log("m_t is null", LogType.Warning);
                }
            }
        }

        /// <summary>
        /// Overridden so the coroutine started is this class's AsycLoadeAsset, which hides the base
        /// method of the same name.
        /// </summary>
        protected override void AbLoaderFinish()
        {
            CoroutineCenter.StartCoroutine(AsycLoadeAsset(ResLoaderFinish));
        }

        protected IEnumerator AsycLoadeAsset(System.Action TLoaderFinished)
        {
            TABLoaderData<T> goLoaderData = resLoaderData as TABLoaderData<T>;
            if (goLoaderData == null || goLoaderData.ab == null)
            {
                if (TLoaderFinished != null)
                {
                    TLoaderFinished.Invoke();
                }
                yield break;
            }

            if (goLoaderData.ab.isStreamedSceneAssetBundle)
            {
                MyDebug.Log("asset format error", LogType.Error);
                goLoaderData.ab.Unload(false);
                AssetBundleMgr.GetInstance().UnLoadAssetBundle(resLoaderData.filePath, true);
                if (TLoaderFinished != null)
                {
                    TLoaderFinished.Invoke();
                }
                yield break;
            }

            m_abr = goLoaderData.ab.LoadAllAssetsAsync<T>();
            yield return m_abr;

            if (m_abr.allAssets.Length > 0)
            {
                // Stores the whole array, so Get returns every asset of type T found in the
                // bundle.
                m_t = m_abr.allAssets;
            }
            else
            {
                MyDebug.Log("load res T type error: " + resLoaderData.filePath + "   is not type :" + typeof(T).ToString(), LogType.Error);
            }
            goLoaderData.ab.Unload(false);
            AssetBundleMgr.GetInstance().UnLoadAssetBundle(resLoaderData.filePath, true);
            if (TLoaderFinished != null)
            {
                TLoaderFinished.Invoke();
            }
        }
    }
}
