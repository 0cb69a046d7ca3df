/*
 * Adapts an IZipSystem to IFileSystem. Every read and write works on the stream OpenFile returns,
 * and a null stream means the file is absent, giving an empty string or null. Directory checks
 * rely on whether GetFiles lists any file under the path. All async methods except
 * LoadFromFileAsync go through one per-instance SemaphoreSlim; the synchronous methods do not take
 * it.
 */
using System.Text;
using System.Threading;

using SolvaRel.Common;
using SolvaRel.Load;
using Cysharp.Threading.Tasks;
using SolvaRel.Vfs;
using UnityEngine;


namespace SolvaRel.FileSystem
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Http;

    internal class ZipFileSystem:IFileSystem
    {
        private readonly IZipSystem _vfs;

        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        public ZipFileSystem(IZipSystem vfs)
        {
            this._vfs = vfs;
        }

        public bool Exists(string path)
        {
            return this._vfs.Exists(path);
        }

        public void Delete(string path)
        {
            this._vfs.DeleteFileFromZip(path);
        }

        public string ReadAllText(string path)
        {
            // A using block accepts a null stream, so the null check inside is reached without an
            // exception.
            using (var fs = this._vfs.OpenFile(path, FileAccess.Read))
            {
                if (fs == null) return string.Empty;
                using (var sr = new StreamReader(fs, Encoding.UTF8, true, 1024))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        public void WriteAllText(string path, string contents)
        {
            // An existing entry is opened for writing and a missing one is created, so the write
            // needs no prior Exists check.
            var file = this._vfs.OpenFile(path, FileAccess.Write) ?? 
                           this._vfs.CreateFileInZip(path);
            // leaveOpen false makes disposing the writer also close the entry stream.
            using (var sw = new StreamWriter(file,Encoding.UTF8, 1024, false))
            {
                sw.Write(contents);
            }
        }

        public async UniTask<string> ReadAllTextAsync(string path)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                var fs = this._vfs.OpenFile(path, FileAccess.Read);
                if (fs == null) return string.Empty;
                // Disposing the reader also closes fs, so no separate using is needed.
                using (var sr = new StreamReader(fs, Encoding.UTF8, true, 1024))
                {
                    return await sr.ReadToEndAsync();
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
                var s = this._vfs.OpenFile(path, FileAccess.Read);
                if (s == null) return null;
                using (var ms = new MemoryStream())
                {
                    using (s)
                    {
                        await s.CopyToAsync(ms);
                        return ms.ToArray();
                    }
                }
            }
             finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async UniTask<Texture2D> LoadTextureAsync(string filePath)
        {
           // SemaphoreSlim is not reentrant, so this method leaves locking to ReadAllBytesAsync.
           var bytes = await this.ReadAllBytesAsync(filePath);
            if (bytes == null)
                return null;

            // 2×2 is only a placeholder size; LoadImage resizes the texture to the decoded image,
            // and true marks it non-readable.
            var texture = new Texture2D(2, 2);
            texture.LoadImage(bytes, true);
            return texture;
        }

        public async UniTask<Stream> OpenStreamAsync(string path, FileAccess fileAccess = FileAccess.Read)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                // The caller owns the returned stream, which may be null; the lock covers only
                // opening it.
                return this._vfs.OpenFile(path, fileAccess);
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
                var file = this._vfs.OpenFile(path, FileAccess.Write) ?? this._vfs.CreateFileInZip(path);
                using (var sw = new StreamWriter(file,Encoding.UTF8,1024,false))
                {
                    await sw.WriteAsync(contents);
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public bool DirectoryExists(string path)
        {
            // An empty listing, or a null one, counts as absent, since only a positive file count
            // returns true.
            return (this._vfs.GetFiles(path)?.Count() ?? 0) > 0;
        }

        public void DeleteDirectory(string path)
        {
            var files = this._vfs.GetFiles(path);
            if (files == null) return;
            // Removes every listed file; nothing else is deleted for the directory itself.
            foreach (var file in files)
            {
                this._vfs.DeleteFileFromZip(file);
            }
        }

        public void Move(string sourceFileName, string destFileName)
        {
            this._vfs.MoveFile(sourceFileName, destFileName);
        }

        public async UniTask<NDAssetBundle> LoadFromFileAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));

            var s = this._vfs.OpenFile(filePath, FileAccess.Read);
            // A missing file gives an NDAssetBundle wrapping null rather than a null result, so
            // callers must check the bundle inside.
            if (s == null)
                return new NDAssetBundle(null, null);
            var assetBundle = await AssetBundle.LoadFromStreamAsync(s);

            // The stream is kept in NDAssetBundle rather than disposed here, since Unity keeps
            // reading a stream-loaded bundle from it.
            return new NDAssetBundle(assetBundle, s);
        }
    }
}
