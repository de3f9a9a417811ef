/*
 * Tracks one caller's authorization request together with its correlation ID, its callbacks and
 * the event queue it is registered with. The private state starts at NewRequest and is moved by
 * MarkRequestSuccess or MarkRequestFailure; RequestSucceeded reports whether it ended in success.
 */
using System;
using Talrotrolp.Bravelor.Internal.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal class AuthRequestContext
    {
        public AuthRequestContext(
            RequestImpl request,
            CorrelationID cid,
            AuthorizationSuccessCallback successCallback,
            AuthorizationFailureCallback failureCallback,
            IEventQueueImpl eventQueue)
        {
            Request = request;
            Cid = cid;
            SuccessCallback = successCallback;
            FailureCallback = failureCallback;
            EventQueue = eventQueue;
            state = AuthRequestState.NewRequest;
        }

        public RequestImpl Request { get; }
        public CorrelationID Cid { get; }
        public IEventQueueImpl EventQueue { get; }
        public AuthorizationSuccessCallback SuccessCallback { get; }
        public AuthorizationFailureCallback FailureCallback { get; }

        /// <summary>
        /// True when the request element already has a child named AuthorizationManager.NameToken.
        /// </summary>
        public Boolean HasToken()
        {
            return Request.AsElement.HasElement(AuthorizationManager.NameToken);
        }

        /// <summary>
        /// Only Success yields true; both NewRequest and Fail yield false.
        /// </summary>
        public Boolean RequestSucceeded()
        {
            return state == AuthRequestState.Success;
        }

        public void MarkRequestSuccess()
        {
            state = AuthRequestState.Success;
        }

        public void MarkRequestFailure()
        {
            state = AuthRequestState.Fail;
        }

        public void DeregisterFromEventQueue()
        {
            // With no event queue this does nothing, so it is safe to call for contexts created
            // without one.
            EventQueue?.DeregisterRequest(Cid);
        }

        private AuthRequestState state;
    }
}
