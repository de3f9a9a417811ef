/*
 * Gives a channel one stream that compresses in both directions, over the standard library's
 * DeflateStream and ZLibStream. The constructor builds two independent codecs: the inflater reads
 * from the transport, behind a PrefixedStream when bytes were already taken from it, and the
 * deflater writes straight to the transport. Reads and writes on this class only forward to one
 * codec or the other, so the two directions share nothing but the transport. Neither codec owns
 * the transport; Dispose closes both codecs and then the transport, unless leaveOpen was given.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Compression.Zlib
{
    /// <summary>
    /// A two-way compressed channel stream: writes are deflated onto the transport stream and
    /// reads inflate what the peer sent. The bytes already read from the transport when the
    /// compression starts are given to the constructor and inflated first. Data written stays in
    /// the deflater until FlushDeflater, which the channel calls after each whole message.
    /// </summary>
    internal class ZlibStream : Stream
    {
        private readonly Stream transport;
        private readonly bool leaveOpen;
        private readonly Stream inflater;
        private readonly Stream deflater;

        /// <summary>
        /// level is the zlib level, 0 to 9; noHeader selects raw deflate instead of the zlib
        /// format; leaveOpen keeps the transport open when this stream is disposed.
        /// </summary>
        public ZlibStream(Stream transport, int level, bool noHeader, bool leaveOpen,
                          byte[] initialData, int offset, int count)
        {
            this.transport = transport;
            this.leaveOpen = leaveOpen;
            // The prefix wrapper is made only when there are bytes to replay; with count 0 the
            // inflater reads the transport directly and initialData is not touched.
            var source = count > 0 ? new PrefixedStream(initialData, offset, count, transport) : transport;
            // The int level is mapped once to the framework's coarser CompressionLevel; see
            // ToCompressionLevel.
            var compressionLevel = ToCompressionLevel(level);
            if (noHeader)
            {
                // The final true makes each codec leave the transport open, so only leaveOpen in
                // Dispose decides whether it is closed.
                inflater = new DeflateStream(source, CompressionMode.Decompress, true);
                deflater = new DeflateStream(transport, compressionLevel, true);
            }
            else
            {
                inflater = new System.IO.Compression.ZLibStream(source, CompressionMode.Decompress, true);
                deflater = new System.IO.Compression.ZLibStream(transport, compressionLevel, true);
            }
        }

        /// <summary>
        /// The stream is a channel, not a file: length, position and seeking throw
        /// NotSupportedException.
        /// </summary>
        public override bool CanRead => true;
        public override bool CanWrite => true;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Pushes everything written so far to the transport as complete deflate blocks.
        /// </summary>
        public void FlushDeflater()
        {
            deflater.Flush();
        }

        public override void Flush()
        {
            // Only the deflater is flushed; the inflater is left as it is.
            FlushDeflater();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return inflater.Read(buffer, offset, count);
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return inflater.ReadAsync(buffer, offset, count, cancellationToken);
        }

        /// <summary>
        /// Writes only feed the deflater; bytes reach the transport as the deflater fills or on
        /// FlushDeflater.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            deflater.Write(buffer, offset, count);
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return deflater.WriteAsync(buffer, offset, count, cancellationToken);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the deflater writes its final block to the transport, so the codecs are
            // disposed before the transport may be closed.
            if (disposing)
            {
                inflater.Dispose();
                deflater.Dispose();
                if (!leaveOpen)
                {
                    transport.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private static CompressionLevel ToCompressionLevel(int level)
        {
            // Examples: 0 or below gives NoCompression, 1 to 5 Fastest, 6 to 8 Optimal, and 9 or
            // above SmallestSize.
            if (level <= 0)
            {
                return CompressionLevel.NoCompression;
            }
            if (level <= 5)
            {
                return CompressionLevel.Fastest;
            }
            return level >= 9 ? CompressionLevel.SmallestSize : CompressionLevel.Optimal;
        }

        /// <summary>
        /// Reads the given bytes first, then the transport.
        /// </summary>
        private sealed class PrefixedStream : Stream
        {
            private readonly byte[] prefix;
            private readonly Stream rest;
            /// <summary>
            /// Index of the next prefix byte to hand out; once it reaches prefix.Length every read
            /// goes to the transport.
            /// </summary>
            private int prefixPosition;

            public PrefixedStream(byte[] data, int offset, int count, Stream rest)
            {
                // A private copy of the initial bytes, so the caller may reuse its buffer once the
                // constructor returns.
                prefix = new byte[count];
                Array.Copy(data, offset, prefix, 0, count);
                this.rest = rest;
            }

            public override bool CanRead => true;
            public override bool CanWrite => false;
            public override bool CanSeek => false;
            public override long Length => throw new NotSupportedException();

            public override long Position
            {
                get => throw new NotSupportedException();
                set => throw new NotSupportedException();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // A read is served from the prefix or from the transport, never both: with 10
                // prefix bytes, reads of 4 return 4, 4 and 2, and only the fourth read reaches the
                // transport.
                return TakePrefix(buffer, offset, count) ?? rest.Read(buffer, offset, count);
            }

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                return TakePrefix(buffer, offset, count) ?? await rest.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
            }

            public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
            {
                // Same as TakePrefix for Memory buffers, so a reader using either overload sees
                // the prefix before the transport.
                if (prefixPosition < prefix.Length)
                {
                    var n = Math.Min(buffer.Length, prefix.Length - prefixPosition);
                    prefix.AsMemory(prefixPosition, n).CopyTo(buffer);
                    prefixPosition += n;
                    return n;
                }
                return await rest.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
            }

            private int? TakePrefix(byte[] buffer, int offset, int count)
            {
                // null, not 0, tells the caller the prefix is used up, since 0 would read as end
                // of stream.
                if (prefixPosition >= prefix.Length)
                {
                    return null;
                }
                var n = Math.Min(count, prefix.Length - prefixPosition);
                Array.Copy(prefix, prefixPosition, buffer, offset, n);
                prefixPosition += n;
                return n;
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Writing throws because the deflater writes to the transport itself, never through
            /// this wrapper.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }
        }
    }
}
