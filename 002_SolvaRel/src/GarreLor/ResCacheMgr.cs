/*
 * Keeps loaded resources in memory by path, each entry holding the object both strongly and weakly
 * along with the time it was last read. AddCacheDataInfo stores or replaces an entry, and
 * GetExitData returns the object while refreshing that time. GetCacheDataInfo is the shared
 * lookup: it drops any entry whose weak target has been collected, so such an entry reads as a
 * miss. RelieveCache and RelieveAllCache clear the strong reference before removing entries.
 * DelCacheDataPeriodic, when called, evicts entries idle for HoldTime seconds or more.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarreLor
{
    /// <summary>
    /// 原生层缓存系统
    /// </summary>
    internal class ResCacheMgr
    {
        private static ResCacheMgr instance = null;

        /// <summary>
        /// Created on first access with no locking, so the single instance lives for the rest of
        /// the process.
        /// </summary>
        public static ResCacheMgr Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ResCacheMgr();
                }
                return instance;
            }
        }
        /// <summary>
        /// 资源池的存活时间默认30分钟
        /// </summary>
        public static float HoldTime = 30 * 60;

        /// <summary>
        /// One entry per path; the path string is the only identity used for de-duplication.
        /// </summary>
        private Dictionary<string, CacheDataInfo> listCacheData = new Dictionary<string, CacheDataInfo>();

        /// <summary>
        /// 添加缓存数据
        /// </summary>
        /// <param name="path">每个资源都有一个唯一的路径,根据它来排重</param>
        public void AddCacheDataInfo(string path, object data)
        {
            if (string.IsNullOrEmpty(path) || data == null)
                return;

            // An existing entry is dropped and rebuilt rather than updated, so re-adding a path
            // resets its visit time and replaces the cached object.
            if (listCacheData.ContainsKey(path))
            {
                listCacheData.Remove(path);
            }

            CacheDataInfo cacheData = new CacheDataInfo();
            // The strong reference keeps the object alive while it is cached; the weak one lets
            // lookups notice when the object is gone.
            cacheData.objWeakRef = new System.WeakReference(data);
            cacheData.objStrongRef = data;
            cacheData.strFullPath = path;
            cacheData.lastVisitTime = Time.realtimeSinceStartup;
            listCacheData.Add(path, cacheData);
        }


        /// <summary>
        /// 获取数具体数据
        /// </summary>
        /// <param name="path">每个资源都有一个唯一的路径,根据路径获取</param>
        public object GetExitData(string path)
        {
            CacheDataInfo data = GetCacheDataInfo(path);
            if (data == null)
                return null;

            // Refreshing the visit time on each read is what the periodic sweep measures idle time
            // against.
            data.lastVisitTime = Time.realtimeSinceStartup;
            return data.objWeakRef.Target;

        }
        public CacheDataInfo GetCacheDataInfo(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            CacheDataInfo data;
            if (!listCacheData.TryGetValue(path, out data))
            {
                return null;
            }

            // A collected target means the entry is useless, so it is removed here and the caller
            // sees a miss.
            System.Object obj = data.objWeakRef.Target;
            if (obj == null)
            {
                listCacheData.Remove(path);
                return null;
            }

            return data;
        }


        /// <summary>
        /// 删除缓存
        /// </summary>
        public void RelieveCache(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;

            CacheDataInfo data;
            if (!listCacheData.TryGetValue(path, out data))
                return;
            // Clearing the strong reference first lets the object be collected once nothing else
            // holds it.
            data.objStrongRef = null;
            listCacheData.Remove(path);
        }

        /// <summary>
        /// 解除全部缓存
        /// </summary>
        public void RelieveAllCache()
        {
            if (listCacheData != null && listCacheData.Count > 0)
            {
                // Keys are copied so entries can be changed and the dictionary cleared without
                // enumerating it live.
                List<string> keys = new List<string>(listCacheData.Keys);
                for (int i = 0; i < keys.Count; i++)
                {
                    listCacheData[keys[i]].objStrongRef = null;
                }
                listCacheData.Clear();
            }
        }
        //定时删除过期了的资源
        public void DelCacheDataPeriodic()
        {
            float curFileTime = Time.realtimeSinceStartup;
            if (listCacheData != null && listCacheData.Count > 0)
            {
                List<string> keys = new List<string>(listCacheData.Keys);
                for (int i = 0; i < keys.Count; i++)
                {
                    // This lookup may itself remove the entry, which is one reason the keys were
                    // copied and why removed keys are skipped.
                    if (GetCacheDataInfo(keys[i]) == null)
                        continue;

                    // With HoldTime 1800, an entry last read at 100 s is evicted by a sweep at
                    // 1900 s (100 + 1800 <= 1900), but kept at 1899 s.
                    if (listCacheData[keys[i]].lastVisitTime + HoldTime <= curFileTime)
                    {
                        listCacheData[keys[i]].objStrongRef = null;
                        listCacheData.Remove(keys[i]);
                    }
                }

            }
        }

    }
}
