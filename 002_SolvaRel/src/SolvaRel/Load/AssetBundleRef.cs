/*
 * Wraps one AssetBundle with a reference count: Get adds a reference, Release removes one and
 * unloads the bundle once none remain, and ForceRelease unloads it at once.
 */
using UnityEngine;

namespace SolvaRel.Load
{
    internal class AssetBundleRef
    {
        private readonly AssetBundle _assetBundle;
        private int _refCount;

        public AssetBundleRef(string id, AssetBundle assetBundle)
        {
            Id = id;
            _assetBundle = assetBundle;
        }

        public string Id { get; }

        /// <summary>
        /// Unity's == makes a destroyed bundle compare equal to null, so a destroyed bundle counts
        /// as released even when the count is above zero.
        /// </summary>
        public bool IsReleased => _refCount <= 0 || _assetBundle == null;

        internal AssetBundle DirectGet()
        {
            return _assetBundle;
        }

        public AssetBundle Get()
        {
            _refCount++;
            return _assetBundle;
        }

        public bool Release(bool unloadAllLoadedObjects)
        {
            _refCount--;
            // Only the call that brings the count to zero or below unloads the bundle and returns
            // true.
            if (_refCount > 0) return false;
            if (_assetBundle != null)
                _assetBundle.Unload(unloadAllLoadedObjects);
            return true;
        }

        public void ForceRelease(bool unloadAllLoadedObjects)
        {
            // Setting the count to 1 makes the following Release reach 0 and unload, whatever the
            // count was before.
            _refCount = 1;
            Release(unloadAllLoadedObjects);
        }

        internal bool Equals(AssetBundle assetBundle)
        {
            return _assetBundle == assetBundle;
        }
    }
}
