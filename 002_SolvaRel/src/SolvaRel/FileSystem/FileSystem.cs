/*
 * Presents one IFileSystem over two others, a plain OS one and a zip-backed one. Reads and lookups
 * try the OS side first and fall back to zip, returning an empty string or null when neither has
 * the path. Writes go to zip only while ZipConfig.Enable is true and to the OS otherwise, and that
 * flag is read anew on each call. Delete touches only the first side holding the file, while
 * DeleteDirectory and Move act on each side that has the path.
 */
using SolvaRel.Common;
using SolvaRel.Load;
using SolvaRel.Main;
using SolvaRel.Vfs;

using Cysharp.Threading.Tasks;

namespace SolvaRel.FileSystem
{
    using System;
    using System.IO;
    using System.Net.Http;

    class FileSystem : IFileSystem
    {
        private readonly IFileSystem _osFileSystem;

        private readonly IFileSystem _zipFileSystem;

        private readonly Config.IConfig _config;

        /// <summary>
        /// Read on every write, so toggling Enable redirects the next write without rebuilding this
        /// object.
        /// </summary>
        private bool EnableZip => _config.ZipConfig.Enable;

        readonly IFileSystem _zipConfig;

        /// <summary>
        /// Takes both backends and the config directly, for callers that build them themselves.
        /// </summary>
        public FileSystem(IFileSystem osFileSystem, IFileSystem zipFileSystem, Config.IConfig config)
        {
            this._zipFileSystem = zipFileSystem;
            this._osFileSystem = osFileSystem;
            _config = config;
        }

        /// <summary>
        /// Builds an OsFileSystem and a ZipFileSystem over the context's IZipSystem, and reads
        /// IConfig from the same context.
        /// </summary>
        public FileSystem(IContext ctx)
        {
            _osFileSystem = new OsFileSystem();
            _zipFileSystem = new ZipFileSystem(ctx.GetService<IZipSystem>());
            _config = ctx.GetService<Config.IConfig>();
        }

        public bool Exists(string path)
        {
            return this._osFileSystem.Exists(path) || this._zipFileSystem.Exists(path);
        }

        public void Delete(string path)
        {
            // If a file exists on both sides, only the OS copy is removed, so Exists stays true
            // afterwards.
            if (this._osFileSystem.Exists(path))
            {
                this._osFileSystem.Delete(path);
            }
            else if (this._zipFileSystem.Exists(path))
                this._zipFileSystem.Delete(path);
        }

        public string ReadAllText(string path)
        {
            if (this._osFileSystem.Exists(path))
                return this._osFileSystem.ReadAllText(path);
            if (this._zipFileSystem.Exists(path))
                return this._zipFileSystem.ReadAllText(path);
            // A missing file and an empty file both give string.Empty here.
            return string.Empty;
        }

        public void WriteAllText(string path, string contents)
        {
            // With zip enabled, a write to a path that also exists on disk goes to zip, yet later
            // reads return the disk copy because they check the OS side first.
            if (EnableZip)
                this._zipFileSystem.WriteAllText(path, contents);
            else
                this._osFileSystem.WriteAllText(path, contents);
        }

        public async UniTask<string> ReadAllTextAsync(string path)
        {
            if (this._osFileSystem.Exists(path))
                return await this._osFileSystem.ReadAllTextAsync(path);
            if (this._zipFileSystem.Exists(path)) 
                return await this._zipFileSystem.ReadAllTextAsync(path);
            return string.Empty;
        }

        public async UniTask WriteAllTextAsync(string path, string contents)
        {
            if (EnableZip) 
                await this._zipFileSystem.WriteAllTextAsync(path, contents);
            else
                await this._osFileSystem.WriteAllTextAsync(path, contents);
        }

        public async UniTask<byte[]> ReadAllBytesAsync(string path)
        {
            if (this._osFileSystem.Exists(path))
                return await this._osFileSystem.ReadAllBytesAsync(path);
            if (this._zipFileSystem.Exists(path))
                return await this._zipFileSystem.ReadAllBytesAsync(path);
            // Null, not an empty array, signals that neither side has the file.
            return null;
        }

        public async UniTask<UnityEngine.Texture2D> LoadTextureAsync(string filePath)
        {
            if (this._osFileSystem.Exists(filePath))
                return await this._osFileSystem.LoadTextureAsync(filePath);
            if (this._zipFileSystem.Exists(filePath))
                return await this._zipFileSystem.LoadTextureAsync(filePath);
            return null;
        }

        public async UniTask<Stream> OpenStreamAsync(string path, FileAccess fileAccess = FileAccess.Read)
        {
            if (this._osFileSystem.Exists(path))
                return await this._osFileSystem.OpenStreamAsync(path, fileAccess);
            if (this._zipFileSystem.Exists(path))
                return await this._zipFileSystem.OpenStreamAsync(path, fileAccess);
            return null;
        }


        public bool DirectoryExists(string path)
        {
            return this._osFileSystem.DirectoryExists(path) || this._zipFileSystem.DirectoryExists(path);
        }

        public void DeleteDirectory(string path)
        {
            // Both checks run independently, so a directory present on both sides is removed from
            // both.
            if (this._osFileSystem.DirectoryExists(path))
                this._osFileSystem.DeleteDirectory(path);
            if (this._zipFileSystem.DirectoryExists(path))
                this._zipFileSystem.DeleteDirectory(path);
        }

        public void Move(string sourceFileName, string destFileName)
        {
            // A path present on both sides is moved on both; a path on neither is left alone
            // without an error.
            if (this._osFileSystem.Exists(sourceFileName))
                this._osFileSystem.Move(sourceFileName, destFileName);
            if (this._zipFileSystem.Exists(sourceFileName))
                this._zipFileSystem.Move(sourceFileName, destFileName);
        }


        public async UniTask<NDAssetBundle> LoadFromFileAsync(string filePath)
        {
            if (this._osFileSystem.Exists(filePath))
                return await this._osFileSystem.LoadFromFileAsync(filePath);
            if (this._zipFileSystem.Exists(filePath))
                return await this._zipFileSystem.LoadFromFileAsync(filePath);
            return null;
        }
    }
}
