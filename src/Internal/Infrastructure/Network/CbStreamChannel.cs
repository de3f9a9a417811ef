/*
 * Wraps a connected System.IO.Stream as a queued, callback-driven channel. Read and TimedRead
 * queue requests. The request at the head of the queue triggers a stream read into
 * pendingDataBuffer. HandleReadData and DeliverReadData then pass the buffered bytes to each
 * queued callback in order, and each callback reports through ReadCompletionStatus how many bytes
 * it consumed and how many more it needs. Writes are checked against a high watermark and queued
 * as enumerators over buffer arrays; ContinueWrite chains each completed buffer to the next, so
 * only one stream write is in flight at a time. The queues, flags and counters are all guarded by
 * key, and Close disposes the stream and reports Closed to outstanding readers through the async
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Talrotrolp.Bravelor.Internal.Infrastructure.Compression.Zlib;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network
{
    internal class CbStreamChannel : ICbStreamChannel, ICbChannel
    {
        /// <summary>
        /// Nesting limit for inline read processing: while a thread's nestedIoCount is below this,
        /// a read that finished synchronously has its continuation run on the same thread; at this
        /// depth the continuation is queued instead and the stack unwinds.
        /// </summary>
        private const int DefaultForceAsyncCount = 50;
        /// <summary>
        /// Read buffers are sized in whole multiples of this value; see SetupDataBuffer.
        /// </summary>
        private const int DefaultReadBufferSize = 4096;
        /// <summary>
        /// Write refuses data with WriteBufferFull when queued unsent bytes plus the new bytes
        /// would exceed this.
        /// </summary>
        private const int DefaultWriteHighWatermark = 65536; // 64k

        private readonly ITimerEventManagerFactory timerEventManagerFactory;
        private readonly IAsyncDispatcher asyncDispatcher;
        private readonly EndPoint localAddress;
        private readonly EndPoint remoteAddress;
        /// <summary>
        /// Only the head request is served; later requests wait until the head's callback reports
        /// NumNeeded &lt;= 0 or the head has expired.
        /// </summary>
        private readonly Queue<ReadRequest> readRequestQueue;
        /// <summary>
        /// One entry per accepted Write call, each an enumerator already moved to its first buffer;
        /// the head's Current is the buffer whose stream write is in flight.
        /// </summary>
        private readonly Queue<IEnumerator<ByteBuffer>> writeRequestQueue;
        /// <summary>
        /// Timers of TimedRead requests not yet satisfied, expired or purged; entries are matched
        /// to requests by reference.
        /// </summary>
        private readonly List<TimerReq> timedReadRequests;
        private readonly Logger logger;
        /// <summary>
        /// Lock for the queues, timer list, flags, pendingDataBuffer swaps and
        /// numPendingBytesForWrite; callbacks are invoked after it is released.
        /// </summary>
        private readonly object key;

        private System.IO.Stream channel;
        /// <summary>
        /// Set by Close and never cleared; the Stream setter and both failure handlers check it so
        /// they do nothing further after a close.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// True from construction until the first Close; Read, TimedRead and Write check it under
        /// the lock to refuse new work.
        /// </summary>
        private volatile bool isConnected;
        /// <summary>
        /// After Flip, the bytes from Position to Limit are received and not yet consumed;
        /// SetupDataBuffer replaces it with a buffer in fill mode before each stream read.
        /// </summary>
        private ByteBuffer pendingDataBuffer;
        private int writeHighWaterMark;
        /// <summary>
        /// Bytes accepted by Write and not yet written; ContinueWrite subtracts each buffer once
        /// its stream write completes.
        /// </summary>
        private long numPendingBytesForWrite;
        /// <summary>
        /// Per-thread depth of ReadAsync calls that are currently on the stack.
        /// </summary>
        private readonly ThreadLocal<int> nestedIoCount = new ThreadLocal<int>();

        /// <summary>
        /// Uses the 64k default watermark and the default inline-read nesting limit.
        /// </summary>
        public CbStreamChannel(
            System.IO.Stream connectedChannel,
            ITimerEventManagerFactory timerEventManagerFactory,
            IAsyncDispatcher asyncDispatcher,
            EndPoint localEndpoint,
            EndPoint remoteEndpoint,
            LoggerCreator loggerCreator) : this(connectedChannel, timerEventManagerFactory, asyncDispatcher,
            localEndpoint, remoteEndpoint, loggerCreator, DefaultWriteHighWatermark,
            DefaultForceAsyncCount)
        {
        }

        /// <summary>
        /// The stream must already be connected, because isConnected starts true; the timer factory
        /// and dispatcher must be non-null.
        /// </summary>
        public CbStreamChannel(
            System.IO.Stream connectedChannel,
            ITimerEventManagerFactory timerEventManagerFactory,
            IAsyncDispatcher asyncDispatcher,
            EndPoint localEndpoint,
            EndPoint remoteEndpoint,
            LoggerCreator loggerCreator,
            int writeHighWaterMark,
            int forceAsyncCount = DefaultForceAsyncCount)
        {
            Precondition.ParameterNotNull(timerEventManagerFactory, nameof(timerEventManagerFactory));
            Precondition.ParameterNotNull(asyncDispatcher, nameof(asyncDispatcher));
            this.logger = loggerCreator.Create("CbStreamChannel");
            this.channel = connectedChannel;
            this.timerEventManagerFactory = timerEventManagerFactory;
            this.asyncDispatcher = asyncDispatcher;
            this.isConnected = true;
            this.readRequestQueue = new Queue<ReadRequest>();
            this.writeRequestQueue = new Queue<IEnumerator<ByteBuffer>>();
            this.localAddress = null;
            this.remoteAddress = null;
            this.writeHighWaterMark = writeHighWaterMark;
            this.numPendingBytesForWrite = 0L;
            this.timedReadRequests = new List<TimerReq>();
            this.localAddress = localEndpoint;
            this.remoteAddress = remoteEndpoint;
            this.ForceAsyncCount = forceAsyncCount;
            this.key = new object();
        }

        /// <summary>
        /// A new value applies only to later Write calls that do not pass their own watermark.
        /// </summary>
        public int WriteHighWatermark
        {
            get => writeHighWaterMark;
            set => writeHighWaterMark = value;
        }

        public System.IO.Stream Stream
        {
            get => channel;
            // Replaces the stream under the lock; if the channel is already closed, the new stream
            // is disposed immediately but is still stored.
            set
            {
                lock (key)
                {
                    if (isClosed)
                    {
                        value.Dispose();
                    }
                    channel = value;
                }
            }
        }

        /// <summary>
        /// Compared with nestedIoCount in ReadAsync to choose inline or queued continuations.
        /// </summary>
        public int ForceAsyncCount { get; }

        /// <summary>
        /// Disposes the stream only on the first call, since isConnected is cleared then.
        /// PurgeAllRequests runs on every call, after the lock is released.
        /// </summary>
        public void Close()
        {
            logger.Info("CbStreamChannel was closed, all read requests are getting closed");
            lock (key)
            {
                isClosed = true;
                if (isConnected)
                {
                    isConnected = false;
                    channel.Dispose();
                }
            }
            PurgeAllRequests();
        }

        /// <summary>
        /// Returns Closed if already closed; otherwise the request is queued and its callback is
        /// invoked later, or before return when enough bytes are already buffered and it is at the
        /// head of the queue.
        /// </summary>
        public ReadStatus Read(int numBytes, ReadCallback readCb)
        {
            logger.Verbose("Read was invoked, numBytes: {0}", numBytes);
            var readAsync = false;
            var deliverNow = false;
            lock (key)
            {
                if (!isConnected)
                {
                    return ReadStatus.Closed;
                }
                var readRequest = new ReadRequest(numBytes, readCb);
                readRequestQueue.Enqueue(readRequest);
                // Only the first queued request starts a network read, unless buffered data
                // already satisfies it; later ones wait until DeliverReadData reaches them.
                if (readRequestQueue.Count == 1)
                {
                    // Example: 10 buffered bytes and numBytes 8 means delivery happens right away,
                    // outside the lock, without touching the stream; with 5 buffered bytes, the 5
                    // are carried into a new buffer and a stream read is started.
                    if (pendingDataBuffer != null && pendingDataBuffer.Remaining() >= numBytes)
                    {
                        deliverNow = true;
                    }
                    else
                    {
                        // This is the first read request.
                        // we need to ask for read event from the eventManager
                        SetupDataBuffer(readRequest);
                        readAsync = true;
                    }
                }
                else if (numBytes <= 0 && readRequestQueue.Count <= 1)
                {
                    DeliverReadData(0);
                }
            }
            if (deliverNow)
            {
                DeliverReadData(0);
            }
            // ReadAsync reports Closed if starting the stream read throws; otherwise the result is
            // Success even though data arrives later.
            return readAsync ? ReadAsync() : ReadStatus.Success;
        }

        /// <summary>
        /// Works like Read, but it also arms a timer so the callback receives Timeout if the
        /// request is not satisfied in time. A non-positive timeOut fails at once, and nothing is
        /// queued.
        /// </summary>
        public ReadStatus TimedRead(int numBytes, long timeOut, ReadCallback readCb)
        {
            logger.Verbose("TimedRead was invoked, numBytes: {0}, timeOut: {1}", numBytes, timeOut);
            if (timeOut <= 0)
            {
                logger.Warning("Read timed out: {0}", timeOut);
                return ReadStatus.Timeout;
            }
            var readAsync = false;
            var deliverNow = false;
            lock (key)
            {
                if (!isConnected)
                {
                    return ReadStatus.Closed;
                }
                var readRequest = new ReadRequest(numBytes, readCb);
                // The timer hands this TimerReq to TimeOutReadCallback as its state. It is listed
                // before the request is queued, so DeliverReadData can find and cancel it.
                var timedReq = new TimerReq(timerEventManagerFactory, TimeOutReadCallback, timeOut, readRequest);
                timedReadRequests.Add(timedReq);
                readRequestQueue.Enqueue(readRequest);
                if (readRequestQueue.Count == 1)
                {
                    if (pendingDataBuffer != null && pendingDataBuffer.Remaining() >= numBytes)
                    {
                        deliverNow = true;
                    }
                    else
                    {
                        // This is the first read request.
                        // we need to ask for read event from the eventManager
                        SetupDataBuffer(readRequest);
                        readAsync = true;
                    }
                }
                else if (numBytes <= 0 && readRequestQueue.Count <= 1)
                {
                    DeliverReadData(0);
                }
            }
            if (deliverNow)
            {
                DeliverReadData(0);
            }
            return readAsync ? ReadAsync() : ReadStatus.Success;
        }

        /// <summary>
        /// Uses the channel's current watermark.
        /// </summary>
        public WriteStatus Write(ByteBuffer data)
        {
            logger.Verbose("Write was invoked, data: {0}", data);
            return Write(data, writeHighWaterMark);
        }

        /// <summary>
        /// Wraps the single buffer so every write goes through the array overload.
        /// </summary>
        public WriteStatus Write(ByteBuffer data, int highWaterMark)
        {
            logger.Verbose("Write was invoked, data: {0}, highWaterMark: {1}", data, highWaterMark);
            return Write(new[] { data }, highWaterMark);
        }

        public WriteStatus Write(ByteBuffer[] data)
        {
            if (Logger.IsLoggable(System.Diagnostics.TraceLevel.Verbose))
            {
                var sb = new StringBuilder();
                foreach (var buf in data)
                {
                    sb.AppendLine(buf.ToString());
                }
                logger.Verbose("Write was invoked, data length: {0}, data: {1}", data.Length, sb);
            }
            return Write(data, writeHighWaterMark);
        }

        public WriteStatus Write(ByteBuffer[] data, int highWaterMark)
        {
            if (Logger.IsLoggable(System.Diagnostics.TraceLevel.Verbose))
            {
                var sb = new StringBuilder();
                foreach (var buf in data)
                {
                    sb.AppendLine(buf.ToString());
                }
                logger.Verbose("Write was invoked, highWaterMark: {0}, data length: {1}, data: {2}", highWaterMark, data.Length, sb);
            }
            // The total is the sum of every buffer's remaining bytes; a zero total succeeds
            // without queuing or checking the connection.
            var numBytes = NumBytesToWrite(data);
            if (numBytes <= 0)
            {
                return WriteStatus.Success;
            }
            lock (key)
            {
                if (!isConnected)
                {
                    return WriteStatus.Closed;
                }
                // Example: 60000 bytes pending, 8000 new and a watermark of 65536 gives 68000 >
                // 65536, so nothing is queued; with nothing pending, a write larger than the
                // watermark is refused.
                if (numPendingBytesForWrite + numBytes > highWaterMark)
                {
                    return WriteStatus.WriteBufferFull;
                }
                // A stream write is already in flight, so this request waits; ContinueWrite starts
                // it after earlier requests finish.
                if (writeRequestQueue.Count > 0)
                {
                    // only enqueue this write request when there are other write requests
                    // already in the write queue so that the pending async request can be
                    // finished first
                    EnqueueWriteRequest(data, numBytes);
                    return WriteStatus.Success;
                }

                // The queue was empty, so this request becomes the head and its first buffer is
                // written now, outside the lock.
                EnqueueWriteRequest(data, numBytes);
            }
            return WriteAsync(data[0]);
        }

        public EndPoint LocalAddress()
        {
            logger.Verbose("LocalAddress was invoked {0}",localAddress);
            return localAddress;
        }

        public EndPoint RemoteAddress()
        {
            logger.Verbose("RemoteAddress was invoked {0}", remoteAddress);
            return remoteAddress;
        }

        /// <summary>
        /// Summed as long across all buffers so large arrays do not overflow int.
        /// </summary>
        private static long NumBytesToWrite(ByteBuffer[] data)
        {
            return data.Sum(x => x.Remaining());
        }

        /// <summary>
        /// Reads into pendingDataBuffer from its Position up to its Limit and routes the result to
        /// HandleReadData; a faulted task or a synchronous exception closes the channel.
        /// </summary>
        private ReadStatus ReadAsync()
        {
            try
            {
                nestedIoCount.Value++;
                var readTask = channel.ReadAsync(pendingDataBuffer.Array(),
                    pendingDataBuffer.Position, pendingDataBuffer.Remaining());
                var taskContinuationOptions = TaskContinuationOptions.RunContinuationsAsynchronously;
                // Example with the default 50: each inline completion nests another ReadAsync, so
                // the 50th nested call sees a count of 50, which is not below 50, and its
                // continuation is queued to the default scheduler instead.
                if (readTask.Status == TaskStatus.RanToCompletion && nestedIoCount.Value < ForceAsyncCount)
                {
                    logger.Verbose("Forcing sync network data processing");
                    taskContinuationOptions = TaskContinuationOptions.ExecuteSynchronously;
                }
                readTask.ContinueWith(antecedent =>
                {
                    if (antecedent.IsFaulted)
                    {
                        CloseOnReadFailure(antecedent.Exception);
                        return;
                    }
                    HandleReadData(antecedent.Result);
                }, default, taskContinuationOptions, TaskScheduler.Default);
            }
            catch (Exception e)
            {
                CloseOnReadFailure(e);
                return ReadStatus.Closed;
            }
            finally
            {
                // When the continuation ran inline, this runs only after the whole nested delivery
                // chain has returned.
                nestedIoCount.Value--;
            }
            return ReadStatus.Success;
        }

        /// <summary>
        /// Timer callback: under the lock, it disposes the timer and returns if DeliverReadData or
        /// PurgeAllRequests already cancelled it; otherwise it marks the request expired so
        /// DeliverReadData drops it when it reaches the head.
        /// </summary>
        private void TimeOutReadCallback(object state)
        {
            var timedReq = (TimerReq)state;
            lock (key)
            {
                using (timedReq.Timer)
                {
                    if (timedReq.IsCancelled)
                    {
                        return;
                    }
                    timedReadRequests.Remove(timedReq);
                    timedReq.ReadRequest.IsExpired = true;
                }
            }
            // Even if we've timed out, we still need to send the data to the
            // client, too, to ensure that there isn't an infinite loop. For
            // example, consider the case when the network server is sending
            // back protocol data. If the client wanted the first 100
            // bytes to determine the session and the network server sends
            // only 75 bytes, the client will never process those bytes
            // unless we send in the short read. (we don't have a timeout
            // on our first byte read for exactly that reason).
            timedReq.ReadRequest.ReadCb(ReadStatus.Timeout, new ReadCompletionStatus(), null);
        }

        /// <summary>
        /// Writes the buffer's remaining bytes; on completion ContinueWrite advances to the next
        /// buffer, and a fault or synchronous exception closes the channel.
        /// </summary>
        private WriteStatus WriteAsync(ByteBuffer data)
        {
            try
            {
                channel.WriteAsync(data.Array(), data.Position,
                    data.Remaining()).ContinueWith(antecedent =>
                    {
                        if (antecedent.IsFaulted)
                        {
                            CloseOnWriteFailure(antecedent.Exception);
                            return;
                        }
                        ContinueWrite();
                    }, default, TaskContinuationOptions.RunContinuationsAsynchronously, TaskScheduler.Default);
            }
            catch (Exception e)
            {
                CloseOnWriteFailure(e);
                return WriteStatus.Closed;
            }
            return WriteStatus.Success;
        }

        /// <summary>
        /// Logs and closes only when the channel is not already closed, so failures of writes still
        /// in flight after a close stay silent.
        /// </summary>
        private void CloseOnWriteFailure(Exception e)
        {
            lock (key)
            {
                if (isClosed)
                {
                    // Already closed so nothing to do
                    return;
                }
            }
            logger.Error("Failed to write", e);
            Close();
        }

        /// <summary>
        /// Handles a completed stream read: 0 bytes means the peer ended the stream, and the
        /// channel closes; a positive count makes the new bytes readable and serves queued
        /// requests.
        /// </summary>
        private void HandleReadData(int numRead)
        {
            try
            {
                if (numRead == 0)
                {
                    // Close reports Closed to every request still waiting that has not already
                    // timed out.
                    logger.Info("Peer closed connection");
                    Close();
                    return;
                }
                if (numRead < 0)
                {
                    ReadRequest readRequest = null;
                    pendingDataBuffer.Flip();
                    lock (key)
                    {
                        if (readRequestQueue.Count > 0)
                        {
                            readRequest = readRequestQueue.Peek();
                            // Reset pendingDataBuffer for ReadRequest
                            SetupDataBuffer(readRequest);
                        }
                    }
                    if (readRequest != null)
                    {
                        ReadAsync();
                    }
                    return;
                }
                // Example: 10 carried-over bytes leave Position at 10; reading 100 more moves it
                // to 110, and Flip exposes all 110 bytes for delivery.
                pendingDataBuffer.SetPosition(pendingDataBuffer.Position + numRead);
                pendingDataBuffer.Flip();
                DeliverReadData(numRead);
            }
            catch (ObjectDisposedException)
            {
                // Since there is an asynchronous network I/O in flight,
                // it is possible this may be attempted after the client
                // has closed and disposed the socket. Note that we can't
                // check "isClosed" prior to this because, of course, both
                // this method and "close" are synchronizing on key.
                // Hence, this catch block is to protect against that condition.
                logger.Debug("Ignoring data read callback invocation because the  stream is already disposed.");
            }
            catch (Exception e)
            {
                CloseOnReadFailure(e);
            }
        }

        private void CloseOnReadFailure(Exception e)
        {
            lock (key)
            {
                if (isClosed)
                {
                    // Already closed so nothing to do
                    return;
                }
            }
            logger.Error("Failed to read", e);
            Close();
        }

        /// <summary>
        /// Serves queued requests from pendingDataBuffer until the queue is empty or the head needs
        /// more bytes than are buffered, in which case it starts another stream read and returns.
        /// </summary>
        private void DeliverReadData(int numReaded)
        {
            while (true)
            {
                ReadRequest currentRequest;
                var numBytesReadable = pendingDataBuffer.Remaining();
                var needMoreData = false;
                ReadCompletionStatus status;
                ByteBuffer buffer;
                int numConsumed, numNeeded, endPosition;

                lock (key)
                {
                    if (readRequestQueue.Count <= 0)
                    {
                        break;
                    }

                    currentRequest = readRequestQueue.Peek();
                    // This request already received Timeout from TimeOutReadCallback, so it is
                    // dropped without a callback.
                    if (currentRequest.IsExpired)
                    {
                        readRequestQueue.Dequeue();
                        continue;
                    }

                    // If there is a request with numBytes <= 0, we just call
                    // back with an empty byte buffer, so don't need to check
                    // the number of readable bytes.
                    if (numBytesReadable < currentRequest.NumNeeded)
                    {
                        // The unread bytes are carried into a buffer sized for NumNeeded, and the
                        // same head request is checked again when the next read completes.
                        SetupDataBuffer(currentRequest);
                        needMoreData = true;
                    }
                    else
                    {
                        // Cancel its read timer so we don't fire a read timer
                        // after we've satisfied it.

                        var foundIdx = timedReadRequests.FindIndex(timedReq => ReferenceEquals(timedReq.ReadRequest, currentRequest));


                        if (foundIdx > -1)
                        {
                            // Setting IsCancelled under the lock stops a TimeOutReadCallback that
                            // is waiting on the lock from also reporting Timeout for this request.
                            var timedReq = timedReadRequests[foundIdx];
                            timedReq.IsCancelled = true;
                            timedReq.Timer.Dispose();
                            timedReadRequests.RemoveAt(foundIdx);
                        }
                    }
                }

                // The stream read is started outside the lock; the new data comes back through
                // HandleReadData.
                if (needMoreData)
                {
                    ReadAsync();
                    return;
                }

                var startPosition = pendingDataBuffer.Position;

                status = new ReadCompletionStatus();
                // The callback gets a duplicate of pendingDataBuffer so that
                // pendingDataBuffer itself is guarded, without copying the byte array.
                buffer = pendingDataBuffer.Duplicate();
                // The callback runs without the lock held and fills status with the bytes it
                // consumed and the bytes it still needs.
                currentRequest.ReadCb(ReadStatus.Success, status, buffer);
                numConsumed = status.NumConsumed;
                numNeeded = status.NumNeeded;

                // Fix NumConsumed
                if (numConsumed < 0)
                {
                    // Clamps to 0 through the readable count, e.g. 30 reported with 20 readable
                    // becomes 20, so the position never moves backward or past the data.
                    numConsumed = 0;
                }
                else if (numConsumed > numBytesReadable)
                {
                    numConsumed = numBytesReadable;
                }
                endPosition = startPosition + numConsumed;
                // A second guard so SetPosition never receives a position beyond the buffer's
                // Limit.
                if (endPosition > pendingDataBuffer.Limit)
                {
                    endPosition = pendingDataBuffer.Limit;
                }
                pendingDataBuffer.SetPosition(endPosition);

                // Post-process Read Request
                lock (key)
                {
                    // A NumNeeded of zero or less finishes the request; any bytes it left
                    // unconsumed stay in the buffer for the next request.
                    if (numNeeded <= 0)
                    {
                        try
                        {
                            readRequestQueue.Dequeue();
                        }
                        catch (InvalidOperationException)
                        {
                            // Queue is already empty, and likely closed by another thread as result of read timeout
                            logger.Debug("Attempted to dequeue from empty {0}.", "readRequestQueue");
                            // An empty queue is expected only after Close purged it during the
                            // callback, so the exception is rethrown while still connected.
                            if (isConnected)
                            {
                                throw;
                            }
                        }
                        if (readRequestQueue.Count == 0)
                        {
                            break;
                        }
                        continue;
                    }
                    // Example: 20 readable, the callback consumes 5 and asks for 10; the loop sees
                    // 15 readable, which is not less than 10, so the same callback runs again at
                    // once.
                    currentRequest.NumNeeded = numNeeded;
                }
            }
        }

        // This is called when writeAsync is completed.
        // If there are other write request in the writeRequestQueue,
        //   writeAsync should be called to process these async write request.
        private void ContinueWrite()
        {
            // Called after each buffer's stream write completes. Under the lock, it subtracts that
            // buffer from the pending count and moves the head enumerator on; when the enumerator
            // is exhausted, it dequeues that request and moves to the next one.
            try
            {
                IEnumerator<ByteBuffer> curIterator;
                lock (key)
                {
                    // check if there are pending write requests
                    if (writeRequestQueue.Count > 0)
                    {
                        curIterator = writeRequestQueue.Peek();
                    }
                    else
                    {
                        return;
                    }
                    // curIterator is the one at the front of the queue.
                    var byteBuffer = curIterator.Current;
                    // Current is still the buffer that was just written, so its Remaining is the
                    // number of bytes that write sent.
                    numPendingBytesForWrite -= byteBuffer.Remaining();
                    if (!curIterator.MoveNext())
                    {
                        // Proceed to the next request.
                        writeRequestQueue.Dequeue();
                        if (channel is ZlibStream stream)
                        {
                            // Flushed once per completed Write request, after its last buffer, not
                            // after each buffer.
                            stream.FlushDeflater();
                        }

                        if (writeRequestQueue.Count > 0)
                        {
                            curIterator = writeRequestQueue.Peek();
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                // Written outside the lock; its completion calls ContinueWrite again, so buffers
                // go out one at a time in queue order.
                WriteAsync(curIterator.Current);
            }
            catch (Exception e)
            {
                CloseOnWriteFailure(e);
            }
        }

        /// <summary>
        /// Replaces pendingDataBuffer with a fill-mode buffer that holds any unread bytes, followed
        /// by room for NumNeeded rounded up to a multiple of 4096. Examples: 5000 gives
        /// (4999/4096+1)*4096 = 8192; 4096 gives 4096; 0 gives (-1/4096+1)*4096 = 4096, because
        /// integer division truncates toward zero.
        /// </summary>
        private int SetupDataBuffer(ReadRequest rr)
        {
            var numBytesRemaining = 0;
            var roundedUp = ((rr.NumNeeded - 1) / DefaultReadBufferSize + 1) *
                            DefaultReadBufferSize;
            if (pendingDataBuffer != null)
            {
                // Get the remaining data from previous read
                numBytesRemaining = pendingDataBuffer.Remaining();
                // Allocate new buffer
                var newBuffer = ByteBuffer.Allocate(Math.Max(roundedUp, numBytesRemaining));
                // Copy the remaining data to the new buffer
                newBuffer.Put(pendingDataBuffer);
                pendingDataBuffer = newBuffer;
            }
            else
            {
                // Allocate new buffer
                pendingDataBuffer = ByteBuffer.Allocate(roundedUp);
            }
            return numBytesRemaining;
        }

        /// <summary>
        /// Counts the bytes against the watermark, then queues an enumerator already moved to the
        /// first buffer, so ContinueWrite and WriteAsync can read Current directly.
        /// </summary>
        private void EnqueueWriteRequest(ByteBuffer[] data, long numBytes)
        {
            numPendingBytesForWrite += numBytes;
            var iterator = data.AsEnumerable().GetEnumerator();
            if (iterator.MoveNext())
            {
                writeRequestQueue.Enqueue(iterator);
            }
        }

        /// <summary>
        /// Under the lock, cancels and disposes every read timer and clears both queues. Requests
        /// that already timed out are skipped because they were told Timeout. The rest receive
        /// Closed through the async dispatcher, after the lock is released.
        /// </summary>
        private void PurgeAllRequests()
        {
            var readCallbacksToCancel = new Queue<ReadCallback>();
            // purge the pending read requests
            lock (key)
            {
                foreach (var timedReq in timedReadRequests)
                {
                    timedReq.Timer.Dispose();
                    timedReq.IsCancelled = true;
                }
                timedReadRequests.Clear();

                var it = readRequestQueue.GetEnumerator();
                while (it.MoveNext())
                {
                    if (!it.Current.IsExpired)
                    {
                        readCallbacksToCancel.Enqueue(it.Current.ReadCb);
                    }
                }
                readRequestQueue.Clear();
                writeRequestQueue.Clear();
            }
            foreach (var cb in readCallbacksToCancel)
            {
                asyncDispatcher.Dispatch(() =>
                {
                    cb(ReadStatus.Closed, new ReadCompletionStatus(), null);
                });
            }
        }
    }
}
