/*
 * Reads typed values from a ByteBuffer like a stream: each read delegates to the buffer and
 * advances its position. The buffer can be swapped through the property or setByteBuffer, so one
 * reader can be reused over several buffers.
 */
using System.IO;

namespace Talrotrolp.Bravelor.impl.infr.io
{
    internal class ByteBufferInputStream
    {
        ByteBuffer d_byteBuffer;

        public ByteBuffer ByteBuffer
        {
            set
            {
                d_byteBuffer = value;
            }
        }

        public ByteBufferInputStream(ByteBuffer bb)
        {
            d_byteBuffer = bb;
        }

        public byte readByte()
        {
            return d_byteBuffer.get();
        }

        public short readShort()
        {
            return d_byteBuffer.getShort();
        }

        public ushort readUshort()
        {
            return d_byteBuffer.getUshort();
        }

        public int readInt()
        {
            return d_byteBuffer.getInt();
        }

        public long readLong()
        {
            return d_byteBuffer.getLong();
        }

        public float readFloat()
        {
            return d_byteBuffer.getFloat();
        }

        public double readDouble()
        {
            return d_byteBuffer.getDouble();
        }

        /// <summary>
        /// The position is saved and restored, so the next read returns the same byte again.
        /// </summary>
        public byte peekByte()
        {
            int currentPosition = d_byteBuffer.Position;
            byte ret = 0;
            ret = d_byteBuffer.get();
            d_byteBuffer.SetPosition(currentPosition);
            return ret;
        }

        public int ReadByte()
        {
            return d_byteBuffer.get();
        }

        public int read(byte[] bytes)
        {
            return read(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// A BufferUnderflowException from the buffer is turned into an IOException. On success the
        /// full len is returned, since the buffer read either fills all len bytes or throws.
        /// </summary>
        public int read(byte[] bytes, int off, int len)
        {
            lock (this)
            {
                try
                {
                    d_byteBuffer.get(bytes, off, len);
                }
                catch (BufferUnderflowException e)
                {
                    throw new IOException(e.Message);
                }

                return len;
            }
        }

        public int available()
        {
            return d_byteBuffer.remaining();
        }

        public bool markSupported()
        {
            return true;
        }

        /// <summary>
        /// The readlimit argument is ignored; the buffer's own mark is set, and reset goes back to
        /// it.
        /// </summary>
        public void mark(int readlimit)
        {
            d_byteBuffer.Mark();
        }

        public void reset()
        {
            d_byteBuffer.reset();
        }

        public int position()
        {
            return d_byteBuffer.Position;
        }

        public long skip(long n)
        {
            return skip(d_byteBuffer.Position, n);
        }

        /// <summary>
        /// Moves to startPosition + n, counted from startPosition and not from the current
        /// position. Example: start 10, n 5, limit 20 sets the position to 15 and returns 5; with
        /// limit 12 it throws, because 15 &gt; 12. An n of zero or less returns 0 without moving.
        /// </summary>
        public long skip(long startPosition, long n)
        {
            int isize = (int)n;
            if (isize <= 0)
            {
                return 0;
            }

            int finalPosition = (int)startPosition + isize;
            if (finalPosition > d_byteBuffer.Limit)
            {
                throw new IOException("Not enough bytes");
            }
            d_byteBuffer.SetPosition(finalPosition);
            return isize;
        }

        public ByteBuffer byteBuffer()
        {
            return d_byteBuffer;
        }

        public void setByteBuffer(ByteBuffer bb)
        {
            d_byteBuffer = bb;
        }
    }
}
