/*
 * Runs a retry action once after a delay that doubles with each attempt, using a one-shot timer
 * from the factory, and refuses once the configured limit is reached. Schedule, Unschedule and
 * Dispose share the alreadyScheduled flag and the timer under the mutex. When the timer fires,
 * RetryNow clears the schedule before it invokes the action, so the action can call Schedule
 * again. retryCount is never reset, so the limit counts attempts over the whole life of the
 * instance.
 */
using System;
using System.Threading;

using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Aik.Implementation {
    internal class ExponentialBackOffRetry : DisposableBase, IBackOffRetry {
        public const int ExponentialBaseSeconds = 2;
        private readonly ITimerEventManagerFactory timerFactory;
        private readonly Action retryFunction;
        private readonly int maxRetryCount;
        private readonly Logger logger;
        private int retryCount;
        private bool alreadyScheduled;
        private ITimerEventManager timer;
        private readonly object mutex = new object();

        public ExponentialBackOffRetry([NotNull] ITimerEventManagerFactory timerFactory, [NotNull] Action retryFunction, [NotNull] LoggerCreator loggerCreator, int retryCount) {
            Precondition.ParameterNotNull(timerFactory, "timerFactory");
            Precondition.ParameterNotNull(retryFunction, "retryFunction");
            this.timerFactory = timerFactory;
            maxRetryCount = retryCount;
            this.retryFunction = retryFunction;
            logger = loggerCreator.Create(nameof(ExponentialBackOffRetry));
        }

        /// <summary>
        /// The nth accepted call waits 2^n seconds: 2, 4, then 8. With maxRetryCount 3, the fourth
        /// call raises the count to 4 and returns MaxRetriesExceeded without a timer.
        /// </summary>
        public ScheduleStatus Schedule() {
            lock (mutex) {
                // While a timer is pending, calls return AlreadyScheduled and do not count toward
                // the limit.
                if (alreadyScheduled) {
                    logger.Debug("Retry already scheduled.");
                    return ScheduleStatus.AlreadyScheduled;
                }

                retryCount++;
                if (retryCount > maxRetryCount) {
                    logger.Debug("Max number of retries exceeded.");
                    return ScheduleStatus.MaxRetriesExceeded;
                }

                alreadyScheduled = true;
                // Math.Pow returns a double; it is converted to whole seconds and then to
                // milliseconds for the timer.
                int dueTimeSec = Convert.ToInt32(Math.Pow(ExponentialBaseSeconds, retryCount));
                logger.Debug("Scheduling retry in {0} seconds.", dueTimeSec);
                int dueTimeMilliSec = dueTimeSec * 1000;

                // A period of Timeout.Infinite makes the timer fire only once.
                timer = timerFactory.TimerEventManager(RetryNow, null, dueTimeMilliSec, Timeout.Infinite);

                logger.Debug("Retry successfully scheduled in {0} seconds.", dueTimeSec);
                return ScheduleStatus.Success;
            }
        }

        /// <summary>
        /// Drops a pending timer but keeps the retry count, so later Schedule calls continue the
        /// same sequence.
        /// </summary>
        public void Cancel() {
            Unschedule();
        }

        protected override void Dispose(bool isDisposing) {
            lock (mutex) {
                CleanupTimer();
            }
            base.Dispose(isDisposing);
        }

        /// <summary>
        /// Runs on the timer callback; the flag is cleared first, so retryFunction may schedule the
        /// next attempt.
        /// </summary>
        private void RetryNow(object state) {
            logger.Debug("Retrying now");
            Unschedule();
            retryFunction.Invoke();
        }

        private void Unschedule() {
            lock (mutex) {
                alreadyScheduled = false;
                CleanupTimer();
            }
        }

        /// <summary>
        /// Callers hold mutex while calling this, so the timer cannot be swapped during disposal.
        /// </summary>
        private void CleanupTimer() {
            timer?.Dispose();
            timer = null;
        }
    }
}
