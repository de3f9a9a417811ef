using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Compression.Zlib
{
    /// <summary>
    /// A channel stream that compresses what is written to the inner stream and decompresses what
    /// is read from it. Bytes already taken from the inner stream before compression started are
    /// given to the constructor and are decompressed first.
    /// </summary>
    internal sealed class ZlibStream : Stream
    {
        private readonly Stream d_inner;
        private readonly Stream d_deflater;
        private readonly Stream d_inflater;

        public ZlibStream(Stream stream,
                          int level,
                          bool deflaterNoHeader,
                          bool inflaterNoHeader,
                          byte[] buffer,
                          int offset,
                          int count)
        {
            d_inner = stream;
            CompressionLevel compressionLevel = level == 0 ? CompressionLevel.NoCompression
                : level < 6 ? CompressionLevel.Fastest
                : level < 9 ? CompressionLevel.Optimal
                : CompressionLevel.SmallestSize;
            d_deflater = deflaterNoHeader
                ? (Stream) new DeflateStream(stream, compressionLevel, true)
                : new ZLibStream(stream, compressionLevel, true);
            Stream source = new PrefixedStream(buffer, offset, count, stream);
            d_inflater = inflaterNoHeader
                ? (Stream) new DeflateStream(source, CompressionMode.Decompress, true)
                : new ZLibStream(source, CompressionMode.Decompress, true);
        }

        /// <summary>
        /// Sends everything written so far to the inner stream, so the peer can decompress a whole
        /// message.
        /// </summary>
        public void FlushDeflater()
        {
            d_deflater.Flush();
            d_inner.Flush();
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
            FlushDeflater();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return d_inflater.Read(buffer, offset, count);
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return d_inflater.ReadAsync(buffer, offset, count, cancellationToken);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            d_deflater.Write(buffer, offset, count);
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return d_deflater.WriteAsync(buffer, offset, count, cancellationToken);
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
            if (disposing)
            {
                d_deflater.Dispose();
                d_inflater.Dispose();
                d_inner.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads the given bytes first, then the inner stream.
        /// </summary>
        private sealed class PrefixedStream : Stream
        {
            private readonly byte[] d_prefix;
            private int d_prefixPosition;
            private readonly int d_prefixEnd;
            private readonly Stream d_inner;

            public PrefixedStream(byte[] prefix, int offset, int count, Stream inner)
            {
                d_prefix = prefix;
                d_prefixPosition = offset;
                d_prefixEnd = prefix == null ? offset : offset + count;
                d_inner = inner;
            }

            public override bool CanRead
            {
                get { return true; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override long Length
            {
                get { throw new NotSupportedException(); }
            }

            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public override void Flush()
            {
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (d_prefixPosition < d_prefixEnd)
                {
                    return ReadPrefix(buffer, offset, count);
                }
                return d_inner.Read(buffer, offset, count);
            }

            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                if (d_prefixPosition < d_prefixEnd)
                {
                    return Task.FromResult(ReadPrefix(buffer, offset, count));
                }
                return d_inner.ReadAsync(buffer, offset, count, cancellationToken);
            }

            private int ReadPrefix(byte[] buffer, int offset, int count)
            {
                int n = Math.Min(count, d_prefixEnd - d_prefixPosition);
                System.Buffer.BlockCopy(d_prefix, d_prefixPosition, buffer, offset, n);
                d_prefixPosition += n;
                return n;
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }
        }
    }
}
