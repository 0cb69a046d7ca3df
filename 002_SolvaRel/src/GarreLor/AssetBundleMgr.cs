/*
 * Keeps one cache entry per bundle path, holding the pending create request, the loaded bundle and
 * a reference count. A loader first asks GetAbCreateRequest. If no request exists, it registers
 * its own with AddAssetBundleCreateRequest and stores the finished bundle with AddAssetBundle,
 * while later loaders of that path reuse the request. UnLoadAssetBundle lowers the count and
 * unloads the bundle, keeping objects already loaded from it, once the count reaches zero or when
 * forced.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarreLor
{
    /// <summary>
    /// Unity AssetBundle资源管理中心
    /// </summary>
    internal class AssetBundleMgr
    {
        /// <summary>
        /// Keyed by the exact path string, so two spellings of one file get separate entries.
        /// </summary>
        private Dictionary<string, AssetBundleCach> m_AbCaches = new Dictionary<string, AssetBundleCach>();

        private static AssetBundleMgr s_AbMgr = null;
        /// <summary>
        /// Created on the first call and then shared by every caller.
        /// </summary>
        public static AssetBundleMgr GetInstance()
        {
            if (s_AbMgr == null)
            {
                s_AbMgr = new AssetBundleMgr();
            }
            return s_AbMgr;
        }

        /// <summary>
        /// 通过路径获取ab包
        /// </summary>
        /// <param name="path">ab包的路径</param>
        /// <returns></returns>
        public AssetBundle GetAssetbundle(string path)
        {
            if (!m_AbCaches.ContainsKey(path))
            {
                return null;
            }
            else
            {
                AssetBundleCach abc = m_AbCaches[path];
                // An entry without a bundle, such as one whose request has not finished, is
                // removed and null is returned; a hit counts as one more reference.
                if (abc == null || abc.ab == null)
                {
                    m_AbCaches.Remove(path);
                    return null;
                }
                else
                {
                    abc.m_RefCount++;
                    return abc.ab;
                }
            }
        }

        /// <summary>
        /// 卸载一个AssetBundle 这里unload参数为false，可以确保不会销毁树形结构下的游戏物体。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="unload">是否强制销毁场景中的AssetBundle中的资源</param>
        public void UnLoadAssetBundle(string path, bool unload = false)
        {
            if (!m_AbCaches.ContainsKey(path))
            {
            }
            else
            {
                AssetBundleCach abc = m_AbCaches[path];
                if (abc == null || abc.ab == null)
                {
                    m_AbCaches.Remove(path);
                    return;
                }
                // Example: with a count of 2, a normal call leaves 1 and keeps the bundle, and the
                // next call reaches 0 and unloads it; with unload true it goes at once whatever
                // the count.
                abc.m_RefCount--;
                if (abc.m_RefCount <= 0 || unload)
                {
                    {
                        abc.ab.Unload(false);
                        m_AbCaches.Remove(path);
                    }
                }
            }
        }

        public void RemoveAssetBundle(string path)
        {
            UnLoadAssetBundle(path);
        }

        public void AddAssetBundleCreateRequest(string path, AssetBundleCreateRequest abcr)
        {
            if (abcr == null)
            {
                return;
            }
            AssetBundleCach abc = null;
            if (!m_AbCaches.ContainsKey(path))
            {
                abc = new AssetBundleCach();
                abc.path = path;
                m_AbCaches.Add(path, abc);
            }
            else
            {
                abc = m_AbCaches[path];
                // A bundle already held for the path is unloaded before the new request replaces
                // it, and the count restarts at zero.
                if (m_AbCaches[path].ab != null)
                {
                    m_AbCaches[path].ab?.Unload(false);

                }
            }
            abc.abcr = abcr;
            abc.m_RefCount = 0;
        }

        public AssetBundleCach GetAbCreateRequest(string path)
        {
            if (!m_AbCaches.ContainsKey(path))
            {
                return null;
            }
            else
            {
                AssetBundleCach abc = m_AbCaches[path];
                // An entry without a request is dropped; a found one counts the caller as a
                // reference.
                if (abc == null || abc.abcr == null)
                {
                    m_AbCaches.Remove(path);
                    return null;
                }
                else
                {
                    abc.m_RefCount++;
                    return abc;
                }
            }
        }

        public void AddAssetBundle(string path, AssetBundle ab)
        {
            // A failed load removes the entry so the next load of the path starts a new request.
            if (ab == null)
            {
                MyDebug.Log(path + "  create ab is null", LogType.Warning);
                UnLoadAssetBundle(path, true);
                return;
            }
            AssetBundleCach abc = null;
            // When no entry exists, for example after it was dropped while loading, a new one is
            // added so the bundle can still be shared and unloaded.
            if (!m_AbCaches.ContainsKey(path))
            {
                abc = new AssetBundleCach();
                abc.path = path;
                m_AbCaches.Add(path, abc);
            }
            else
            {
                abc = m_AbCaches[path];
            }

            if (abc == null)
            {
                UnLoadAssetBundle(path, true);
            }
            else
            {
                abc.ab = ab;
                // Entries become Loaded only here; for the loader that started the request the
                // count goes from 0 to 1.
                abc.loadingState = AssetBundleCach.LoadingState.Loaded;
                abc.m_RefCount++;
            }
        }


        public class AssetBundleCach
        {
            public enum LoadingState { Loading = 0, Loaded = 1, };
            public string path = string.Empty;
            public AssetBundle ab = null;
            //ab包引用的个数
            public int m_RefCount = 0;
            public LoadingState loadingState = LoadingState.Loading;
            public AssetBundleCreateRequest abcr = null;
        }

        /// <summary>
        /// Wraps a create request so a coroutine can wait on it; it keeps running until the
        /// request is done, whether or not its assetBundle loaded.
        /// </summary>
        public class ABIEnumerator : IEnumerator
        {
            private AssetBundleCreateRequest m_ab;
            public ABIEnumerator(AssetBundleCreateRequest ab)
            {
                m_ab = ab;
            }
            public bool MoveNext()
            {
                // A failed load is done with a null bundle, so the wait ends on isDone.
                if (m_ab.isDone)
                {
                    return false;
                }
                return true;
            }
            public void Reset()
            {

            }
            /// <summary>
            /// Current is never set, so each step yields null and the coroutine checks isDone again
            /// on the next frame.
            /// </summary>
            public object Current
            {
                get;
            }
        }
    }
}
