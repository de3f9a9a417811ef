/*
 * State machine for a snapshot, moving between Pending, Cached and Terminated, with the
 * TryTransition methods returning the resulting state. Correlation ids move from waiting to
 * receiving and are handed back when cleared or terminated. Cancellation goes through the exposed
 * CorrelationCanceler.
 */
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface ISnapshotContext
    {
        SnapshotContextReturnCode AddWaitingRequest(CorrelationID cid);
        SnapshotContextState TryTransitionToCachedState();
        SnapshotContextState TryTransitionToPendingState();
        IList<CorrelationID> MoveWaitingRequestsToReceivingState();
        IList<CorrelationID> ClearReceivingRequests();
        IList<CorrelationID> Terminate();
        bool CancelWhenNoRequests();
        bool NeedToCancel();
        IList<CorrelationID> GetReceivingRequests();
        SnapshotContextState State();
        CorrelationID StatusCid();
        CorrelationCanceler RequestCanceler();
    }
}
