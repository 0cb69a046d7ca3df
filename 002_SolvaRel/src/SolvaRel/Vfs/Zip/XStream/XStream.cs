using System;
using System.IO;

namespace SolvaRel.Vfs.Zip.XStream
{
    /// <summary>
    /// A stream that reads and writes through another stream, the super stream. It can read and
    /// write as the super stream can, and once disposed it can do neither, nor seek.
    /// </summary>
    internal abstract class XStream : Stream
    {
        private readonly bool _leaveOpen;
        private bool _isDisposed;

        protected XStream(Stream superStream, bool leaveOpen)
        {
            SuperStream = superStream;
            _leaveOpen = leaveOpen;
        }

        protected Stream SuperStream { get; }

        public override bool CanRead => !_isDisposed && SuperStream.CanRead;

        public override bool CanSeek => !_isDisposed && SuperStream.CanSeek;

        public override bool CanWrite => !_isDisposed && SuperStream.CanWrite;

        public override void Flush()
        {
            ThrowIfDisposed();
            SuperStream.Flush();
        }

        protected void ThrowIfDisposed()
        {
            if (_isDisposed) throw new ObjectDisposedException(GetType().Name);
        }

        protected void ThrowIfCantRead()
        {
            if (!CanRead) throw new NotSupportedException("Stream does not support reading.");
        }

        protected void ThrowIfCantWrite()
        {
            if (!CanWrite) throw new NotSupportedException("Stream does not support writing.");
        }

        /// <summary>
        /// The position that a seek by offset from origin lands on.
        /// </summary>
        protected long CalcSeekPosition(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    return offset;
                case SeekOrigin.Current:
                    return Position + offset;
                case SeekOrigin.End:
                    return Length + offset;
                default:
                    throw new ArgumentOutOfRangeException(nameof(origin), origin, null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed && disposing && !_leaveOpen)
                SuperStream.Dispose();
            _isDisposed = true;
            base.Dispose(disposing);
        }
    }
}
