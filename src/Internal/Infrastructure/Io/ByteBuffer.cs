namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io
{
    using System;
    using System.Linq;

    /// <summary>
    /// Implements a byte buffer
    /// </summary>
    internal class ByteBuffer : Buffer
    {
        /// <summary>
        /// Backing array for every read and write. All access goes through Ix, so buffers that
        /// share this array see each other's changes.
        /// </summary>
        private readonly byte[] hb; // Non-null only for heap buffers

        // Values for array access are adjusted by the offset ...
        // ... to accommodate for shared arrays like slices
        private readonly int offset;

        /// <summary>
        /// Privately Ctor ByteBuffer
        /// Defers to the Buffer Ctor
        /// </summary>
        /// <param name="mark">Mark position</param>
        /// <param name="pos">Position</param>
        /// <param name="lim">Limit</param>
        /// <param name="cap">Capacity</param>
        /// <param name="hb">Backing storage</param>
        /// <param name="offset">Array offset</param>
        private ByteBuffer(int mark, int pos, int lim, int cap, // Initialize
                           byte[] hb, int offset)
            : base(mark, pos, lim, cap)
        {
            this.hb = hb;
            this.offset = offset;
        }

        #region Allocate & Wrap

        /// <summary>
        /// Allocates a new byte buffer.
        /// Allocation will use the heap.
        /// </summary>
        /// <param name="capacity">The new buffer's capacity, in bytes</param>
        /// <returns>The new byte buffer</returns>
        public static ByteBuffer Allocate(int capacity)
        {
            // Zero is accepted and gives a buffer with no room, where any relative get or put
            // underflows or overflows.
            if (capacity < 0)
                throw new ArgumentException(
                    string.Format("Negative capacity : {0}.", capacity));

            // A mark of -1 means no mark is set. Limit equals capacity, so the whole new array is
            // writable from position 0.
            return new ByteBuffer(-1,
                0,
                capacity,
                capacity,
                new byte[capacity],
                0);
        }

        /// <summary>
        /// Wraps a byte array into a buffer.
        /// </summary>
        /// <param name="array">The array that will back this buffer</param>
        /// <param name="offset">The offset of the subarray to be used; and must no be negative.</param>
        /// <param name="length">The length of the subarray to be used.</param>
        /// <returns>The new byte buffer</returns>
        public static ByteBuffer Wrap(byte[] array, int offset, int length)
        {
            // Capacity is the whole array length and the array offset stays 0. Only the position
            // and limit frame the window. Example: a 10-byte array with offset 2 and length 5
            // gives position 2 and limit 7. Absolute indexes still count from the array start.
            return new ByteBuffer(-1, offset, offset + length, array.Length, array, 0);
        }

        /// <summary>
        /// Wraps a byte array into a buffer.
        /// The new buffer will be backed by the given byte array;hat is,
        /// modifications to the buffer will cause the array to be modified and vice versa.
        /// </summary>
        /// <param name="array">The array that will back this buffer</param>
        /// <returns>The new byte buffer</returns>
        public static ByteBuffer Wrap(byte[] array)
        {
            // Whole array: position 0 and limit equal to the length.
            return Wrap(array, 0, array.Length);
        }
        #endregion

        #region Views

        /// <summary>
        /// Creates a new byte buffer whose content is a shared subsequence of
        /// this buffer's content.
        /// </summary>
        /// <returns>The new byte buffer</returns>
        public ByteBuffer Slice()
        {
            // Index 0 of the slice maps to this buffer's current position, by adding Position to
            // the existing offset. Example: offset 4 and position 3 give a slice offset of 7.
            // Limit and capacity are the bytes remaining now. Later moves of this buffer do not
            // change the slice.
            return new ByteBuffer(-1,
                0,
                Remaining(),
                Remaining(),
                hb,
                Position + offset);
        }

        /// <summary>
        /// Creates a new byte buffer that shares this buffer's content.
        /// </summary>
        /// <returns>The new byte buffer</returns>
        public ByteBuffer Duplicate()
        {
            // Same bytes and same starting state. After this the two positions, limits and marks
            // move independently.
            return new ByteBuffer(MarkValue(),
                Position,
                Limit,
                Capacity,
                hb,
                offset);
        }

        public int Size()
        {
            // The position is already relative to the array offset.
            return Position;
        }
        #endregion

        #region Get/Put Functions
        /// <summary>
        /// Relative get method. Reads the byte at this buffer's current position.
        /// </summary>
        /// <returns>The byte at the buffer's current position.</returns>
        /// <exception cref="BufferUnderflowException">
        /// If the buffer's current position is not smaller than its limit.
        /// </exception>
        public byte Get()
        {
            // NextGetIndex gives the index in this buffer's own space and advances the position.
            // Ix then adds the offset to reach the array slot.
            return hb[Ix(NextGetIndex())];
        }

        /// <summary>
        /// Relative put method.
        /// Writes the given element into this buffer at the current position.
        /// </summary>
        /// <param name="b">The byte to be written.</param>
        /// <returns>This buffer</returns>
        /// <exception cref="BufferOverflowException">
        /// If the buffer's current position is not smaller than its limit.
        /// </exception>
        public ByteBuffer Put(byte b)
        {
            hb[Ix(NextPutIndex())] = b;
            return this;
        }

        /// <summary>
        /// Absolute get method.
        /// Reads the byte at the given index.
        /// </summary>
        /// <param name="index">The index from which the byte will be read</param>
        /// <returns>The byte at the given index.</returns>
        /// <exception cref="IndexOutOfRangeException">
        /// If index is negative
        /// or not smaller than the buffer's limit.
        /// </exception>
        public byte Get(int index)
        {
            // Absolute access never moves the position.
            return hb[Ix(CheckIndex(index))];
        }

        /// <summary>
        /// Absolute put method.
        /// Writes the given given element into this buffer at the given index.
        /// </summary>
        /// <param name="index">The index at which the byte will be written.</param>
        /// <param name="b">The byte value to be written.</param>
        /// <returns>This buffer.</returns>
        /// <exception cref="IndexOutOfRangeException">
        /// If index is negative
        /// or not smaller than the buffer's limit.
        /// </exception>
        public ByteBuffer Put(int index, byte b)
        {
            hb[Ix(CheckIndex(index))] = b;
            return this;
        }

        /// <summary>
        /// Relative bulk get method.
        /// Reads length bytes from this buffer.
        /// This buffer's position is incremented by the length.
        /// </summary>
        /// <param name="dst">
        /// The destination array.
        /// </param>
        /// <param name="offset">
        /// The offset within the array of the first byte to be modified.
        /// </param>
        /// <param name="length">
        /// The number of bytes to be read.
        /// </param>
        /// <returns>This buffer.</returns>
        /// <exception cref="BufferUnderflowException">
        /// If there are fewer than length bytes remaining in this buffer
        /// </exception>
        public ByteBuffer Get(byte[] dst, int withOffset, int length)
        {
            // The destination range is checked before the remaining count, so a bad range fails
            // without moving the position.
            CheckBounds(withOffset, length, dst.Length);
            if (length > Remaining())
                throw new BufferUnderflowException();
            // Position advances only after the copy succeeds.
            System.Array.Copy(hb, Ix(Position), dst, withOffset, length);
            SetPosition(Position + length);
            return this;
        }

        /// <summary>
        /// Relative bulk get method.
        /// This method fills the given destination array with bytes
        /// read from this buffer.
        /// </summary>
        /// <param name="dst">The destination array.</param>
        /// <returns>this buffer</returns>
        /// <exception cref="BufferUnderflowException">
        /// If there are fewer than dst.Length bytes remaining in this buffer
        /// </exception>
        public ByteBuffer Get(byte[] dst)
        {
            return Get(dst, 0, dst.Length);
        }

        /// <summary>
        /// Relative bulk put method.
        /// This method transfers the entire remaining of the
        /// given source buffer into this buffer.
        /// </summary>
        /// <param name="src">The source buffer</param>
        /// <returns>Thuis buffer</returns>
        /// <exception cref="BufferOverflowException">
        /// If there is insufficient space in the buffer.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If the source buffer is this buffer.
        /// </exception>
        public ByteBuffer Put(ByteBuffer src)
        {
            // Source and destination would share one position, so copying into itself is refused.
            if (src == this)
            {
                throw new ArgumentException("Can't put buffer into itself.");
            }
            // Checked before copying, so an overflow leaves both buffers untouched.
            int n = src.Remaining();
            if (n > Remaining())
            {
                throw new BufferOverflowException();
            }

            // Each side applies its own Ix, so buffers with different offsets can be mixed.
            System.Array.Copy(src.hb, src.Ix(src.Position),
                               hb, Ix(Position), n);
            // Both positions advance by the same n, and only after the copy.
            src.SetPosition(src.Position + n);
            SetPosition(Position + n);

            return this;
        }

        /// <summary>
        /// Relative bulk put method.
        /// This method transfers length bytes from the given source array into
        /// this buffer.
        /// Moreover, this buffer's position is incremented by length.
        /// </summary>
        /// <param name="src">The array from which bytes are to be read</param>
        /// <param name="offset">
        /// The offset within the array of the first byte to be read.
        /// </param>
        /// <param name="length">
        /// The number of bytes to be read.
        /// </param>
        /// <returns>This buffer</returns>
        /// <exception cref="BufferOverflowException">
        /// If there is insufficient space in the buffer.
        /// </exception>
        public virtual ByteBuffer Put(byte[] src, int withOffset, int length)
        {
            CheckBounds(withOffset, length, src.Length);
            // The full length is checked first, so the byte-by-byte loop below cannot overflow
            // partway through.
            if (length > Remaining())
                throw new BufferOverflowException();

            int end = withOffset + length;
            for (int i = withOffset; i < end; i++)
                this.Put(src[i]);
            return this;
        }

        /// <summary>
        /// Relative bulk put method.
        /// This method transfers the entire content of the given source byte
        /// array into this buffer.
        /// An invocation of this method of the form dst.write(src)
        /// behaves in exactly the same way as the invocation
        /// dst.put(src, 0, src.Length).
        /// </summary>
        /// <param name="src">
        /// The source array.
        /// </param>
        /// <returns>This buffer</returns>
        /// <exception cref="BufferOverflowException">
        /// If there is insufficient space in the buffer.
        /// </exception>
        public ByteBuffer Put(byte[] src)
        {
            return Put(src, 0, src.Length);
        }

        /// <summary>
        /// Returns the byte array that backs this buffer
        /// </summary>
        /// <returns>The array that backs this buffer</returns>
        public byte[] Array()
        {
            // Returns the whole backing array, regardless of offset, position or limit.
            if (hb == null)
                throw new NotSupportedException();

            return hb;
        }
        #endregion

        /// <summary>
        /// Returns a string that describes the byte buffer's content.
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            return string.Format("{0}[pos={1} lim={2} cap={3}]",
                 GetType().FullName, Position, Limit, Capacity);
        }

        #region GetShort/PutShort Functions

        /// <summary>
        /// Relative get method for reading a short value
        /// </summary>
        /// <returns>A short value at the given position.</returns>
        /// <exception cref="BufferUnderflowException">
        /// If there are fewer than two bytes remaining in this buffer
        /// </exception>
        public short GetShort()
        {
            // NextGetIndex(2) checks that two bytes remain and advances by two. Byte order is
            // whatever Bits uses.
            return Bits.GetShort(hb, Ix(NextGetIndex(2)));
        }

        /// <summary>
        /// Absolute get method for reading am unsigned short value
        /// </summary>
        /// <returns>A short value at the given position.</returns>
        public ushort GetUnsignedShort()
        {
            return Bits.GetUnsignedShort(hb, Ix(NextGetIndex(2)));
        }

        /// <summary>
        /// Relative put method for writing a short value
        /// </summary>
        /// <param name="value">
        /// The short value to be written.
        /// </param>
        /// <returns>This buffer</returns>
        /// <exception cref="BufferOverflowException">
        /// If there are fewer than two bytes remaining in this buffer
        /// </exception>
        public ByteBuffer PutShort(short value)
        {
            Bits.PutShort(hb, Ix(NextPutIndex(2)), value);
            return this;
        }

        /// <summary>
        /// Relative put method for writing an unsigned short value
        /// </summary>
        /// <param name="value">
        /// The short value to be written.
        /// </param>
        /// <returns>This buffer</returns>
        /// <exception cref="BufferOverflowException">
        /// If there are fewer than two bytes remaining in this buffer
        /// </exception>
        public ByteBuffer PutUnsignedShort(ushort value)
        {
            Bits.PutUnsignedShort(hb, Ix(NextPutIndex(2)), value);
            return this;
        }
        #endregion

        #region GetInt/PutInt Functions

        /// <summary>
        /// Relative get method for reading an int value.
        /// </summary>
        /// <returns>The int value at this buffer's current position</returns>
        /// <exception cref="BufferUnderflowException">
        /// If there are fewer than four bytes remaining in this buffer
        /// </exception>
        public int GetInt()
        {
            return Bits.GetInt(hb, Ix(NextGetIndex(4)));
        }

        /// <summary>
        /// Relative put method for writing an int value.
        /// </summary>
        /// <param name="value">
        /// The int value to be written.
        /// <returns> This buffer </returns>
        /// <exception cref="BufferOverflowException">
        /// If there are fewer than four bytes remaining in this buffer
        /// </exception>
        public ByteBuffer PutInt(int value)
        {
            Bits.PutInt(hb, Ix(NextPutIndex(4)), value);
            return this;
        }

        /// <summary>
        /// Absolute get method for reading an int value.
        /// </summary>
        /// <param name="index">
        /// The index from which the four bytes will be read
        /// </param>
        /// <returns>The int value at the given index.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// If index is negative
        /// or not smaller than the buffer's limit, minus three. 
        /// </exception>
        public int GetInt(int index)
        {
            // CheckIndex(index, 4) requires all four bytes to lie below the limit. The position is
            // unchanged.
            return Bits.GetInt(hb, Ix(CheckIndex(index, 4)));
        }

        /// <summary>
        /// Absolute put method for writing an int value.
        /// </summary>
        /// <param name="index">
        /// The index from which the four bytes will be written
        /// </param>
        /// <param name="value">
        /// The int value to be written.
        /// <returns> This buffer </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// If index is negative
        /// or not smaller than the buffer's limit, minus three. 
        /// </exception>
        public ByteBuffer PutInt(int index, int value)
        {
            Bits.PutInt(hb, Ix(CheckIndex(index, 4)), value);
            return this;
        }

        /// <summary>
        /// Relative get method for reading an unsigned int value.
        /// </summary>
        /// <returns>The int value at this buffer's current position</returns>
        /// <exception cref="BufferUnderflowException">
        /// If there are fewer than four bytes remaining in this buffer
        /// </exception>
        public uint GetUnsignedInt()
        {
            return Bits.GetUnsignedInt(hb, Ix(NextGetIndex(4)));
        }

        /// <summary>
        /// Relative put method for writing an unsigned int value.
        /// </summary>
        /// <param name="value">
        /// The int value to be written.
        /// <returns> This buffer </returns>
        /// <exception cref="BufferOverflowException">
        /// If there are fewer than four bytes remaining in this buffer
        /// </exception>
        public ByteBuffer PutUnsignedInt(uint value)
        {
            Bits.PutUnsignedInt(hb, Ix(NextPutIndex(4)), value);
            return this;
        }
        #endregion

        #region GetLong/PutLong Functions

        public long GetLong()
        {
            // Eight bytes are checked and consumed in one step. The same pattern with 4 or 8
            // applies to float and double below.
            return Bits.GetLong(hb, Ix(NextGetIndex(8)));
        }

        public ByteBuffer PutLong(long value)
        {
            Bits.PutLong(hb, Ix(NextPutIndex(8)), value);
            return this;
        }
        #endregion

        #region GetFloat/SetFloat Functions

        public float GetFloat()
        {
            return Bits.GetFloat(hb, Ix(NextGetIndex(4)));
        }

        public ByteBuffer PutFloat(float value)
        {
            Bits.PutFloat(hb, Ix(NextPutIndex(4)), value);
            return this;
        }
        #endregion

        #region GetDouble/SetDouble Functions

        public double GetDouble()
        {
            return Bits.GetDouble(hb, Ix(NextGetIndex(8)));
        }

        public ByteBuffer PutDouble(double value)
        {
            Bits.PutDouble(hb, Ix(NextPutIndex(8)), value);
            return this;
        }
        #endregion

        #region Overridden Methods

        public override bool Equals(Object obj)
        {
            if (this == obj)
                return true;
            ByteBuffer that = obj as ByteBuffer;
            if (that == null)
            {
                return false;
            }
            // Only the remaining bytes take part. Capacity, mark and bytes before the position are
            // ignored.
            if (Remaining() != that.Remaining())
            {
                return false;
            }
            int p = Position;
            int end = this.Limit - 1;
            int i = that.Limit - 1;
            // Walks backward from each buffer's limit, pairing bytes at equal distances from the
            // end.
            while (end >= p)
            {
                if (this.hb[this.Ix(end)] != that.hb[that.Ix(i)])
                    return false;
                --end;
                --i;
            }
            return true;
        }

        // Override to make byteBuffer hashCodes throw
        public override int GetHashCode()
        {
            // Any attempt to use a ByteBuffer as a hash key throws.
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Turns an index in this buffer's space into an index in the backing array.
        /// </summary>
        protected internal int Ix(int i)
        {
            return i + this.offset;
        }
    }
}
