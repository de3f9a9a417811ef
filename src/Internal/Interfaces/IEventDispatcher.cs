/*
 * Contract for a job dispatcher: starting and stopping it, asking about its threads and pending
 * work, and managing job queues through opaque QueueId handles. Both ThrowableJob and
 * EventDispatcherJob can be enqueued on a chosen queue or dispatched directly.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Interfaces
{
    internal abstract class IEventDispatcher
    {
        public interface QueueId
        {
            int asInt();
        }

        /// <summary>
        /// SYNC has the explicit value 0, so ASYNC takes the value 1.
        /// </summary>
        public enum StopOption { SYNC=0, ASYNC };

        public abstract int NumThreads { get; }

        public abstract void dispatcherThread();
        public abstract bool isStarted();
        public abstract int numActiveThreads();
        public abstract bool start();
        public abstract void stop(StopOption stopOption);
        public abstract int pendingJobs();
        public abstract QueueId createJobQueue();
        public abstract void deleteJobQueue(QueueId queueId);
        public abstract void enqueueJob(ThrowableJob job, QueueId queueId);
        public abstract void dispatch(ThrowableJob job);
        public abstract void enqueueJob(EventDispatcherJob job,
                                        QueueId queueId);
        public abstract void dispatch(EventDispatcherJob job);
    }
}
