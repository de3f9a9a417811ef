/*
 * Tracks the set of request ids issued for one logical request, together with its correlation id,
 * options, identity, service, operation, connection and response handler. The id set is guarded by
 * a private lock object. CompleteRequest hands the set out once and then sets the field to null;
 * after that AddRequest and RemoveRequest do nothing and RequestCount reports 0. The timer is
 * guarded by a different monitor, the handle itself, so timer calls and id-set calls never block
 * each other.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Name = Talrotrolp.Bravelor.Name;
using CorrelationId = Talrotrolp.Bravelor.CorrelationID;
using Talrotrolp.Bravelor.Internal.ServiceConnections.Implementation.Components;

namespace Talrotrolp.Bravelor.Internal.Requests.Implementation.Components
{
    internal class RequestHandle
    {
        /// <summary>
        /// Every public constructor chains here, starting with an empty id set, not complete, no
        /// timer and Connection set to Any. Only the constructor that takes a ConnectionContext
        /// replaces Any.
        /// </summary>
        private RequestHandle()
        {
            requestIds = new HashSet<RequestId>();
            IsComplete = false;
            timer = null;
            Connection = ConnectionContext.Any;
        }

        public RequestHandle(CorrelationID correlationId, IList<MessageOption> userOptions,
            Authorization.Implementation.UserHandleImpl identity, IResponseHandler responseHandler) : this()
        {
            CorrelationId = correlationId;
            UserOptions = userOptions;
            Identity = identity;
            ResponseHandler = responseHandler;
        }

        public RequestHandle(CorrelationID correlationId, ServiceImplementation.ServiceImpl service,
            IList<MessageOption> userOptions, Authorization.Implementation.UserHandleImpl identity,
            OperationImpl operation, IResponseHandler responseHandler) : this()
        {
            CorrelationId = correlationId;
            Service = service;
            UserOptions = userOptions;
            Identity = identity;
            Operation = operation;
            ResponseHandler = responseHandler;
        }

        public RequestHandle(CorrelationID correlationId, ServiceImplementation.ServiceImpl service,
            IList<MessageOption>
            userOptions, Authorization.Implementation.UserHandleImpl identity,
            OperationImpl operation, ConnectionContext ctx, IResponseHandler responseHandler) : this()
        {
            CorrelationId = correlationId;
            Service = service;
            UserOptions = userOptions;
            Identity = identity;
            Operation = operation;
            Connection = ctx;
            ResponseHandler = responseHandler;
        }

        public RequestHandle(CorrelationID cid, IResponseHandler responseHandler) : this()
        {
            CorrelationId = cid;
            ResponseHandler = responseHandler;
        }

        public Infrastructure.Collections.IReadOnlySet<RequestId> RequestIds
        {
            get
            {
                lock (@lock)
                {
                    // The set is read under the lock. After completion the field is null, so an
                    // empty set is returned instead.
                    return requestIds != null ? Wrapper.Set(requestIds) : Wrapper.Set<RequestId>();
                }
            }
        }

        public CorrelationID CorrelationId { get; }

        public Authorization.Implementation.UserHandleImpl Identity { get; }

        public IList<MessageOption> UserOptions { get; }

        public ServiceImplementation.ServiceImpl Service { get; }

        public OperationImpl Operation { get; }

        public bool IsComplete { get; private set; }

        public ConnectionContext Connection { get; }

        /// <summary>
        /// Only the first call returns the ids. Example: with {r1, r2}, the first call returns
        /// those two ids and sets IsComplete; a second call finds the field null and returns null.
        /// </summary>
        public Infrastructure.Collections.IReadOnlySet<RequestId> CompleteRequest()
        {
            lock (@lock)
            {
                // The result is captured before the field is cleared below; reversing the order
                // would always return null.
                var result = requestIds != null ? Wrapper.Set(requestIds) : null;
                if (requestIds != null)
                {
                    requestIds = null;
                    IsComplete = true;
                }
                return result;
            }
        }
        public void AddRequest(RequestId requestId)
        {
            lock (@lock)
            {
                // After completion requestIds is null, so this early return also keeps the next
                // line from dereferencing it.
                if (IsComplete) return;
                requestIds.Add(requestId);
            }
        }
        public void RemoveRequest(RequestId requestId)
        {
            lock (@lock)
            {
                if (IsComplete) return;
                requestIds.Remove(requestId);
            }
        }
        public int RequestCount
        {
            get
            {
                lock (@lock)
                {
                    if (!IsComplete)
                    {
                        return requestIds.Count;
                    }
                }
                // This is reached only once the handle is complete, and it runs after the lock has
                // been released.
                return 0;
            }
        }
        public void SetTimer(ITimerEventManager timer)
        {
            // This locks on the handle itself, not on the private lock, so any outside code that
            // locks the handle also contends with these timer methods.
            lock (this)
            {
                // The previous timer is disposed before it is replaced. Passing null simply clears
                // and disposes the current timer.
                this.timer?.Dispose();
                this.timer = timer;
            }
        }
        /// <summary>
        /// The previous timer is disposed before it is returned, and the result is null if no timer
        /// was set.
        /// </summary>
        public ITimerEventManager GetAndSetTimer(ITimerEventManager newValue)
        {
            lock (this)
            {
                var result = timer;
                result?.Dispose();
                timer = newValue;
                return result;
            }
        }
        public void ResetTimer()
        {
            lock (this)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }
        public IResponseHandler ResponseHandler { get; }

        public override string ToString()
        {
            // The text is the hash code, followed by the correlation id when one is set.
            string result = $"{GetHashCode()}";
            if (CorrelationId != null)
            {
                result += $" cid: {CorrelationId}";
            }
            return result;
        }
        private HashSet<RequestId> requestIds;

        private readonly object @lock = new object();
        private ITimerEventManager timer;
    }
}
