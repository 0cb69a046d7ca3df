using System.Collections.Generic;
using System.IO;
using SolvaRel.Main;
using SolvaRel.Vfs.Pack;

namespace SolvaRel.Vfs
{
    /// <summary>
    /// Files kept inside the packs of the pack manager, addressed by their paths on disk.
    /// </summary>
    internal class ZipSystem : IZipSystem
    {
        private readonly IPackManager _packManager;
        private readonly IPathTransfer _pathTransfer;

        public ZipSystem(IContext context) : this(context.GetService<IPackManager>(), context.GetService<IPathTransfer>())
        {
        }

        internal ZipSystem(IPackManager packManager, IPathTransfer pathTransfer)
        {
            _packManager = packManager;
            _pathTransfer = pathTransfer;
        }

        public IEnumerable<string> GetFiles(string path)
        {
            // The pack manager lists a folder only by its path with a trailing "/".
            return _packManager.GetFiles(_pathTransfer.NormalizeDir(path));
        }

        public bool Exists(string path)
        {
            return _packManager.FindZip(path) != null;
        }

        public Stream CreateFileInZip(string path)
        {
            var zip = _packManager.GetZip(0);
            return zip.CreateEntry(_pathTransfer.GetRelativePath(path)).Open();
        }

        public Stream OpenFile(string path, FileAccess access = FileAccess.Read)
        {
            // Null when no pack holds the file.
            var entry = _packManager.FindZip(path)?.FindEntry(_pathTransfer.GetRelativePath(path));
            var stream = entry?.Open();
            // Writing replaces the content, as a file opened for writing does.
            if (stream != null && access == FileAccess.Write) stream.SetLength(0);
            return stream;
        }

        public void DeleteFileFromZip(string path)
        {
            _packManager.FindZip(path)?.DeleteEntry(_pathTransfer.GetRelativePath(path));
        }

        public void MoveFile(string path, string newPath)
        {
            _packManager.FindZip(path)?.MoveEntry(_pathTransfer.GetRelativePath(path), _pathTransfer.GetRelativePath(newPath));
        }
    }
}
