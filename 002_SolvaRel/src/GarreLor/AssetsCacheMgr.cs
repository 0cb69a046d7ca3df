/*
 * Keeps one lazily created, process-wide cache that maps asset path strings to LoadObject entries,
 * each holding a load status and the loaded object. Callers record results with SaveAssetCache,
 * query them through GetAssetCache, GetLoadStatus or IsInAssetsCache, and drop entries one by one
 * or all at once. A null or empty path is never stored and always reads as absent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarreLor
{
    internal class AssetsCacheMgr
    {
        private static AssetsCacheMgr instance;
        public static AssetsCacheMgr Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AssetsCacheMgr();
                }
                return instance;
            }
        }
        private Dictionary<string, LoadObject> m_DicAssetCaches = new Dictionary<string, LoadObject>();

        /// <summary>
        /// 获取资源的缓存
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public LoadObject GetAssetCache(string path)
        {
            LoadObject cache = null;
            if (IsInAssetsCache(path))
            {
                // The IsInAssetsCache check just above guarantees the key exists, so this indexer
                // read cannot throw KeyNotFoundException.
                cache = m_DicAssetCaches[path];
            }
            return cache;
        }

        public LoadStatus GetLoadStatus(string path)
        {
            LoadObject cache = Instance.GetAssetCache(path);
            // A path with no entry reports Waiting, so a caller cannot tell a path never saved
            // from one saved with status Waiting.
            if (cache == null) return LoadStatus.Waiting;
            return cache.LoadStatus;
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        /// <param name="path"></param>
        public void RemoveAssetCache(string path)
        {
            if (!string.IsNullOrEmpty(path) && m_DicAssetCaches.ContainsKey(path))
            {
                m_DicAssetCaches.Remove(path);
            }
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        public void RemoveAllCache()
        {
            m_DicAssetCaches.Clear();
        }

        /// <summary>
        /// 是否已经缓存了资源
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsInAssetsCache(string path)
        {
            // Testing for null or empty first keeps a null key away from ContainsKey, which throws
            // ArgumentNullException on null.
            return !string.IsNullOrEmpty(path) && m_DicAssetCaches.ContainsKey(path);
        }

        /// <summary>
        /// 保存缓存
        /// </summary>
        /// <param name="path"></param>
        /// <param name="data"></param>
        public void SaveAssetCache(string path, object data, LoadStatus status)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            LoadObject cache = null;
            if (m_DicAssetCaches.ContainsKey(path))
            {
                cache = m_DicAssetCaches[path];
            }

            if (cache == null)
            {
                cache = new LoadObject();
            }

            // Finished is sticky: saving with Finished and then with Waiting leaves the status at
            // Finished, while LoadObj is still replaced by the newer data.
            if (cache.LoadStatus != LoadStatus.Finished)
            {
                cache.LoadStatus = status;
            }

            cache.LoadObj = data;
            // The indexer adds a new entry or overwrites the existing one, which for an existing
            // entry stores back the same object.
            m_DicAssetCaches[path] = cache;
        }
    }
}
