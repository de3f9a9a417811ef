/*
 * Creates ExponentialBackOffRetry instances that all share one timer factory and one retry limit.
 * Each live instance is kept in a set, and the DisposableInstance returned for it carries a
 * release action that removes it from the set and disposes it. Dispose disposes the instances that
 * have not been released yet.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;

using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Aik.Implementation {
    internal class BackOffRetryFactory : IBackOffRetryFactory {
        private readonly ITimerEventManagerFactory timerFactory;
        private readonly int maxRetry;
        /// <summary>
        /// Holds the retries that have been handed out and not yet released; ReleaseInstance
        /// removes them from it.
        /// </summary>
        private readonly HashSet<ExponentialBackOffRetry> instances = new HashSet<ExponentialBackOffRetry>();
        public BackOffRetryFactory(ITimerEventManagerFactory timerFactory, int maxRetry) {
            this.timerFactory = timerFactory;
            this.maxRetry = maxRetry;
        }

        /// <summary>
        /// The loggerCreator is not checked here; the retry calls Create on it in its constructor.
        /// </summary>
        public DisposableInstance<IBackOffRetry> CreateInstance([NotNull] Action retryFunction, [NotNull] LoggerCreator loggerCreator) {
            Precondition.ParameterNotNull(retryFunction, "retryFunction");
            var newInstance = new ExponentialBackOffRetry(timerFactory, retryFunction, loggerCreator, maxRetry);
            instances.Add(newInstance);
            return new DisposableInstance<IBackOffRetry>(newInstance, () => ReleaseInstance(newInstance));
        }

        public void Dispose() {
            foreach (ExponentialBackOffRetry instance in instances) {
                instance.Dispose();
            }
        }

        private void ReleaseInstance(ExponentialBackOffRetry instance) {
            instances.Remove(instance);
            instance.Dispose();
        }
    }
}
