/*
 * Reports a token result: the CorrelationID, a TokenStatus, the token string and a RequestGuid.
 */
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal delegate void TokenCompletionCallback(
        CorrelationID correlationId,
        TokenStatus tokenStatus,
        string tokenValue,
        RequestGuid guid);
}
