namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io
{
    using System;
    /// <summary>
    /// Implements an input stream of byte on top of a ByteBuffer.
    /// </summary>
    internal class ByteBufferInputStream
    {
        /// <summary>
        /// Object to be held down in the read\mark\reset methods.
        /// </summary>
        private readonly object mutex = new object();

        /// <summary>
        /// Ctor ByteBufferInputStream
        /// </summary>
        /// <param name="bb">ByteBuffer</param>
        public ByteBufferInputStream(ByteBuffer bb)
        {
            // The stream keeps no state of its own. Position and mark live in the ByteBuffer, so
            // replacing the buffer through the setter switches all of that state.
            ByteBuffer = bb;
        }

        /// <summary> 
        /// ByteBuffer backing this input stream
        /// </summary>
        public ByteBuffer ByteBuffer { get; set; }

        /// <summary>
        /// Retrieve the position of the input stream the next byte will be read from
        /// </summary>
        public int Position
        {
            get { return ByteBuffer.Position; }
        }

        /// <summary>
        /// Read a byte from this buffer
        /// </summary>
        public byte ReadByte()
        {
            // Each typed read advances by the size of its type. It throws BufferUnderflowException
            // directly: it is not converted to IOException and not locked.
            return ByteBuffer.Get();
        }

        /// <summary>
        /// Read a short from this buffer
        /// </summary>
        public short ReadShort()
        {
            return ByteBuffer.GetShort();
        }

        /// <summary>
        /// Read an unsigned short from this buffer
        /// </summary>
        public ushort ReadUnsignedShort()
        {
            return ByteBuffer.GetUnsignedShort();
        }

        /// <summary>
        /// Read an int from this buffer
        /// </summary>
        public int ReadInt()
        {
            return ByteBuffer.GetInt();
        }

        /// <summary>
        /// Read an unsigned int from this buffer
        /// </summary>
        public uint ReadUnsignedInt()
        {
            return ByteBuffer.GetUnsignedInt();
        }

        /// <summary>
        /// Read a long from this buffer
        /// </summary>
        public long ReadLong()
        {
            return ByteBuffer.GetLong();
        }

        /// <summary>
        /// Read a float from this buffer
        /// </summary>
        public float ReadFloat()
        {
            return ByteBuffer.GetFloat();
        }

        /// <summary>
        /// Read a double value from this buffer
        /// </summary>
        public double ReadDouble()
        {
            return ByteBuffer.GetDouble();
        }

        // Same as char lookAhead(); Returns the byte reading stream can read next (decimal value) 
        // without changing the stream's state. 
        public byte PeekByte()
        {
            // The position is restored after the read. With nothing remaining, Get throws and the
            // position stays where it was.
            int pos = ByteBuffer.Position;
            byte b = ByteBuffer.Get();
            ByteBuffer.SetPosition(pos);
            return b;
        }

        /// <summary>
        /// Read bytes from the input stream.
        /// </summary>
        /// <param name="bytes">the buffer into which the data is read</param>
        /// <returns>
        /// Returns the number of bytes read.
        /// </returns>
        /// <exception cref="System.IO.IOException">
        /// An I/O error occurs.
        /// </exception> 
        public int Read(byte[] bytes)
        {
            return Read(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Read len bytes of data from the input stream.
        /// </summary>
        /// <param name="bytes">the buffer into which the data is read</param>
        /// <param name="off">the start offset  in bytes of the data</param>
        /// <param name="len">the number of bytes to read</param>
        /// <returns>
        /// Returns the number of bytes read.
        /// </returns>
        /// <exception cref="System.IO.IOException">
        /// An I/O error occurs.
        /// </exception>
        public int Read(byte[] bytes, int off, int len)
        {
            // The lock guards only this method. The typed reads, Skip and Reset touch the same
            // buffer without it.
            lock (mutex)
            {
                try
                {
                    ByteBuffer.Get(bytes, off, len);
                }
                catch (BufferUnderflowException bbue)
                {
                    // Callers of Read see IOException carrying the same message. The original
                    // exception is not attached as the inner exception.
                    throw new System.IO.IOException(bbue.Message);
                }
                // Always len on success, because Get either copies every byte or throws.
                return len;
            }
        }

        /// <summary>
        /// Returns the number of bytes that can be read from this input stream without blocking.
        /// </summary>
        /// <returns>
        /// the number of bytes that can be read from this input stream without blocking.
        /// </returns>
        public int Available()
        {
            return ByteBuffer.Remaining();
        }

        /// <summary>
        /// Marks the current position in this input stream. A subsequent call to  the reset method
        /// repositions this stream at the last marked position so that  subsequent reads will re-read
        /// the same bytes. The readlimit argument tells this input stream to allow that many bytes to
        /// be read before the mark position gets invalidated.
        /// </summary>
        /// <param name="readlimit">
        /// the maximum limit of bytes that can be read before the mark position becomes invalid.
        /// </param>
        public void Mark(int readlimit)
        {
            // readlimit is ignored. The mark lasts until the buffer itself discards it.
            ByteBuffer.Mark();
        }

        /// <summary>
        /// Repositions this stream to the position at the time the mark method was last called on this
        /// input stream.
        /// </summary>
        /// <exception cref="System.IO.IOException">
        /// if the stream has not been marked or, if the mark has been invalidated
        /// </exception>
        public void Reset()
        {
            ByteBuffer.Reset();
        }

        /// <summary>
        /// Skips over and discards n bytes of data from this input  stream. The skip method may, for a
        /// variety of reasons, end up  skipping over some smaller number of bytes, possibly 0. This may
        /// result from any of a number of conditions; reaching end of file  before n bytes have been
        /// skipped is only one possibility. The actual  number of bytes skipped is returned. If n is
        /// negative,  no bytes are skipped.
        /// </summary>
        /// <param name="n">the number of bytes to be skipped.</param>
        /// <returns>the actual number of bytes skipped.</returns>
        /// <exception cref="System.IO.IOException">
        /// if the stream does not support seek,   or if some other I/O error occurs.
        /// </exception>
        public long Skip(long n)
        {
            return Skip(ByteBuffer.Position, n);
        }


        /// <summary>
        /// Skips over and discards n bytes of data from this input  stream starting from given position. The skip method may, for a
        /// variety of reasons, end up  skipping over some smaller number of bytes, possibly 0. This may
        /// result from any of a number of conditions; reaching end of file  before n bytes have been
        /// skipped is only one possibility. The actual  number of bytes skipped is returned. If n is
        /// negative,  no bytes are skipped.
        /// </summary>
        /// <param name="startPosition">the position from which bytes are to be skipped.</param>
        /// <param name="n">the number of bytes to be skipped.</param>
        /// <returns>the actual number of bytes skipped.</returns>
        /// <exception cref="System.IO.IOException">
        /// if the stream does not support seek,   or if some other I/O error occurs.
        /// </exception>

        public long Skip(long startPosition, long n)
        {
            // Narrowed to int, so counts beyond the int range wrap around before the checks below.
            var numberOfBytesToSkip = (int)n;

            // A zero or negative count skips nothing and leaves the position unchanged.
            if (numberOfBytesToSkip <= 0)
            {
                return 0;
            }

            // The target is absolute, not relative to the current position. Example: start 10 and
            // n 5 give position 15. A target past the limit throws before the position moves.
            int setPostionCount = (int)startPosition + numberOfBytesToSkip;

            if (setPostionCount > ByteBuffer.Limit)
            {
                throw new System.IO.IOException("Not enough bytes");
            }

            ByteBuffer.SetPosition(setPostionCount);
            return numberOfBytesToSkip;
        }
    }
}
