/*
 * Tracks the correlation IDs of one snapshot in two lists, waiting and receiving, together with a
 * state that moves between Pending and Cached until Terminate makes it Terminated. Every method
 * that changes the lists, the state or the cancel flag does so under one lock. Requests are added
 * as waiting, moved into receiving, then cleared, which also removes them from the shared
 * CorrelationRegistry; Terminate does the same for both lists at once. The nested canceler lets
 * outside code drop specific IDs from either list without touching the registry.
 * CancelWhenNoRequests sets a flag that stays set, and NeedToCancel reports it only while both
 * lists are empty.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal
{
    internal class SnapshotContext : ISnapshotContext
    {

        /// <summary>
        /// Guards d_state, both request lists and d_cancelWhenNoRequests.
        /// </summary>
        private readonly object d_lock = new object();

        private SnapshotContextState d_state;

        /// <summary>
        /// Requests added but not yet handed out; MoveWaitingRequestsToReceivingState drains this
        /// list into d_receivingRequests.
        /// </summary>
        private List<CorrelationID> d_waitingRequests;
        private List<CorrelationID> d_receivingRequests;

        private CorrelationID d_statusCid;
        private CorrelationRegistry d_correlationRegistry;
        private readonly CorrelationCanceler d_correlationCanceler;
        /// <summary>
        /// Once set by CancelWhenNoRequests it is never reset here.
        /// </summary>
        private bool d_cancelWhenNoRequests;

        public SnapshotContext(CorrelationID statusCid, CorrelationRegistry correlationRegistry)
        {
            d_state = SnapshotContextState.Pending;
            d_waitingRequests = new List<CorrelationID>();
            d_receivingRequests = new List<CorrelationID>();
            d_statusCid = statusCid;
            d_correlationRegistry = correlationRegistry;
            d_correlationCanceler = new SnapshotContextCorrelationCanceler(this);
            d_cancelWhenNoRequests = false;
        }

        /// <summary>
        /// Duplicates are not checked. Count == 1 after the add means the waiting list was empty
        /// before. For example, in Cached with no waiting requests, the first add returns
        /// AddedFirstRequestToCached and a second returns Success, even if receiving requests
        /// exist.
        /// </summary>
        public SnapshotContextReturnCode AddWaitingRequest(CorrelationID cid)
        {
            lock (d_lock)
            {
                if (d_state == SnapshotContextState.Terminated)
                {
                    return SnapshotContextReturnCode.SnapshotIsTerminated;
                }

                d_waitingRequests.Add(cid);
                if (d_waitingRequests.Count == 1 && d_state == SnapshotContextState.Cached)
                {
                    return SnapshotContextReturnCode.AddedFirstRequestToCached;
                }

                return SnapshotContextReturnCode.Success;
            }
        }

        /// <summary>
        /// Returns the previous state so the caller can tell whether the move happened: Pending
        /// gives Pending and the state becomes Cached, while Cached or Terminated come back
        /// unchanged.
        /// </summary>
        public SnapshotContextState TryTransitionToCachedState()
        {
            lock (d_lock)
            {
                var oldState = d_state;
                if (d_state == SnapshotContextState.Pending)
                {
                    d_state = SnapshotContextState.Cached;
                }

                return oldState;
            }
        }

        public SnapshotContextState TryTransitionToPendingState()
        {
            lock (d_lock)
            {
                var oldState = d_state;
                if (d_state == SnapshotContextState.Cached)
                {
                    d_state = SnapshotContextState.Pending;
                }

                return oldState;
            }
        }

        /// <summary>
        /// Returns a copy of the whole receiving list, including IDs moved earlier: with receiving
        /// {a} and waiting {b, c} it returns {a, b, c}.
        /// </summary>
        public IList<CorrelationID> MoveWaitingRequestsToReceivingState()
        {
            lock (d_lock)
            {
                d_receivingRequests.AddRange(d_waitingRequests);
                d_waitingRequests.Clear();
                return new List<CorrelationID>(d_receivingRequests);
            }
        }

        /// <summary>
        /// Registry removal happens inside the lock, so no request can be added or moved between
        /// copying and clearing.
        /// </summary>
        public IList<CorrelationID> ClearReceivingRequests()
        {
            lock (d_lock)
            {
                var cidsToRemove = new List<CorrelationID>(d_receivingRequests);
                d_correlationRegistry.RemoveEntryList(cidsToRemove);
                d_receivingRequests.Clear();
                return cidsToRemove;
            }
        }

        /// <summary>
        /// Terminated is final: neither transition method leaves it, and AddWaitingRequest refuses
        /// new requests afterwards.
        /// </summary>
        public IList<CorrelationID> Terminate()
        {
            lock (d_lock)
            {
                d_state = SnapshotContextState.Terminated;

                var cidsToRemove = new List<CorrelationID>(d_waitingRequests);
                cidsToRemove.AddRange(d_receivingRequests);
                d_correlationRegistry.RemoveEntryList(cidsToRemove);

                d_waitingRequests.Clear();
                d_receivingRequests.Clear();
                return cidsToRemove;
            }
        }

        /// <summary>
        /// True means both lists are empty right now; on false, callers can use NeedToCancel to
        /// learn when they later become empty.
        /// </summary>
        public bool CancelWhenNoRequests()
        {
            lock (d_lock)
            {
                d_cancelWhenNoRequests = true;
                if (d_waitingRequests.Count == 0 && d_receivingRequests.Count == 0)
                {
                    return true;
                }
                return false;
            }
        }

        public IList<CorrelationID> GetReceivingRequests()
        {
            lock (d_lock)
            {
                return new List<CorrelationID>(d_receivingRequests);
            }
        }

        public bool NeedToCancel()
        {
            lock (d_lock)
            {
                return d_cancelWhenNoRequests && d_waitingRequests.Count == 0 && d_receivingRequests.Count == 0;
            }
        }

        public SnapshotContextState State()
        {
            return d_state;
        }

        public CorrelationID StatusCid()
        {
            return d_statusCid;
        }

        public CorrelationCanceler RequestCanceler()
        {
            return d_correlationCanceler;
        }

        /// <summary>
        /// Removes every matching entry from both lists, which covers duplicates, but leaves the
        /// registry and the state as they are.
        /// </summary>
        private void RemoveSubmittedRequests(IList<CorrelationID> cids)
        {
            lock (d_lock)
            {
                foreach(var cid in cids)
                {
                    d_waitingRequests.RemoveAll(item => item.Equals(cid));
                    d_receivingRequests.RemoveAll(item => item.Equals(cid));
                }
            }
        }

        /// <summary>
        /// Adapter that routes cancellation to the enclosing context; the user options argument is
        /// ignored.
        /// </summary>
        private class SnapshotContextCorrelationCanceler : CorrelationCanceler
        {
            public SnapshotContextCorrelationCanceler(SnapshotContext instance)
            {
                d_enclosingInstance = instance;
            }

            private SnapshotContext d_enclosingInstance;

            public void Cancel(IList<CorrelationID> correlators, IList<Infrastructure.Messages.Options.MessageOption> userOptionsList)
            {
                d_enclosingInstance.RemoveSubmittedRequests(correlators);
            }
        }
    }
}
