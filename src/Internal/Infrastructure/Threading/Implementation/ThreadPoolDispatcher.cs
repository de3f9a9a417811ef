using System;
using System.Threading;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Threading.Implementation
{
    /// <summary>
    /// Runs each action on the .NET thread pool; actions may run at the same time and in any
    /// order. An exception thrown by an action is logged and goes no further.
    /// </summary>
    internal class ThreadPoolDispatcher : IAsyncDispatcher
    {
        private readonly Logger logger;

        public ThreadPoolDispatcher(LoggerCreator loggerCreator)
        {
            logger = loggerCreator.Create(nameof(ThreadPoolDispatcher));
        }

        public void Dispatch(Action action)
        {
            ThreadPool.UnsafeQueueUserWorkItem(_ => Run(action), null);
        }

        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                logger.Error("Dispatched action failed", e);
            }
        }
    }
}
