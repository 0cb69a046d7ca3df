/*
 * Presents a list of fixed-size chunks, scattered through a shared super stream, as one seekable,
 * contiguous stream. The chunk manager supplies the chunk size, allocates and frees chunk ids and
 * maps an id to its file address, while _chunks holds this stream's ids in logical order. Read and
 * Write split each request at chunk boundaries, and before every piece SeekSuperStream moves the
 * super stream to the chunk's address plus the offset inside it. Resizing goes through
 * SetStreamLength, which allocates or frees chunks under a lock on the chunk manager, the same
 * object XZip locks when it frees an entry's chunks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolvaRel.Vfs.Zip.Chunk;
using SolvaRel.Vfs.Zip.Common;
using SolvaRel.Vfs.Zip.XStream;
using UnityEngine;

namespace SolvaRel.Vfs.Zip.XStream
{
    internal class ChunkStream : XStream
    {
        private readonly IChunkManager _chunkManager;
        /// <summary>
        /// Logical length in bytes; it may end partway into the last chunk, so it is kept apart
        /// from the chunk count.
        /// </summary>
        private long _length;
        /// <summary>
        /// Logical position; Seek lets it pass _length, and Read then returns 0.
        /// </summary>
        private long _position;
        /// <summary>
        /// Chunk ids in stream order: entry i holds stream bytes from i*ChunkSize up to
        /// (i+1)*ChunkSize.
        /// </summary>
        private readonly List<int> _chunks = new();

        /// <summary>
        /// Starts with no chunks and allocates from the chunk manager as many as the given length
        /// needs.
        /// </summary>
        public ChunkStream(IChunkManager chunkManager, Stream superStream, long length, bool leaveOpen = false) : base(superStream, leaveOpen)
        {
            _chunkManager = chunkManager ?? throw new ArgumentNullException(nameof(chunkManager));
            SetStreamLength(length);
        }

        /// <summary>
        /// Takes the given chunk list and length as they are, without allocating anything.
        /// </summary>
        public ChunkStream(IChunkManager chunkManager, Stream superStream, IEnumerable<int> chunks, long length, bool leaveOpen = false) : base(superStream, leaveOpen)
        {
            _chunkManager = chunkManager ?? throw new ArgumentNullException(nameof(chunkManager));
            _chunks.AddRange(chunks);
            _length = length;
        }
        
        public override long Length
        {
            get
            {    
                return _length;
            }
        }

        public override long Position
        {
            get
            {
                ThrowIfDisposed();
                return _position;
            }
            set
            {
                ThrowIfDisposed();
                if (value < 0L)
                    throw new ArgumentOutOfRangeException($"{nameof(Position)} {value} Non-negative number required.");
                // Routed through Seek so both share one range check; Read and Write advance with
                // Position += and so pass through here too.
                Seek(value, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Returns the list itself through a read-only interface, so callers see later resizes.
        /// </summary>
        public IReadOnlyCollection<int> Chunks => _chunks;

        public override int Read(byte[] buffer, int offset, int count)
        {
            ThrowIfDisposed();
            ThrowIfCantRead();
            VerifyBuffer(buffer, offset, count);
            // A position at or past the end yields 0 bytes rather than an error.
            var remainLength = (int)(Length - Position);
            if (remainLength <= 0) return 0;

            var result = Mathf.Min(remainLength, count);
            var totalCount = result;
            while (totalCount > 0)
            {
                // Bytes left in the current chunk: with ChunkSize 8192, Position 8000 and count
                // 500, the first pass reads 192 bytes from chunk 0 and the second 308 from chunk
                // 1, each after its own super-stream seek.
                var freeSize = (int)(_chunkManager.ChunkSize - Position % _chunkManager.ChunkSize);
                var readLength = totalCount;
                if (totalCount > freeSize) readLength = freeSize;
                ReadInternal(buffer, offset, readLength);
                Position += readLength;

                offset += readLength;
                totalCount -= readLength;
            }
            return result;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            ThrowIfDisposed();
            
            var pos = CalcSeekPosition(offset, origin);
            if (pos < 0L)
                throw new IOException("Attempted to Seek before the beginning of the stream");
            _position = pos;
            return _position;
        }

        public override void SetLength(long value)
        {
            SetStreamLength(value);
        }
        
        private void SetStreamLength(long value)
        {
            if (value < 0L) throw new ArgumentOutOfRangeException($"{nameof(value)} {value} Non-negative number required.");
            ThrowIfDisposed();
            // Locks the shared chunk manager so streams resizing at the same time do not
            // interleave allocation and freeing.
            lock (_chunkManager)
            {
                var fromChunks = _chunks.Count;
                var toChunks = CalcChunkCount(value);
                if (fromChunks < toChunks)
                {
                    var countChunks = toChunks - fromChunks;
                    var newChunks = _chunkManager.AllocChunks(countChunks);
                    _chunks.AddRange(newChunks);
                }
                else if (fromChunks > toChunks)
                {
                    // Shrinking frees from the tail, so the remaining chunks keep their stream
                    // order.
                    var delChunks = fromChunks - toChunks;
                    for (var i = 0; i < delChunks; ++i)
                    {
                        _chunkManager.Free(_chunks[_chunks.Count - 1]);
                        _chunks.RemoveAt(_chunks.Count - 1);
                    }
                }
                _length = value;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            ThrowIfDisposed();
            ThrowIfCantWrite();
            VerifyBuffer(buffer, offset, count);
            //Spec: If new end > _length, System.IO.Stream extends the stream.
            var endPostion = Position + count;
            if (endPostion > Length)
                SetLength(endPostion);
            var totalCount = count;
            while (totalCount > 0)
            {
                // Same boundary split as Read, so no single super-stream write runs into a chunk
                // that may lie elsewhere in the file.
                var freeSize = (int)(_chunkManager.ChunkSize - Position % _chunkManager.ChunkSize);
                var writeSize = totalCount;
                if (totalCount > freeSize) writeSize = freeSize;
                WriteInternal(buffer, offset, writeSize);
                Position += writeSize;

                offset += writeSize;
                totalCount -= writeSize;
            }
        }

        private static void VerifyBuffer(byte[] buffer, int offset, int count)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            if (offset < 0) throw new ArgumentOutOfRangeException($"{nameof(offset)} {offset} Non-negative number required.");
            if (count < 0) throw new ArgumentOutOfRangeException($"{nameof(count)} {count} Non-negative number required.");
            if (buffer.Length - offset < count) throw new ArgumentException("Reading would overrun buffer");
        }

        private void WriteInternal(byte[] buffer, int offset, int count)
        {
            SeekSuperStream();
            SuperStream.Write(buffer, offset, count);
        }
        
        private void ReadInternal(byte[] buffer, int offset, int count)
        {
            SeekSuperStream();
            // A read may return fewer bytes than asked; the end of the file before the chunk's
            // data ends is an error rather than blank data.
            while (count > 0)
            {
                var read = SuperStream.Read(buffer, offset, count);
                if (read <= 0) throw new EndOfStreamException();
                offset += read;
                count -= read;
            }
        }

        private void SeekSuperStream()
        {
            // Slot is Position / ChunkSize and the offset is Position % ChunkSize; e.g. Position
            // 8200 with ChunkSize 8192 is slot 1, offset 8 from that chunk's address.
            var chunkIndex = _chunks[CalcChunkIndex(Position, _chunkManager.ChunkSize)];
            var fileAddress = _chunkManager.GetChunkAddress(chunkIndex);
            fileAddress += Position % _chunkManager.ChunkSize;
            // Skips the seek when consecutive pieces already land where the super stream stands.
            if (SuperStream.Position != fileAddress)
                SuperStream.Seek(fileAddress, SeekOrigin.Begin);
        }

        private int CalcChunkCount(long value)
        {
            return ZipUtils.CalcChunkCount(value, _chunkManager.ChunkSize);
        }

        private static int CalcChunkIndex(long position, int chunkSize)
        {
            return (int)(position / chunkSize);
        }
    }
}
