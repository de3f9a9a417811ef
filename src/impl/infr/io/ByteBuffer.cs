/*
 * A byte buffer over a byte array, with position, limit, capacity and mark held by the Buffer base
 * class. Every buffer index passes through ix, which adds offset to reach the backing array, so
 * slice and duplicate share one array while each keeps its own cursor. Relative gets and puts take
 * their index from nextGetIndex or nextPutIndex, which advance the position. Absolute gets and
 * puts validate the index with checkIndex and leave the position alone. Multi-byte values go
 * through Bits in big-endian order.
 */
using System;

namespace Talrotrolp.Bravelor.impl.infr.io
{
    class ByteBuffer : Buffer
    {
        /// <summary>
        /// Backing array; it is null only through the four-argument constructor, which is why
        /// hasArray, array and arrayOffset check for null.
        /// </summary>
        private byte[] hb;
        private int offset;
        internal bool nativeByteOrder;
        internal bool bigEndian = true;

        ByteBuffer(int mark, int pos, int lim, int cap,
                   byte[] hb, int offset)
                : base(mark, pos, lim, cap)
        {
            this.hb = hb;
            this.offset = offset;
        }

        ByteBuffer(int mark, int pos, int lim, int cap)
            : this(mark, pos, lim, cap, null, 0)
        {
        }

        public static ByteBuffer allocate(int capacity)
        {
            // Negative capacity throws; otherwise the buffer starts at position 0 with limit equal
            // to capacity.
            if (capacity < 0)
                throw new ArgumentException();
            return new ByteBuffer(-1, 0, capacity, capacity, new byte[capacity], 0);
        }

        public static ByteBuffer wrap(byte[] array, int offset, int length)
        {
            try
            {
                // wrap of a 10-byte array with offset 2 and length 5 gives position 2, limit 7,
                // capacity 10 and array offset 0, so buffer indexes still match array indexes. An
                // ArgumentException from construction is rethrown as IndexOutOfRangeException with
                // the same message.
                return new ByteBuffer(-1, offset, offset + length, array.Length, array, 0);
            }
            catch (ArgumentException ex)
            {
                throw new IndexOutOfRangeException(ex.Message);
            }
        }

        public static ByteBuffer wrap(byte[] array)
        {
            return wrap(array, 0, array.Length);
        }

        public ByteBuffer slice() {
            // The slice's index 0 is this buffer's current position: with position 3, limit 10 and
            // offset 0, the slice gets capacity 7 and offset 3, and writes through either buffer
            // are seen by both.
            return new ByteBuffer(-1, 0, remaining(), remaining(),
                    hb, Position + offset);
        }

        public ByteBuffer duplicate() {
            // Copies mark, position, limit and capacity but shares the array and offset, so
            // content changes are shared while the cursors move independently.
            return new ByteBuffer(markValue(), Position, Limit, Capacity,
                    hb, offset);
        }

        /// <summary>
        /// Counts bytes from index 0 up to the position. On a fresh slice or allocated
        /// buffer this equals the bytes written.
        /// </summary>
        public int size()
        {
            return Position;
        }

        protected internal int ix(int i) {
            return i + offset;
        }

        public byte get() {
            return hb[ix(nextGetIndex())];
        }

        public ByteBuffer put(byte b) {
            hb[ix(nextPutIndex())] = b;
            return this;
        }

        public byte get(int index) {
            return hb[ix(checkIndex(index))];
        }

        public ByteBuffer put(int index, byte b) {
            hb[ix(checkIndex(index))] = b;
            return this;
        }

        public ByteBuffer get(byte[] dst, int offset, int length) {
            checkBounds(offset, length, dst.Length);
            // Throws BufferUnderflowException before copying if fewer than length bytes remain;
            // otherwise the position advances by length.
            if (length > remaining())
                throw new BufferUnderflowException();
            System.Array.Copy(hb, ix(Position),
                       dst, offset, length);
            SetPosition(Position + length);
            return this;
        }

        public ByteBuffer get(byte[] dst) {
            return get(dst, 0, dst.Length);
        }

        public ByteBuffer put(ByteBuffer src) {
            // Copying a buffer into itself is rejected.
            if (src == this)
                throw new ArgumentException();
            int n = src.remaining();
            if (n > remaining())
                throw new BufferOverflowException();
            // Each buffer's own offset applies, and after the copy both positions have moved by n.
            System.Array.Copy(src.hb, src.ix(src.Position),
                       hb, ix(Position), n);
            src.SetPosition(src.Position + n);
            SetPosition(Position + n);
            return this;
        }

        public virtual ByteBuffer put(byte[] src, int offset, int length) {
            checkBounds(offset, length, src.Length);
            if (length > remaining())
                throw new BufferOverflowException();
            int end = offset + length;
            // Goes through put(byte) one byte at a time, so each byte advances the position; the
            // remaining check above guarantees none overflows.
            for (int i = offset; i < end; i++)
                this.put(src[i]);
            return this;
        }

        public ByteBuffer put(byte[] src) {
            return put(src, 0, src.Length);
        }

        public bool hasArray() {
            return hb != null;
        }

        public byte[] array() {
            if (hb == null)
                throw new NotSupportedException();
            return hb;
        }

        public int arrayOffset() {
            if (hb == null)
                throw new NotSupportedException();
            return offset;
        }

        public ByteBuffer compact() {
            // Moves the bytes between position and limit to index 0: with position 4 and limit 10,
            // six bytes move, the position becomes 6 and the limit becomes capacity. Array.Copy
            // handles the overlapping ranges.
            System.Array.Copy(hb, ix(Position), hb, ix(0), remaining());
            SetPosition(remaining());
            SetLimit(Capacity);
            return this;
        }

        public override String ToString() {
            return string.Format("{0}[pos={1} lim={2} cap={3}]",
                             GetType().FullName, Position, Limit, Capacity);
        }

        public ByteOrder order() {
            return bigEndian ? ByteOrder.BIG_ENDIAN : ByteOrder.LITTLE_ENDIAN;
        }

        public ByteBuffer order(ByteOrder bo) {
            // Only records the order and clears nativeByteOrder.
            bigEndian = (bo == ByteOrder.BIG_ENDIAN);
            nativeByteOrder = false;
            return this;
        }

        public short getShort() {
            // Reads the two bytes at the position and advances it by 2.
            return Bits.getShort(hb, ix(nextGetIndex(2)));
        }

        public ushort getUshort()
        { 
            return Bits.getUshort(hb, ix(nextGetIndex(2)));
        }

        public ByteBuffer putShort(short value) {
            Bits.putShort(hb, ix(nextPutIndex(2)), value);
            return this;
        }

        public short getShort(int index) {
            return Bits.getShort(hb, ix(checkIndex(index, 2)));
        }

        public ByteBuffer putShort(int index, short value) {
            Bits.putShort(hb, ix(checkIndex(index, 2)), value);
            return this;
        }

        public int getInt() {
            return Bits.getInt(hb, ix(nextGetIndex(4)));
        }

        public ByteBuffer putInt(int value) {
            Bits.putInt(hb, ix(nextPutIndex(4)), value);
            return this;
        }

        public int getInt(int index) {
            return Bits.getInt(hb, ix(checkIndex(index, 4)));
        }

        public ByteBuffer putInt(int index, int value) {
            Bits.putInt(hb, ix(checkIndex(index, 4)), value);
            return this;
        }
 
        public long getLong() {
            return Bits.getLong(hb, ix(nextGetIndex(8)));
        }

        public ByteBuffer putLong(long value) {
            Bits.putLong(hb, ix(nextPutIndex(8)), value);
            return this;
        }

        public long getLong(int index) {
            return Bits.getLong(hb, ix(checkIndex(index, 8)));
        }

        public ByteBuffer putLong(int index, long value) {
            Bits.putLong(hb, ix(checkIndex(index, 8)), value);
            return this;
        }

        public float getFloat() {
            return Bits.getFloat(hb, ix(nextGetIndex(4)));
        }

        public ByteBuffer putFloat(float value) {
            Bits.putFloat(hb, ix(nextPutIndex(4)), value);
            return this;
        }

        public float getFloat(int index) {
            return Bits.getFloat(hb, ix(checkIndex(index, 4)));
        }

        public ByteBuffer putFloat(int index, float value) {
            Bits.putFloat(hb, ix(checkIndex(index, 4)), value);
            return this;
        }

        public double getDouble() {
            return Bits.getDouble(hb, ix(nextGetIndex(8)));
        }

        public ByteBuffer putDouble(double value) {
            Bits.putDouble(hb, ix(nextPutIndex(8)), value);
            return this;
        }

        public double getDouble(int index) {
            return Bits.getDouble(hb, ix(checkIndex(index, 8)));
        }

        public ByteBuffer putDouble(int index, double value) {
            Bits.putDouble(hb, ix(checkIndex(index, 8)), value);
            return this;
        }

        public override bool Equals(Object obj) {
            if (Object.ReferenceEquals(this, obj))
                return true;

            ByteBuffer that = obj as ByteBuffer;
            if (that == null)
                return false;

            // Only the remaining bytes are compared, so buffers at different positions with the
            // same remaining content are equal.
            if (this.remaining() != that.remaining())
                return false;

            int p = this.Position;
            int lim = this.Limit - 1;
            int j = that.Limit - 1;

            // Walks both regions backward from their last byte, with lim indexing this buffer and
            // j the other.
            while (lim >= p)
            {
                if (this.hb[this.ix(lim)] != that.hb[that.ix(j)])
                    return false;
                lim--;
                j--;
            }
            return true;
        }

        public override int GetHashCode() {
            if (hb == null)
                return 0;
            // Packs the remaining bytes four at a time, low byte first, into e, and folds e into h
            // as h * 17 + e each time a new group begins; with no bytes remaining it returns 0.
            int h = 0;
            int p = Position;
            int e = 0;
            for (int i = p; i < Limit; i++) {
                int j = (i - p) % 4;
                if (j == 0)
                {
                    h = h * 17 + e;
                    e = 0;
                }
                // Bytes are unsigned, so shifting them does not spread sign bits.
                e |= this.hb[ix(i)] << (8 * j);
            }
            return h;
        }
    }
}
