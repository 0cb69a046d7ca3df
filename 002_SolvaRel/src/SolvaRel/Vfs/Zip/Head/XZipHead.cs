/*
 * Loads and saves the head of an XZip container file; the head is itself stored as an entry over
 * chunks of that file. For a new or empty file, Load starts a head at chunk 0. Otherwise it reads
 * the fixed fields from the file start to learn the chunk size and head chunks, then reopens those
 * chunks as an entry to read the full head and entry table. Save must follow Load, since it writes
 * through the head entry that Load created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SolvaRel.Common;
using SolvaRel.Vfs.Zip.Chunk;
using SolvaRel.Vfs.Zip.Common;
using SolvaRel.Vfs.Zip.Entry;

namespace SolvaRel.Vfs.Zip.Head
{
    internal class XZipHead
    {
        private readonly string _zipPath;
        private readonly IChunkManager _chunkManager;
        private XZipEntry _headEntry = null!;

        /// <summary>
        /// A new container's head begins in chunk 0.
        /// </summary>
        private const int DefaultHeadChunk = 0;

        public XZipHead(string zipPath, IChunkManager chunkManager)
        {
            if (string.IsNullOrEmpty(zipPath)) throw new ArgumentNullException(nameof(zipPath));
            _zipPath = zipPath;
            _chunkManager = chunkManager ?? throw new ArgumentNullException(nameof(chunkManager));
        }

        public XZipHeadSpec? Load()
        {
            // The chunk manager's size is kept only for a new file; an existing file overwrites it
            // with the stored value.
            var result = new XZipHeadSpec
            {
                ChunkSize = _chunkManager.ChunkSize
            };
            //如果是新文件，创建一个默认的头部
            if (IsNewFile())
            {
                _headEntry = CreateHeadEntry(new []{DefaultHeadChunk}, 0);
                return result;
            }
            //如果头部读取不出来表示出问题，返回null
            if (LoadHeadChunk(result)) return null;

            //创建一个头部块
            var chunkManager = (ChunkManager)_chunkManager;
            // The stored chunk size is pushed into the chunk manager before the head entry is
            // built, so the entry is read with the size the file was written with. The cast
            // requires the concrete ChunkManager.
            chunkManager.ChunkSize = result.ChunkSize;
            _headEntry = CreateHeadEntry(result.HeadChunks, result.HeadLength);
            using var reader = new BinaryReader(_headEntry.Open(), Encoding.Default);
            // The head entry's data begins with the same fixed fields, so they are read again here
            // before the entry table.
            result.TryReadHead(reader);
            result.ReadCentral(reader);
            return result;
        }

        private bool LoadHeadChunk(XZipHeadSpec result)
        {
            // Reads straight from the file start, because the head chunk list needed to open the
            // head entry is itself among these fields. Returns true when they cannot be read,
            // which makes Load return null.
            using var reader = new BinaryReader(_zipPath.OpenSharedStream(), Encoding.Default);
            if (!result.TryReadHead(reader))
                return true;
            return false;
        }

        private bool IsNewFile()
        {
            return !File.Exists(_zipPath) || _zipPath.GetFileLength() == 0;
        }

        public void Save(IEnumerable<XZipEntry> entries)
        {
            var head = CreateHead(entries);
            // WarmUpChunks, called inside CreateHead, has already disposed its writer and so
            // closed the head stream; Open would throw otherwise.
            using var writer = new BinaryWriter(_headEntry.Open(), Encoding.Default);
            head.Serialize(writer);
        }

        private XZipHeadSpec CreateHead(IEnumerable<XZipEntry> entries)
        {
            var headSpec = new XZipHeadSpec();
            headSpec.ChunkSize = _chunkManager.ChunkSize;
            foreach (var entry in entries)
            {
                headSpec.Entries.Add(new XZipEntryHeadSpec
                {
                    Name = entry.Name,
                    Length = entry.Length,
                    //chunks可能会出现在访问过程中被释放，所以需要拷贝
                    Chunks = entry.Chunks.ToList(),
                });
            }

            // Warming up first grows the head entry to the chunks the final head needs, so the
            // chunk list copied next is complete before it is serialized.
            WarmUpChunks(headSpec);
            headSpec.HeadLength = _headEntry.Length;
            headSpec.HeadChunks.Clear();
            headSpec.HeadChunks.AddRange(_headEntry.Chunks);
            return headSpec;
        }

        /// <summary>
        /// 预热一个头部的块
        /// </summary>
        /// <param name="head"></param>
        private void WarmUpChunks(XZipHeadSpec head)
        {
            head.HeadChunks.Clear();
            using var writer = new BinaryWriter(_headEntry.Open(), Encoding.Default);
            head.Serialize(writer);
            // Each placeholder int stands in for one chunk index. This first write is therefore as
            // long as the final one, where the empty HeadChunks is replaced by count real indices.
            // With a 32768-byte chunk size and a 70000-byte head, count is 3 and 12 bytes are
            // reserved.
            var count = ZipUtils.CalcChunkCount(_headEntry.Length, _chunkManager.ChunkSize);
            //占位符
            for (var i = 0; i < count; i++) 
                writer.Write(i);
        }

        private XZipEntry CreateHeadEntry(IEnumerable<int> headContentChunks,long headContentLength)
        {
            return new XZipEntry(_zipPath, _chunkManager, headContentChunks, headContentLength);
        }
    }
}
