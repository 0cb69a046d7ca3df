/*
 * Turns local files into usable forms: an existence check, a texture, an asset bundle or a stream.
 * Every member except Exists is async.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace SolvaRel.Load
{
    public interface IResourceLoader
    {
        bool Exists(string filePath);

        /// <summary>
        /// Calls to this method compile with a warning that points to LoadTextureAsync, which has
        /// the same signature.
        /// </summary>
        [Obsolete("Method CreateTextureAsync has been deprecated. Use LoadTextureAsync instead.")]
        UniTask<Texture2D> CreateTextureAsync(string filePath);

        UniTask<Texture2D> LoadTextureAsync(string filePath);
        UniTask<NDAssetBundle> LoadFromFileAsync(string filePath);
        UniTask<System.IO.Stream> OpenFileAsync(string filePath, System.IO.FileAccess fileAccess = System.IO.FileAccess.Read);
    }
}
