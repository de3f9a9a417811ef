/*
 * Reports a failed authorization with its CorrelationID, user handle and RequestGuid.
 */
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal delegate void AuthorizationFailureCallback(CorrelationID cid, UserHandleImpl identity, RequestGuid guid);
}
