/*
 * Generates a token for a correlation ID into an event queue, from auth options and an IP address
 * hint, and signals through a RequestCompletionCallback. setNumTokens sets a count.
 */
using System.Collections.Generic;
using System.Net;

namespace Talrotrolp.Bravelor.impl
{
    interface TokenGeneratorIntf
    {
        void setNumTokens(int numTokens);
        CorrelationID generateToken(
           CorrelationID correlationId,
           EventQueueImpl eventQueue,
           string authOptions,
           IPAddress addressHint,
           RequestCompletionCallback completionCb);
        /// <summary>
        /// Returns a list of strings for one token string.
        /// </summary>
        IList<string> getTokens(string token);
    }
}
