/*
 * Caches loaded Unity AssetBundles by file name and counts their references. A repeated Load or
 * LoadAsync of a cached name returns the same bundle and raises its AssetBundleRef count, and each
 * UnLoad lowers it, so the bundle is unloaded only when the count reaches zero. Three dictionaries
 * (name to ref, bundle to ref, bundle to tag) are kept in step, so Add and Remove must always
 * update them together. Tags group bundles for bulk unloading, and bundles that are tagged but
 * were not loaded through this manager are unloaded directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace SolvaRel.Load
{
    internal class AssetBundleManager : IAssetBundleManager
    {
        private static AssetBundleManager _instance;
        private static string DefaultTag => string.Empty;

        private readonly Dictionary<string, AssetBundleRef> _dictId2Asset = new Dictionary<string, AssetBundleRef>();
        private readonly Dictionary<AssetBundle, AssetBundleRef> _dictAb2Asset = new Dictionary<AssetBundle, AssetBundleRef>();
        /// <summary>
        /// This map can also hold bundles that were never added here, because Tag accepts any
        /// bundle; UnLoad(tag) treats those as external.
        /// </summary>
        private readonly Dictionary<AssetBundle, string> _dictAb2Tag = new Dictionary<AssetBundle, string>();
        /// <summary>
        /// Holds the names whose asynchronous load is in progress; LoadAsync waits on this list so
        /// the same file is not loaded twice at once.
        /// </summary>
        private readonly List<string> _waitingQueue = new List<string>();
        /// <summary>
        /// These static scratch lists are shared by every UnLoad(tag) call and cleared at the start
        /// of each call.
        /// </summary>
        private static readonly List<AssetBundle> ExternalToUnload = new List<AssetBundle>(); // 外部AssetBundle
        private static readonly List<AssetBundle> InternalToUnload = new List<AssetBundle>(); // 内部AssetBundle
        //--------------------
        public static AssetBundleManager Instance
        {
            get
            {
                // The instance is created lazily on first access, and the getter has no locking.
                if (_instance != null) return _instance;
                _instance = new AssetBundleManager();
                return _instance;
            }
        }

        public AssetBundle Load(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));
            if (!File.Exists(filePath)) return null;

            // The cache key is only the file name, so two paths that end in the same file name
            // share one entry.
            var assetBundleName = Path.GetFileName(filePath);
            // A cache hit goes through Get, which raises the reference count, so every successful
            // Load needs a matching UnLoad.
            if (TryGetAssetBundle(assetBundleName, out AssetBundle assetBundle))
                return assetBundle;
            // Exceptions from LoadFromFile are caught and dropped. finally passes the result,
            // which may be null, to Add, and Add returns null unchanged, so a failed load shows up
            // as a null return.
            try
            {
                assetBundle = AssetBundle.LoadFromFile(filePath);
            }
            catch (Exception)
            {
            }
            finally
            {
                assetBundle = Add(assetBundle, assetBundleName);
            }
            return assetBundle;
        }

        public async UniTask<AssetBundle> LoadAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));
            if (!File.Exists(filePath)) return null;

            //并发安全
            var assetBundleName = Path.GetFileName(filePath);
            // If another call is already loading this name, this waits until it finishes; the
            // lookup below then finds the bundle that call cached.
            await UniTask.WaitUntil(() => !_waitingQueue.Contains(assetBundleName));
            if (TryGetAssetBundle(assetBundleName, out AssetBundle value))
                return value;
            // The name is marked before the await, so any later caller stops at the wait above.
            _waitingQueue.Add(assetBundleName);
            AssetBundle assetBundle = null;
            try
            {
                assetBundle = await AssetBundle.LoadFromFileAsync(filePath);
            }
            catch (Exception)
            {
            }
            finally
            {
                assetBundle = Add(assetBundle, assetBundleName);
                // The name is removed in finally, so waiting callers are released even when the
                // load failed.
                _waitingQueue.Remove(assetBundleName);
            }

            return assetBundle;
        }

        /// <summary>
        /// 获取Bundle
        /// </summary>
        /// <param name="assetBundleName"></param>
        /// <returns></returns>
        private bool TryGetAssetBundle(string assetBundleName, out AssetBundle value)
        {
            value = null;
            if (!_dictId2Asset.TryGetValue(assetBundleName, out var assetBundleRef))
                return false;
            // An entry whose count has dropped to zero, or whose bundle has been destroyed, is
            // stale. It is removed from all three maps and reported as a miss, so the caller loads
            // the bundle again.
            if (assetBundleRef.IsReleased)
            {
                var releasedBundle = assetBundleRef.DirectGet();
                Remove(assetBundleName, releasedBundle);
                return false;
            }
            value = assetBundleRef.Get();
            return true;
        }

        private AssetBundle Add(AssetBundle assetBundle, string assetBundleName)
        {
            // Dictionary.Add throws on a duplicate name or bundle, so callers check
            // TryGetAssetBundle before they call this.
            if (assetBundle == null) return assetBundle;
            var assetBundleRef = new AssetBundleRef(assetBundleName, assetBundle);
            _dictId2Asset.Add(assetBundleName, assetBundleRef);
            _dictAb2Asset.Add(assetBundle, assetBundleRef);
            // Get takes the first reference, so a newly loaded bundle starts with a count of 1.
            assetBundle = assetBundleRef.Get();
            _dictAb2Tag.Add(assetBundle, DefaultTag);
            return assetBundle;
        }

        public void Tag(AssetBundle assetBundle, string tag)
        {
            if (assetBundle is null) throw new ArgumentNullException(nameof(assetBundle));
            if (string.IsNullOrEmpty(tag)) tag = DefaultTag;
            // This overwrites any earlier tag, and any bundle can be tagged, even one that was not
            // loaded here.
            _dictAb2Tag[assetBundle] = tag;
        }

        /// <summary>
        /// Returns false if the bundle is unknown or still has references. For example, a bundle
        /// loaded twice goes from 2 to 1 on the first call, which returns false, and from 1 to 0 on
        /// the second, which unloads it and returns true.
        /// </summary>
        public bool UnLoad(AssetBundle assetBundle, bool unloadAllLoadedObjects)
        {
            if (assetBundle == null) throw new ArgumentNullException(nameof(assetBundle));
            var queryAssetBundle = GetAsset(assetBundle);
            if (queryAssetBundle == null)
                return false;
            if (!queryAssetBundle.Release(unloadAllLoadedObjects))
                return false;
            Remove(queryAssetBundle.Id, assetBundle);
            return true;
        }

        private void Remove(string assetBundleName, AssetBundle assetBundle)
        {
            _dictAb2Tag.Remove(assetBundle);
            _dictAb2Asset.Remove(assetBundle);
            _dictId2Asset.Remove(assetBundleName);
        }

        public string GetTag(AssetBundle assetBundle)
        {
            if (assetBundle is null) throw new ArgumentNullException(nameof(assetBundle));
            // The Dictionary indexer throws KeyNotFoundException for a bundle that was never added
            // or tagged.
            return _dictAb2Tag[assetBundle];
        }

        /// <summary>
        /// 按照标签卸载Bundle
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="unloadAllLoadedObjects"></param>
        /// <returns></returns>
        public bool UnLoad(string tag, bool unloadAllLoadedObjects = false)
        {
            if (string.IsNullOrEmpty(tag)) tag = DefaultTag;
            ExternalToUnload.Clear();
            InternalToUnload.Clear();
            // Matching bundles are collected first and unloaded afterwards, because Remove changes
            // _dictAb2Tag, and a dictionary cannot change while it is being enumerated.
            foreach (var pair in _dictAb2Tag)
            {
                var bundleTag = pair.Value;
                if (bundleTag != tag) continue;
                var assetBundle = pair.Key;
                // Bundles loaded by this manager go through reference counting; the others were
                // only tagged, so they are unloaded directly below.
                if (Contains(assetBundle))
                    InternalToUnload.Add(assetBundle);
                else
                    ExternalToUnload.Add(assetBundle);
            }

            var isOk = true;
            foreach (var assetBundle in InternalToUnload)
            {
                // A managed bundle that other holders still reference stays loaded and keeps its
                // tag entry, and the result becomes false.
                if (!UnLoad(assetBundle, unloadAllLoadedObjects))
                    isOk = false;
            }
            foreach (var assetBundle in ExternalToUnload)
            {
                // Unity's overloaded == reports a destroyed bundle as null, so that bundle is not
                // unloaded again, but its tag entry is still removed.
                if (assetBundle != null)
                    assetBundle.Unload(unloadAllLoadedObjects);
                _dictAb2Tag.Remove(assetBundle);
            }
            return isOk;
        }

        private AssetBundleRef GetAsset(AssetBundle assetBundle)
        {
            return _dictAb2Asset.TryGetValue(assetBundle, out var assetBundleRef) ? assetBundleRef : null;
        }

        private bool Contains(AssetBundle assetBundle) => _dictAb2Asset.ContainsKey(assetBundle);

        /// <summary>
        /// 释放所有
        /// </summary>
        public void UnLoadAll(bool unloadAllLoadedObjects)
        {
            // ForceRelease unloads each bundle whatever its count. After that, names, refs and the
            // tags of managed bundles are cleared, while the tags of external bundles stay.
            foreach (var pair in _dictId2Asset)
                pair.Value.ForceRelease(unloadAllLoadedObjects);
            _dictId2Asset.Clear();
            foreach (var assetBundle in _dictAb2Asset.Keys)
                _dictAb2Tag.Remove(assetBundle);
            _dictAb2Asset.Clear();
            // Starts Unity's pass that frees assets which nothing references any more.
            Resources.UnloadUnusedAssets();
        }
    }
}
