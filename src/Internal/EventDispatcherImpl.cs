/*
 * Runs ThrowableJobs on a shared FIFO dispatcher queue. That queue is served either by background
 * threads created in start or, when the dispatcher is constructed with zero threads, by callers of
 * dispatcherThread. Jobs go straight onto that queue through dispatch, or into a numbered JobQueue
 * held by MultiQueueManager. A JobQueue posts one ProcessQueueJob to the dispatcher queue when its
 * pending count rises from zero, and that job runs the queue's jobs one after another, re-posting
 * itself after four when other work is waiting. stop puts one TerminateJob per registered thread
 * behind any queued work; each thread leaves its loop on the ExitException, and the last one to
 * leave moves the state from STOPPING to STOPPED.
 */
namespace Talrotrolp.Bravelor.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using System.Diagnostics;

    using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent;
    using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;

    using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
    using Talrotrolp.Bravelor.Internal.Interfaces;


    // This class implements an EventDispatcher for dispatching Event(s) in one
    // of the two possible modes. One of the modes is a single dispatch thread and
    // the other is a user controlled thread. In the user controlled thread mode,
    // EventDispatcher directs the session that is already started on a user thread
    // to setup & enqueue the dispatch thread job. The session dispatch thread
    // terminates when EventDispatcher shutdown.

    internal sealed class EventDispatcherImpl : IEventDispatcher
    {
        private static readonly Logger s_logger = Logger.getLogger("bravelor.EventDispatcherImpl");

        /// <summary>
        /// Queue ids come from a static counter shared by every dispatcher instance, so ids are
        /// distinct across dispatchers as well as within one.
        /// </summary>
        private class QueueIdImpl : IEventDispatcher.QueueId
        {
            public int d_queueId;

            public QueueIdImpl() 
            {
                d_queueId = s_QueueIdGenerator.incrementAndGet();
            }

            public int asInt() 
            {
                return d_queueId;
            }

            private static JaltetraAtomicInteger s_QueueIdGenerator = new JaltetraAtomicInteger();
        } // QueueIdImpl

        /// <summary>
        /// Thrown only by TerminateJob to unwind a dispatcher thread; dispatcherThreadImpl catches
        /// it ahead of the general Exception handler, which would otherwise log it and keep the
        /// thread looping.
        /// </summary>
        private class ExitException : SystemException { }

        private sealed class TerminateJob : ThrowableJob
        {
            private EventDispatcherImpl enclosingInstance;

            public TerminateJob(EventDispatcherImpl enclosingInstance, int repeatCount) 
            {
                this.enclosingInstance = enclosingInstance;
                d_repeatCount = repeatCount;
            }

            public void run() 
            {
                // With a nonzero repeatCount the job first posts that many plain TerminateJobs to
                // the dispatcher queue, so it can stop more threads than the one running it;
                // within this class it is only ever created with zero.
                for (int i = 0; i < d_repeatCount; ++i)
                    enclosingInstance.dispatch(new TerminateJob(enclosingInstance, 0));

                throw new ExitException();
            }
            private int d_repeatCount;
        }

        /// <summary>
        /// JobQueue binds these to enqueueDispatcherJob and dispatcherQueueSize, so a per-queue
        /// processor can post to and inspect the shared dispatcher queue.
        /// </summary>
        public delegate void Enqueuer(ThrowableJob job);

        public delegate int DispatcherPendingJobs();

        private class MultiQueueManager
        {
            private EventDispatcherImpl d_instance;

            public MultiQueueManager(EventDispatcherImpl instance, Enqueuer enqueuer) 
            {
                d_instance = instance;
                d_queues = new Dictionary<IEventDispatcher.QueueId, JobQueue>();
                d_enqueuer = enqueuer;
            }

            public IEventDispatcher.QueueId createJobQueue() 
            {
                JobQueue queue = new JobQueue(d_instance);
                IEventDispatcher.QueueId queueId = queue.queueId();

                // The lock guards only the dictionary; the JobQueue and its id are built outside
                // it, and each id is new, so Add does not meet an existing key.
                lock (this)
                {
                    d_queues.Add(queueId, queue);
                }

                return queueId;
            }

            public void deleteJobQueue(IEventDispatcher.QueueId queueId) 
            {
                JobQueue queue;
                lock (this)
                {
                    // Removing a queue only drops it from the map: a ProcessQueueJob already
                    // posted still references the JobQueue, so jobs already queued there still
                    // run; an unknown id is ignored.
                    if (d_queues.TryGetValue(queueId, out queue))
                        d_queues.Remove(queueId);
                }
            }

            public int enqueueUserJob(ThrowableJob job, IEventDispatcher.QueueId queueId) 
            {
                JobQueue queue;
                lock (this)
                {
                    // An unknown or deleted id yields -1 and nothing is queued; the enqueue itself
                    // happens after the lock is released, so the lock is not held during put.
                    if (!d_queues.TryGetValue(queueId, out queue)) 
                        return -1;
                }

                queue.enqueueJob(job);

                return 0;
            }

            private class JobQueue
            {
                public JobQueue(EventDispatcherImpl instance) 
                {
                    d_jobQueueId = new QueueIdImpl();
                    d_jobQueue = new JaltetraLinkedBlockingQueue<ThrowableJob>();
                    d_numPendingJobs = new JaltetraAtomicInteger();
                    d_jobProcessQueue = new ProcessQueueJob(this);

                    d_enqueueFn = instance.enqueueDispatcherJob;
                    d_pendingJobsChecker = instance.dispatcherQueueSize;
                }

                public IEventDispatcher.QueueId queueId() 
                {
                    return d_jobQueueId;
                }

                // Protocol: Enqueue the job and if the queue size goes over one
                // trigger a task to process events from the queue. The task execute
                // as much as possible before releasing the dispatch thread to the pool.
                //
                public bool enqueueJob(ThrowableJob job) 
                {
                    // The job is put before the counter is raised, so whenever the counter is
                    // positive the processor has at least that many jobs to poll.
                    d_jobQueue.put(job);

                    // Only the caller that moves the count from 0 to 1 posts the processor, so at
                    // most one ProcessQueueJob per JobQueue is in flight and that queue's jobs
                    // never run in parallel.
                    if (1 == d_numPendingJobs.incrementAndGet())
                        d_enqueueFn(d_jobProcessQueue);

                    return true;
                }

                private void processEventFromQueue() 
                {
                    int count = 0;
                    do
                    {
                        ThrowableJob job = d_jobQueue.poll();

                        try
                        {
                            job.run();
                        }
                        catch (Exception t)
                        {
                            // An exception from one job is logged and the loop goes on, so a
                            // failing job does not stall the rest of its queue.
                            s_logger.log(TraceLevel.Warning, "Uncaught exception in dispatch thread", t);
                        }

                        // The counter is lowered only after the job has run; reaching zero ends
                        // processing, and the next enqueueJob then sees 0 to 1 and posts a fresh
                        // processor.
                        if (0 == d_numPendingJobs.decrementAndGet()) break;
                        // With JOBS_PER_INVOCATION at 4, suppose jobs remain after the fourth. If
                        // the dispatcher queue is empty, the count resets to 0 and this thread
                        // keeps draining. If other jobs wait there, the loop exits with count 4
                        // and the processor re-posts itself at the back, letting those jobs run
                        // first.
                        count = incrementAndCheck(count);
                    }
                    while (count < JOBS_PER_INVOCATION);

                    // This function dequeues one event at a time, but might dispatch
                    // multiple events from a queue.
                    if (count >= JOBS_PER_INVOCATION)
                        d_enqueueFn(d_jobProcessQueue);
                }

                private int incrementAndCheck(int oldValue)
                {
                    int count = ++oldValue;

                    // Abort process queue task if dispatcher queue is not empty
                    if (count >= JOBS_PER_INVOCATION && 0 == d_pendingJobsChecker())
                        count = 0;

                    return count;
                }

                private class ProcessQueueJob : ThrowableJob
                {
                    private JobQueue d_instance;

                    public ProcessQueueJob(JobQueue instance) 
                    {
                        d_instance = instance;
                    }

                    public void run() 
                    {
                        d_instance.processEventFromQueue();
                    }
                }

                private readonly JaltetraAtomicInteger d_numPendingJobs;
                private readonly JaltetraLinkedBlockingQueue<ThrowableJob> d_jobQueue;
                /// <summary>
                /// Created once per JobQueue and reused for every posting.
                /// </summary>
                private readonly ProcessQueueJob d_jobProcessQueue;	// not owned
                private readonly QueueIdImpl d_jobQueueId;	// owned
                private readonly Enqueuer d_enqueueFn;
                private readonly DispatcherPendingJobs d_pendingJobsChecker;

                private const int JOBS_PER_INVOCATION = 4;
            }

            private readonly Dictionary<IEventDispatcher.QueueId, JobQueue> d_queues;	// owned
            private readonly Enqueuer d_enqueuer;
        }

        public EventDispatcherImpl() : this(1) { }
        public EventDispatcherImpl(int numThreads) 
        {
            // Zero means no internal threads: start then only sets RUNNING, and jobs run only on
            // threads that call dispatcherThread.
            d_numInternalDispatcherThreads = numThreads;
            d_numActiveThreads = new JaltetraAtomicInteger(0);
            d_dispatcherState = State.STOPPED;
            d_dispatcherThreads = new List<Thread>();
            d_dispatcherQueue = new JaltetraLinkedBlockingQueue<ThrowableJob>();
            d_queueManager = new MultiQueueManager(this, enqueueDispatcherJob);
        }

        public override bool start() 
        {
            lock (this)
            {
                // Start does nothing while running and is refused while stopping, because threads
                // from the previous run have not all exited yet.
                if (State.RUNNING == d_dispatcherState)
                    return true;
                if (State.STOPPING == d_dispatcherState)
                    return false;

                d_dispatcherState = State.RUNNING;

                ThreadStart threadFn = dispatcherThreadImpl;

                for (int i = 0; i < d_numInternalDispatcherThreads; ++i)
                {
                    Thread thread = new Thread(threadFn);
                    thread.IsBackground = true;
                    d_dispatcherThreads.Add(thread);
                    // Raised before Start, so the counter already includes the thread by the time
                    // that thread can lower it.
                    d_numActiveThreads.incrementAndGet();
                    thread.Start();
                }
            }
            return true;
        }

        public override bool isStarted() 
        {
            return State.RUNNING == d_dispatcherState;
        }

        // Calling stop from an user event handler at this level will cause
        // deadlock (the dispatcher thread which is running the event
        // handler will not be able to finish it).
        public void stop() 
        {
            stop(StopOption.SYNC);
        }

        public override void stop(StopOption stopOption) 
        {
            List<Thread> blockingThreads;
            int numDispatcherThreads;

            lock (this)
            {
                if (State.STOPPED == d_dispatcherState)
                    return;

                // The thread list is copied under the lock, so the join loop below works on a
                // snapshot that the exiting threads' Clear cannot alter.
                blockingThreads = new List<Thread>(d_dispatcherThreads);
                numDispatcherThreads = d_dispatcherThreads.Count;

                if (State.STOPPING != d_dispatcherState)
                {
                    // One TerminateJob per registered thread goes to the tail of the FIFO queue,
                    // so jobs queued before stop still run. With three threads, three
                    // TerminateJobs are put, and each thread that takes one leaves its loop. A
                    // second stop while STOPPING adds none.
                    for (int i = 0; i < numDispatcherThreads; ++i)
                        d_dispatcherQueue.put(new TerminateJob(this, 0));

                    d_dispatcherState = State.STOPPING;
                }
            }

            // Other options return once the TerminateJobs are queued; SYNC joins the snapshot but
            // skips the calling thread, which could never join itself.
            if (StopOption.SYNC == stopOption && State.STOPPED != d_dispatcherState)
            {
                // Wait for all the dispatcher threads to join before return.
                for (int i = 0; i < blockingThreads.Count; ++i)
                {
                    Thread thread = blockingThreads[i];
                    if (thread != Thread.CurrentThread)
                        thread.Join();
                }
            }
        }

        public override void dispatcherThread() 
        {
            // Ignore this logic if in "single thread" mode.
            // Root cause: The thread that calls newSession (the
            // 'initDispatcherThread') does not get registered to d_dispatcherThreads
            // in EventDispatcherImpl, causing mismatch in the
            // HELPER_THREAD_MULTIPLIER ratio.
            //
            // The newSession thread can only be non-null in manual dispatch mode
            // It's not created as event dispatcher with default constructor
            // EventDispatcherImpl().
            if (0 < d_numInternalDispatcherThreads)
                return;

            lock (this)
            {
                // The caller joins the thread list and the active count, so stop will queue a
                // TerminateJob for it; this call returns only when that job or a STOPPED state
                // ends the loop.
                d_dispatcherThreads.Add(Thread.CurrentThread);
                d_numActiveThreads.incrementAndGet();
            }

            dispatcherThreadImpl();
        }

        public override int numActiveThreads() 
        {
            return d_numActiveThreads.get();
        }

        public override IEventDispatcher.QueueId createJobQueue() 
        {
            return d_queueManager.createJobQueue();
        }

        public override void deleteJobQueue(IEventDispatcher.QueueId queueId) 
        {
            d_queueManager.deleteJobQueue(queueId);
        }

        public override void enqueueJob(ThrowableJob job, IEventDispatcher.QueueId queueId) 
        {
            // The -1 result for an unknown queue is not passed on, so a job sent to a deleted
            // queue is silently dropped.
            d_queueManager.enqueueUserJob(job, queueId);
        }

        public override void enqueueJob(EventDispatcherJob job, IEventDispatcher.QueueId queueId)
        {
            // Delegates are wrapped in DelegateJob so both overloads share the ThrowableJob path.
            enqueueJob(new DelegateJob(job), queueId);
        }

        public override void dispatch(EventDispatcherJob job)
        {
            dispatch(new DelegateJob(job));
        }

        /// <summary>
        /// Runs an EventDispatcherJob delegate as a ThrowableJob.
        /// </summary>
        private sealed class DelegateJob : ThrowableJob
        {
            private readonly EventDispatcherJob d_job;

            public DelegateJob(EventDispatcherJob job)
            {
                d_job = job;
            }

            public void run()
            {
                d_job();
            }
        }

        public override int NumThreads
        {
            get { return d_numInternalDispatcherThreads; }
        }

        public override int pendingJobs()
        {
            // Counts only the shared dispatcher queue; jobs waiting inside JobQueues show up at
            // most as their single posted ProcessQueueJob.
            return dispatcherQueueSize();
        }

        public override void dispatch(ThrowableJob job) 
        {
            bool success = false;
            while (!success) 
            {
                try 
                {
                    // An interrupted put is logged and retried, so the job is not lost and the
                    // call returns only once it is queued.
                    d_dispatcherQueue.put(job);
                    success = true;
                } 
                catch (ThreadInterruptedException e) 
                {
                    s_logger.log(TraceLevel.Warning, "Interrupted while adding job to " + "dispatcher", e);
                }
            }
        }
        
        // The MultiQueueManager uses this interface to enqueue jobs to the default
        // event dispatcher.

        private void enqueueDispatcherJob(ThrowableJob job) 
        {
            bool success = false;
            while (!success) 
            {
                try 
                {
                    // The same retrying put as dispatch; JobQueue reaches this private method
                    // through the Enqueuer delegate.
                    d_dispatcherQueue.put(job);
                    success = true;
                } 
                catch (ThreadInterruptedException e) 
                {
                    s_logger.log(TraceLevel.Warning, "Interrupted while adding job to "+ "dispatcher", e);
                }
            }
        }

        // The MultiQueueManager uses this callback interface to check if the
        // event dispatcher has free capacity.

        private int dispatcherQueueSize() 
        {
            return d_dispatcherQueue.Count;
        }

        private void dispatcherThreadImpl() 
        {
            // The loop keeps running while STOPPING, so queued work ahead of the TerminateJobs is
            // still processed.
            while (State.STOPPED != d_dispatcherState) 
            {
                try 
                {
                    ThrowableJob job = d_dispatcherQueue.take();
                    job.run();
                } 
                catch (ExitException) 
                {
                    break;
                } 
                catch (Exception t) 
                {
                    s_logger.log(TraceLevel.Warning, "Uncaught exception in dispatch thread", t);
                }
            }

            // Each exiting thread lowers the active count; only the one that sees zero while
            // STOPPING clears the list and sets STOPPED, which allows a later start.
            int numLeft = d_numActiveThreads.decrementAndGet();
            lock (this)
            {
                if (d_dispatcherState == State.STOPPING && numLeft == 0) 
                {
                    d_dispatcherThreads.Clear();
                    d_dispatcherState = State.STOPPED;
                }
            }
        }

        private enum State
        {
            STOPPED = 0,
            STOPPING = 1,
            RUNNING = 2
        }

        private int d_numInternalDispatcherThreads;
        /// <summary>
        /// Counts threads currently inside dispatcherThreadImpl, including any registered through
        /// dispatcherThread.
        /// </summary>
        private JaltetraAtomicInteger d_numActiveThreads;
        private State d_dispatcherState;

        // Reuse the queue between stop/start without clearing so we won't
        // lose stop/terminate jobs.

        private List<Thread> d_dispatcherThreads;
        private JaltetraLinkedBlockingQueue<ThrowableJob> d_dispatcherQueue;
        private readonly MultiQueueManager d_queueManager;
    }
}
