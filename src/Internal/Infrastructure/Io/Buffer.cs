using System;
using System.Linq;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io
{
    /// <summary>
    /// A container for data of a specific primitive type.
    /// </summary>
    /// <remarks>
    /// <p>
    /// A buffer is a linear, finite sequence of elements of a specific
    /// primitive type.  Aside from its content, the essential properties of a
    /// buffer are its capacity, limit, and position:
    /// 
    /// <ul>
    /// 
    ///   <li><p> A buffer's <i>capacity</i> is the number of elements it
    ///   contains.  The capacity of a buffer is never negative and never
    ///   changes.  </p></li>
    /// 
    ///   <li><p> A buffer's <i>limit</i> is the index of the first element that
    ///   should not be read or written.  A buffer's limit is never negative
    ///   and is never greater than its capacity.  </p></li>
    /// 
    ///   <li><p> A buffer's <i>position</i> is the index of the next element to
    ///   be read or written.  A buffer's position is never negative and is
    ///   never greater than its limit.  </p></li>
    /// 
    /// </ul>
    /// </p>
    /// 
    /// <p>
    /// Buffers are not safe for use by multiple concurrent threads. If a
    /// buffer is to be used by more than one thread then access to the buffer
    /// should be controlled by appropriate synchronization.
    /// </p>
    /// </remarks>
    internal abstract class Buffer {
        // Invariants: mark <= position <= limit <= capacity
        private int mark = -1;

        /// <summary>
        /// Capacity is checked first. Limit and position are stored as given, without comparing
        /// them to each other. A negative mark means no mark, and a mark past the position is
        /// rejected.
        /// </summary>
        internal Buffer(int mark, int position, int limit, int capacity) {
            if (capacity < 0) {
                throw new ArgumentException("Capacity must be 0 or more.");
            }
            Capacity = capacity;
            Limit = limit;
            Position = position;
            // A mark of -1 or below leaves the buffer unmarked.
            if (mark >= 0) {
                if (mark > position) {
                    throw new ArgumentException(
                            string.Format("Can't set mark:({0}) past current position({1}).", mark, position));
                }

                this.mark = mark;
            }                        
        }

        /// <summary>
        /// Get Capacity of this buffer.
        /// </summary>
        public int Capacity {
            get;
            private set;
        }

        /// <summary>
        /// Get Position of this buffer.
        /// </summary>
        public int Position {
            get;
            private set;
        }

        /// <summary>
        /// Get Limit of this buffer.
        /// </summary>
        public int Limit {
            get;
            private set;
        }

        public Buffer SetPosition(int newPosition) {
            if (newPosition > Limit || newPosition < 0)
                throw new ArgumentOutOfRangeException("newPosition", string.Format("newPosition out of range [0-{0}]", Limit));

            Position = newPosition;
            // A mark beyond the new position would break mark <= position, so it is dropped.
            if (mark > Position) {
                mark = -1;
            }
            return this;
        }

        public Buffer SetLimit(int newLimit) {
            if (newLimit > Capacity || newLimit < 0) {
                throw new ArgumentException(
                        string.Format("Invalid new limit : {0}.", newLimit));
            }

            Limit = newLimit;

            // When the limit shrinks, the position is pulled back to the limit. For example, with
            // position 8, SetLimit(5) moves the position to 5.
            if (Position > Limit) {
                Position = Limit;
            }
            if (mark > Limit) {
                mark = -1;
            }

            return this;
        }

        public Buffer Mark() {
            mark = Position;
            return this;
        }

        /// <summary>
        /// Reset goes back to the saved mark and keeps the mark. It throws if no mark is set or the
        /// mark was dropped.
        /// </summary>
        public Buffer Reset() {
            int m = mark;
            if (m < 0) {
                throw new InvalidMarkException();
            }

            Position = m;

            return this;
        }

        public Buffer Clear() {
            Position = 0;
            Limit = Capacity;
            mark = -1;
            return this;
        } 

        /// <summary>
        /// Flip switches from writing to reading. The limit becomes the number of elements written,
        /// for example 12, and reading then starts at 0.
        /// </summary>
        public Buffer Flip() {
            Limit = Position;
            Position = 0;
            mark = -1;
            return this;
        }

        public Buffer Rewind() {

            Position = 0;
            mark = -1;
            return this;
        }

        public int Remaining() {
            return Limit - Position;
        }

        public bool HasRemaining() {
            return (Position < Limit);
        }

        internal static void CheckBounds(int off, int len, int size) {
            // The bitwise OR is negative if any term is negative. That happens when off or len is
            // negative, when off + len overflows, or when the range passes size. For example,
            // off=8, len=4, size=10 throws.
            if ((off | len | (off + len) | (size - (off + len))) < 0) {
                throw new ArgumentOutOfRangeException("off");
            }
        }

        internal int NextGetIndex() {
            if (Position >= Limit) {
                throw new System.IO.IOException("Underflow");
            }
            // The current position is returned and then moved forward by one.
            return Position++;
        }

        /// <summary>
        /// nb is the width in bytes of the value being read. The check runs before the position
        /// moves, so a read that fails leaves the position unchanged.
        /// </summary>
        internal int NextGetIndex(int nb) {
            // The check is written as a subtraction rather than Position + nb > Limit, so it
            // cannot overflow when nb is large.
            if (Limit - Position < nb) {
                throw new System.IO.IOException("Underflow");
            }
            int p = Position;
            Position += nb;
            return p;
        }

        /// <summary>
        /// A write reports overflow with an IOException rather than BufferOverflowException.
        /// </summary>
        internal int NextPutIndex() {
            if (Position >= Limit) {
                throw new System.IO.IOException("Overflow");
            }
            return Position++;
        }

        internal int NextPutIndex(int nb) {
            if (Limit - Position < nb) {
                throw new System.IO.IOException("Overflow");
            }
            int p = Position;
            Position += nb;
            return p;
        }
    
        internal int CheckIndex(int i) {
            if ((i < 0) || (i >= Limit)) {
                throw new ArgumentOutOfRangeException("i");
            }
            return i;
        }
    
        /// <summary>
        /// The check is written as nb &gt; Limit - i, so i + nb never overflows. The check ignores
        /// the position and is only bounded by the limit.
        /// </summary>
        internal int CheckIndex(int i, int nb) {
            if ((i < 0) || (nb > Limit - i)) {
                throw new ArgumentOutOfRangeException("i");
            }
            return i;
        }

        internal int MarkValue() {
            return mark;
        }
    }
}
