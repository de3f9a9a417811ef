/*
 * Serializes actions on top of an IAsyncDispatcher whose jobs may run at the same time. Dispatch
 * adds to a queue under a lock and schedules Drain only when none is pending. Drain takes one
 * action at a time under the same lock and runs it outside the lock. The isRunning flag, always
 * read and written under mutex, is the only link between the two.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Threading.Implementation
{
    /// <summary>
    /// Runs actions one at a time, in the order they were dispatched, on the threads of the
    /// underlying dispatcher. At most one drain job is queued there at a time.
    /// </summary>
    internal class AsyncSequentialDispatcher : IAsyncSequentialDispatcher
    {
        private readonly IAsyncDispatcher asyncDispatcher;
        private readonly Logger logger;
        private readonly Queue<Action> actions = new Queue<Action>();
        private readonly object mutex = new object();
        /// <summary>
        /// True from the Dispatch call that schedules Drain until that Drain finds the queue empty.
        /// </summary>
        private bool isRunning;

        public AsyncSequentialDispatcher(IAsyncDispatcher asyncDispatcher, LoggerCreator loggerCreator)
        {
            this.asyncDispatcher = asyncDispatcher;
            logger = loggerCreator.Create(nameof(AsyncSequentialDispatcher));
        }

        public void Dispatch(Action action)
        {
            lock (mutex)
            {
                actions.Enqueue(action);
                // A pending or running Drain will reach this action, so no second job is queued;
                // this is what stops two actions from running at once.
                if (isRunning)
                {
                    return;
                }
                isRunning = true;
            }
            // Called after the lock is released, so the hand-off never happens while mutex is
            // held.
            asyncDispatcher.Dispatch(Drain);
        }

        private void Drain()
        {
            while (true)
            {
                Action action;
                lock (mutex)
                {
                    if (actions.Count == 0)
                    {
                        // The flag is cleared in the same locked step as the empty check. A racing
                        // Dispatch has either already enqueued, so its action is drained here, or
                        // sees false and schedules a new Drain. No action is left stranded.
                        isRunning = false;
                        return;
                    }
                    action = actions.Dequeue();
                }
                try
                {
                    // Runs outside the lock, so an action may call Dispatch itself; the new action
                    // joins the queue and this same loop runs it.
                    action();
                }
                catch (Exception e)
                {
                    // The failure is logged, and the loop moves on to the next queued action.
                    logger.Error("Sequentially dispatched action failed", e);
                }
            }
        }
    }
}
