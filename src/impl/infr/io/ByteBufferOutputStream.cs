/*
 * Writes bytes and fixed-size numbers into a chain of ByteBuffers and adds a buffer whenever the
 * current one lacks room, so the total size is not limited to one buffer. Numbers are never split
 * across buffers: when one does not fit, writing moves to the next buffer and leaves the tail of
 * the old one unused. A marker reserves a span inside one buffer that writeIntAtMarker can later
 * fill with ints. reset closes the stream and hands out the buffers flipped for reading, while
 * clear rewinds them for reuse.
 */
namespace Talrotrolp.Bravelor.impl.infr.io {
	/// <summary>
	/// Extension of the base BufferOutputStream to a linked list of
	/// ByteBuffers. This allows messages size larger than the ByteBuffer
	/// ablocation size to be written out to the byte stream.
	/// </summary>
	using System;
    using System.IO;
    using System.Collections;

            class ByteBufferOutputStream {
        /// <summary>
        /// Records a span reserved by setMarker: the buffer holding it, where it starts, how far it
        /// reaches, and where the next writeIntAtMarker goes.
        /// </summary>
        private class BbosMarker {
            /// <summary>
            /// True when a write ending at markPositionAfterWrite stays inside the span; for a span
            /// of 8 starting at 100, ends up to 108 are allowed.
            /// </summary>
            public bool canWriteUpto(int markPositionAfterWrite)
            {
                if ((d_originalPosition + d_markerSpan) >= markPositionAfterWrite)
                    return true;
                return false;
            }
            internal bool     d_isMarkerSet;
            internal int      d_originalPosition;
            internal int      d_currentPosition;
            internal int      d_markerSpan;
            internal int      d_bufferIndex = -1;
        }
	    private const int KB = 1024;
	    private const int DEFAULT_BUF_SIZE = 4096;
	    private ArrayList d_bbArray; // of ByteBuffers
	    private ByteBuffer d_currentBuffer;
	    private int d_currentBufferIndex;
	    private int d_bufSize;
	    /// <summary>
	    /// Counts the bytes written to all buffers before the current one; size() adds the current
	    /// buffer's position to it.
	    /// </summary>
	    private int d_prevBuffesrsNumBytes;
	    private bool d_isOpen;
	    private BbosMarker d_mark;

	    // CONSTRUCTORS

	    public ByteBufferOutputStream() {
		init(DEFAULT_BUF_SIZE);
	    }

	    public ByteBufferOutputStream(int bufSize) {
		System.Diagnostics.Trace.Assert(bufSize > 0);
		init(bufSize);		
	    }

	    private void init(int bufSize) {	       
		d_bbArray = new ArrayList();

		d_bufSize = bufSize;
		d_currentBuffer = ByteBuffer.allocate(bufSize);
		d_bbArray.Add(d_currentBuffer);
		
		d_currentBufferIndex = 0;
		d_isOpen = true;
		d_prevBuffesrsNumBytes = 0;

		d_mark = new BbosMarker();
	    }


	    public void writeByte(int b) {
		if (! d_isOpen) throw new IOException("Stream closed");

		if (d_currentBuffer.remaining() < 1)
		    getNewBuffer();
		d_currentBuffer.put((byte) (b & 0xff));
	    }


	    public virtual void writeBytes(byte[] ba) {
		writeBytes(ba, 0, ba.Length);
	    }

	    public virtual void writeBytes(byte[] ba, int offset, int length) {
		if (! d_isOpen) throw new IOException("Stream closed");

                // A length of zero or less, or a range that runs past the end of ba, writes
                // nothing and raises no error.
                if (length <= 0 || ((ba.Length - offset) < length)) {
                    return;
                }
		
		int numBytesToWrite = length;
		// Fills the current buffer and then moves on; for example, 5000 bytes written into fresh
		// 4096-byte buffers fill the first one, and the remaining 904 go into a new one.
		for (;;) {
		    int numBytesInBuffer = Math.Min(numBytesToWrite,
						    d_currentBuffer.remaining());
		    d_currentBuffer.put(ba, offset, numBytesInBuffer);
		    numBytesToWrite -= numBytesInBuffer;
		    offset += numBytesInBuffer;
		    if (numBytesToWrite <= 0)
			break;
		    getNewBuffer();
		}
	    }

	    public void writeBytes(ByteBufferOutputStream bbos) {
		if (! d_isOpen || ! bbos.d_isOpen)
		    throw new IOException("Stream closed");
		
		for (int i = 0; i < bbos.d_bbArray.Count; i++) {
		    ByteBuffer bb = (ByteBuffer) bbos.d_bbArray[i];
		    // Copies only the bytes written so far in each of bbos's buffers, up to each buffer's
		    // position, and leaves bbos unchanged.
		    writeBytes(bb.array(), 0, bb.Position);
		}
	    }

	    public void writeDouble(Double v) {
		if (!d_isOpen) throw new IOException("Stream closed");

		// Moving on before the put keeps all 8 bytes in one buffer; the unused tail of the old
		// buffer is not counted by size().
		if (d_currentBuffer.remaining() < 8) 
		    getNewBuffer();
		d_currentBuffer.putDouble(v);
	    }

	    public void writeFloat(Single v) {
		if(!d_isOpen) throw new IOException("Stream closed");

		if (d_currentBuffer.remaining() < 4) 
		    getNewBuffer();
		d_currentBuffer.putFloat(v);
	    }


	    public void writeInt(int v) {
		if (!d_isOpen) throw new IOException("Stream closed");

		if (d_currentBuffer.remaining() < 4) 
		    getNewBuffer();
		d_currentBuffer.putInt(v);
	    }

	    public void writeLong(long v) {
		if (!d_isOpen) throw new IOException("Stream closed");

		if (d_currentBuffer.remaining() < 8) 
		    getNewBuffer();
		d_currentBuffer.putLong(v);
	    }

	    public void writeShort(int v) {
		if (!d_isOpen) throw new IOException("Stream closed");

		if (d_currentBuffer.remaining() < 2) 
		    getNewBuffer();
		d_currentBuffer.putShort((short) v);
	    }

	    public void setMarker(int markerSpan)
	    {
		if (!d_isOpen) throw new IOException("Stream closed");
		// Moving to a buffer with at least markerSpan bytes free keeps the whole reserved span
		// inside one buffer, which writeIntAtMarker depends on.
		if (d_currentBuffer.remaining() < markerSpan) 
		    getNewBuffer(markerSpan);		
		d_mark.d_bufferIndex = d_currentBufferIndex;
		d_mark.d_originalPosition = d_currentBuffer.Position;
		d_mark.d_currentPosition = d_mark.d_originalPosition;
		d_mark.d_markerSpan = markerSpan;
		d_mark.d_isMarkerSet = true;
	    }

	    public void writeIntAtMarker(int v)
	    {
		if (!d_mark.d_isMarkerSet) 
		    throw new IOException("Stream does not have a marker set");
		if ( !d_isOpen ) throw new IOException("Stream closed");
		
		ByteBuffer buffer = (ByteBuffer) d_bbArray[d_mark.d_bufferIndex];
		int currentBufferIndex = buffer.Position;
		// The int may only overwrite bytes already written in that buffer and must end inside the
		// span. With a span of 8 set at 100, the first call writes at 100 and the second at 104,
		// and a third throws because 112 passes 108.
		int positionToWrite = d_mark.d_currentPosition + 4;
		if (positionToWrite > currentBufferIndex || 
		    ! d_mark.canWriteUpto(positionToWrite))
		        throw new IOException(
		  "Cannot write at specified marker position");		
		buffer.SetPosition(d_mark.d_currentPosition);
		buffer.putInt(v);
		d_mark.d_currentPosition += 4;
		// Puts the position back so that later writes carry on after the existing data.
		buffer.SetPosition(currentBufferIndex); 
	    }

	    public void clearMarker()
	    {
		d_mark.d_isMarkerSet = false;
	    }
	    // OTHERS
	    public virtual ByteBuffer[] reset() {
		// Hands out buffers 0 through the current index, each flipped so its limit marks its
		// written bytes, and then closes the stream; later writes throw and size() returns 0.
		d_prevBuffesrsNumBytes = 0;
		
		// return array of flipped byte buffers
		ByteBuffer[] bbArray = new ByteBuffer[d_currentBufferIndex + 1];
		for (int i = 0; i <= d_currentBufferIndex; i++) {
		    bbArray[i] = (ByteBuffer) d_bbArray[i];
		    bbArray[i].flip();
		}

		d_currentBuffer = null;
		d_bbArray.Clear();
		d_currentBufferIndex = 0;
		clearMarker();
		d_isOpen = false;

		return bbArray;
	    }

	    public void clear() {
		if (! d_isOpen)
		    return;

		// Rewinds the buffers up to the current one and makes the first buffer current again; the
		// stream stays open and keeps its buffers for reuse.
		for (int i = 0; i <= d_currentBufferIndex; i++)
		    ((ByteBuffer) d_bbArray[i]).clear();

		d_prevBuffesrsNumBytes = 0;
		d_currentBuffer = (ByteBuffer) d_bbArray[0];
		d_currentBufferIndex = 0;

		clearMarker();
	    }

	    public int numByteBuffers() {
		return d_bbArray.Count;
	    }

	    public virtual int size() {
		return !d_isOpen ? 0 : d_prevBuffesrsNumBytes + d_currentBuffer.Position;
	    }

	    //  INTERNAL HELPER METHODS

	    private void getNewBuffer(int minSize) {
		// When the current buffer is the last one, a new buffer of at least minSize is appended.
		// Otherwise the first later buffer with minSize bytes free is used, and if none has room a
		// new buffer goes at the end and becomes current.
		if (d_currentBufferIndex == d_bbArray.Count - 1) {
		    addBuffer(minSize);
		    return;
		}

		for (int i = d_currentBufferIndex + 1; i < d_bbArray.Count; ++i) {
		    if (((ByteBuffer) d_bbArray[i]).remaining() >= minSize) {
			d_prevBuffesrsNumBytes += d_currentBuffer.Position;
			d_currentBufferIndex = i;
			d_currentBuffer =
			    (ByteBuffer) d_bbArray[d_currentBufferIndex];
			return;
 		    }
		    
		} 

		addBuffer(minSize);
	    }


	    private void getNewBuffer() {
		// Reuses the next buffer kept from an earlier clear() before allocating a new one.
		if (d_currentBufferIndex < d_bbArray.Count - 1) {
		    d_prevBuffesrsNumBytes += d_currentBuffer.Position;
		    d_currentBuffer =
			(ByteBuffer) d_bbArray[++d_currentBufferIndex];
		    return;			
		} 
		addBuffer();
	    }

	    private void addBuffer() {
		addBuffer(d_bufSize);
	    }

	    private void addBuffer(int size) {
		d_prevBuffesrsNumBytes += d_currentBuffer.Position;
		// A request larger than the configured size gets a buffer of exactly that size; smaller
		// requests get the configured size.
		var bufSize = size > d_bufSize ? size : d_bufSize;
		d_currentBuffer = ByteBuffer.allocate(bufSize);
		d_bbArray.Add(d_currentBuffer);
		d_currentBufferIndex = d_bbArray.Count - 1;
	    }
	}

}
