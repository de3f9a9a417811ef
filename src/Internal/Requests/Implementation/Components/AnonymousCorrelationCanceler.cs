/*
 * Adapts a delegate to CorrelationCanceler: Cancel passes the correlation list to the delegate
 * supplied at construction.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;

namespace Talrotrolp.Bravelor.Internal.Requests.Implementation.Components
{
    internal class AnonymousCorrelationCanceler : CorrelationCanceler
    {
        private readonly Action<IList<CorrelationID>>
            cancelCorrelationsAction;

        public AnonymousCorrelationCanceler(
            Action<IList<CorrelationID>> requestProviderCancelRequests)
        {
            this.cancelCorrelationsAction = requestProviderCancelRequests;
        }

        public void Cancel(IList<CorrelationID> correlators,
            IList<MessageOption> userOptionsList)
        {
            // The message options are not used; only the correlators reach the delegate.
            this.cancelCorrelationsAction(correlators);
        }
    }
}
