/*
 * Cancels a token request in two steps. First it deregisters the stored correlation ID from the
 * event queue, when one was supplied. Then it passes the caller's correlators and options,
 * unchanged, to the token generator's own Cancel.
 */
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;

namespace Talrotrolp.Bravelor.Internal.SessionImplementation
{
    internal class TokenRequestCorrelationCanceler : CorrelationCanceler
    {
        private TokenGenerator tokenGenerator;
        private EventQueueImpl eventQueue;
        private CorrelationID cid;

        public TokenRequestCorrelationCanceler(TokenGenerator tokenGenerator, EventQueueImpl eventQueue,
            CorrelationID cid)
        {
            this.tokenGenerator = tokenGenerator;
            this.eventQueue = eventQueue;
            this.cid = cid;
        }

        public void Cancel(IList<CorrelationID> correlators, IList<MessageOption> userOptionsList)
        {
            // A null event queue is allowed, and then only the token generator's cancel runs.
            if (this.eventQueue != null)
            {
                this.eventQueue.DeregisterRequest(this.cid);
            }

            this.tokenGenerator.Cancel(correlators, userOptionsList);
        }
    }
}
