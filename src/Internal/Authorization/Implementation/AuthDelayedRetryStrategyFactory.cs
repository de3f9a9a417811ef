/*
 * Creates AuthDelayedRetryStrategy instances that share one timer factory, each bound to its own
 * retry action.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using System;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal class AuthDelayedRetryStrategyFactory : IAuthRetryStrategyFactory
    {
        private readonly ITimerEventManagerFactory timerFactory;

        public AuthDelayedRetryStrategyFactory(ITimerEventManagerFactory timerFactory)
        {
            // Not null-checked here; a null factory is caught by the strategy's precondition when
            // Create is called.
            this.timerFactory = timerFactory;
        }

        public IAuthRetryStrategy Create(Action retryAction)
        {
            return new AuthDelayedRetryStrategy(timerFactory, retryAction);
        }
    }
}
