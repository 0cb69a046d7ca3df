/*
 * Keeps a bounded, least-recently-used map from id to file path and persists it as JSON at a
 * configured path. Initialize must run before any other call, since it creates the store with its
 * capacity and loads the file; Flush writes the store back. Cache adapts LruCache to JsonUtility:
 * entries are copied into the serializable items list before writing and replayed into the LRU
 * after reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SolvaRel.Cache
{
    public class FilePathCache
    {
        private Cache _cache;
        private string _cachePath;

        public void Initialize(string cacheConfigPath, int cacheMaxCount)
        {
            _cache = new Cache(cacheMaxCount);
            _cachePath = cacheConfigPath;
            try
            {
                // A missing or malformed file is ignored and leaves the cache empty; on success,
                // OnAfterDeserialize refills the LRU.
                UnityEngine.JsonUtility.FromJsonOverwrite(File.ReadAllText(_cachePath), _cache);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public void Flush()
        {
            try
            {
                File.WriteAllText(_cachePath, UnityEngine.JsonUtility.ToJson(_cache));
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public bool TryGet(string id, out string filePath)
        {
            if (!_cache.TryGet(id, out filePath)) return false;
            if (File.Exists(filePath)) return true;
            // Entries whose file has vanished are dropped on lookup and reported as misses.
            _cache.Remove(id);
            return false;
        }

        public void Add(string id, string filePath)
        {
            if (!File.Exists(filePath)) return;
            _cache.Add(id, filePath);
        }
    }

    [Serializable]
    internal class Cache: ISerializationCallbackReceiver
    {
        [Serializable]
        public struct CacheItem
        {
            public string resourceId;
            public string filePath;
        }

        private class CacheInternal : LruCache<string, string>
        {
            public CacheInternal(int capacity) : base(capacity)
            {
            }

            /// <summary>
            /// Copies entries from least to most recently used, so replaying them through Add
            /// restores the same order; with a capacity of 2, stored A, B, C reload as B, C.
            /// </summary>
            public void Populate(ICollection<CacheItem> cacheItems)
            {
                cacheItems.Clear();
                foreach (var pair in Lru)
                {
                    cacheItems.Add(new CacheItem()
                    {
                        resourceId = pair.Key,
                        filePath = pair.Value
                    });
                }
            }
        }

        private CacheInternal _cache;
        /// <summary>
        /// Only this list is written by JsonUtility; the LRU itself is rebuilt from it.
        /// </summary>
        [SerializeField] private List<CacheItem> items = new List<CacheItem>();
    
        public Cache(int cacheMaxCount)
        {
            _cache = new CacheInternal(cacheMaxCount);
        }

        public bool TryGet(string id, out string filePath)
        {
            return _cache.TryGet(id, out filePath);
        }

        public void Add(string id, string filePath)
        {
            _cache.Add(id, filePath);
        }

        public void Remove(string id)
        {
            _cache.Remove(id);
        }

        public void OnBeforeSerialize()
        {
            _cache.Populate(items);
        }

        public void OnAfterDeserialize()
        {
            foreach (var item in items)
                Add(item.resourceId, item.filePath);
        }
    }
}
