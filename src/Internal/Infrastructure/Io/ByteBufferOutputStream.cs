namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Implements an output stream of byte which buffers its output in a list of
    /// ByteBuffers.
    /// </summary>
    /// <remarks>
    /// In addition to writing into a single buffer, it allows for writing bytes 
    /// at a "marked" position which is already written. 
    /// IMPORTANT NOTE - The classes are not thread safe and needs synchronization 
    ///  if multiple threads need to access an instance of ByteBufferOutputStream simultaneously
    /// </remarks>
    internal class ByteBufferOutputStream
    {
        /// <summary>
        /// Number of bytes in a kilobyte
        /// </summary>
        private const int Kilobyte = 1024;

        /// <summary>
        /// Default size of ByteBuffers in the buffer list
        /// </summary>
        private const int DefaultBufferSize = 4 * Kilobyte; // 4 KB

        /// <summary>
        /// Class to hold all data regarding Marker set within the buffers list.
        /// </summary>
        private class BbosMarker
        {
            /// <summary>
            /// Index for this marker in the buffer list of ByteBufferOutputStream.
            /// Initialized to -1, indicating invalid value.
            /// </summary>
            public int BufferIndex { get; set; } = -1; // Index into this ByteBufferOutputStreams list of buffers.

            /// <summary>
            /// Gets or sets if Marker is Set or not.
            /// </summary>
            public Boolean IsMarkerSet { get; set; }

            /// <summary>
            /// Gets or sets the start position in the buffer corresponding
            /// to this Marker. Used to validate if Markers can be moved.
            /// </summary>
            public Int32 OriginalPosition { get; set; }

            /// <summary>
            /// Gets or sets the current write position for this Marker.
            /// </summary>
            public Int32 CurrentPosition { get; set; }

            /// <summary>
            /// Gets or sets the total memory (in Bytes) reserved at OriginalPosition
            /// of the DataBuffer for this Marker. Used to validate if Markers can be moved. 
            /// </summary>
            public Int32 MarkerSpan { get; set; }

            /// <summary>
            /// Determines if Marker can be moved to the passed in position in the Buffer.
            /// </summary>
            /// <param name="markPositionAfterWrite">Projected Position of Marker</param>
            /// <returns>
            /// True  - Marker can be moved to newMarkPosition
            /// False - Marker can NOT be moved to newMarkPosition
            /// </returns>
            public bool CanWriteUpTo(int markPositionAfterWrite)
            {
                // Example: original position 100 and span 8 allow a patch ending at 108, so two
                // ints fit. A third would end at 112 and is refused.
                if (OriginalPosition + MarkerSpan >= markPositionAfterWrite)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Byte array of all padded values that are used when some padding needs to
        /// be written to the buffer list.
        /// </summary>
        private static readonly byte[] Padding = { 0, 0, 0 };

        /// <summary>
        /// List of bytes to represent the output buffer.
        /// </summary>
        private ArrayList byteBufferArray;

        /// <summary>
        /// The default / first buffer added to the list of buffers.
        /// </summary>
        private ByteBuffer currentBuffer;

        /// <summary>
        /// Index corresponding to the location in the list of buffers
        /// where data is currently being added.
        /// Initialized to 0, which is the first buffer created at ctor.
        /// </summary>
        private int currentBufferIndex;

        /// <summary>
        /// Default size of a ByteBuffers element in the List.
        /// Each buffer added to the list is created of this bufferSize.
        /// </summary>
        private int bufferSize;

        /// <summary>
        /// Total number of bytes in all ByteBuffers prior to currentBufferIndex.
        /// This is used to provide an efficient implementation for Size() method.
        /// </summary>
        private int prevBufferNumBytes;

        /// <summary>
        /// Gets or sets a value indicating whether the underlying list is open for writing.
        /// </summary>
        private bool isOpen;

        /// <summary>
        /// All properties of the Marker.
        /// </summary>
        private BbosMarker mark;

        /// <summary>
        /// Initializes a new instance of the ByteBufferOutputStream class to use
        /// buffers with DefaultBufferSize bytes.
        /// </summary>
        public ByteBufferOutputStream()
        {
            Init(DefaultBufferSize);
        }

        /// <summary>
        /// Initializes a new instance of the ByteBufferOutputStream class to 
        /// use buffers with bufSize bytes.
        /// </summary>
        /// <param name="bufSize">size of the buffers to use</param>
        public ByteBufferOutputStream(int bufSize)
        {
            Trace.Assert(bufSize > 0);
            Init(bufSize);
        }

        /// <summary>
        /// Provides an efficient function to get the number of bytes written.
        /// </summary>
        public virtual int Size
        {
            get
            {
                if (!isOpen)
                {
                    return 0;
                }

                // Bytes in the buffers before the current one plus the current position. Tail
                // bytes left unused when a buffer was abandoned are not counted. Returns 0 after
                // Reset.
                return prevBufferNumBytes + currentBuffer.Position;
            }
        }

        /// <summary>
        /// Gets the number of ByteBuffers used.
        /// </summary>
        public int NumByteBuffers
        {
            // Counts every buffer held, including buffers kept for reuse beyond the current index.
            get { return byteBufferArray.Count; }
        }

        #region Write Functions
        /// <summary>
        /// Writes the specified byte to the stream.
        /// </summary>
        /// <param name="b">byte to write</param>
        /// <exception cref="IOException">if the stream is closed</exception>
        public void WriteByte(int b)
        {
            if (!isOpen)
            {
                throw new IOException("Stream closed");
            }

            if (currentBuffer.Remaining() < 1)
            {
                GetNewBuffer();
            }
            currentBuffer.Put((byte)b);
        }

        /// <summary>
        /// Writes all the bytes of the specified byte array to the stream.
        /// </summary>
        /// <param name="ba">the array to write</param>
        /// <exception cref="IOException">if the stream is closed</exception>
        public virtual void WriteBytes(byte[] ba)
        {
            WriteBytes(ba, 0, ba.Length);
        }

        /// <summary>
        /// Writes the specified number of bytes from the specified byte[] to the stream
        /// starting from the specified offset in the byte array.
        /// </summary>
        /// <param name="ba">byte buffer to write bytes from</param>
        /// <param name="offset">the starting offset in ba</param>
        /// <param name="length">number of bytes to write</param>
        /// <exception cref="IOException">if the stream is closed</exception>
        public virtual void WriteBytes(byte[] ba, int offset, int length)
        {
            if (!isOpen)
            {
                throw new IOException("Stream closed");
            }
            // A zero or negative length, or a range running past the array end, writes nothing and
            // raises no error.
            if ((length <= 0) || (length > ba.Length - offset))
            {
                return;
            }

            int numBytesToWrite = (length);
            while (true)
            {
                // Fills what is left of the current buffer, then moves on, so one call can span
                // several buffers. Example: 4096-byte buffers with 4000 used and 200 to write put
                // 96 bytes here and 104 in the next buffer.
                var nBytes = Math.Min(numBytesToWrite, currentBuffer.Remaining());
                currentBuffer.Put(ba, offset, nBytes);
                numBytesToWrite -= nBytes;
                offset += nBytes;

                if (numBytesToWrite > 0)
                {
                    GetNewBuffer();
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Writes padding bytes.
        /// </summary>
        /// <param name="length">Length of paddding to be added.</param>
        /// <remarks>
        /// Padding does not have to be contiguous. It is normal case
        /// when Padding is requested when new buffer cannot fit the padding 
        /// contiguous with the actual / original message. Hence we break the write
        /// of the padding in two parts. Write whatever padding is remaining, 
        /// GetNewBuffer and update  Remaining Padding.
        /// </remarks>
        public virtual void WritePadding(int length)
        {
            WriteBytes(Padding, 0, length);
        }

        /// <summary>
        /// this method writes the passed in ByteBufferOutputStream to the byte buffer
        /// witout closing the passed in byte buffer.
        /// </summary>
        /// <param name="bbos">byte buffer</param>
        /// <exception cref="IOException">if the stream is closed</exception>
        public void WriteBytes(ByteBufferOutputStream bbos)
        {
            if (!isOpen || !bbos.isOpen)
            {
                throw new IOException("Stream closed");
            }

            foreach (ByteBuffer buffer in bbos.byteBufferArray)
            {
                // Copies only bytes 0 to Position of each source buffer. The source stream is left
                // unchanged.
                WriteBytes(buffer.Array(), 0, buffer.Position);
            }
        }

        /// <summary>
        /// Writes a double.
        /// </summary>
        /// <param name="v">double to write</param>
        /// <exception cref="IOException">if the stream is closed</exception>
        public void WriteDouble(double v)
        {
            if (!isOpen)
            {
                throw new IOException("Stream closed");
            }

            // Fixed-size values are never split across buffers. If fewer than 8 bytes are left,
            // that tail stays unused.
            if (currentBuffer.Remaining() < 8)
            {
                GetNewBuffer();
            }
            currentBuffer.PutDouble(v);
        }

        /// <summary>
        /// Writes a float.
        /// </summary>
        /// <param name="v">float to write</param>
        /// <exception cref="IOException">if the stream is closed</exception>
        public void WriteFloat(float v)
        {
            if (!isOpen)
            {
                throw new IOException("Stream closed");
            }

            if (currentBuffer.Remaining() < 4)
            {
                GetNewBuffer();
            }
            currentBuffer.PutFloat(v);
        }

        /// <summary>
        /// Writes an int.
        /// </summary>
        /// <param name="v">int to write</param>
        /// <exception cref="IOException">if the stream is closed</exception>
        public void WriteInt(int v)
        {
            if (!isOpen)
            {
                throw new IOException("Stream closed");
            }

            if (currentBuffer.Remaining() < 4)
            {
                GetNewBuffer();
            }
            currentBuffer.PutInt(v);
        }

        /// <summary>
        /// Writes an unsigned int.
        /// </summary>
        /// <param name="v">unsigned int to write</param>
        /// <exception cref="IOException">if the stream is closed</exception>
        public void WriteUnsignedInt(uint v)
        {
            if (!isOpen)
            {
                throw new IOException("Stream closed");
            }

            if (currentBuffer.Remaining() < 4)
            {
                GetNewBuffer();
            }
            currentBuffer.PutUnsignedInt(v);
        }

        /// <summary>
        /// Writes a long.
        /// </summary>
        /// <param name="v">long value to write</param>
        /// <exception cref="IOException">if the stream is closed</exception>
        public void WriteLong(long v)
        {
            if (!isOpen)
            {
                throw new IOException("Stream closed");
            }

            if (currentBuffer.Remaining() < 8)
            {
                GetNewBuffer();
            }
            currentBuffer.PutLong(v);
        }

        /// <summary>
        /// Writes a short.
        /// </summary>
        /// <param name="v">int with the least significant two bytes to write</param>
        /// <exception cref="IOException">if the stream is closed</exception>
        public void WriteShort(int v)
        {
            if (!isOpen)
            {
                throw new IOException("Stream closed");
            }

            if (currentBuffer.Remaining() < 2)
            {
                GetNewBuffer();
            }
            currentBuffer.PutShort((short)v);
        }

        /// <summary>
        /// Writes a short.
        /// </summary>
        /// <param name="value">unsigned short to be written</param>
        /// <exception cref="IOException">if the stream is closed</exception>
        public void WriteUnsignedShort(ushort value)
        {
            if (!isOpen)
            {
                throw new IOException("Stream closed");
            }

            if (currentBuffer.Remaining() < 2)
            {
                GetNewBuffer();
            }
            currentBuffer.PutUnsignedShort(value);
        }
        #endregion Write Functions

        #region Mark Functions

        /// <summary>
        /// Sets the position in the buffer so that the writes can continue from there.
        /// A new write basically happens at the location which is markSpan from the 
        /// current mark() position. This is rarely used to write at a  place different 
        /// from the head of the byte buffer.
        /// </summary>
        /// <param name="markerSpan"> Number of bytes beyond current mark() position</param>
        public void SetMarker(int markerSpan)
        {
            if (!isOpen)
            {
                throw new IOException("Stream closed");
            }

            // Make sure we have enough buffer space to fit the marker.
            // Go to the new buffer if we do not have enough space for the marker.
            if (currentBuffer.Remaining() < markerSpan)
            {
                GetNewBuffer(markerSpan);
            }

            // Only the location is recorded. The caller must then write at least markerSpan bytes,
            // because patches may only overwrite bytes already written.
            mark.BufferIndex = currentBufferIndex;
            mark.OriginalPosition = currentBuffer.Position;
            mark.CurrentPosition = mark.OriginalPosition;
            mark.MarkerSpan = markerSpan;
            mark.IsMarkerSet = true;
        }

        /// <summary>
        /// Writes an int at the Marker.
        /// </summary>
        /// <param name="v">int to write</param>
        /// <exception cref="IOException">If marker is not set or stream is closed.</exception>
        public void WriteIntAtMarker(int v)
        {
            if (!mark.IsMarkerSet)
            {
                throw new IOException("Stream does not have a marker set");
            }

            if (!isOpen)
            {
                throw new IOException("Stream closed");
            }

            var currentBbuffer = (ByteBuffer)byteBufferArray[mark.BufferIndex];
            var position = currentBbuffer.Position;
            // Each patch is 4 bytes, placed after the previous patch.
            var newCurrentPosition = mark.CurrentPosition + 4;

            // Two limits apply: the patch must not pass what has been written in that buffer, and
            // must not pass the reserved span.
            if (newCurrentPosition > position || !mark.CanWriteUpTo(newCurrentPosition))
            {
                throw new IOException("Cannot write at specified marker position");
            }

            // The position is moved back temporarily, then restored, so ordinary writes continue
            // at the end of the data.
            currentBbuffer.SetPosition(mark.CurrentPosition);
            currentBbuffer.PutInt(v);

            // Advance the marker's write position.
            mark.CurrentPosition += 4;

            currentBbuffer.SetPosition(position);
        }

        /// <summary>
        /// Clear out currently active Marker.
        /// </summary>
        public void ClearMarker()
        {
            mark.IsMarkerSet = false;
        }
        #endregion Mark Functions

        /// <summary>
        /// Returns an array of ByteBuffers consisting of all bytes written till that time.
        /// This also resets the state of the underlying list, in that no new buffer
        /// is kept in the reset list, and also the underlying list is made closed.
        /// </summary>
        /// <returns>array of ByteBuffers consisting of all bytes written till that time.</returns>
        public virtual ByteBuffer[] Reset()
        {
            // Flip sets each limit to the bytes written and the position to 0, ready for reading.
            // The returned buffers belong to the caller. Buffers beyond the current index are
            // dropped. Afterwards the stream is closed and writes throw IOException.
            prevBufferNumBytes = 0;

            // Make a new byte buffer array to capture the output
            var byteBuffer = new ByteBuffer[currentBufferIndex + 1];
            for (int count = 0; count <= currentBufferIndex; count++)
            {
                byteBuffer[count] = (ByteBuffer)byteBufferArray[count];
                byteBuffer[count].Flip();
            }

            currentBuffer = null;
            byteBufferArray.Clear();
            currentBufferIndex = 0;
            ClearMarker();
            isOpen = false;

            return byteBuffer;
        }

        /// <summary>
        /// Discards all bytes written till that time.
        /// This resets the state of the underlying list, and allows the buffers to be
        /// reused again. The underlying list can now write a fresh new stream.
        /// </summary>
        public void Clear()
        {
            // After Reset the stream stays closed, and Clear does nothing.
            if (!isOpen)
            {
                return;
            }

            // Buffers beyond the current index are not touched here. Buffer 0 becomes current
            // again, and later buffers are reused as writing proceeds.
            for (int count = 0; count <= currentBufferIndex; count++)
            {
                ((ByteBuffer)byteBufferArray[count]).Clear();
            }
            prevBufferNumBytes = 0;
            currentBuffer = (ByteBuffer)byteBufferArray[0];
            currentBufferIndex = 0;
            ClearMarker();
        }

        /// <summary>
        /// Common functionality for all Constructors. Initializes the underlying
        /// list to empty byte buffer, and makes the stream to be write ready.
        /// </summary>
        /// <param name="bufSize">
        /// bufSize of ByteBuffer within the list, in bytes
        /// </param>
        private void Init(int bufSize)
        {
            byteBufferArray = new ArrayList();
            bufferSize = bufSize;
            currentBuffer = ByteBuffer.Allocate(bufSize);
            byteBufferArray.Add(currentBuffer);
            currentBufferIndex = 0;
            isOpen = true;
            prevBufferNumBytes = 0;
            mark = new BbosMarker();
        }

        /// <summary>
        /// Gets the next buffer in the underlying list to write bytes.
        /// This function figures out what happens when a call to WriteBytes
        /// cannot find enough space in the current buffer, at currentBufferIndex.
        /// </summary>
        /// <param name="minSize">Minimum size of the new buffer</param>
        private void GetNewBuffer(int minSize)
        {
            // Check if we are at the end of the last byte buffer inside the list of buffers.
            // In short, If we are at the end of all the buffers created so far, then Add a new 
            // buffer to the list and increment the currentBufferIndex, else currentBuffer
            // would be in one of the buffers created before (this can happen if reset() was 
            // called before). In this case, move to next buffer, provided there are more
            // buffers left in the list. 
            if (currentBufferIndex == byteBufferArray.Count - 1)
            {
                AddBuffer(minSize);
            }
            else
            {
                for (int count = currentBufferIndex + 1; count < byteBufferArray.Count; count++)
                {
                    // Check if the new buffer can hold enough requested bytes. If not
                    // check the next buffer. If no next buffer, create brand new minSize'd 
                    // buffer to hold the newly requested bytes and start writing into that.
                    if (((ByteBuffer)byteBufferArray[count]).Remaining() >= minSize)
                    {
                        // The bytes in the buffer being left are added before switching, so that
                        // Size stays accurate.
                        prevBufferNumBytes += currentBuffer.Position;
                        currentBufferIndex = count;
                        currentBuffer = (ByteBuffer)byteBufferArray[currentBufferIndex];
                        return;
                    }
                }
                // Buffer not found - Create a fresh new one (of requested size).
                AddBuffer(minSize);
            }
        }

        /// <summary>
        /// Gets the next buffer in the underlying list to write bytes. Overload to
        /// replicate Buffer Addition when Padding is requested.
        /// </summary>
        private void GetNewBuffer()
        {
            // Check if we are at the end of the last byte buffer inside the list of buffers.
            // In short, If we are at the end of all the buffers created so far, then Add a new 
            // buffer to the list and increment the currentBufferIndex, else currentBuffer
            // would be in one of the buffers created before (this can happen if reset() was 
            // called before). In this case, move to next buffer, provided there are more
            // buffers left in the list.
            if (currentBufferIndex < byteBufferArray.Count - 1)
            {
                // Moves to the next buffer already held, without checking its size.
                prevBufferNumBytes += currentBuffer.Position;
                currentBuffer = (ByteBuffer)byteBufferArray[++currentBufferIndex];
            }
            else
            {
                AddBuffer();
            }
        }

        /// <summary>
        /// Allocates a new ByteBuffer with the default buffer size, and adds it
        /// to the underlying list of buffers. Also repositions currentBuffer to
        /// the newly created ByteBuffer.
        /// </summary>
        private void AddBuffer()
        {
            AddBuffer(bufferSize);
        }

        /// <summary>
        /// Allocates a new ByteBuffer, and adds it to the underlying list of 
        /// buffers. Also repositions currentBuffer to the newly created ByteBuffer.
        /// </summary>
        /// <param name="size">Size of new ByteBuffer. Choose between
        /// bufferSize and size argument, which ever is larger.
        /// </param>
        private void AddBuffer(int size)
        {
            // Bytes in the buffer being left are counted before it is replaced.
            prevBufferNumBytes += currentBuffer.Position;
            // The larger of the two sizes is used. Example: with bufferSize 4096, a request for
            // 10000 gives 10000 and a request for 100 gives 4096.
            int validatedSize = size > bufferSize ? size : bufferSize;
            currentBuffer = ByteBuffer.Allocate(validatedSize);
            byteBufferArray.Insert(currentBufferIndex + 1, currentBuffer);
            currentBufferIndex++;
        }
    }
}
