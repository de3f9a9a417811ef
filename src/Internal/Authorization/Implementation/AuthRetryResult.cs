/*
 * Outcome of IAuthRetryStrategy.Retry: succeeded, already scheduled, or failed.
 */
namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal enum AuthRetryResult
    {
        Success = 0,
        AlreadyScheduled = 1,
        Fail = 2,
    }
}
