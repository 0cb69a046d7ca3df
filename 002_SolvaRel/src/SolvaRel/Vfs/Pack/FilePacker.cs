/*
 * Packs one file from disk into a container supplied by the pack manager. Pack and PackAsync run
 * the same steps: validate the path, delete any entry for the file from the container FindZip
 * returns, reject files larger than FileMaxLength, ask GetZip for a container with room for the
 * file's size, then copy the bytes into a new entry named by the relative path and flush. The
 * source file is removed only when packing succeeded and delete was requested. EnablePack and
 * UnPackFileExtensions are stored here but not read by this code.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using SolvaRel.Common;
using SolvaRel.Main;
using SolvaRel.Vfs.Zip;
using IXZip = SolvaRel.Vfs.Zip.IXZip;

namespace SolvaRel.Vfs.Pack
{
    public class FilePacker:IFilePacker
    {
        private readonly IPackManager _packManager;
        private readonly IPathTransfer _pathTransfer;

        /// <summary>
        /// Takes both collaborators from the context's services; the other constructor receives
        /// them directly.
        /// </summary>
        internal FilePacker(IContext context)
        {
            _pathTransfer = context.GetService<IPathTransfer>();
            _packManager = context.GetService<IPackManager>();
        }

        internal FilePacker(IPackManager packManager,IPathTransfer pathTransfer)
        {
            _pathTransfer = pathTransfer;
            _packManager = packManager;
        }

        public bool EnablePack { get; set; }
        public string? UnPackFileExtensions { get; set; }

        /// <summary>
        /// Throws before touching any container when the path is null, empty or missing. A false
        /// result leaves the source file in place even when delete is set.
        /// </summary>
        public bool Pack(string filePath,bool delete = false)
        {
            CheckInvalidPath(filePath);
            TryDeleteOldFile(filePath);
            var suc = TryPackFile(filePath);
            if (suc && delete) filePath.DeleteFile();
            return suc;
        }
        
        public async UniTask<bool> PackAsync(string filePath,bool delete = false)
        {
            CheckInvalidPath(filePath);
            TryDeleteOldFile(filePath);
            var suc = await TryPackFileAsync(filePath);
            if (suc && delete) filePath.DeleteFile();
            return suc;
        }

        private static void CheckInvalidPath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));
            if(!File.Exists(filePath)) 
                throw new ArgumentException("File not exit on path: "+filePath + " ");
        }

        /// <summary>
        /// 如果旧的文件存在，则删除旧文件
        /// </summary>
        /// <param name="filePath"></param>
        private void TryDeleteOldFile(string filePath)
        {
            // The old entry is removed by its relative path. If GetZip hands back the same
            // container, this keeps the existence check in PackFileToZip from rejecting a file
            // that was packed earlier.
            var oldZip = _packManager.FindZip(filePath);
            if (oldZip == null) return;
            oldZip.DeleteEntry(_pathTransfer.GetRelativePath(filePath));
        }

        private bool TryPackFile(string filePath)
        {
            // The size is measured before a container is chosen because GetZip picks one by the
            // space the file needs.
            var size = new FileInfo(filePath).Length;
            if (VerifyFileLength(size))
            {
                return false;
            }
            // A null container means none can take the file, so the method reports failure without
            // copying.
            var xZip = _packManager.GetZip(size);
            return xZip != null && PackFileToZip(filePath, xZip);
        }
        
        private async UniTask<bool> TryPackFileAsync(string filePath)
        {
            var size = new FileInfo(filePath).Length;
            if (VerifyFileLength(size))
            {
                return false;
            }
            var xZip = _packManager.GetZip(size);
            if (xZip == null) return false;
            await PackFileToZipAsync(filePath, xZip);
            return true;
        }

        /// <summary>
        /// Returns true when the file is too big, so callers bail out on true. With the default
        /// limit of 16 &lt;&lt; 20 = 16777216 bytes, a 20 MiB file is rejected while one of exactly
        /// 16777216 bytes passes.
        /// </summary>
        private bool VerifyFileLength(long size)
        {
            return size > _packManager.FileMaxLength;
        }

        private bool PackFileToZip(string filePath,IXZip xZip)
        {
            using var fileStream = File.Open(filePath,FileMode.Open,FileAccess.Read);
            // The entry key is the relative path from IPathTransfer, the same key TryDeleteOldFile
            // removes. An existing entry under that key makes the method return false without
            // copying.
            var fileRelativePath = _pathTransfer.GetRelativePath(filePath);
            //如果已经存在直接返回
            if (xZip.FindEntry(fileRelativePath) != null) return false;
            using var destination = xZip.CreateEntry(fileRelativePath).Open();
            fileStream.CopyTo(destination);
            fileStream.Close();
            // Flush runs after the copy so the container records the new entry; the entry stream
            // itself is disposed only when the method returns.
            xZip.Flush();
            return true;
        }
        
        private async UniTask PackFileToZipAsync(string filePath,IXZip xZip)
        {
            using var fileStream = File.Open(filePath,FileMode.Open,FileAccess.Read);
            var fileRelativePath = _pathTransfer.GetRelativePath(filePath);
            //如果已经存在直接返回
            if (xZip.FindEntry(fileRelativePath) == null)
            {
                using var destination = xZip.CreateEntry(fileRelativePath).Open();
                // Same steps as PackFileToZip, with the copy awaited instead of blocking.
                await fileStream.CopyToAsync(destination);
                fileStream.Close();
                xZip.Flush();
            }
        }
    }
}
