/*
 * GenerateToken starts token generation with auth options, an address hint and a completion
 * callback, and returns a CorrelationID. CloneToken clones a base token into numTokens tokens,
 * reports them to an ICloneHandler, and can be cancelled by id.
 */
using System.Net;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface TokenGeneratorIntf
    {
        CorrelationID GenerateToken(
            CorrelationID correlationId,
            EventQueueImpl eventQueue,
            AuthOptions authOptions,
            IPAddress addressHint,
            TokenCompletionCallback completionCb);

        CorrelationID CloneToken(string baseToken, int numTokens, CorrelationID correlationId, ICloneHandler tokenHandler);

        void CancelCloneToken(CorrelationID correlationId);
    }
}
