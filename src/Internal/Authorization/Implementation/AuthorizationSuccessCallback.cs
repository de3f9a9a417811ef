/*
 * Reports a successful authorization with its CorrelationID and user handle.
 */
namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal delegate void AuthorizationSuccessCallback(CorrelationID cid, UserHandleImpl identity);
}
