/*
 * Creates an IAuthRetryStrategy from the Action to retry.
 */
using System;

namespace Talrotrolp.Bravelor.Internal.Authorization
{
    internal interface IAuthRetryStrategyFactory
    {
        IAuthRetryStrategy Create(Action retryAction);
    }
}
