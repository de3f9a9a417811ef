/*
 * Holds RequestInfo records in first-in, first-out order behind a capacity limit. Each RequestInfo
 * bundles a request id, the callback for its response, a message prolog and payload buffers.
 * pushBack appends unless the queue is full, the forced variant appends regardless, popFront takes
 * the oldest entry and remove drops one entry by id. All of these lock on the queue object itself.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.intf;
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl
{
    class PendingRequestQueue
    {
        /// <summary>
        /// Return codes for pushBack: SUCCESS on append, ERR_BUFFER_OVERFLOW when the capacity
        /// limit has been reached.
        /// </summary>
        public const int SUCCESS = 0;
        public const int ERR_BUFFER_OVERFLOW = -1;

        public class RequestInfo
        {
            private RequestProvider.RequestId d_reqId;
            private PlatformProxy.ResponseCallback d_responseCallback;
            private readonly infr.msg.MessageProlog d_prolog;
            private readonly ByteBuffer[] d_payload;

            public RequestInfo(
                        RequestProvider.RequestId requestId,
                        PlatformProxy.ResponseCallback responseCallback,
                        infr.msg.MessageProlog prolog,
                        ByteBuffer[] payload)
            {
                // A null id would break remove, which calls Equals on each stored id.
                Trace.Assert(requestId != null);
                d_reqId = requestId;
                d_responseCallback = responseCallback;
                d_prolog = prolog;
                d_payload = payload;
            }

            public RequestProvider.RequestId RequestId
            {
                get { return d_reqId; }
            }
            public PlatformProxy.ResponseCallback ResponseCallback
            {
                get { return d_responseCallback; }
            }
            public infr.msg.MessageProlog Prolog
            {
                get { return d_prolog; }
            }
            public ByteBuffer[] Payload
            {
                get { return d_payload; }
            }
        } //  class RequestInfo

        List<RequestInfo> d_pendingRequestQueue;
        int d_maxPendingRequests;

        public PendingRequestQueue(int maxPendingRequests)
        {
            d_pendingRequestQueue = new List<RequestInfo>();
            d_maxPendingRequests = maxPendingRequests;
        }

        public virtual void clear()
        {
            lock (this)
            {
                d_pendingRequestQueue.Clear();
            }
        }

        public virtual int pushBack(RequestInfo pendingRequest)
        {
            lock (this)
            {
                // Full means Count has reached the limit: with a limit of 2, the third push
                // returns ERR_BUFFER_OVERFLOW. A limit of zero or less rejects every non-forced
                // push.
                if (d_pendingRequestQueue.Count >=
                                        d_maxPendingRequests)
                {
                    return ERR_BUFFER_OVERFLOW;
                }
                d_pendingRequestQueue.Add(pendingRequest);
            }
            return SUCCESS;
        }

        /// <summary>
        /// Forcing skips the limit, so Count can exceed it; non-forced pushes then fail until
        /// enough entries are popped or removed.
        /// </summary>
        public virtual int pushBack(RequestInfo pendingRequest, bool force)
        {
            if (!force)
            {
                return pushBack(pendingRequest);
            }
            else
            {
                lock (this)
                {
                    d_pendingRequestQueue.Add(pendingRequest);
                }
                return SUCCESS;
            }
        }

        /// <summary>
        /// Returns null for an empty queue instead of throwing; removing index 0 shifts the
        /// remaining entries forward.
        /// </summary>
        public virtual RequestInfo popFront()
        {
            RequestInfo item;
            lock (this)
            {
                try
                {
                    if (d_pendingRequestQueue.Count == 0)
                    {
                        return null;
                    }
                    item = d_pendingRequestQueue[0];
                    d_pendingRequestQueue.RemoveAt(0);
                    return item;
                }
                catch (ArgumentOutOfRangeException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Removes only the first entry whose id matches. Returning right after Remove matters,
        /// because continuing a foreach over a modified List would throw.
        /// </summary>
        public virtual bool remove(RequestProvider.RequestId requestId)
        {
            lock (this)
            {
                foreach(var request in d_pendingRequestQueue)
                {
                    if (request.RequestId.Equals(requestId))
                    {
                        return d_pendingRequestQueue.Remove(request);
                    }
                }

                return false;
            }
        }
    };  //  class PendingRequestQueue
}    //  namespace Talrotrolp.Bravelor.impl
