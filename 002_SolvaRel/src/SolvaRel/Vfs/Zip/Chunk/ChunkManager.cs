/*
 * Tracks which fixed-size chunks of a backing stream are in use with an in-memory bitmap, where
 * chunk n starts at byte n times ChunkSize. Allocation marks the lowest clear bits, doubling the
 * bitmap when none are left, and then lengthens the stream so the highest allocated chunk fits.
 * Freeing only clears bits, and the stream is never shortened here. Disposing closes the stream
 * unless leaveOpen was passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SolvaRel.Vfs.Zip.Common;

namespace SolvaRel.Vfs.Zip.Chunk
{
    internal class ChunkManager : IChunkManager
    {
        private bool _disposed;
        private readonly Stream _stream;
        private readonly bool _leaveOpen;
        private readonly BitArray _bitArray;
        /// <summary>
        /// Reused buffer that AllocChunksForSpace clears and refills on every call.
        /// </summary>
        private readonly List<int> _allocChunksTemp = new List<int>();

        public ChunkManager(Stream stream, int initChunkCount, int chunkSize, bool leaveOpen = false)
        {
            if (chunkSize <= 0)
                throw new ArgumentOutOfRangeException($"{nameof(chunkSize)} {chunkSize} must greater than 0.");
            if (!ZipUtils.IsPowerOfTwo(chunkSize))
                throw new ArgumentException($"{nameof(chunkSize)} {chunkSize} must power of two.");

            ChunkSize = chunkSize;
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _leaveOpen = leaveOpen;
            // The bitmap starts with initChunkCount clear bits, whatever the stream's current
            // length.
            _bitArray = new BitArray(initChunkCount);
        }

        ~ChunkManager()
        {
            Dispose(false);
        }

        public long Size
        {
            get => _stream.Length;
            private set => _stream.SetLength(value);
        }

        /// <summary>
        /// Counts set bits rather than stream length; for example, 3 used chunks of 4096 bytes give
        /// 12288.
        /// </summary>
        public long UsedSize => (long)GetUsedChunkCount() * ChunkSize;
        /// <summary>
        /// Integer division drops a partial trailing chunk, so a length of 10000 with 4096-byte
        /// chunks gives 2.
        /// </summary>
        public int ChunkCount => (int) (Size / ChunkSize);
        public int ChunkSize { get; set; }

        public bool IsChunkInUse(int chunk)
        {
            if (chunk < 0)
                throw new ArgumentOutOfRangeException($"{nameof(chunk)} {chunk} Non-negative number required.");

            // Indices past the bitmap count as free rather than throwing.
            return chunk < _bitArray.Length && _bitArray.Get(chunk);
        }

        public long GetChunkAddress(int chunk)
        {
            if (chunk < 0)
                throw new ArgumentOutOfRangeException($"{nameof(chunk)} {chunk} Non-negative number required.");

            return (long)chunk * ChunkSize;
        }

        /// <summary>
        /// As an iterator, nothing runs, not even the size check, until the caller starts
        /// enumerating.
        /// </summary>
        public IEnumerable<int> AllocSpace(long size)
        {
            if (size < 0)
                throw new ArgumentOutOfRangeException($"{nameof(size)} {size} Non-negative number required");
            if (size == 0)
                yield break;

            List<int> result = AllocChunksForSpace(size);
            // Bits are set first, then the stream is lengthened to cover the highest chunk handed
            // out.
            AutoExpandFileSpace(result);

            foreach (int chunk in result)
                yield return chunk;
        }

        public IEnumerable<int> AllocChunks(int count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException($"{nameof(count)} {count} Non-negative number required.");

            // The count becomes a byte size and back again; for example, 3 chunks of 4096 bytes
            // give 12288 bytes, which give 3 chunks.
            return AllocSpace((long)count * ChunkSize);
        }

        public void AllocChunks(IEnumerable<int> chunks)
        {
            // The empty-sequence return is needed because AutoExpandFileSpace calls Max, which
            // throws on an empty sequence.
            if (!chunks.Any())
                return;

            foreach (int chunk in chunks)
                Alloc(chunk);
            AutoExpandFileSpace(chunks);
        }

        public void Free(IEnumerable<int> chunks)
        {
            foreach (int chunk in chunks)
                Free(chunk);
        }

        public void Free(int chunk)
        {
            if (chunk < 0)
                throw new ArgumentOutOfRangeException($"{nameof(chunk)} {chunk} Non-negative number required.");

            // Freeing an index beyond the bitmap does nothing.
            if (chunk < _bitArray.Length)
                _bitArray.Set(chunk, false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls, or Dispose followed by the finalizer, a no-op.
            if (_disposed)
                return;

            if (!_leaveOpen)
                _stream.Dispose();
            _disposed = true;
        }

        private int GetUsedChunkCount()
        {
            int count =0;
            for (int i = 0, len = _bitArray.Length; i < len; i++)
            {
                if (_bitArray.Get(i))
                    count++;
            }

            return count;
        }

        private List<int> AllocChunksForSpace(long size)
        {
            long chunkCount = CalcChunkCount(size);
            _allocChunksTemp.Clear();
            for (int i = 0; i < chunkCount; i++)
                _allocChunksTemp.Add(Alloc());
            return _allocChunksTemp;
        }

        private void AutoExpandFileSpace(IEnumerable<int> allocChunks)
        {
            int maxChunkId = allocChunks.Max();
            // The 1L keeps the product in long arithmetic; for example, a maximum chunk of 5 with
            // 4096-byte chunks needs 24576 bytes.
            long neededSize = (maxChunkId + 1L) * ChunkSize;
            if (neededSize > Size)
                Size = neededSize;
        }

        private int Alloc()
        {
            int len = _bitArray.Length;
            for (int i = 0; i < len; i++)
            {
                if (_bitArray.Get(i))
                    continue;
                _bitArray.Set(i, true);
                return i;
            }

            // No clear bit was found, so the bitmap grows and the first new bit, at the old
            // length, is taken.
            AutoExpandBitmap();
            _bitArray.Set(len, true);
            return len;
        }

        private void Alloc(int chunkId)
        {
            if (chunkId <= -1)
                return;

            // Doubling repeats until the index fits; for example, a length of 32 and id 100 go to
            // 64 and then 128.
            while (chunkId >= _bitArray.Length)
                AutoExpandBitmap();
            _bitArray.Set(chunkId, true);
        }

        private void AutoExpandBitmap()
        {
            if (_bitArray.Length == 0)
                _bitArray.Length = 32;
            else
                _bitArray.Length *= 2;
        }
        
        private long CalcChunkCount(long size)
        {
            return ZipUtils.CalcChunkCount(size,ChunkSize);
        }
    }
}
