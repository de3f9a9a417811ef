/*
 * Runs a caller's retry action after a fixed delay and caps how many retries can be scheduled.
 * Retry reserves a slot under the lock and arms a one-shot timer; when the timer fires, TryNow
 * clears the pending flag and runs the action. The counter, the pending flag and the timer are all
 * touched under one mutex, so Retry, RetryCount, Dispose and the timer callback can run on
 * different threads.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using System;
using System.Threading;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal class AuthDelayedRetryStrategy : IAuthRetryStrategy
    {
        public const int MaxAuthRetries = 10;
        public const int RetryDelayMs = 10000;
        // user provided method for retry
        private readonly Action retryAction;
        private readonly ITimerEventManager timerEventManager;

        private readonly object mutex = new object();
        /// <summary>
        /// Counts retries scheduled so far; with MaxAuthRetries at 10, calls that find it at 0
        /// through 9 schedule, and the eleventh call returns Fail.
        /// </summary>
        private int retryCount;
        /// <summary>
        /// True from a successful Retry until the timer fires, so at most one retry is pending at a
        /// time.
        /// </summary>
        private bool alreadyScheduled;

        public AuthDelayedRetryStrategy(ITimerEventManagerFactory timerFactory, Action retryAction)
        {
            Precondition.ParameterNotNull(timerFactory, nameof(timerFactory));
            Precondition.ParameterNotNull(retryAction, nameof(retryAction));
            // on retry attempt, invoke below method
            this.retryAction = retryAction;
            // Both times are Infinite, so the timer stays idle until Retry arms it.
            timerEventManager = timerFactory.TimerEventManager(this.TryNow, null, Timeout.Infinite, Timeout.Infinite);
        }

        public AuthRetryResult Retry()
        {
            lock (mutex)
            {
                if (alreadyScheduled)
                {
                    return AuthRetryResult.AlreadyScheduled;
                }

                if (retryCount >= AuthDelayedRetryStrategy.MaxAuthRetries)
                {
                    return AuthRetryResult.Fail;
                }

                // The slot is reserved and counted before the timer is armed, so a concurrent
                // Retry sees AlreadyScheduled and not a second schedule.
                alreadyScheduled = true;
                this.retryCount++;

                // wait for 10 sec, then retry
                this.timerEventManager.Change(AuthDelayedRetryStrategy.RetryDelayMs, Timeout.Infinite);

                return AuthRetryResult.Success;
            }
        }

        public void Dispose()
        {
            lock (this.mutex)
            {
                this.timerEventManager.Dispose();
            }
        }

        public int RetryCount()
        {
            lock (mutex)
            {
                return retryCount;
            }
        }

        private void TryNow(object timerState)
        {
            lock (mutex)
            {
                // The flag is cleared before the action runs and outside the lock, so the action
                // can call Retry to schedule the next attempt.
                alreadyScheduled = false;
            }
            this.retryAction.Invoke();
        }
    }
}
