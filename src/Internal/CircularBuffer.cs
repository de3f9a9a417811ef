/*
 * Keeps a sliding window of values keyed by integer sequence numbers, stored in a list of
 * timestamped slots that index() addresses by sequence number modulo the slot count. append()
 * first drops entries at the trail that are older than the expiration interval, then extends the
 * lead, clears any skipped sequence numbers, and may grow the list or push the trail forward
 * before storing the value. Every entry that leaves the window is reported to the optional
 * ExpirationCallback with its sequence number. d_lead and d_trail bound the live range, and
 * enlarge() must relocate entries whenever the slot count changes because their slots depend on
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal
{
    internal class CircularBuffer<E>
    {
        /// <summary>
        /// Shared by all instances and used only for verbose tracing of expiry, drops and growth.
        /// </summary>
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped("CircularBuffer");
        /// <summary>
        /// Maximum age, in the same units as append's timestamp, that a trail entry may reach
        /// before append() expires it.
        /// </summary>
        private readonly long d_expirationInterval;
        private readonly ExpirationCallback d_expirationCallback;
        private List<TimedData> d_buffer;
        /// <summary>
        /// Highest sequence number stored so far; the live window is d_trail..d_lead inclusive, and
        /// the window is empty when d_trail reaches d_lead + 1.
        /// </summary>
        private int d_lead;
        private int d_trail;
        /// <summary>
        /// Set by the first append() and never cleared; until then size() reports 0.
        /// </summary>
        private bool d_isInitialized;

        public CircularBuffer(long expirationInterval, ExpirationCallback expirationCallback, int initialSizeHint)
        {
            this.d_expirationInterval = expirationInterval;
            this.d_expirationCallback = expirationCallback;
            // Slots are added up front so Count, which index() divides by, equals the hint; a zero
            // hint leaves no slots and the modulo in index() throws.
            this.d_buffer = new List<TimedData>(initialSizeHint);
            this.d_lead = 0;
            this.d_trail = 0;
            for (int i = 0; i < initialSizeHint; i++)
            {
                this.d_buffer.Add(new TimedData());
            }
        }

        public void append(int seqNo, E v, long timestamp, bool forceAdvanceTrail)
        {
            // The first call anchors both ends of the window at seqNo instead of expiring or
            // growing anything.
            if (!this.d_isInitialized)
            {
                this.d_lead = seqNo;
                this.d_trail = seqNo;
                this.d_isInitialized = true;
            }
            else
            {
                // Remembered only so the number of trail entries expired in this call can be
                // logged.
                int start = this.d_trail;
                // expire elements from the buffer according to the expiration policy
                while (this.d_trail - this.d_lead < 1)
                {
                    TimedData data = this.getTimedData(this.d_trail);
                    // Slots cleared by resetAt() carry timestamp 0, so a cleared trail slot counts
                    // as expired once the incoming timestamp reaches the interval.
                    if (timestamp - data.getTimestamp() < this.d_expirationInterval)
                    {
                        // break if the first message we have is fresh enough
                        break;
                    }
                    // disabling the trail advance here
                    forceAdvanceTrail = false;
                    if (this.d_expirationCallback != null)
                    {
                        this.d_expirationCallback.elementExpired(this.d_trail);
                    }
                    this.resetAt(this.d_trail);
                    // prevent circular buffer from being expired
                    if (this.d_trail - this.d_lead >= 1)
                    {
                        break;
                    }
                    // If every entry ages out, the trail stops at d_lead + 1, leaving an empty
                    // window.
                    ++this.d_trail;
                }
                int expired = this.d_trail - start;
                if (expired > 0)
                {
                    Logger.Verbose("CircularBuffer.append(): expired {0} elements starting from the sequence number {1} , new trail is {2}",
                        expired, start, this.d_trail);
                }
            }
            System.Diagnostics.Trace.Assert(this.d_trail - this.d_lead <= 1);
            System.Diagnostics.Trace.Assert(this.d_lead - this.d_trail < this.d_buffer.Count);
            // Differences rather than direct comparisons order the sequence numbers; a seqNo
            // behind the trail, including one just expired, is dropped without being stored.
            if ((seqNo - (this.d_trail)) < 0)
            {
                Logger.Verbose("CircularBuffer.append(): sequence number {0} is earlier than the window trail {1}",
                    seqNo, this.d_trail);
                return;
            }
            // expire elements if we're overwriting them
            int origLead = this.d_lead;
            bool origForceAdvanceTrail = forceAdvanceTrail;
            // Stays at the slot count unless a forced advance replaces it with the current window
            // size; the trail-advance loop only runs for a forced advance.
            int origTrailTailSize = this.d_buffer.Count;
            if ((seqNo - (this.d_lead)) > 0)
            {
                if (forceAdvanceTrail)
                {
                    // use the original capacity for trail advance,
                    //  it will be calculated afterwards
                    origTrailTailSize = this.d_lead - this.d_trail + 1;
                    // don't need to enlarge here, this will be done by trail advance logic
                }
                else if ((seqNo - (this.d_trail)) >= this.d_buffer.Count)
                {
                    this.enlarge(Math.Max((seqNo - (this.d_trail)) + 1,
                                          this.d_buffer.Count * 2));
                }
                this.d_lead = seqNo;
            }
            // Clears the sequence numbers skipped between the old and new lead; with lead 7 and
            // seqNo 10, entries 8 and 9 are reported and reset, and nothing runs when seqNo is not
            // past the old lead.
            for (int i = origLead + 1; (i - (this.d_lead)) < 0; ++i)
            {
                if (this.d_expirationCallback != null)
                {
                    this.d_expirationCallback.elementExpired(i);
                }
                this.resetAt(i);
            }

            // The captured flag is false if any entry aged out in this call, so a forced advance
            // happens only when nothing expired.
            if (origForceAdvanceTrail == true)
            {
                // use the original capacity for trail advance
                while ((origTrailTailSize - 1) < (this.d_lead - (this.d_trail)))
                {
                    if (this.d_expirationCallback != null)
                    {
                        this.d_expirationCallback.elementExpired(this.d_trail);
                    }
                    this.resetAt(this.d_trail);
                    ++this.d_trail;
                }
            }

            Logger.Verbose("CircularBuffer.append(): trail= {0}, lead= {1}", this.d_trail, this.d_lead);

            System.Diagnostics.Trace.Assert((seqNo - this.d_lead <= 0));
            System.Diagnostics.Trace.Assert((seqNo - this.d_trail >= 0));
            System.Diagnostics.Trace.Assert((this.d_trail - this.d_lead <= 1));
            System.Diagnostics.Trace.Assert(this.d_lead - this.d_trail < this.d_buffer.Count);

	    // A seqNo already inside the window overwrites that entry's value and timestamp.
	    this.set(seqNo, v, timestamp);
        }

        public E get(int seqNo)
        {
            // Reads the slot by modulo only, so a seqNo outside trail..lead returns whatever
            // entry, or default, shares that slot.
            return this.d_buffer[index(seqNo)].getData();
        }

        public int lead()
        {
            return this.d_lead;
        }

        public int trail()
        {
            return this.d_trail;
        }

        public int size()
        {
            if (!this.d_isInitialized)
            {
                return 0;
            }
            // Also yields 0 after every entry has expired, since the trail then sits at lead + 1.
            return (this.d_lead - this.d_trail) + 1;
        }

        public int capacity()
        {
            return this.d_buffer.Count;
        }

        public int index(int seqNo)
        {
            return index(seqNo, this.d_buffer.Count);
        }

        private TimedData getTimedData(int seqNo)
        {
            return this.d_buffer[this.index(seqNo)];
        }

        private void set(int seqNo, E data, long timestamp)
        {
            TimedData timedData = this.d_buffer[this.index(seqNo)];
            timedData.setData(data);
            timedData.setTimestamp(timestamp);
        }

        private void enlarge(int newSize)
        {
            System.Diagnostics.Trace.Assert(newSize > this.d_buffer.Count);
            this.d_buffer.Capacity = newSize;
            int size = this.d_buffer.Count;
            for (int i = this.d_buffer.Count; i < newSize; ++i)
            {
                this.d_buffer.Add(new TimedData());
            }
            // When the size exactly doubles, each sequence number's slot either stays or moves up
            // by the old size, so a wrapped window needs only one contiguous part shifted.
            if (this.size() > 0 && newSize == 2 * size &&
                index(this.d_trail, size) > index(this.d_lead, size))
            {
                // buffer tail was pushed forward, need to move ahead the overlap
                if (index(this.d_trail, size) != this.index(this.d_trail))
                {
                    Trace.Assert(index(this.d_lead, size) == this.index(this.d_lead));
                    for (int i = 0; i < size - index(this.d_trail, size); ++i)
                    {
                        this.d_buffer[newSize - 1 - i] = this.d_buffer[size - 1 - i];
                        this.d_buffer[size - 1 - i] = new TimedData();
                    }
                }
                else
                {
                    // Here the trail keeps its slot and the lead's part, old slots 0 through the
                    // lead slot, shifts up by the old size.
                    Trace.Assert(!(index(this.d_lead, size) == this.index(this.d_lead)));
                    for (int i = 0; i <= index(this.d_lead, size); ++i)
                    {
                        this.d_buffer[size + i] = this.d_buffer[i];
                        this.d_buffer[i] = new TimedData();
                    }
                }
            }
            else if (this.size() > 0)
            {
                // The live range did not wrap, or the size did not just double, so its slots may
                // differ under the new size in any way; each entry is moved to the slot index() now
                // gives it.
                List<TimedData> moved = new List<TimedData>(this.size());
                // Reads with the old size to find current slots, clearing each so no stale copy
                // remains before entries are written to their slots under the new count.
                for (int s = this.d_trail; (s - this.d_lead) <= 0; ++s)
                {
                    moved.Add(this.d_buffer[index(s, size)]);
                    this.d_buffer[index(s, size)] = new TimedData();
                }
                for (int i = 0; i < moved.Count; ++i)
                {
                    this.d_buffer[this.index(this.d_trail + i)] = moved[i];
                }
            }
            Trace.Assert(this.d_buffer.Count == newSize);
            Logger.Verbose("CircularInt.resize(): new size {0}", newSize);
        }

        private static int index(int seqNo, int size)
        {
            // Widening to long keeps Math.Abs from throwing on int.MinValue; negative numbers
            // share slots with their positives, so -3 and 3 both map to slot 3 of 8.
            return (int)(Math.Abs((long)seqNo) % size);
        }

        private void resetAt(int seqNo)
        {
            this.d_buffer[this.index(seqNo)].reset();
        }

        /// <summary>
        /// Pairs a stored value with the timestamp used for expiry; reset() returns both to default
        /// and 0.
        /// </summary>
        private class TimedData
        {
            private E d_data;
            private long d_timestamp;
            public TimedData()
            {
                this.d_data = default(E);
                this.d_timestamp = 0;
            }

            public E getData()
            {
                return this.d_data;
            }

            public void setData(E data)
            {
                this.d_data = data;
            }

            public long getTimestamp()
            {
                    return this.d_timestamp;
            }

            public void setTimestamp(long timestamp)
            {
                    this.d_timestamp = timestamp;
            }

            public void reset()
            {
                this.d_data = default(E);
                this.d_timestamp = 0;
            }
        }

        /// <summary>
        /// Receives the sequence number of each entry that ages out, is skipped over by a new lead,
        /// or is pushed out by a forced trail advance, before its slot is cleared.
        /// </summary>
        public interface ExpirationCallback
        {
            void elementExpired(int seqNo);
        }
    }
}
