/*
 * Abstracts file access: existence checks, deletion and moves, text reads and writes in blocking
 * and UniTask forms, and loading of bytes, textures, streams and asset bundles. Callers of the
 * async members await a UniTask instead of passing callbacks.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using UnityEngine;
using SolvaRel.Load;

namespace SolvaRel.FileSystem
{
    internal interface IFileSystem
    {
        bool Exists(string path);
        void Delete(string path);

        string ReadAllText(string path);
        void WriteAllText(string path, string contents);

        UniTask<string> ReadAllTextAsync(string path);
        UniTask WriteAllTextAsync(string path, string contents);

        UniTask<byte[]> ReadAllBytesAsync(string path);
        UniTask<Texture2D> LoadTextureAsync(string filePath);

        UniTask<Stream> OpenStreamAsync(string path, FileAccess fileAccess = FileAccess.Read);
        bool DirectoryExists(string path);
        void DeleteDirectory(string path);
        void Move(string sourceFileName, string destFileName);
        UniTask<NDAssetBundle> LoadFromFileAsync(string filePath);
    }
}
