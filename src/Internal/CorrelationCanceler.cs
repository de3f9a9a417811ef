/*
 * Cancels a batch of correlation ids, with an optional list of message options that defaults to
 * null.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface CorrelationCanceler
    {
        void Cancel(IList<CorrelationID> correlators, IList<MessageOption> userOptionsList = null);
    }
}
