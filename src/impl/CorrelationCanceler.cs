/*
 * Cancels requests named by a list of correlation IDs, with a list of message options passed
 * alongside.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.msg.options;

namespace Talrotrolp.Bravelor.impl
{
    interface CorrelationCanceler
    {
        void cancel(IList<CorrelationID> correlators,
            IList<MessageOption> userOptionsList);
    }
}
