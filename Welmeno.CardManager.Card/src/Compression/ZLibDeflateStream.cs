/*
 * Reads or writes zlib-format data by holding one ZLibStream, built in the constructor from the
 * given stream and either a CompressionMode or a CompressionLevel, and passing each Stream member
 * straight to it.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Welmeno.CardManager.Card.Compression
{
    /// <summary>
    /// Deflate stream in the zlib format (RFC 1950: two-byte header, deflate data, Adler-32), the
    /// form minidrivers store compressed certificates in. Hands every call on to
    /// <see cref="ZLibStream"/>.
    /// </summary>
    public class ZLibDeflateStream : Stream
    {
        /// <summary>
        /// Set once in a constructor and never replaced, so all members act on this same inner
        /// stream.
        /// </summary>
        private readonly ZLibStream _stream;

        /// <summary>
        /// Overloads without leaveOpen pass false, so disposing this stream also disposes the
        /// stream passed in.
        /// </summary>
        public ZLibDeflateStream(Stream stream, CompressionMode mode)
            : this(stream, mode, false)
        {
        }

        public ZLibDeflateStream(Stream stream, CompressionMode mode, bool leaveOpen)
        {
            _stream = new ZLibStream(stream, mode, leaveOpen);
        }

        /// <summary>
        /// A CompressionLevel always means compressing, so a stream built this way is for writing.
        /// </summary>
        public ZLibDeflateStream(Stream stream, CompressionLevel compressionLevel)
            : this(stream, compressionLevel, false)
        {
        }

        public ZLibDeflateStream(Stream stream, CompressionLevel compressionLevel, bool leaveOpen)
        {
            _stream = new ZLibStream(stream, compressionLevel, leaveOpen);
        }

        public override bool CanRead => _stream.CanRead;

        public override bool CanSeek => _stream.CanSeek;

        public override bool CanWrite => _stream.CanWrite;

        /// <summary>
        /// ZLibStream cannot seek, so Length, Position, Seek and SetLength throw
        /// NotSupportedException when passed on to it.
        /// </summary>
        public override long Length => _stream.Length;

        public override long Position
        {
            get => _stream.Position;
            set => _stream.Position = value;
        }

        public override void Flush() => _stream.Flush();

        public override int Read(byte[] buffer, int offset, int count) => _stream.Read(buffer, offset, count);

        public override long Seek(long offset, SeekOrigin origin) => _stream.Seek(offset, origin);

        public override void SetLength(long value) => _stream.SetLength(value);

        public override void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);

        /// <summary>
        /// The finally makes base.Dispose run even if disposing the inner stream throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    _stream.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
