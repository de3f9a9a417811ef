/*
 * A disposable retry strategy: Retry reports an AuthRetryResult, and RetryCount exposes a count.
 */
using System;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;

namespace Talrotrolp.Bravelor.Internal.Authorization
{
    internal interface IAuthRetryStrategy : IDisposable
    {
        AuthRetryResult Retry();

        int RetryCount();
    }
}
