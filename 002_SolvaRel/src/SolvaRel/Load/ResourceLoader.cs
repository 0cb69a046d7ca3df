/*
 * Front for file access. Each method rejects a null or empty path with ArgumentNullException and
 * then forwards to the IFileSystem service, which comes either from the context or from the
 * caller. CreateTextureAsync behaves exactly like LoadTextureAsync.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using SolvaRel.FileSystem;
using SolvaRel.Main;
using UnityEngine;

namespace SolvaRel.Load
{
    internal class ResourceLoader : IResourceLoader
    {
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// The file system is resolved once, at construction; Context.GetService returns null when
        /// nothing matches, and later calls would then fail on that null.
        /// </summary>
        public ResourceLoader(IContext ctx)
        {
            _fileSystem = ctx.GetService<IFileSystem>();
        }

        /// <summary>
        /// Takes the file system directly and skips the service lookup.
        /// </summary>
        internal ResourceLoader(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// 判断文件是否存在
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <exception cref="ArgumentNullException"></exception>
        public bool Exists(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));
            return _fileSystem.Exists(filePath);
        }

        /// <inheritdoc />
        public async UniTask<Texture2D> CreateTextureAsync(string filePath)
        {
            // This only awaits LoadTextureAsync, so both methods give the same result.
            return await LoadTextureAsync(filePath);
        }

        /// <inheritdoc />
        public async UniTask<Texture2D> LoadTextureAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));
            return await _fileSystem.LoadTextureAsync(filePath);
        }

        /// <inheritdoc />
        public async UniTask<NDAssetBundle> LoadFromFileAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));
            return await _fileSystem.LoadFromFileAsync(filePath);
        }

        /// <inheritdoc />
        public async UniTask<Stream> OpenFileAsync(string filePath, FileAccess fileAccess = FileAccess.Read)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));
            // fileAccess is passed unchanged to OpenStreamAsync.
            return await _fileSystem.OpenStreamAsync(filePath, fileAccess);
        }
    }
}
