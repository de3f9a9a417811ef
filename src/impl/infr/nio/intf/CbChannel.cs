/*
 * Declares the abstract contract for a callback-driven byte channel. Callers ask to read a number
 * of bytes, with or without a timeout, and the data comes back through a ReadCallback. Writes of
 * one ByteBuffer or an array of them report through a WriteCallback. Status types describe the
 * outcome of each direction, and every operation is abstract, so subclasses set the behaviour.
 */
using System.Net;

using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.nio.intf
{
    abstract class CbChannel
    {
        /// <summary>
        /// A fixed set of named values compared by reference: the private constructor leaves the
        /// four static fields as the only instances.
        /// </summary>
        public class WriteStatus 
        {
            private string d_name;
        
            private WriteStatus(string name) 
            {
                d_name = name;
            }
        
            /// <summary>
            /// Returns the name given at construction, so WriteStatus.CLOSED prints as "CLOSED".
            /// </summary>
            public override string ToString()
            {
                return d_name;
            }
        
            public static readonly WriteStatus SUCCESS = new WriteStatus("SUCCESS");
            public static readonly WriteStatus CANCELLED = new WriteStatus("CANCELLED");
            public static readonly WriteStatus CLOSED = new WriteStatus("CLOSED");
            public static readonly WriteStatus WRITE_BUFFER_FULL = new WriteStatus("WRITE_BUFFER_FULL");
        }

        public enum ReadStatus
        {
            SUCCESS, TIMEOUT, CLOSED, DEADPEER, CANCELLED    
        }

        public abstract class ReadCallback
        {
            /// <summary>
            /// Public mutable fields passed to handleReadCb along with the data; nothing in this
            /// type assigns them.
            /// </summary>
            public class ReadCompletionStatus
            {
                public int d_numNeeded;
                public int d_numConsumed;
            }
        
            public abstract void handleReadCb(ReadStatus readStatus, 
                                       ReadCompletionStatus completionStatus,
                                       ByteBuffer data);
        }

        public interface WriteCallback
        {
            void handleWriteCb(WriteStatus writeStatus);
        }

        /// <summary>
        /// Gives back a ReadStatus directly and also takes a callback, so a caller may need to
        /// handle both.
        /// </summary>
        public abstract ReadStatus read(int numBytes, ReadCallback readCb);

        public abstract ReadStatus timedRead(int numBytes,
                                             long timeOut,
                                             ReadCallback readCb);

        public abstract void cancelRead();

        public abstract WriteStatus write(ByteBuffer data,
                                          WriteCallback writeCb);

        /// <summary>
        /// The overloads with highWaterMark take a per-call limit in addition to the value set
        /// through WriteHighWatermark.
        /// </summary>
        public abstract WriteStatus write(ByteBuffer data, 
                                          WriteCallback writeCb,
                                          int highWaterMark);

        public abstract WriteStatus write(ByteBuffer[] data, 
                                          WriteCallback writeCb);
    
        public abstract WriteStatus write(ByteBuffer[] data, 
                                          WriteCallback writeCb,
                                          int highWaterMark);

        public abstract void close();

        public abstract EndPoint localAddress();
    
        public abstract EndPoint remoteAddress();

        /// <summary>
        /// Write-only: it has no getter, so the current value cannot be read back through this
        /// type.
        /// </summary>
        public abstract int WriteHighWatermark {
             set;
        }
    }
}
