/*
 * Adapts two caller-supplied delegates to the CorrelationCanceler contract. Cancel forwards to the
 * first delegate, and CancelWhileSubscriptionManagerIsAlreadyLocked forwards to the second. Both
 * pass the correlators and options through unchanged. The class adds no logic, state or locking of
 * its own, so the behaviour depends entirely on the delegates handed to the constructor.
 */
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Handlers
{
    internal class AnonymousClassCorrelationCanceler : CorrelationCanceler
    {
        public delegate void CancelSubscriptionsDelegate(IList<CorrelationID> correlators,
            IList<MessageOption> userOptionsList);

        public delegate void CancelSubscriptionsWhileSubscriptionManagerIsAlreadyLockedDelegate(
            IList<CorrelationID> correlators, IList<MessageOption> userOptionsList);

        /// <summary>
        /// Neither delegate is checked here, so a null one only fails when the method that uses it
        /// is called.
        /// </summary>
        public AnonymousClassCorrelationCanceler(CancelSubscriptionsDelegate cancelSubs,
            CancelSubscriptionsWhileSubscriptionManagerIsAlreadyLockedDelegate cancelSubscriptionsWhileLocked)
        {
            cancelSubscriptions = cancelSubs;
            this.cancelSubscriptionsWhileLocked = cancelSubscriptionsWhileLocked;
        }

        public void Cancel(IList<CorrelationID> correlators, IList<MessageOption> userOptionsList)
        {
            this.cancelSubscriptions(correlators, userOptionsList);
        }

        /// <summary>
        /// A separate entry point lets a caller choose the second delegate. Nothing in this class
        /// takes or checks a lock.
        /// </summary>
        public void CancelWhileSubscriptionManagerIsAlreadyLocked(IList<CorrelationID> correlators,
            IList<MessageOption> userOptionsList)
        {
            this.cancelSubscriptionsWhileLocked(correlators, userOptionsList);
        }

        private readonly CancelSubscriptionsDelegate cancelSubscriptions;
        private readonly CancelSubscriptionsWhileSubscriptionManagerIsAlreadyLockedDelegate cancelSubscriptionsWhileLocked;
    }
}
