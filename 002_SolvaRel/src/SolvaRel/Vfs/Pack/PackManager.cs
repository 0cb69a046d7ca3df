/*
 * Stores packed files in zip containers grouped by size class. Initialize stores the config, makes
 * sure the packed directory exists, and points the shared path converter's BaseDir at the file
 * directory. It then loads each container already on disk into _zipDic, keyed by chunk size.
 * GetZip maps a file size to a size class and returns the first container in that class with
 * enough room left under ZipMaxSize, creating a new one if none fits. FindZip and GetFiles search
 * container entries through relative/absolute path conversion, and Close closes every container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolvaRel.Common;
using SolvaRel.Vfs.Zip;
using SolvaRel.Vfs.Zip.Entry;

namespace SolvaRel.Vfs.Pack
{
    /// <summary>
    /// 打包管理器，打包系统不考虑置顶，无法查询，需要管理器提供
    /// </summary>
    internal class PackManager : IPackManager
    {
        /// <summary>
        /// Only the first Initialize call scans the directory and sets the directories.
        /// </summary>
        private bool _isInit;

        private string _packedDir;
        private readonly IPathTransfer _pathTransfer;

        private PackConfig _packConfig;

        // key是一个标记，字节数
        private readonly Dictionary<int, List<XZip>> _zipDic = new Dictionary<int, List<XZip>>();

        /// <summary>
        /// Takes the IPathTransfer from the context's services. BaseDir is set on that same object,
        /// so every holder of the service sees the change.
        /// </summary>
        public PackManager(global::SolvaRel.Main.IContext context)
        {
            _pathTransfer = context.GetService<IPathTransfer>();
        }

        public PackManager(IPathTransfer pathTransfer)
        {
            _pathTransfer = pathTransfer;
        }
        
        /// <summary>
        /// Reads through the stored config, so it works only after Initialize has run.
        /// </summary>
        public int FileMaxLength => _packConfig.FileMaxLength;

        public void Initialize(PackConfig packConfig)
        {
            // The config is stored and PackedDir is checked before the init guard. A repeat call
            // therefore still replaces ZipMaxSize and FileMaxLength, but does not rescan or change
            // directories.
            _packConfig = packConfig;
            if (string.IsNullOrEmpty(packConfig.PackedDir))
                throw new ArgumentNullException(nameof(packConfig.PackedDir));

            if (_isInit)
                return;

            packConfig.PackedDir.MakeSureDirExist();
            _packedDir = _pathTransfer.NormalizeDir(packConfig.PackedDir);
            // Entry names inside containers are resolved against this FileDir base.
            _pathTransfer.BaseDir = _pathTransfer.NormalizeDir(packConfig.FileDir);

            // 初始化缓存
            InitXZipsCache();
            _isInit = true;
        }

        /// <summary>
        /// 创建压缩包缓存
        /// </summary>
        private void InitXZipsCache()
        {
            var folder = new DirectoryInfo(_packedDir);
            foreach (var f in folder.GetFiles())
            {
                // 压缩包将会按顺序初始化
                var zip = new XZip(f.FullName, 8192);
                // Files that fail Initialize are skipped and left on disk. AddZip files the rest
                // under their own ChunkSize.
                if (!zip.Initialize())
                {
                    continue;
                }

                AddZip(zip);
            }
        }

        public IXZip GetZip(long fileSize)
        {
            // 查找内存段为比fileSize大一级的列表
            return GetOrCreateZip(GetZipType(fileSize), fileSize);
        }

        public IXZip FindZip(string packedFilePath)
        {
            // The lookup path is made relative to BaseDir before searching. The first container
            // holding that entry wins.
            return string.IsNullOrEmpty(packedFilePath)
                ? null
                : _zipDic.Values.SelectMany(list => list)
                    .FirstOrDefault(zip => zip.FindEntry(_pathTransfer.GetRelativePath(packedFilePath)) != null);
        }

        public IEnumerable<string> GetFiles(string dirPath)
        {
            // Only directory paths get a result: "a/b/" has an empty file name and passes, while
            // "a/b" returns null.
            if (string.IsNullOrEmpty(dirPath) || !string.IsNullOrEmpty(Path.GetFileName(dirPath)))
                return null;

            dirPath = _pathTransfer.NormalizeDir(dirPath);
            var list = new List<string>();
            foreach (var zips in _zipDic.Values)
            {
                foreach (var zip in zips)
                {
                    // Entry names are turned into absolute paths and matched by prefix. An entry
                    // that appears in several containers is listed once per container.
                    list.AddRange(zip.Entries
                        .Where(entry => _pathTransfer.GetAbsolutePath(entry.Name).StartsWith(dirPath))
                        .Select(entry => _pathTransfer.GetAbsolutePath(entry.Name)));
                }
            }

            return list;
        }

        private XZip GetOrCreateZip(int key, long size)
        {
            var xZip = GetZip(key, size);
            if (xZip != null)
                return xZip;

            return CreateZip(key);
        }

        private XZip GetZip(int zipType, long freeSpace)
        {
            var xZips = GetTypedZipCollection(zipType);
            // A container fits if its remaining room covers the size. With ZipMaxSize 100 MiB,
            // Length 99 MiB and a 2 MiB file, it is passed over.
            return xZips.FirstOrDefault(zip => _packConfig.ZipMaxSize - zip.Length >= freeSpace);
        }

        private XZip CreateZip(int zipType)
        {
            var zipPath = Path.Combine(_packedDir, CreateZipName(zipType));
            // Any existing file with the new name is deleted so the container starts empty.
            zipPath.DeleteFile();
            var zip = new XZip(zipPath, zipType);
            zip.Initialize();
            AddZip(zip);
            return zip;
        }

        private void AddZip(XZip zip)
        {
            var zips = GetTypedZipCollection(zip.ChunkSize);
            zips.Add(zip);
        }

        private string CreateZipName(int zipType)
        {
            // Sizes become names such as 8192 → zip_8_0.bin. The third 65536 container is
            // zip_64_2.bin, because the sequence number is the current count in that class.
            var key = zipType / 1024;
            return $"zip_{key}_{GetTypedZipSeq(zipType)}.bin";
        }

        private int GetTypedZipSeq(int zipType)
        {
            return GetTypedZipCollection(zipType).Count;
        }

        private List<XZip> GetTypedZipCollection(int zipType)
        {
            // Missing classes get an empty list added on demand, so callers never receive null.
            if (_zipDic.ContainsKey(zipType))
                return _zipDic[zipType];

            var zips = new List<XZip>();
            _zipDic.Add(zipType, zips);
            return _zipDic[zipType];
        }

        private static int GetZipType(long fileSize)
        {
            // Sizes over 8 MiB map to 262144 and sizes under 1 MiB map to 8192. Anything from
            // exactly 1 MiB to exactly 8 MiB maps to 65536.
            switch (fileSize)
            {
                case > 8 * 1024 * 1024:
                    return 262144;
                case < 1 * 1024 * 1024:
                    return 8192;
                default:
                    return 65536;
            }
        }

        public void Close()
        {
            // Closes every container but leaves the dictionary filled.
            foreach (var zip in _zipDic.Values.SelectMany(zips => zips))
                zip.Close();
        }
    }
}
