/*
 * Implements IFileSystem over the local disk, using System.IO for text, bytes and streams and
 * Unity for textures and asset bundles. The async text, byte and stream methods take one
 * per-instance SemaphoreSlim, so on one instance only one of them runs its body at a time; the
 * synchronous methods, texture loading and bundle loading do not take it.
 */
using SolvaRel.Common;
using SolvaRel.Load;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace SolvaRel.FileSystem
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    class OsFileSystem : IFileSystem
    {
        #region SemaphoreSlim

        /// <summary>
        /// Count 1 of 1 makes it a mutual-exclusion lock; each WaitAsync pairs with a Release in
        /// finally.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        #endregion

        public OsFileSystem()
        {
        }

        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public void Delete(string path)
        {
            path.DeleteFile();
        }

        public string ReadAllText(string path)
        {
            // Decodes as UTF-8 unless a byte order mark says otherwise, and drops the mark from
            // the returned text.
            using (var sr = new StreamReader(path, Encoding.UTF8, true, 1024))
            {
                return sr.ReadToEnd();
            }
        }

        public void WriteAllText(string path, string contents)
        {
            // Creates the parent directory first, so writing into a new subfolder does not fail.
            Path.GetDirectoryName(path).MakeSureDirExist();
            // Append false truncates any existing file; Encoding.UTF8 writes a byte order mark at
            // the start.
            using (StreamWriter sw = new StreamWriter(path, false,Encoding.UTF8, 1024))
            {
                sw.Write(contents);
            }
        }

        public async UniTask<string> ReadAllTextAsync(string path)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                using (var sr = new StreamReader(path, Encoding.UTF8, true, 1024))
                {
                    return await sr.ReadToEndAsync();
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async UniTask WriteAllTextAsync(string path, string contents)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                Path.GetDirectoryName(path).MakeSureDirExist();
                using (StreamWriter sw = new StreamWriter(path, false,Encoding.UTF8, 1024))
                {
                    await sw.WriteAsync(contents);
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async UniTask<byte[]> ReadAllBytesAsync(string path)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                if (!Exists(path))
                    return null;
                return File.ReadAllBytes(path);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
        public async UniTask<Texture2D> LoadTextureAsync(string filePath)
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                if (!filePath.Contains("jar:file") && !filePath.Contains("file://"))
                    filePath = "file://" + filePath;
            }            
            else
                filePath = "file:///" + filePath;
            // True asks for a non-readable texture, so its pixels are not kept for CPU access.
            using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(filePath, true))
            {
                await www.SendWebRequest();
                return DownloadHandlerTexture.GetContent(www);               
            }
        }

        public async UniTask<Stream> OpenStreamAsync(string path, FileAccess fileAccess = FileAccess.Read)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                if (!Exists(path))
                    return null;
                // The caller owns and must dispose the returned stream; the lock covers only the
                // open, not later use.
                return File.Open(path, FileMode.Open, fileAccess);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public void DeleteDirectory(string path)
        {
            path.DeleteDir();
        }

        public void Move(string sourceFileName, string destFileName)
        {
            File.Move(sourceFileName, destFileName);
        }

        public async UniTask<NDAssetBundle> LoadFromFileAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));

            var assetBundle = await AssetBundle.LoadFromFileAsync(filePath);

            // No stream needs to stay open for a bundle loaded from a file path, so the second
            // argument is null.
            return new NDAssetBundle(assetBundle, null);
        }
    }
}
