/*
 * Caches recently received payloads so they can be replayed later, either from a given payload
 * onward or by topic sequence number. Each add stores one payload in a shared circular buffer
 * under a running payload sequence number and links it from the previous newest payload. It also
 * records, in a per-topic circular buffer, which payload carries each topic sequence number.
 * Lookups read the topic buffer first and accept an entry only if the payload buffer still holds a
 * payload with the recorded sequence number. A running byte total rises on each add and falls
 * through the payload buffer's expiration callback, and once it reaches the configured maximum,
 * add asks the buffer to enforce limits.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// All mutable state (topic map, payload buffer, sequence counter and byte total) is guarded by
    /// the instance lock. The cache's public methods take that lock, and add, find and both iterate
    /// overloads delegate to virtual *Locked variants that expect the caller to hold it. The
    /// expiration callback changes the byte total from inside append, which runs under that same
    /// lock during add.
    /// </summary>
    internal class TickBufferCache
    {
        /// <summary>
        /// Mutable pair of topic id and topic sequence number; the setters let TopicAndSeqNoList
        /// reuse instances instead of allocating a new one per add.
        /// </summary>
        public class TopicAndSeqNo
        {
            private long d_topicId;
            private int d_seqNo;
            public TopicAndSeqNo(long topicId, int seqNo)
            {
                d_topicId = topicId;
                d_seqNo = seqNo;
            }

            public long getTopicId() { return d_topicId; }
            public void setTopicId(long topicId) { d_topicId = topicId; }
            public int getSeqNo() { return d_seqNo; }
            public void setSeqNo(int seqNo) { d_seqNo = seqNo; }
        }
        
        /// <summary>
        /// Reusable list of topic/sequence pairs passed to add. Entries are preallocated and
        /// overwritten in place, so only the first getCount() entries of getList() are current.
        /// </summary>
        public class TopicAndSeqNoList
        {
            private const int INITIAL_SIZE = 16;
            private readonly List<TopicAndSeqNo> d_list = new List<TopicAndSeqNo>(16);

            /// <summary>
            /// Number of slots in use; slots at or beyond this index keep stale values from earlier
            /// use.
            /// </summary>
            private int d_count;
            
            public TopicAndSeqNoList()
            {
                // Fills the list with 16 placeholder pairs so add can always overwrite an existing
                // slot rather than append.
                enlarge(INITIAL_SIZE);
            }

            public void add(long topicId, int seqNo)
            {
                // When every slot is in use the list doubles, e.g. the 17th add grows it from 16
                // to 32 slots before writing slot 16.
                if (d_count == d_list.Count)
                {
                    enlarge(d_list.Count * 2);
                }
                TopicAndSeqNo o = d_list[d_count++];
                o.setTopicId(topicId);
                o.setSeqNo(seqNo);
            }

            /// <summary>
            /// Only rewinds the count; the old pair objects stay in the list and are overwritten by
            /// later adds, so nothing is freed.
            /// </summary>
            public void reset()
            {
                d_count = 0;
            }

            /// <summary>
            /// Returns the whole backing list including stale slots; callers such as addLocked read
            /// only indices below getCount().
            /// </summary>
            public IList<TopicAndSeqNo> getList()
            {
                return d_list;
            }

            public int getCount()
            {
                return d_count;
            }

            /// <summary>
            /// Sets the capacity, then appends zeroed placeholders until the list holds newSize
            /// entries; the loop starts at the current count so existing entries are kept.
            /// </summary>
            private void enlarge(int newSize)
            {
                d_list.Capacity = newSize;
                for (int i = d_list.Count; i < newSize; i++)
                {
                    d_list.Add(new TopicAndSeqNo(0, 0));
                }
            }
        }

        /// <summary>
        /// Per-topic record linking a topic sequence number to the sequence number of the payload
        /// that carried it.
        /// </summary>
        public class TopicPayloadInfo
        {
            private int d_topicSeqNo;
            private int d_payloadSeqNo;

            public TopicPayloadInfo()
            {
                d_topicSeqNo = 0;
                d_payloadSeqNo = 0;
            }

            public TopicPayloadInfo(int topicSeqNo, int payloadSeqNo)
            {
                d_topicSeqNo = topicSeqNo;
                d_payloadSeqNo = payloadSeqNo;
            }

            public int getTopicSeqNo() { return d_topicSeqNo; }
            public void setTopicSeqNo(int topicSeqNo) { d_topicSeqNo = topicSeqNo; }
            public int getPayloadSeqNo() { return d_payloadSeqNo; }
            public void setPayloadSeqNo(int payloadSeqNo) { d_payloadSeqNo = payloadSeqNo; }
        }

        /// <summary>
        /// One cached payload with its payload sequence number and a link to the payload added
        /// after it, so payloads form a forward chain in arrival order that iterate(PayloadInfo,
        /// ...) walks.
        /// </summary>
        public class PayloadInfo
        {
            private int d_seqNo;
            /// <summary>
            /// Set when the following payload is added; null on the newest payload.
            /// </summary>
            private PayloadInfo d_next;

            private MessageType d_messageType;
            private int d_payloadSize;
            private ByteBuffer[] d_payload;

            public PayloadInfo(MessageType messageType, int payloadSize, ByteBuffer[] payload)
            {
                d_messageType = messageType;
                d_payloadSize = payloadSize;
                d_payload = payload;
                d_next = null;
                // The real sequence number is assigned by addLocked after construction.
                d_seqNo = 0;
            }

            public int getSeqNo() { return d_seqNo; }
            public void setSeqNo(int seqNo) { d_seqNo = seqNo; }

            public PayloadInfo getNext() { return d_next; }
            public void setNext(PayloadInfo next) { d_next = next; }

            public MessageType getMessageType() { return d_messageType; }
            public void setMessageType(MessageType messageType) { d_messageType = messageType; }
            public int getPayloadSize() { return d_payloadSize; }

            public ByteBuffer[] getPayload() { return d_payload; }
            public void setPayload(ByteBuffer[] d_payload) { this.d_payload = d_payload; }
        }

        /// <summary>
        /// Initial capacity given to every circular buffer when the four-argument constructor is
        /// used.
        /// </summary>
        private const int INITIAL_BUFFER_SIZE = 128;
        public const int DEFAULT_PAYLOAD_LIMIT = 104857600; // 100MB, the limit is not strict

        private readonly Logger logger;
        /// <summary>
        /// Threshold at which addLocked asks the payload buffer to enforce limits; the payload that
        /// crosses it is still added.
        /// </summary>
        private readonly int    d_maxTotalPayloadSize; // in bytes
        /// <summary>
        /// Passed as the expiration interval to the payload buffer and to every topic buffer.
        /// </summary>
        private readonly int    d_expirationInterval; // in milliseconds
        private readonly int    d_initialBufferSize;
        /// <summary>
        /// Sum of the sizes of payloads added and not yet reported expired; raised in addLocked and
        /// lowered by AnonymousExpirationCallback.
        /// </summary>
        private int             d_totalPayloadSize; // in bytes

        /// <summary>
        /// Topic id mapped to that topic's buffer of TopicPayloadInfo, keyed by topic sequence
        /// number; an entry is created on a topic's first use and no code here removes it.
        /// </summary>
        private readonly Dictionary<Int64, CircularBuffer<TopicPayloadInfo>> d_topicMap =
            new Dictionary<Int64, CircularBuffer<TopicPayloadInfo>>();
        private CircularBuffer<PayloadInfo> d_payloadBuffer;
        /// <summary>
        /// Sequence number of the newest payload; it stays 0 for the first payload and increments
        /// for each later one.
        /// </summary>
        private int                   d_payloadSeqNo;
        
        /// <summary>
        /// Supplies the millisecond timestamps passed to append.
        /// </summary>
        private ITimeSource           d_timeSource;

        /// <summary>
        /// Leaves the buffers, logger and time source null, so add, find and payloadBufferSize need
        /// one of the other constructors.
        /// </summary>
        public TickBufferCache()
        {
        }

        public TickBufferCache(int expirationInterval, int maxTotalPayloadSize, ITimeSource timeSource,
            LoggerCreator loggerCreator) : this(expirationInterval, maxTotalPayloadSize, timeSource, INITIAL_BUFFER_SIZE, loggerCreator)
        {
        }


        public TickBufferCache(int expirationInterval, int maxTotalPayloadSize, ITimeSource timeSource,
            int initialBufferSize, LoggerCreator loggerCreator)
        {
            d_maxTotalPayloadSize = maxTotalPayloadSize;
            d_expirationInterval = expirationInterval;
            d_initialBufferSize = initialBufferSize;
            logger = loggerCreator.Create("TickBufferCache");

            // Only the payload buffer gets an expiration callback, because only payload sizes are
            // counted in d_totalPayloadSize.
            d_payloadBuffer = new CircularBuffer<PayloadInfo>(d_expirationInterval,
                new AnonymousExpirationCallback(this), d_initialBufferSize);
            // A null time source falls back to the system UTC clock in milliseconds since the Unix
            // epoch.
            d_timeSource = timeSource ?? new AnonymousTimeSource();
        }

        public void add(TopicAndSeqNoList topicAndSeqNoList, MessageType messageType,
            int payloadSize, ByteBuffer[] payload)
        {
            lock (this)
            {
                addLocked(topicAndSeqNoList, messageType, payloadSize, payload);
            }
        }

        /// <summary>
        /// Expects the caller to hold the instance lock. Appends the payload once, then records it
        /// for every topic in the list under that topic's own sequence number, all with the same
        /// timestamp.
        /// </summary>
        public virtual void addLocked(TopicAndSeqNoList topicAndSeqNoList, MessageType messageType,
            int payloadSize, ByteBuffer[] payload)
        {
            PayloadInfo payloadInfo = new PayloadInfo(messageType, payloadSize, payload);

            // The lead is the newest payload; null means the buffer is empty, and then the new
            // payload keeps the current counter value instead of incrementing it.
            PayloadInfo lead = d_payloadBuffer.get(d_payloadBuffer.lead());
            if (lead != null)
            {
                Trace.Assert(d_payloadSeqNo == lead.getSeqNo());
                // Chains the new payload after the lead and takes the next number, e.g. a lead
                // numbered 41 gives the new payload 42.
                lead.setNext(payloadInfo);
                d_payloadSeqNo++;
            }
            payloadInfo.setSeqNo(d_payloadSeqNo);

            long seconds = d_timeSource.currentTimeMillis();
            // Decided before the new size is added: with a 100-byte maximum, a total of 90 and a
            // 10-byte payload, 90 + 10 >= 100, so limits are enforced on this append.
            bool enforceLimits = d_totalPayloadSize + payloadSize >= d_maxTotalPayloadSize;
            // Raised before append, so expirations reported during append subtract from a total
            // that already includes this payload; the assert below checks the result is not
            // negative.
            d_totalPayloadSize += payloadSize;
            d_payloadBuffer.append(d_payloadSeqNo, payloadInfo, seconds, enforceLimits);
            Trace.Assert(0 <= d_totalPayloadSize);
            logger.Verbose("Add new payload with payloadSeqNo= {0}, timestamp= {1}, new payload buffer size {2}, totalPayloadSize= {3}",
                d_payloadSeqNo, seconds, d_payloadBuffer.size(), d_totalPayloadSize);

            // Only the first getCount() entries are read, since later slots of the list hold stale
            // pairs.
            for (int i = 0; i < topicAndSeqNoList.getCount(); i++)
            {
                TopicAndSeqNo topicAndSeqNo = topicAndSeqNoList.getList()[i];
                long topicId = topicAndSeqNo.getTopicId();
                CircularBuffer<TopicPayloadInfo> topicInfo = null;
                // A topic seen for the first time gets its own buffer, with no expiration
                // callback.
                if (!d_topicMap.TryGetValue(topicId, out topicInfo))
                {
                    topicInfo = new CircularBuffer<TopicPayloadInfo>(d_expirationInterval, null, d_initialBufferSize);
                    d_topicMap[topicId] = topicInfo;
                }
                // Keyed by the topic sequence number and storing both numbers, so lookups can
                // confirm that the slot they read belongs to the requested topic sequence number;
                // topic buffers never enforce limits.
                topicInfo.append(topicAndSeqNo.getSeqNo(), new TopicPayloadInfo(topicAndSeqNo.getSeqNo(), payloadInfo.getSeqNo()),
                    seconds, false);
                logger.Verbose("Add topic= {0}, topicSeqNo= {1} , payloadSeqNo= {2}, timestamp= {3}, new topic buffer size = {4}",
                    topicId, topicAndSeqNo.getSeqNo(), payloadInfo.getSeqNo(), seconds, topicInfo.size());
            }
        }

        public PayloadHandleAndSeqNo find(Int64 topic, int seqNo, PayloadInfo hint)
        {
            lock (this)
            {
                return findLocked(topic, seqNo, hint);
            }
        }

        /// <summary>
        /// Expects the caller to hold the lock. Looks up the payload for seqNo on the topic, falls
        /// back to the topic's trail entry, and then returns either that payload or hint depending
        /// on their order. The returned sequence number is the topic sequence number of the payload
        /// found, even when hint is returned instead, and is null when the topic is unknown or
        /// nothing was found.
        /// </summary>
        public virtual PayloadHandleAndSeqNo findLocked(Int64 topic, int seqNo, PayloadInfo hint)
        {
            int? sequenceNumber = null;
            CircularBuffer<TopicPayloadInfo> topicInfo = null;
            if (!d_topicMap.TryGetValue(topic, out topicInfo))
            {
                logger.Info("find(topic= {0}, seqNo= {1}, hint= {2}) : unknown topic", topic, seqNo, hint);
                // For an unknown topic, the hint comes back unchanged with a null sequence number.
                return new PayloadHandleAndSeqNo(hint, sequenceNumber);
            }

            TopicPayloadInfo topicPayloadInfo = topicInfo.get(seqNo);
            PayloadInfo payloadInfo = null;
            // first try is because we are updating our own structures and are in sync the data
            if (topicPayloadInfo != null && topicPayloadInfo.getTopicSeqNo() == seqNo)
            {
                // sanity check on the message
                PayloadInfo retVal = d_payloadBuffer.get(topicPayloadInfo.getPayloadSeqNo());
                // The payload buffer must still hold a payload whose own sequence number matches
                // the recorded one; otherwise the topic entry points at a payload that is no
                // longer cached, and the entry is ignored.
                if (retVal != null && retVal.getSeqNo() == topicPayloadInfo.getPayloadSeqNo())
                {
                    payloadInfo = retVal;
                    sequenceNumber = topicPayloadInfo.getTopicSeqNo();
                }
            }
            
            //Slow Attempt - Retry with current trail
            if (payloadInfo == null)
            {
                // Falls back to the topic's trail entry, so the result can carry a topic sequence
                // number different from the one requested.
                TopicPayloadInfo trailTopicPayloadInfo = topicInfo.get(topicInfo.trail());
                if (trailTopicPayloadInfo != null)
                {
                    // sanity check on the message
                    PayloadInfo retVal = d_payloadBuffer.get(trailTopicPayloadInfo.getPayloadSeqNo());
                    if (retVal != null && retVal.getSeqNo() == trailTopicPayloadInfo.getPayloadSeqNo())
                    {
                        payloadInfo = retVal;
                        sequenceNumber = trailTopicPayloadInfo.getTopicSeqNo();
                    }
                }
            }

            if (null != payloadInfo)
            {
                logger.Verbose("find(topic={0}, seqNo={1}, hint={2}): found the matching payload with payloadSeqNo={3}",
                topic, seqNo, hint, payloadInfo.getSeqNo());
            }
            else
            {

                logger.Verbose("find(topic={0}, seqNo={1}, hint={2}): failed to find the matching payload", topic, seqNo, hint);
            }

            // The found payload wins when there is no hint or when SequenceNumbersAreOrdered(hint,
            // found) is false; otherwise the caller's hint is kept.
            if (payloadInfo != null &&
                (null == hint || !NumberUtils.SequenceNumbersAreOrdered(hint.getSeqNo(), payloadInfo.getSeqNo())))
            {
                return new PayloadHandleAndSeqNo(payloadInfo, sequenceNumber);
            }
            else
            {
                return new PayloadHandleAndSeqNo(hint, sequenceNumber);
            }
        }

        public int iterate(PayloadInfo start, IterationCallback iterationCallback)
        {
            lock (this)
            {
                return iterateLocked(start, iterationCallback);
            }
        }

        /// <summary>
        /// Expects the caller to hold the lock. Follows next links from start, so it reaches
        /// payloads of every topic added after start. The count includes the payload whose callback
        /// returned false, e.g. stopping on the third payload returns 3.
        /// </summary>
        public virtual int iterateLocked(PayloadInfo start, IterationCallback iterationCallback)
        {
            bool shouldContinue = true;
            int count = 0;
            for (PayloadInfo payload = start; null != payload && shouldContinue; payload = payload.getNext())
            {
                shouldContinue = iterationCallback.execute(payload.getMessageType(), payload.getPayloadSize(),
                    payload.getPayload());
                count++;
            }
            return count;
        }

        public int iterate(Int64 topic, int topicSeqNo, IterationCallback iterationCallback)
        {
            lock (this)
            {
                return iterateLocked(topic, topicSeqNo, iterationCallback);
            }
        }

        /// <summary>
        /// Expects the caller to hold the lock. Walks the topic's sequence numbers from a start
        /// point up to the lead and delivers each payload that is still cached; count and first
        /// cover only the payloads actually delivered.
        /// </summary>
        public virtual int iterateLocked(Int64 topic, int topicSeqNo, IterationCallback iterationCallback)
        {
            CircularBuffer<TopicPayloadInfo> topicInfo = null;
            if (!d_topicMap.TryGetValue(topic, out topicInfo))
            {
                logger.Info("{0}(topic={1}, seqNo={2}): unknown topic", "iterateLocked", topic, topicSeqNo);
                return 0;
            }

            // Starts at topicSeqNo when SequenceNumbersAreOrdered(trail, topicSeqNo) holds,
            // otherwise at the trail.
            int seqNo = NumberUtils.SequenceNumbersAreOrdered(topicInfo.trail(), topicSeqNo)
                ? topicSeqNo
                : topicInfo.trail();
            int lead = topicInfo.lead();
            bool shouldContinue = true;
            int count = 0;
            int first = 0;

            // Runs while SequenceNumbersAreOrdered(lead, seqNo) is false and the callback has not
            // asked to stop; a payload whose callback returns false is still counted.
            for (;
                !NumberUtils.SequenceNumbersAreOrdered(lead, seqNo) && shouldContinue;
                seqNo++)
            {
                TopicPayloadInfo topicPayloadInfo = topicInfo.get(seqNo);
                // Slots for which SequenceNumbersAreOrdered(seqNo, stored topic sequence number)
                // is true are skipped, as are payloads the payload buffer no longer holds under
                // the recorded number.
                if (topicPayloadInfo != null &&
                    !NumberUtils.SequenceNumbersAreOrdered(seqNo, topicPayloadInfo.getTopicSeqNo()))
                {
                    PayloadInfo payloadInfo = d_payloadBuffer.get(topicPayloadInfo.getPayloadSeqNo());
                    if (payloadInfo != null && payloadInfo.getSeqNo() == topicPayloadInfo.getPayloadSeqNo())
                    {
                        if (0 == count)
                        {
                            // Remembered only for the log message below.
                            first = topicPayloadInfo.getTopicSeqNo();
                        }
                        count++;
                        shouldContinue = iterationCallback.execute(payloadInfo.getMessageType(),
                            payloadInfo.getPayloadSize(), payloadInfo.getPayload());
                    }
                }
            }
            
            if ( count > 0 )
            {
                logger.Verbose(
                "find(topic={0}, topicSeqNo={1}): found {2} matching payloads starting topic Sequence number {3}",
                topic, topicSeqNo, count, first);
            }
            else
            {
                logger.Verbose(
                "find(topic={0}, topicSeqNo={1}): found {2} matching payloads",
                topic, topicSeqNo, count);
            }
            
            return count;
        }

        public int topicCount()
        {
            lock (this)
            {
                return d_topicMap.Count;
            }
        }

        /// <summary>
        /// Unlike find and iterate, an unknown topic here throws ArgumentException instead of
        /// logging and returning.
        /// </summary>
        public int topicBufferSize(Int64 topic)
        {
            lock (this)
            {
                CircularBuffer<TopicPayloadInfo> topicInfo = null;

                if (!d_topicMap.TryGetValue(topic, out topicInfo))
                {
                    throw new ArgumentException("Unknown topic");
                }
                return topicInfo.size();
            }
        }

        public int payloadBufferSize()
        {
            lock (this)
            {
                return d_payloadBuffer.size();
            }
        }

        /// <summary>
        /// Result of find: the payload to start from (either the one found or the hint) and a topic
        /// sequence number that may be null.
        /// </summary>
        public class PayloadHandleAndSeqNo
        {
            private PayloadInfo d_payloadInfo;
            private int? d_seqNo;

            public PayloadHandleAndSeqNo(PayloadInfo payloadInfo, int? seqNo)
            {
                d_payloadInfo = payloadInfo;
                d_seqNo = seqNo;
            }

            public PayloadInfo payloadInfo()
            {
                return d_payloadInfo;
            }

            public int? seqNo()
            {
                return d_seqNo;
            }
        }

        /// <summary>
        /// Callback for both iterate overloads; returning false stops the walk after the current
        /// payload.
        /// </summary>
        public interface IterationCallback
        {
            bool execute(MessageType messageType, int payloadSize, ByteBuffer[] payload);
        }

        /// <summary>
        /// Attached to the payload buffer. On each expiration it reads the payload by sequence
        /// number and subtracts its size from the owning cache's total; if get returns null,
        /// nothing is subtracted.
        /// </summary>
        private class AnonymousExpirationCallback : CircularBuffer<PayloadInfo>.ExpirationCallback
        {
            private TickBufferCache d_instance;

            public AnonymousExpirationCallback(TickBufferCache instance)
            {
                this.d_instance = instance;
            }

            public void elementExpired(int seqNo)
            {
                PayloadInfo payload = d_instance.d_payloadBuffer.get(seqNo);
                if (payload != null)
                {
                    d_instance.d_totalPayloadSize -= payload.getPayloadSize();
                }
            }
        }

        private class AnonymousTimeSource : ITimeSource, IDisposable
        {
            public long currentTimeMillis()
            {
                // Milliseconds since 1970-01-01, taken from the difference of the two tick counts
                // divided by 10,000 ticks per millisecond.
                return ((DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond);
            }

            public DateTime getDateTime()
            {
                return DateTime.UtcNow;
            }
            /// <summary>
            /// Holds no resources, so disposing does nothing.
            /// </summary>
            public void Dispose() { }
        }

    }
}
