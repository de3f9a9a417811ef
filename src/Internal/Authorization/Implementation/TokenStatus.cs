/*
 * Whether a token request succeeded or failed, as passed to TokenCompletionCallback.
 */
namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal enum TokenStatus
    {
        Success = 0,
        Failure = 1,
    }
}
