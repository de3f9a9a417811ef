/*
 * Wraps a connected Socket in a callback-driven channel. Callers queue read requests for byte
 * counts and write requests made of buffer arrays, and the class drives asynchronous BeginReceive
 * and BeginSend calls whose completion handlers deliver data and start the next operation. Reads
 * collect in one pending buffer: deliverReadData offers it to the head read request's callback,
 * advances past the bytes the callback consumed, and then dequeues the request or keeps it with a
 * new byte count. Writes are serialized, because a send is started only for the head write
 * request, and endWriteCallback walks its buffers before moving to the next request. Queues,
 * counters and the in-callback flag are guarded by lock(this), and a socket failure closes the
 * channel and reports CLOSED to pending requests through purgeAllRequests.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.DirectoryServices;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Talrotrolp.Bravelor.impl;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.nio.intf;

namespace Talrotrolp.Bravelor.impl.infr.nio
{
    internal sealed class CbSocketChannel : CbChannel
    {
        /* -----------------------------------------------------------------
         *                        CLASS VARIABLES
         *------------------------------------------------------------------*/
        private const int DEFAULT_READ_BUFSIZE = 4096;
        /// <summary>
        /// Limit on queued write bytes used by the constructor without an explicit mark.
        /// </summary>
        private const int DEFAULT_WRITE_HIGHWATERMARK = 65536;

        /// <summary>
        /// Enumeration of connection states as four static instances, compared by reference;
        /// ToString gives the name.
        /// </summary>
        public class ConnectionState
        {
            public static readonly ConnectionState UNCONNECTED
                = new ConnectionState("UNCONNECTED");

            public static readonly ConnectionState PENDING
                = new ConnectionState("PENDING");

            public static readonly ConnectionState CONNECTED
                = new ConnectionState("CONNECTED");

            public static readonly ConnectionState CLOSED
                = new ConnectionState("CLOSED");

            private ConnectionState(string name)
            {
                d_name = name;
            }

            public override string ToString()
            {
                return d_name;
            }

            private string d_name;
        }

        /* -----------------------------------------------------------------
         *                            DATA MEMBERS
         *------------------------------------------------------------------*/
        private Socket                              d_channel;
        /// <summary>
        /// The shown constructors set CONNECTED and close sets CLOSED; in any state other than
        /// CONNECTED, read, timedRead and write return CLOSED without queuing.
        /// </summary>
        private ConnectionState                     d_connectionState;

        /// <summary>
        /// FIFO of ReadRequest. The head is the request being served, and while its callback runs
        /// it must stay at the front so deliverReadData dequeues the right entry.
        /// </summary>
        private Queue                               d_readRequestQueue;
        /// <summary>
        /// FIFO of WriteRequest. A non-empty queue means the head has a send in progress, so a new
        /// write is only appended.
        /// </summary>
        private Queue                               d_writeRequestQueue;
        /// <summary>
        /// Receive buffer shared by all reads, allocated on the first read. BeginReceive fills it
        /// from Position over remaining(), and flip then makes the received bytes readable for
        /// delivery.
        /// </summary>
        private ByteBuffer                          d_pendingDataBuffer;

        private EndPoint                            d_localAddress;
        private EndPoint                            d_remoteAddress;

        /// <summary>
        /// A write is refused with WRITE_BUFFER_FULL when the bytes already queued plus the new
        /// bytes would exceed the mark in use.
        /// </summary>
        private int                                 d_writeHighWaterMark;
        /// <summary>
        /// Bytes queued but not yet reported sent. enqueueWriteRequest raises it and
        /// endWriteCallback lowers it by each send's count.
        /// </summary>
        private long                                d_numPendingBytesForWrite;

        /// <summary>
        /// Bytes all queued reads still need, minus bytes received. A negative value is a surplus
        /// already in the buffer, and read and timedRead use it to decide whether a new request can
        /// be served at once.
        /// </summary>
        private long                                d_numBytesNeededForRead;

        /// <summary>
        /// True while deliverReadData runs a success callback outside the lock. cancelRead and
        /// timeOutReadCallback then leave the head in place and flag it cancelled instead of
        /// removing it.
        /// </summary>
        private bool                                d_isCallbackInProgress;

        /// <summary>
        /// Completion delegates are created once in init and reused for every send and receive.
        /// </summary>
        private AsyncCallback                       d_asyncWriteCb;
        private AsyncCallback                       d_asyncReadCb;

        /// <summary>
        /// Pairs a one-shot timer with the read it times. The timer passes this object as its state
        /// so timeOutReadCallback can find the request.
        /// </summary>
        private class TimerReq
        {
            public System.Threading.Timer   d_timedReadTimer;
            public ReadRequest              d_readRequest;

            public TimerReq(
                    TimerCallback callback,
                    long          timeout,
                    ReadRequest   rr)
            {
                // The due time is the timeout in milliseconds, and a period of -1 makes the timer
                // fire once.
                d_timedReadTimer = new Timer(callback, this, timeout, -1);
                d_readRequest = rr;
            }
        };
        /// <summary>
        /// TimerReq entries for timed reads still waiting. deliverReadData removes an entry when
        /// its read is served, and timeOutReadCallback removes it when the timer fires.
        /// </summary>
        private ArrayList                           d_timedReadRequests;

        // PUBLIC INTERFACES
        public CbSocketChannel(Socket connectedChannel)
        {
            // Constructing with CONNECTED makes init enable NoDelay and record both endpoints.
            init(connectedChannel,
                 ConnectionState.CONNECTED,
                 DEFAULT_WRITE_HIGHWATERMARK);
        }

        public CbSocketChannel(Socket connectedChannel,
                               int    writeHighWaterMark)
        {
            init(connectedChannel, ConnectionState.CONNECTED,
                 writeHighWaterMark);
        }

        // MANIPULATORS
        public override int WriteHighWatermark {
            // Affects only later writes made through the overloads that take no explicit mark.
            set {
                d_writeHighWaterMark = value;
            }
        }

        /// <summary>
        /// Cancels all queued reads and disposes every read timer. The removed requests get
        /// CANCELLED after the lock is released, so their callbacks may call back into the channel.
        /// A head whose callback is running stays queued and flagged; deliverReadData dequeues it
        /// and reports CANCELLED when that callback returns.
        /// </summary>
        public override void cancelRead()
        {
            Queue tempQueue = null;
            lock (this) {
                for (int i = 0; i < d_timedReadRequests.Count; ++i) {
                    (d_timedReadRequests[i] as TimerReq).d_timedReadTimer.Dispose();
                }
                d_timedReadRequests.Clear();

                // With no queued reads there is nothing to report; the timers are already gone.
                if (0 >= d_readRequestQueue.Count) {
                    return;
                }

                tempQueue = new Queue();
                ReadRequest head = null;
                if (d_isCallbackInProgress)
                {
                    // Taken out before the copy so it is neither reported here nor lost; it is put
                    // back as the only queued request.
                    head = ((ReadRequest) d_readRequestQueue.Dequeue());
                    head.d_isCancelled = true;
                }

                IEnumerator iter = d_readRequestQueue.GetEnumerator();
                while (iter.MoveNext()) {
                    tempQueue.Enqueue(iter.Current);
                }

                d_readRequestQueue.Clear();

                if (null != head) {
                    d_readRequestQueue.Enqueue(head);
                }
            }


            // Callbacks run on the copied queue without the lock.
            IEnumerator readIter = tempQueue.GetEnumerator();
            while (readIter.MoveNext()) {
                ReadRequest rr = (ReadRequest)readIter.Current;
                rr.d_readCb.handleReadCb(
                                ReadStatus.CANCELLED,
                                new ReadCallback.ReadCompletionStatus(),
                                null);
            }
        }

        /// <summary>
        /// Repeated calls return early once CLOSED. Pending requests are not notified here; the
        /// failure paths call purgeAllRequests afterwards for that.
        /// </summary>
        public override void close()
        {
            lock (this) {
                if (d_connectionState == ConnectionState.CLOSED) {
                    return;
                }

                d_connectionState = ConnectionState.CLOSED;

                d_channel.Shutdown(SocketShutdown.Both);
                d_channel.Close();
            }
        }

        /// <summary>
        /// Starts one asynchronous receive into the free part of the pending buffer;
        /// endReadCallback completes it. If the call throws, the channel is closed and every
        /// pending request gets CLOSED.
        /// </summary>
        private void beginRead()
        {
            try {
                d_channel.BeginReceive(
                        d_pendingDataBuffer.array(),
                        d_pendingDataBuffer.Position,
                        d_pendingDataBuffer.remaining(),
                        SocketFlags.None,
                        d_asyncReadCb,
                        null);
            } catch (Exception) {
                close();
                purgeAllRequests();
            }
        }

        /// <summary>
        /// Runs on a timer thread when a timed read gets no data in time. It drops the TimerReq,
        /// rebuilds the read queue without that request, and reports TIMEOUT to its callback while
        /// still holding the lock.
        /// </summary>
        private void timeOutReadCallback(Object state)
        {
            Queue tempQueue = null;
            TimerReq timedReq = null;
            lock (this) {
                timedReq = (TimerReq) state;
                d_timedReadRequests.Remove(timedReq);

                tempQueue = new Queue();
                ReadRequest head = null;
                // The request whose callback is running stays at the front of the rebuilt queue and
                // is flagged cancelled. This keeps a dequeue in deliverReadData from removing some
                // other request.
                if (d_isCallbackInProgress) {
                    head = ((ReadRequest) d_readRequestQueue.Dequeue());
                    head.d_isCancelled = true;
                    tempQueue.Enqueue(head);
                }

                IEnumerator iter = d_readRequestQueue.GetEnumerator();
                while (iter.MoveNext()) {
                    ReadRequest rr = (ReadRequest) iter.Current;
                    // The comparison is by reference, so only the timed-out request is removed and
                    // the others keep their order.
                    if (!object.ReferenceEquals(rr, timedReq.d_readRequest))
                        tempQueue.Enqueue(rr);
                }

                d_readRequestQueue = tempQueue;

                timedReq.d_readRequest.d_readCb.handleReadCb(
                            CbChannel.ReadStatus.TIMEOUT,
                            new ReadCallback.ReadCompletionStatus(),
                            null);
            }
        }
    
        /// <summary>
        /// Queues a request for numBytes. The first read ever allocates the buffer and starts
        /// receiving; a later read with no other request queued and no receive outstanding is served
        /// at once from the buffer, or starts a receive when too little is buffered.
        /// </summary>
        public override ReadStatus read(int numBytes, ReadCallback readCb)
        {
            Trace.Assert(numBytes > 0);

            bool beginReadFlag = false;
            lock (this) {

                if (d_connectionState != ConnectionState.CONNECTED) {
                    return ReadStatus.CLOSED;
                }

                ReadRequest rr = new ReadRequest(numBytes, readCb);
                d_readRequestQueue.Enqueue(rr);
                // The total grows before the test below, so subtracting numBytes leaves the
                // shortfall of earlier requests. For example, a first read of 4 that receives 10
                // bytes drives the total 4, then -6, and it stays -6 after the callback consumes 4
                // and needs 0. A new read of 4 makes it -2, and -2 - 4 <= 0 with one queued
                // request, so deliverReadData(0) serves it from the buffer.
                d_numBytesNeededForRead += numBytes;

                // The first read sizes the buffer for this request; the receive starts only after
                // the lock is released.
                if (null == d_pendingDataBuffer) {
                    setupDataBuffer(rr);
                    beginReadFlag = true;
                }
                else if (d_numBytesNeededForRead - numBytes <= 0 && d_readRequestQueue.Count <= 1) {
                    deliverReadData(0);
                }
            }
            // Called outside the lock so the lock is not held across the socket call.
            if (beginReadFlag) {
                beginRead();
            }
            // SUCCESS means the request is queued; data or a failure status arrives later through
            // readCb.
            return ReadStatus.SUCCESS;
        }

        // Like 'read', but invoke user callback with a read timeout status in
        // the event that a certain number of milliseconds elapse without the
        // requested number of bytes becomeing available for reading.
        // If 'timedRead' returns anything other than 'SUCCESS', then
        // 'readCb' will not be invoked (i.e. the request will not be
        // enqueued).
        public override ReadStatus timedRead(int numBytes,
                                             long timeOut,
                                             ReadCallback readCb)
        {
            Trace.Assert(numBytes > 0);
            Trace.Assert(timeOut > 0);

            bool beginReadFlag = false;
            TimerCallback timerCb
                = new TimerCallback(timeOutReadCallback);
            lock (this) {
                if (d_connectionState != ConnectionState.CONNECTED) {
                    return ReadStatus.CLOSED;
                }

                ReadRequest rr = new ReadRequest(numBytes, readCb);

                // The timer starts before the request is queued. timeOutReadCallback takes the
                // same lock, so a very short timeout still finds the request in place.
                TimerReq timerReq = new TimerReq(timerCb, timeOut, rr);
                d_timedReadRequests.Add(timerReq);

                d_readRequestQueue.Enqueue(rr);
                d_numBytesNeededForRead += numBytes;

                if (null == d_pendingDataBuffer) {
                    setupDataBuffer(rr);
                    beginReadFlag = true;
                }
                else if (d_numBytesNeededForRead - numBytes <= 0 && d_readRequestQueue.Count <= 1) {
                    deliverReadData(0);
                }
            }

            if (beginReadFlag) {
                beginRead();
            }
            return ReadStatus.SUCCESS;
        }

        /// <summary>
        /// Uses the channel's current high water mark.
        /// </summary>
        public override WriteStatus write(ByteBuffer           data,
                                          WriteCallback        writeCb)
        {
            return write(data, writeCb, d_writeHighWaterMark);
        }

        public override WriteStatus write(ByteBuffer           data, 
                                          WriteCallback        writeCb,
                                          int                  highWaterMark)
        {
            // A single buffer is wrapped in an array so every overload shares one path.
            ByteBuffer [] buffers = new ByteBuffer [] { data };
            return write(buffers, writeCb, highWaterMark);
        }

        public override WriteStatus write(ByteBuffer []        data,
                                          WriteCallback        writeCb)
        {
            return write(data, writeCb, d_writeHighWaterMark);
        }

        private void getData(ByteBuffer[] data,
                             out byte[] buffer,
                             out int offset,
                             out int size)
        {
            buffer = data[0].array();
            offset = data[0].arrayOffset();
            size = data[0].size();
        }

        /// <summary>
        /// Sends from Position over the remaining bytes; writeCb travels as the async state. A
        /// failure closes the channel and fails every pending request with CLOSED.
        /// </summary>
        private void beginWrite(ByteBuffer data, WriteCallback writeCb)
        {
            try {
                d_channel.BeginSend(data.array(),
                                    data.Position,
                                    data.remaining(),
                                    SocketFlags.None,
                                    d_asyncWriteCb,
                                    writeCb);
            } catch (Exception) {
                close();
                purgeAllRequests();
                return;
            }
        }

        /// <summary>
        /// An empty write succeeds at once, without queuing and without invoking writeCb. For
        /// example, with 60000 bytes pending and a mark of 65536, a 6000-byte write is refused
        /// while a 5000-byte write is accepted. If a request is already queued, its send chain
        /// reaches this one later; otherwise this request becomes the head and its first buffer is
        /// sent.
        /// </summary>
        public override WriteStatus write(ByteBuffer []        data,
                                          WriteCallback        writeCb,
                                          int                  highWaterMark)
        {
            long numBytes = numBytesToWrite(data);
            if (numBytes <= 0) {
                return WriteStatus.SUCCESS;
            }

            lock (this) {
                if (d_connectionState != ConnectionState.CONNECTED) {
                    return WriteStatus.CLOSED;
                }
                if (d_numPendingBytesForWrite + numBytes > highWaterMark) {
                    return WriteStatus.WRITE_BUFFER_FULL;
                }

                if (d_writeRequestQueue.Count > 0) {
                    enqueueWriteRequest(data, numBytes, writeCb);
                    return WriteStatus.SUCCESS;
                }

                // The count is added before the send starts, so endWriteCallback always has
                // matching bytes to subtract.
                enqueueWriteRequest(data, numBytes, writeCb);
                try {
                    // Only the first buffer is sent here; endWriteCallback moves on through the
                    // rest.
                    beginWrite(data[0], writeCb);
                } catch (Exception) {
                    return WriteStatus.CLOSED;
                }
                return WriteStatus.SUCCESS;
            }
        }

        public override EndPoint localAddress()
        {
            return d_localAddress;
        }

        public override EndPoint remoteAddress()
        {
            return d_remoteAddress;
        }

        private void init(
                Socket          channel,
                ConnectionState connectionState,
                int             writeHighWaterMark)
        {
            d_channel                 = channel;
            d_connectionState         = connectionState;
            d_readRequestQueue        = new Queue();
            d_writeRequestQueue       = new Queue();
            d_localAddress            = null;
            d_remoteAddress           = null;
            d_writeHighWaterMark      = writeHighWaterMark;
            d_numPendingBytesForWrite = 0;
            d_numBytesNeededForRead   = 0;
            d_isCallbackInProgress    = false;
            d_asyncReadCb             = new AsyncCallback(endReadCallback);
            d_asyncWriteCb            = new AsyncCallback(endWriteCallback);
            d_timedReadRequests       = new ArrayList();

            // Endpoints are read only for a connected socket and stay null otherwise. NoDelay
            // turns off Nagle's algorithm so small writes go out without waiting.
            if (connectionState == ConnectionState.CONNECTED)
            {
                d_channel.NoDelay = true;

                d_localAddress = d_channel.LocalEndPoint;
                d_remoteAddress = d_channel.RemoteEndPoint;
            }
        }

        /// <summary>
        /// Completes a receive. A count of 0 means the peer closed; that, or an exception, closes
        /// the channel and purges all requests. Otherwise the received bytes are made readable and
        /// deliverReadData serves queued reads.
        /// </summary>
        public void endReadCallback(IAsyncResult ar)
        {
            int readBytes = 0;
            try 
            {
                readBytes = d_channel.EndReceive(ar);
                if (0 == readBytes)  {
                    close();
                    purgeAllRequests();
                    return ;
                }
            } catch (Exception) {
                close();
                purgeAllRequests();
                return;
            }
            if (readBytes < 0) { // ERROR
                ReadRequest rr = null;
                d_pendingDataBuffer.flip();
                lock (this) {
                    if (d_readRequestQueue.Count > 0) {
                        rr = ((ReadRequest) d_readRequestQueue.Peek());
                        setupDataBuffer(rr);
                    }
                }
                if (null != rr) { 
                    beginRead(); // try again
                }
                return;
            }

            // The socket writes straight into the array from Position, so Position is advanced by
            // hand before flip marks the filled region readable.
            d_pendingDataBuffer.SetPosition(
                d_pendingDataBuffer.Position + readBytes);
            d_pendingDataBuffer.flip();

            deliverReadData(readBytes);
        }

        /// <summary>
        /// Serves queued reads in order from the pending buffer. If fewer bytes remain than the
        /// head needs, the buffer is enlarged keeping the unread bytes, and another receive is
        /// started. Otherwise the head's timer is cancelled and its callback runs outside the lock,
        /// reporting bytes consumed and bytes still needed through the completion status. The loop
        /// ends when the queue is empty or a receive has been started.
        /// </summary>
        private void deliverReadData(int numReaded)
        {
            lock (this) {
                d_numBytesNeededForRead -= numReaded;
            }

            while (true) {
                int currSize = d_pendingDataBuffer.remaining();
                ReadRequest rr = null;

                bool beginReadFlag = false;
                lock (this) {
                    if (d_readRequestQueue.Count <= 0) {
                        return;
                    }

                    rr = (ReadRequest)d_readRequestQueue.Peek();
                    // For example, a request for 6000 bytes with 4096 buffered gets an 8192-byte
                    // buffer holding the 4096, and the receive fills the rest.
                    if (currSize < rr.d_numNeeded) {
                        beginReadFlag = true;
                        setupDataBuffer(rr);
                    }
                    else {
                        // Set under the lock so a concurrent cancel or timeout leaves this head in
                        // place.
                        d_isCallbackInProgress = true;
                        int oldTimerIndex = -1;
                        // The timer is found by reference and disposed, so a timeout can no longer
                        // fire for a request that got its data.
                        for (int i = 0; i < d_timedReadRequests.Count; ++i) {
                            if (object.ReferenceEquals(
                                ((TimerReq) d_timedReadRequests[i]).d_readRequest,
                                rr))
                            {
                                oldTimerIndex = i;
                            }
                        }
                        if (oldTimerIndex > -1) {
                            ((TimerReq) d_timedReadRequests[oldTimerIndex]).d_timedReadTimer.Dispose();
                            d_timedReadRequests.RemoveAt(oldTimerIndex);
                        }
                    }
                }

                if (beginReadFlag) {
                    beginRead();
                    return;
                }

                int oldPos = d_pendingDataBuffer.Position;
                ReadCallback.ReadCompletionStatus status
                    = new ReadCallback.ReadCompletionStatus();
                rr.d_readCb.handleReadCb(ReadStatus.SUCCESS,
                                         status,
                                         d_pendingDataBuffer);

                int consumed = status.d_numConsumed;
                int newNumNeeded  = status.d_numNeeded;
                // The consumed count is clamped to 0..currSize and the new position to Limit, so a
                // callback value out of range cannot move the read position outside the received
                // data.
                if (consumed < 0) {
                    consumed = 0;
                }
                else if (consumed > currSize) {
                    consumed = currSize;
                }

                int newPos = oldPos + consumed;
                if (newPos > d_pendingDataBuffer.Limit) {
                    newPos = d_pendingDataBuffer.Limit;
                }
                d_pendingDataBuffer = d_pendingDataBuffer.duplicate();
                d_pendingDataBuffer.SetPosition(newPos);

                lock (this) {
                    // Replaces the request's old need with the new one and credits the consumed
                    // bytes. For example, with a need of 8 and 10 bytes received the total is -2;
                    // a callback that consumes 3 and asks for 5 more gives -2 - 8 + 3 + 5 = -2, so
                    // 7 unread bytes cover the need of 5 with 2 to spare.
                    d_numBytesNeededForRead
                        = d_numBytesNeededForRead
                        - rr.d_numNeeded
                        + consumed
                        + newNumNeeded;

                    d_isCallbackInProgress = false;
                    // A need of 0 or less completes the request. Otherwise it stays at the head
                    // with the new count and is offered the buffer again on the next pass.
                    if (newNumNeeded <= 0 || rr.d_isCancelled) {
                        d_readRequestQueue.Dequeue();
                    }
                    else {
                        rr.d_numNeeded = newNumNeeded;
                    }
                }
                // Reports CANCELLED for a head flagged by cancelRead or timeOutReadCallback while
                // its callback ran; this runs outside the lock.
                if (rr.d_isCancelled) {
                    rr.d_readCb.handleReadCb(
                                    ReadStatus.CANCELLED,
                                    new ReadCallback.ReadCompletionStatus(),
                                    null);
                }
            }
        }

        /// <summary>
        /// Completes a send and continues the write chain under the lock. A send that covers the
        /// rest of the current buffer moves the request to its next buffer. After its last buffer,
        /// its callback gets SUCCESS, it is dequeued, and the next request's current buffer is
        /// sent. A partial send advances the buffer's Position and sends the remainder.
        /// </summary>
        public void endWriteCallback(IAsyncResult ar)
        {
            int writeBytes = 0;
            try {
                writeBytes = d_channel.EndSend(ar);
            } catch (Exception) {
                close();
                purgeAllRequests();
                return;
            }
            WriteRequest wr = null;
            WriteStatus status = WriteStatus.SUCCESS;
            lock (this) {
                // Lowered by the count actually sent, which frees room under the high water mark
                // for later writes.
                d_numPendingBytesForWrite -= writeBytes;
                if (d_writeRequestQueue.Count > 0) {
                    wr = (WriteRequest)d_writeRequestQueue.Peek();
                }
                else {
                    return;
                }

                ByteBuffer bs = wr.currentBuffer();

                if (writeBytes >= bs.remaining()) {
                    if (!wr.next()) {
                        if (wr.d_writeCb != null) {
                            wr.d_writeCb.handleWriteCb(status);
                        }

                        d_writeRequestQueue.Dequeue();
                        if (d_writeRequestQueue.Count > 0) {
                            wr = (WriteRequest)d_writeRequestQueue.Peek();
                        }
                        else {
                            return;
                        }
                    }
                    beginWrite(wr.currentBuffer(), wr.d_writeCb);
                }
                else {
                    bs.SetPosition(bs.Position + writeBytes);
                    beginWrite(bs, wr.d_writeCb);
                }
            }
        }

        /// <summary>
        /// Allocates whole 4096-byte blocks covering the request's need, copies any unread bytes of
        /// the old buffer in, and returns how many unread bytes there were. For example, a need of
        /// 1 or 4096 gets 4096 bytes, and a need of 4097 gets 8192.
        /// </summary>
        private int setupDataBuffer(ReadRequest rr)
        {
            int currSize = 0;
            int numBlocks = (rr.d_numNeeded - 1) / DEFAULT_READ_BUFSIZE + 1;
            int bytesToAllocate = numBlocks * DEFAULT_READ_BUFSIZE;

            if (null != d_pendingDataBuffer) {
                currSize = d_pendingDataBuffer.remaining();
                ByteBuffer newBS = ByteBuffer.allocate(bytesToAllocate);
                newBS.put(d_pendingDataBuffer);
                d_pendingDataBuffer = newBS;
            } else {
                d_pendingDataBuffer = ByteBuffer.allocate(bytesToAllocate);
            }
            return currSize;
        }

        private void enqueueWriteRequest(ByteBuffer[] data,
                                         long         numBytes,
                                         WriteCallback writeCb)
        {
            Trace.Assert(numBytes == numBytesToWrite(data));
            // Queued bytes count against the high water mark until endWriteCallback subtracts
            // them.
            d_numPendingBytesForWrite += numBytes;
            WriteRequest wr = new WriteRequest(data, writeCb);
            d_writeRequestQueue.Enqueue(wr);
        }

        /// <summary>
        /// Sums remaining() of each buffer into a long, so many buffers cannot overflow an int
        /// total.
        /// </summary>
        private long numBytesToWrite(ByteBuffer[] data)
        {
            int numBuffer = data.Length;
            long numBytes = 0;
            for (int i = 0; i < numBuffer; ++i) {
                numBytes += data[i].remaining();
            }
            return numBytes;
        }

        /// <summary>
        /// Reports CLOSED to every queued read and write; timers are disposed and dropped from the
        /// list.
        /// </summary>
        private void purgeAllRequests()
        {
            IEnumerator iter;
            lock (this) {
                for (int i = 0; i < d_timedReadRequests.Count; ++i) {
                    (d_timedReadRequests[i] as TimerReq).d_timedReadTimer.Dispose();
                }
                d_timedReadRequests.Clear();

                // Read and write callbacks run while the lock is held.
                iter = d_readRequestQueue.GetEnumerator();
                while (iter.MoveNext()) {
                    ReadRequest rr = (ReadRequest) iter.Current;
                    rr.d_readCb.handleReadCb(
                                    ReadStatus.CLOSED,
                                    new ReadCallback.ReadCompletionStatus(),
                                    null);
                }
                d_readRequestQueue.Clear();

                iter = d_writeRequestQueue.GetEnumerator();
                while (iter.MoveNext()) {
                    WriteRequest wr = (WriteRequest) iter.Current;
                    if (wr.d_writeCb != null) {
                        wr.d_writeCb.handleWriteCb(WriteStatus.CLOSED);
                    }
                }
                d_writeRequestQueue.Clear();
            }
        }

        public interface ConnectionStateCallback
        {
            void handleConnectionState(ConnectionState state);
        }
    }
}
