/*
 * Represents one caller-level request: its correlation id, options, response handler and the
 * OngoingRequest messages sent for it. The request counts as complete when that list is empty, and
 * Complete() hands back the remaining entries while emptying it. At most one timer is held; a new
 * one or a reset disposes the previous one.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.Requests.Implementation.Components
{
    internal class UserRequest
    {
        private ITimerEventManager timer;

        public IList<OngoingRequest> OngoingRequests { get; } = new List<OngoingRequest>();

        public UserRequest(CorrelationID correlationId,
                           RequestFailoverOptions failoverOptions,
                           RequestRegistrationOptions registrationOptions,
                           IResponseHandler responseHandler,
                           IList<MessageOption> userOptions = null,
                           AbstractIdentity identity = null,
                           ServiceImpl service = null,
                           OperationImpl operation = null)
        {
            // A null correlation id is replaced by a new CorrelationID, so CorrelationId is never
            // null after construction.
            CorrelationId = correlationId ?? new CorrelationID();
            Service = service;
            UserOptionsList = userOptions;
            Identity = identity;
            Operation = operation;
            FailoverOptions = failoverOptions;
            RegistrationOptions = registrationOptions;
            ResponseHandler = responseHandler;
        }

        public CorrelationID CorrelationId { get; }
        public ServiceImpl Service { get; }
        public OperationImpl Operation { get; }
        public IList<MessageOption> UserOptionsList { get; }
        public AbstractIdentity Identity { get; }
        public IResponseHandler ResponseHandler { get; }
        public RequestFailoverOptions FailoverOptions { get; }
        public RequestRegistrationOptions RegistrationOptions { get; }

        public bool IsComplete()
        {
            return OngoingRequests.Count == 0;
        }

        public IList<OngoingRequest> Complete()
        {
            // The copy is taken before Clear, so the caller keeps the entries while IsComplete now
            // returns true.
            var returnList = new List<OngoingRequest>(OngoingRequests);
            OngoingRequests.Clear();

            return returnList;
        }

        public void SetTimer(ITimerEventManager timer)
        {
            // Disposes any timer already held before storing the new one; passing null just
            // disposes and clears it.
            this.timer?.Dispose();
            this.timer = timer;
        }

        /// <summary>
        /// Returns false when no timer was held, otherwise disposes it, clears the field and
        /// returns true.
        /// </summary>
        public bool ResetTimer()
        {
            if (timer == null)
            {
                return false;
            }

            timer.Dispose();
            timer = null;
            return true;
        }

        public override string ToString()
        {
            // The hash code identifies the instance in logs; the correlation id is appended when
            // set.
            var result = $"{GetHashCode()}";

            if (CorrelationId != null)
            {
                result += $" cid: {CorrelationId}";
            }

            return result;
        }
    }
}
