/*
 * Keeps values in a ring of reusable slots addressed by integer sequence number, with a window
 * running from d_trail to d_lead. append anchors the window at the first sequence number it sees.
 * On each later call it first drops trail entries whose timestamp is at least d_expirationInterval
 * older than the new one. It then either grows the ring or, when asked to hold the window's
 * length, drops entries from the trail, and finally stores the value. Each dropped sequence number
 * is reported to the optional callback before its slot is cleared, and a slot is picked by
 * modulus, so readers must check that what they get belongs to the number they asked for.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Talrotrolp.Bravelor.impl.infr.util;


namespace Talrotrolp.Bravelor.impl
{
internal class CircularBuffer<E>
{
    /// <summary>
    /// Pre-fills the list with initialSizeHint empty slots because index takes its modulus from
    /// Count, not Capacity; the window stays unset until the first append.
    /// </summary>
    public CircularBuffer(long expirationInterval,
                     ExpirationCallback expirationCallback, int initialSizeHint)
    {
        d_expirationInterval = expirationInterval;
        d_expirationCallback = expirationCallback;
        d_buffer = new List<TimedData> (initialSizeHint);
        d_lead = 0;
        d_trail = 0;

        for (int i = 0; i < initialSizeHint; i++)
        {
            d_buffer.Add(new TimedData());
        }
    }

    public void append(int seqNo, E v, long timestamp,
                 bool forceAdvanceTrail)
    {
        // The first call only anchors both ends at seqNo, so no expiry runs for it.
        if (!d_isInitialized)
        {
            d_lead = d_trail = seqNo;
            d_isInitialized = true;
        }
        else
        {
            int oldTrail = d_trail;

            // Comparisons are written as differences so they still order sequence numbers
            // correctly after int wraps around under unchecked arithmetic; d_trail - d_lead < 1
            // means the trail has not passed the lead.
            while (d_trail - d_lead < 1)
            {
                TimedData td = getTimedData(d_trail);
                // Stops at the first entry still younger than the interval; a cleared slot has
                // timestamp 0, so it counts as expired once timestamp reaches the interval.
                if (timestamp - td.getTimestamp() < d_expirationInterval)
                {
                    break;
                }
                // Once anything expires by age, the size-based trimming further down is skipped
                // for this call.
                forceAdvanceTrail = false;

                if (d_expirationCallback != null)
                {
                    d_expirationCallback.elementExpired(d_trail);
                }
                // The callback runs before resetAt, so it can still read the expiring value with
                // get.
                resetAt(d_trail);

                if (d_trail - d_lead >= 1)
                {
                    break;
                }
                // The trail can end at d_lead + 1, which leaves size() at 0.
                ++d_trail;
            }

            if(d_trail - oldTrail > 0 && Logger.isLoggable(TraceLevel.Verbose))
            {
            s_logger.verbose("CircularBuffer.append(): expired "
                           + (d_trail - oldTrail)
                           + " elements starting from the sequence number "
                           + oldTrail + ", new trail is " + d_trail);
            }
        }
        Trace.Assert((d_trail - d_lead <= 1));
        Trace.Assert((d_lead - d_trail < d_buffer.Count));

        // Example: trail 10 and seqNo 7 give window -3, and the value is dropped without storing
        // anything or expiring anything further.
        int window = seqNo - d_trail;
        if (window < 0) {
            // sequence number is earlier than the window trail.
            if (Logger.isLoggable(TraceLevel.Verbose))
            {
                s_logger.verbose("CircularBuffer.append(): sequence number "
                                + seqNo + " is earlier then the window trail "
                                + d_trail);
            }
            return;
        }

        // Allow to insert the sequence number equal to (d_lead+1)
        // that's why size should be set to (d_lead - d_trail + 1) because
        // we'll increase the d_lead below
        // make sure that the buffer is at least of that size.

        int oldlead = d_lead;
        bool oldForceAdvanceTrail = forceAdvanceTrail;
        int size = d_buffer.Count;

        // Only a number beyond the lead moves it; a number inside the window just overwrites its
        // slot.
        if (seqNo - d_lead > 0)
        {
            if (forceAdvanceTrail)
            {
                // With forced advance the ring is not enlarged; size records the current element
                // count so the window keeps that length after the lead moves.
                size = d_lead - d_trail + 1;
            }
            else if (window >= d_buffer.Count)
            {
                // Growth at least doubles and at least fits the new number: 8 slots, trail 10 and
                // seqNo 30 give window 20 and a new size of max(21, 16) = 21.
                enlarge(Math.Max(window + 1, d_buffer.Count * 2));
            }
            d_lead = seqNo;
        }

        // Expire the old data
        for (int i = oldlead + 1; i - d_lead < 0; ++i)
        {
            if (d_expirationCallback != null)
            {
                d_expirationCallback.elementExpired(i);
            }
            resetAt(i);
        }

        if (oldForceAdvanceTrail)
        {
            // Example: trail 10 and old lead 14 give size 5; with new lead 15 the loop expires 10
            // and leaves the window at 11..15, still five elements.
            while (size - 1 < d_lead - d_trail)
            {
                if (d_expirationCallback != null)
                {
                    d_expirationCallback.elementExpired(d_trail);
                }
                resetAt(d_trail);
                ++d_trail;
            }
        }

        if (Logger.isLoggable(TraceLevel.Verbose))
        {
            s_logger.verbose("CircularBuffer.append(): trail="
                           + d_trail + ", lead=" + d_lead);
        }

        Trace.Assert(seqNo - d_lead <= 0);
        Trace.Assert(seqNo - d_trail >= 0);

        Trace.Assert((d_trail - d_lead <= 1));
        Trace.Assert((d_lead - d_trail < d_buffer.Count));

        set(seqNo, v, timestamp);
    }

    private TimedData getTimedData(int seqNo)
    {
        return d_buffer[index(seqNo)];
    }

    /// <summary>
    /// Returns whatever the slot for seqNo holds, with no window check, so a number outside the
    /// window or one sharing its slot modulo capacity yields another entry's value or default(E).
    /// </summary>
    public E get(int seqNo)
    {
        TimedData td = d_buffer[index(seqNo)];
        return (td.getData());
    }

    private void set(int seqNo, E data, long timestamp)
    {
        TimedData td = d_buffer[index(seqNo)];
        td.setData(data);
        td.setTimestamp(timestamp);
    }

    /// <summary>
    /// Adds empty slots up to newSize; then, if size() &gt; 0 and the trail's slot index exceeds
    /// the lead's, it moves oldSize - index(d_trail) entries backwards from the old end to the new
    /// end, putting an empty slot in each place it vacates.
    /// </summary>
    private void enlarge(int newSize)
    {
        Trace.Assert((newSize > d_buffer.Count));

        d_buffer.Capacity = newSize;

        int oldSize = d_buffer.Count;
        for (int i = d_buffer.Count; i < newSize; i++)
        {
            d_buffer.Add(new TimedData());
        }

        if (size() > 0 && index(d_trail) > index(d_lead))
        {
            // If some elements were organized in the closed beginning, shift
            // these elements to the right side of the buffer
            for (int i = 0; i < oldSize - index(d_trail); i++)
            {
                d_buffer[newSize - 1 - i] = d_buffer[oldSize - 1 - i];
                d_buffer[oldSize - 1 - i] = new TimedData();
            }
        }
        Trace.Assert(d_buffer.Count == newSize);

        if (Logger.isLoggable(TraceLevel.Verbose))
        {
            s_logger.verbose("CircularInt.resize(): new size " + newSize);
        }
    }

    /// <summary>
    /// Casting to long before Math.Abs keeps int.MinValue from overflowing; numbers of equal
    /// magnitude and opposite sign share a slot, for example -3 and 3 both map to slot 3 of 8.
    /// </summary>
    public int index(int seqNo)
    {
        return (int)(Math.Abs((long)seqNo)%d_buffer.Count);
    }

    /// <summary>
    /// Invalidates the element with the specified 'sequenceNumber'.
    /// </summary>
    private void resetAt(int seqNo)
    {
        TimedData td = d_buffer[index(seqNo)];
        td.reset();
    }

    public int lead()
    {
        return d_lead;
    }

    public int trail()
    {
        return d_trail;
    }

    /// <summary>
    /// Returns 0 before the first append, and also when the trail has moved to lead + 1.
    /// </summary>
    public int size()
    {
        if (!d_isInitialized) {
            return 0;
        }
        return d_lead - d_trail + 1;
    }

    public int capacity()
    {
        return d_buffer.Count;
    }

    /// <summary>
    /// A slot; reset returns it to default(E) and timestamp 0, the empty state that the age check
    /// and callers' null checks read.
    /// </summary>
    private class TimedData
    {
        public TimedData()
        {
            this.d_data = default(E);
            this.d_timestamp = 0L;
        }

        public E getData()
        {
            return d_data;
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
            this.d_timestamp = 0L;
        }

        private E d_data; 
        private long d_timestamp;
    }

    /// <summary> <p>
    ///
    /// When element with sequence number 'seqNo' is expired this
    /// callback should be invoked.
    ///
    /// </summary>
    public interface ExpirationCallback
    {
        /// <summary>
        /// Invoked whenever an 'element' under the
        /// specified 'seqNo' expires.
        /// </summary>
        void elementExpired(int seqNo);
    };
    
    private static readonly Logger s_logger = Logger.getLogger("bravelor.CircularBuffer");
    /// <summary>
    /// Compared with the difference of two append timestamps, so it is in the same unit as those
    /// timestamps.
    /// </summary>
    private readonly long d_expirationInterval;
    private readonly ExpirationCallback d_expirationCallback;

    private List<TimedData> d_buffer;
    private int d_lead;
    private int d_trail;
    private bool d_isInitialized = false;
};
}
