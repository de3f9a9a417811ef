/*
 * Declares the contract for an event dispatcher. It covers starting and stopping its threads, with
 * stop taking a SYNC or ASYNC option, and creating and deleting job queues identified by a QueueId
 * that exposes an int. Jobs of type ThrowableJob are either queued on a given queue or dispatched
 * directly.
 */
using System;

using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl.intf
{
    abstract class IEventDispatcher
    {
        public enum StopOption
        {
            SYNC,
            ASYNC
        }

        public interface QueueId
        {
            Int32 asInt();
        };

        // Event dispatching
        public abstract void dispatcherThread();
        public abstract bool isStarted();
        public abstract Int32 numActiveThreads();
        public abstract bool start();
        public abstract void stop(StopOption stopOption);

        // Queues management
        public abstract QueueId createJobQueue();
        public abstract void deleteJobQueue(QueueId queueId);

        // Enqueue jobs
        public abstract void enqueueJob(ThrowableJob job, QueueId queueId);

        // Execute jobs
        public abstract void dispatch(ThrowableJob job);
    }
}
