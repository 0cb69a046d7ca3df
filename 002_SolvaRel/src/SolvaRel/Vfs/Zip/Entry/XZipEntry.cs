/*
 * One named entry in an XZip container, backed by a list of chunk indices in the container file
 * and a byte length. Open wraps those chunks in a ChunkStream over a shared stream of the file.
 * Once a stream has been opened, Length and Chunks report the stream's values instead of the
 * constructor's. Only one stream may be open at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolvaRel.Common;
using SolvaRel.Vfs.Zip.Chunk;
using SolvaRel.Vfs.Zip.XStream;

namespace SolvaRel.Vfs.Zip.Entry;

internal class XZipEntry : IXZipEntry, IDisposable
{
    private readonly string _zipPath;
    private readonly IChunkManager _chunkManager;
    private readonly List<int> _chunks = new();
    private readonly long _length;
    private ChunkStream? _stream;

    public XZipEntry(string zipPath, IChunkManager chunkManager, long length = 0)
    {
        if (string.IsNullOrEmpty(zipPath)) throw new ArgumentNullException(nameof(zipPath));
        // A zero length is allowed for a new entry; negative lengths throw.
        if (length < 0) throw new ArgumentOutOfRangeException($"{nameof(length)} {length} >= 0");
        _chunkManager = chunkManager ?? throw new ArgumentNullException(nameof(chunkManager));
        _zipPath = zipPath;
        _length = length;
    }

    public XZipEntry(string zipPath, IChunkManager chunkManager, IEnumerable<int> chunks, long length)
        : this(zipPath, chunkManager, length)
    {
        // 这些chunks 可能已经开始被使用，可能使用者的chunks 的释放导致这歌chunks被释放掉
        _chunkManager.AllocChunks(chunks);
        _chunks.AddRange(chunks);
    }

    public string Name { get; set; }=  string.Empty;

    public long Length => _stream?.Length ?? _length;

    public IReadOnlyCollection<int> Chunks => _stream?.Chunks ?? _chunks;

    public Stream Open()
    {
        // Throws while an earlier stream is still open. A stream that no longer reports CanSeek
        // counts as closed, which allows reopening after it is disposed.
        if (!IsStreamDisposed()) throw new NotSupportedException("Stream has been opened.");
        // Each new stream starts from the current Chunks and Length, which come from the previous
        // stream when there was one.
        _stream = new ChunkStream(_chunkManager, OpenZip(), Chunks, Length, false);
        return _stream;
    }

    public void Dispose()
    {
        _stream?.Dispose();
    }

    private Stream OpenZip()
    {
        return _zipPath.OpenSharedStream();
    }

    private bool IsStreamDisposed()
    {
        return _stream == null || !_stream.CanSeek;
    }
}
