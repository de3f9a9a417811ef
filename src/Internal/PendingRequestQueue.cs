/*
 * Holds requests waiting to be sent in first-in, first-out order, capped at a maximum count given
 * at construction. All access goes through one lock, so pushes, pops and removals from different
 * threads do not interleave. A full queue is reported through the int result codes rather than by
 * throwing.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal
{
    internal class PendingRequestQueue
    {
        public const int SUCCESS = 0;
        public const int ERR_BUFFER_OVERFLOW = -1;

        private List<RequestInfo> d_pendingRequestQueue;
        private int d_maxPendingRequests;
        private readonly object mutex = new object();

        /// <summary>
        /// Instantiates a new Pending request queue with the specified maximum
        /// number of pending requests.
        /// </summary>
        public PendingRequestQueue(int maxPendingRequests)
        {
            d_pendingRequestQueue = new List<RequestInfo>();
            d_maxPendingRequests = maxPendingRequests;
        }


        /// <summary>
        /// Returns ERR_BUFFER_OVERFLOW without adding once the count reaches the limit. With a
        /// limit of 3, the fourth push fails until something is popped or removed, and a limit of
        /// zero or less rejects every unforced push.
        /// </summary>
        public virtual int pushBack(RequestInfo pendingRequest)
        {
            lock (mutex)
            {
                if (d_pendingRequestQueue.Count >= d_maxPendingRequests)
                {
                    return ERR_BUFFER_OVERFLOW;
                }
                else
                {
                    d_pendingRequestQueue.Add(pendingRequest);
                }
            }
            return SUCCESS;
        }

        /// <summary>
        /// Setting force bypasses the limit, so the queue can grow past d_maxPendingRequests; the
        /// unforced path delegates to the checked overload.
        /// </summary>
        public virtual int pushBack(RequestInfo pendingRequest, bool force)
        {
            if (!force) return pushBack(pendingRequest);
            lock (mutex)
            {
                d_pendingRequestQueue.Add(pendingRequest);
            }
            return SUCCESS;
        }

        public virtual RequestInfo popFront()
        {
            lock (mutex)
            {
                try
                {
                    // Returns null when the queue is empty. Removing index 0 shifts the remaining
                    // requests forward.
                    if (d_pendingRequestQueue.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        var requestInfo = d_pendingRequestQueue[0];
                        d_pendingRequestQueue.RemoveAt(0);
                        return requestInfo;
                    }
                }
                catch (System.ArgumentOutOfRangeException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Removes the first request whose RequestId equals requestId and returns true, or returns
        /// false if none matches. Returning right after Remove keeps the foreach from going on over
        /// a changed list.
        /// </summary>
        public virtual bool remove(RequestId requestId)
        {
            lock (mutex)
            {
                foreach (var r in d_pendingRequestQueue)
                {
                    if (r.RequestId.Equals(requestId))
                    {
                        return d_pendingRequestQueue.Remove(r);
                    }
                }
                return false;
            }
        }
    }
}
