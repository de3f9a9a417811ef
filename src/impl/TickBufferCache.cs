/*
 * Caches outgoing payloads so that a topic can be replayed from a given topic sequence number.
 * Every add stores one payload in a shared CircularBuffer under a running payload sequence number,
 * links the previous payload to it to form a forward chain, and records in each listed topic's own
 * CircularBuffer which payload carried that topic sequence number. A lookup maps topic and number
 * to a payload, falling back to the topic's oldest cached entry, and iteration walks the chain
 * from there. Payloads expire by age and, once the summed payload size reaches the limit, also by
 * count, while the expiration callback keeps that sum current. Public entry points lock on the
 * instance, and the Locked methods expect the caller to hold that lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.intf;


namespace Talrotrolp.Bravelor.impl
{
internal class TickBufferCache
{
    const int INITIAL_BUFFER_SIZE = 128;
    public const int DEFAULT_PAYLOAD_LIMIT = 104857600; //100 MBytes

    public class TopicAndSeqNo
    {
        public TopicAndSeqNo(long topicId, int seqNo)
        {
            d_topicId = topicId;
            d_seqNo = seqNo;
        }

        public long getTopicId()
        {
            return d_topicId;
        }

        public void setTopicId(long topicId)
        {
            d_topicId = topicId;
        }

        public int getSeqNo()
        {
            return d_seqNo;
        }

        public void setSeqNo(int seqNo)
        {
            d_seqNo = seqNo;
        }
        
        private long d_topicId;
        private int  d_seqNo;        
    };

    /// <summary>
    /// Reusable list of topic and sequence number pairs: reset only sets the count to 0 and add
    /// overwrites pooled entries, so one instance can be refilled per message without new
    /// allocations.
    /// </summary>
    public class TopicAndSeqNoList
    {
        public TopicAndSeqNoList()
        {
            enlarge(INITIAL_SIZE);
        }

        public void add(long topicId, int seqNo)
        {
            // Doubles when full, so the 17th add after construction grows the pool from 16 to 32
            // entries.
            if (d_count == d_list.Count) {
                enlarge(d_list.Count * 2);
            }
            TopicAndSeqNo v = d_list[d_count++];
            v.setTopicId(topicId);
            v.setSeqNo(seqNo);            
        }

        public void reset()
        {
            d_count = 0;
        }

        /// <summary>
        /// Returns the whole pool, including stale entries past getCount(), so readers must stop at
        /// the count as addLocked does.
        /// </summary>
        public IList<TopicAndSeqNo> getList()
        {
            return d_list;
        }

        public int getCount() 
        {
            return d_count;
        }

        private void enlarge(int newSize)
        {
            d_list.Capacity = newSize;
            int oldSize = d_list.Count;
            for (int i = oldSize; i < newSize; i++) 
            {
                d_list.Add(new TopicAndSeqNo(0, 0));
            }
        }

        private const int INITIAL_SIZE = 16;
        private int d_count;
        private List<TopicAndSeqNo> d_list = new List<TopicAndSeqNo>(INITIAL_SIZE);
    };

    /// <summary>
    /// Links one topic sequence number to the payload sequence number that carried it; the topic
    /// number is kept so a lookup can tell whether the slot it read belongs to the number it asked
    /// for.
    /// </summary>
    public class TopicPayloadInfo
    {           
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

        public int getTopicSeqNo()
        {
            return d_topicSeqNo;
        }        

        public void setTopicSeqNo(int topicSeqNo)
        {
            d_topicSeqNo = topicSeqNo;
        }

        public int getPayloadSeqNo() 
        {
            return d_payloadSeqNo;
        }

        public void setPayloadSeqNo(int payloadSeqNo)
        {
            d_payloadSeqNo = payloadSeqNo;
        }
        
        private int d_topicSeqNo;
        private int d_payloadSeqNo;
    };

    /// <summary>
    /// One cached payload; d_next points at the payload added right after it, forming the chain
    /// that iterateLocked follows, and d_seqNo is its number in the payload buffer.
    /// </summary>
    public class PayloadInfo
    {
        public PayloadInfo(int messageType, int payloadSize, ByteBuffer[] payload)
        {
            d_messageType = messageType;
            d_payloadSize = payloadSize;
            d_payload = payload;
            d_next = null;
            d_seqNo = 0;
        }

        public int getSeqNo()
        {
            return d_seqNo;
        }

        public void setSeqNo(int seqNo)
        {
            d_seqNo = seqNo;
        }

        public PayloadInfo getNext()
        {
            return d_next;
        }

        public void setNext(PayloadInfo next)
        {
            d_next = next;
        }

        public int getMessageType()
        {
            return d_messageType;
        }

        public void setMessageType(int messageType)
        {
            d_messageType = messageType;
        }

        public int getPayloadSize()
        {
            return d_payloadSize;
        }

        public ByteBuffer[] getPayload() 
        {
            return d_payload;
        }

        public void setPayload(ByteBuffer[] d_payload)
        {
            this.d_payload = d_payload;
        }
        
        private int d_seqNo;
        private PayloadInfo d_next;
        private int d_messageType;
        private int d_payloadSize;
        private ByteBuffer[] d_payload;
    }
  
    /// <summary>
    /// Does not call init, so the payload buffer, time source and logger stay null.
    /// </summary>
    public TickBufferCache()
    {
    }

    public TickBufferCache(int expirationInterval, int maxTotalPayloadSize,
                    ITimeSource timeSource, int sessionId)
    {
        d_maxTotalPayloadSize = maxTotalPayloadSize;
        d_expirationInterval  = expirationInterval; 
        d_initialBufferSize   = INITIAL_BUFFER_SIZE;
        init(timeSource, sessionId);
    }

    public TickBufferCache(int          expirationInterval,
                      int          maxTotalPayloadSize,
                      ITimeSource  timeSource,
                      int          initialBufferSize,
                      int          sessionId)
    {
        d_maxTotalPayloadSize = maxTotalPayloadSize;
        d_expirationInterval  = expirationInterval; 
        d_initialBufferSize   = initialBufferSize;
        init(timeSource, sessionId);
    }

    /// <summary>
    /// Creates the payload buffer with the callback that subtracts expired sizes, and falls back to
    /// a local-clock time source when none is given; the logger name carries the session id.
    /// </summary>
    private void init(ITimeSource timeSource, int sessionId)
    {
        d_logger = Logger.getLogger("bravelor.Session.TickBufferCache" +
                                    sessionId);

        d_payloadBuffer = new CircularBuffer<PayloadInfo> (
         d_expirationInterval,
         new AnonymousExpirationCallback(this) , d_initialBufferSize);

        if (timeSource == null) {
            d_timeSource = new AnonymousTimeSource();
        }
        else {
            d_timeSource = timeSource;
        }
    }

    public void add(TopicAndSeqNoList topicAndSeqNoList, int messageType,
                    int payloadSize, ByteBuffer[] payload)
    {
        // Locks on the instance, the same monitor the other locking entry points use, so they run
        // one at a time.
        lock (this) {
            addLocked(topicAndSeqNoList, messageType, payloadSize, payload);
        }
    }

    public virtual void addLocked(TopicAndSeqNoList topicAndSeqNoList,
                        int messageType,
                        int payloadSize,
                        ByteBuffer[] payload)
    {
        PayloadInfo pi = new PayloadInfo(messageType, payloadSize, payload);

        // The lead slot holds the last payload stored; before the first add it is empty, so the
        // first payload keeps number 0 and later ones get the previous number plus one.
        PayloadInfo previousPi = d_payloadBuffer.get(d_payloadBuffer.lead());
        if (previousPi != null) {
            Trace.Assert(d_payloadSeqNo == previousPi.getSeqNo());
            // Chains the previous payload to the new one so iteration can continue past it.
            previousPi.setNext(pi);
            ++d_payloadSeqNo;
        }

        pi.setSeqNo (d_payloadSeqNo);

        long timestamp = d_timeSource.currentTimeMillis();

        // Example with a 100-byte limit: a total of 90 plus a 15-byte payload gives 105 >= 100, so
        // append keeps the payload window at its current element count and drops the payload at
        // the trail. Only the count is held, so the total can stay above the limit, and append
        // ignores the flag if a payload expired by age in the same call.
        bool forceAdvanceTrail = d_totalPayloadSize + payloadSize >= d_maxTotalPayloadSize;
        // Added before append, whose expiration callback subtracts the size of each payload it
        // drops during the call.
        d_totalPayloadSize += payloadSize;
        d_payloadBuffer.append(d_payloadSeqNo, pi,
                                timestamp, forceAdvanceTrail);

        Trace.Assert(d_totalPayloadSize >= 0);

        if (Logger.isLoggable(TraceLevel.Verbose)) {
            d_logger.log(TraceLevel.Verbose,
                          "Add new payload with payloadSeqNo=" + d_payloadSeqNo
                           + ", timestamp=" + timestamp
                           + ", new payload buffer size "
                           + d_payloadBuffer.size() + ", totalPayloadSize="
                           + d_totalPayloadSize);
        }
        // Reads only the first getCount() entries of the pooled list.
        for (int i = 0; i < topicAndSeqNoList.getCount(); ++i) {
            TopicAndSeqNo tsno = topicAndSeqNoList.getList()[i];
            long topicId       = tsno.getTopicId();

            CircularBuffer<TopicPayloadInfo> topicBuffer = null;
            if (!d_topicMap.TryGetValue(topicId, out topicBuffer)) {
                // Topic buffers get no expiration callback and are always appended without forced
                // advance, so they lose entries only by age and otherwise grow; a topic stays in
                // d_topicMap once created.
                topicBuffer = new CircularBuffer<TopicPayloadInfo>(
                d_expirationInterval, null, d_initialBufferSize);
                d_topicMap[topicId] = topicBuffer;
            }

            // A topic sequence number older than the topic buffer's trail is dropped by append
            // without notice, while its payload stays cached.
            topicBuffer.append(tsno.getSeqNo(),
                                new TopicPayloadInfo(tsno.getSeqNo(),
                                                        pi.getSeqNo()),
                                timestamp, false);

            if (Logger.isLoggable(TraceLevel.Verbose)) {
                d_logger.log(TraceLevel.Verbose,
                              "add topic=" + topicId
                               + ", topicSeqNo=" + tsno.getSeqNo()
                               + ", payloadSeqNo=" + pi.getSeqNo()
                               + ", timestamp=" + timestamp
                               + ", new topic buffer size " + topicBuffer.size());
            }
        }
    }

    private PayloadInfo find(long topic, int seqNo, PayloadInfo hint)
    {
        lock (this) {
            return findLocked(topic, seqNo, hint);
        }
    }        

    /// <summary>
    /// Caller must hold the lock; returns only the payload part of findLockedWithSeqNo's result.
    /// </summary>
    public PayloadInfo findLocked(long        topic,
                             int         seqNo,
                             PayloadInfo hint)
    {
        return findLockedWithSeqNo(topic, seqNo, hint).payloadInfo();

    }

    public virtual PayloadHandleAndSeqNo findWithSeqNo(long         topicId, 
                                            int          topicSeqNo,
                                            PayloadInfo  hint)
    {
        lock (this) {
            return findLockedWithSeqNo(topicId, topicSeqNo, hint);
        }
    }

    /// <summary>
    /// Resolves a topic sequence number to the payload to start replay from; an unknown topic logs
    /// a warning and returns the hint with a null number.
    /// </summary>
    private PayloadHandleAndSeqNo findLockedWithSeqNo(long topic,
                                                   int seqNo,
                                                   PayloadInfo hint)
    {
        int? topicSeqNo = null;
        CircularBuffer<TopicPayloadInfo> v = null;
        if (!d_topicMap.TryGetValue(topic, out v)) {
            d_logger.log(TraceLevel.Warning, "find(topic=" + topic
                                            + ", seqNo=" + seqNo
                                            + ", hint=" + hint
                                            + ") : unknown topic");
            return new PayloadHandleAndSeqNo(hint, topicSeqNo);
        }

        // Both reads below are checked against the stored numbers because a slot is chosen by
        // modulus and may hold another number's entry or a cleared one.
        TopicPayloadInfo tpinfo = v.get(seqNo);

        PayloadInfo spinfo = null;
        if (  tpinfo != null
            && tpinfo.getTopicSeqNo() == seqNo) {
            // result is within window
            PayloadInfo pi = d_payloadBuffer.get(tpinfo.getPayloadSeqNo());
            if (pi != null && pi.getSeqNo() == tpinfo.getPayloadSeqNo()) {
                spinfo    = pi;
                topicSeqNo = tpinfo.getTopicSeqNo();
            }
        }

        // If the exact number is gone or its payload slot has been reused, falls back to the
        // topic's trail entry, its oldest still cached, and reports that entry's topic number so
        // the caller sees where replay really starts.
        if (spinfo == null) {
            // result earlier than the payload buffer trail
            TopicPayloadInfo trailTpinfo = v.get(v.trail());
            if (trailTpinfo != null) {
                PayloadInfo pi = d_payloadBuffer.get(
                                        trailTpinfo.getPayloadSeqNo());
                if (pi != null
                    && pi.getSeqNo() == trailTpinfo.getPayloadSeqNo()) {
                    spinfo     = pi;
                    topicSeqNo = trailTpinfo.getTopicSeqNo();
                }
            }
        }

        if (Logger.isLoggable(TraceLevel.Verbose)) {
            if (null != spinfo) {
                d_logger.log(TraceLevel.Verbose,
                              "find(topic=" + topic
                               + ", seqNo=" + seqNo
                               + ", hint=" + hint
                               + "): found the matching payload"
                               + " with payloadSeqNo="
                               + spinfo.getSeqNo());
            } else {
                d_logger.log(TraceLevel.Verbose,
                            "find(topic=" + topic
                             + ", seqNo=" + seqNo
                             + ", hint=" + hint
                             + "): failed to find the matching payload");
            }
        }

        // The hint wins when it is earlier in the chain: hint 40 and match 45 return the hint,
        // since walking from 40 reaches 45. The returned number is the matched topic number either
        // way, or null when nothing matched.
        if (spinfo == null || (hint != null && hint.getSeqNo()
                                        < spinfo.getSeqNo())) {
            return new PayloadHandleAndSeqNo(hint, topicSeqNo);
        }

        return new PayloadHandleAndSeqNo(spinfo, topicSeqNo);
    }

    private int iterate(PayloadInfo start,
                         IterationCallback iterationCallback)
    {
        lock (this) {
            return iterateLocked(start, iterationCallback);
        }
    }

    /// <summary>
    /// Caller must hold the lock. Follows d_next links only, without checking the payload buffer,
    /// and counts every payload handed to the callback, including the one that returned false:
    /// stopping at the third returns 3, and a null start returns 0.
    /// </summary>
    public virtual int iterateLocked(PayloadInfo start,
                                IterationCallback iterationCallback)
    {
        bool keepIterate = true;
        int num = 0;

        for (PayloadInfo it = start; it != null && keepIterate == true;
                it = it.getNext()) {
            ++num;
            keepIterate = iterationCallback.execute(it.getMessageType(),
                                       it.getPayloadSize(), it.getPayload());
        }
        return num;
    }

    public int topicCount()
    {
        int result;
        lock (this) {
            result = d_topicMap.Count;
        }
        return result;
    }

    /// <summary>
    /// Throws ArgumentException for a topic never added, unlike lookups, which log and return the
    /// hint.
    /// </summary>
    public int topicBufferSize(long topic)
    {
        int result;
        lock (this) {
            CircularBuffer<TopicPayloadInfo> v = null;
            if (!d_topicMap.TryGetValue(topic, out v)) {
                throw new ArgumentException("Unknown topic");
            }
            result = v.size();
        }
        return result;
    }

    public int payloadBufferSize()
    {
        int result;
        lock (this) {
            result = d_payloadBuffer.size();
        }
        return result;
    }

    /// <summary>
    /// Result of a lookup: the payload to start from, which may be the caller's hint or null, and
    /// the matched topic sequence number, null when no cached entry matched.
    /// </summary>
    public class PayloadHandleAndSeqNo
    {
        public PayloadHandleAndSeqNo(PayloadInfo payloadInfo, int? seqNo)
        {
            d_payloadInfo = payloadInfo;
            d_seqNo       = seqNo;
        }

        public PayloadInfo payloadInfo()
        {
            return d_payloadInfo;
        }

        public int? seqNo()
        {
            return d_seqNo;
        }

        private PayloadInfo d_payloadInfo;
        private int?        d_seqNo;
    };

    private class AnonymousExpirationCallback:
      CircularBuffer<PayloadInfo>.ExpirationCallback
    {   
        private TickBufferCache d_instance;

        public AnonymousExpirationCallback(TickBufferCache instance)
        {
            this.d_instance = instance;
        }

        /// <summary>
        /// Runs inside append before the slot is reset, so get still returns the expiring payload,
        /// while cleared slots return null and subtract nothing. It changes the shared total under
        /// whatever lock the caller of addLocked holds.
        /// </summary>
        public void elementExpired(int seqNo)
        {
            PayloadInfo pi = d_instance.d_payloadBuffer.get(seqNo);
            if (pi != null) {
                d_instance.d_totalPayloadSize -= pi.getPayloadSize();
            }
        }
    };

    private class AnonymousTimeSource : ITimeSource
    {
        /// <summary>
        /// Converts local DateTime.Now ticks to milliseconds after subtracting a fixed offset; the
        /// buffers use only differences between these values, compared against the expiration
        /// interval.
        /// </summary>
        public long currentTimeMillis()
        {
            return (DateTime.Now.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
        }

        public DateTime getDateTime()
        {
            return DateTime.Now;
        }
    };

    /// <summary>
    /// Returning false stops the walk after the current payload.
    /// </summary>
    public interface IterationCallback
    {
        bool execute(int messageType,
             int payloadSize, ByteBuffer[] payload);
    };

    private Logger d_logger;
    private readonly int d_maxTotalPayloadSize;
    private readonly int d_expirationInterval;
    private readonly int d_initialBufferSize;

    /// <summary>
    /// Sum of the sizes of payloads in the payload buffer; it grows in addLocked and shrinks in the
    /// expiration callback.
    /// </summary>
    private int d_totalPayloadSize;
    private Dictionary<long, CircularBuffer<TopicPayloadInfo>> d_topicMap
        = new Dictionary<long, CircularBuffer<TopicPayloadInfo>>();
    private CircularBuffer<PayloadInfo> d_payloadBuffer;
    /// <summary>
    /// Payload sequence number of the most recently stored payload.
    /// </summary>
    private int d_payloadSeqNo;
    private ITimeSource d_timeSource;
};
}
