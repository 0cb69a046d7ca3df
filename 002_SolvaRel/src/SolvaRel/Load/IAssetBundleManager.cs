/*
 * Loads Unity asset bundles by file path and labels them with string tags, so bundles can later be
 * unloaded one at a time, by tag, or all at once.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace SolvaRel.Load
{
    public interface IAssetBundleManager
    {
        AssetBundle Load(string filePath);
        UniTask<AssetBundle> LoadAsync(string filePath);
        void Tag(AssetBundle assetBundle, string tag);
        string GetTag(AssetBundle assetBundle);
        bool UnLoad(AssetBundle assetBundle, bool unloadAllLoadedObjects = false);
        bool UnLoad(string tag, bool unloadAllLoadedObjects = false);
        void UnLoadAll(bool unloadAllLoadedObjects = false);
    }
}
