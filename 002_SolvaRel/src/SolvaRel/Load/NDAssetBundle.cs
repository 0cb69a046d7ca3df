/*
 * Pairs an AssetBundle with the stream it may have been read from, so Unload also disposes that
 * stream. Dispose logs a warning and unloads without unloading loaded objects when Unload has not
 * been called first.
 */
using System;
using System.IO;
using UnityEngine;

namespace SolvaRel.Load
{
    public class NDAssetBundle : IDisposable
    {
        public AssetBundle AssetBundle { get; }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (IsUnloaded) return;
            if (AssetBundle != null) AssetBundle.Unload(unloadAllLoadedObjects);
            Stream?.Dispose();
        }

        /// <summary>
        /// AssetBundle is never reassigned; this becomes true after unloading because Unity's ==
        /// reports a destroyed object as null.
        /// </summary>
        public bool IsUnloaded => AssetBundle == null;

        internal NDAssetBundle(AssetBundle assetBundle, Stream stream = null)
        {
            if (assetBundle == null) throw new ArgumentNullException(nameof(assetBundle));
            AssetBundle = assetBundle;
            Stream = stream;
        }

        internal Stream Stream { get; }

        public void Dispose()
        {
            if (IsUnloaded) return;
            Debug.LogWarning($"AssetBundle {AssetBundle.name} 没有被正确释放！");
            Unload(false);
        }
    }
}
