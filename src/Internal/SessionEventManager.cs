/*
 * Buffers session events between the threads that publish them and the code that consumes them,
 * counting pending events to raise and clear slow-consumer warnings and to drop subscription data
 * once a size limit is reached. With an event handler, events go into dispatcher-driven queues
 * whose jobs call ProcessEvent, which invokes the handler. Without one, events go into a plain
 * queue that callers poll through NextEvent or TryNextEvent, with a semaphore counting what they
 * may take. Publishers reach the queues through EventPublisherImpl delegates picked in the
 * constructor. Shutdown runs PublishAndStop, which holds back a final event until the pending
 * count reaches zero, then Stop, which waits for its delivery.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.SessionImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Every change to numPendingEvents, the slow-consumer flag, the drop counters, isStopped and
    /// lastEvent is made under mutex, so polling threads, dispatcher threads and publishers see one
    /// consistent count.
    /// </summary>
    internal class SessionEventManager : ISessionEventManager
    {
        /// <summary>
        /// Thread count passed to the factory when the manager creates its own dispatcher.
        /// </summary>
        private const int DefaultDispatcherNumThreads = 1;

        private delegate void EventProcessor(EventImpl eventObj);

        /// <summary>
        /// States of the final event in lastEventDelivered: Initial until it is queued, Enqueued
        /// once queued, Delivered once it has been taken off again in handler mode.
        /// </summary>
        private const int Initial = 0;
        private const int Enqueued = 1;
        private const int Delivered = 2;

        private readonly Object mutex = new Object();
        private readonly IEventDispatcher dispatcher;
        private readonly ISessionEventHandler eventHandler;
        private readonly IEventQueue eventQueue;
        /// <summary>
        /// Used only in polling mode: each Release matches one queued event that NextEvent or
        /// TryNextEvent may remove.
        /// </summary>
        private readonly Semaphore availableItems;
        private readonly int maxPendingEvents;
        /// <summary>
        /// Both water marks are fractions of maxPendingEvents cut down to whole numbers. For
        /// example, 10000 with 0.75 and 0.5 gives 7500 and 5000.
        /// </summary>
        private readonly int slowConsumerHiWater;
        private readonly int slowConsumerLoWater;
        private readonly bool isUsingOwnDispatcher;
        private readonly IEventQueue subsJobQueue;
        /// <summary>
        /// Also serves as the monitor that Stop waits on and RemoveEventCommon pulses.
        /// </summary>
        private readonly JaltetraAtomicInteger lastEventDelivered;
        private readonly Logger logger;

        private readonly SchemaImpl adminSchema;
        /// <summary>
        /// Forced publishers never drop events for size, only after a stop. The plain subscription
        /// publisher drops data once maxPendingEvents is reached.
        /// </summary>
        private readonly IEventPublisher genericEventPublisherForced;
        private readonly IEventPublisher subscriptionDataPublisher;
        private readonly IEventPublisher subscriptionDataPublisherForced;

        /// <summary>
        /// Counts events queued but not yet fully consumed, including admin events and the final
        /// event. In handler mode an event still counts while the handler runs.
        /// </summary>
        private int numPendingEvents;
        private bool isSlowConsumer;
        private bool isStopped;
        /// <summary>
        /// Drops since the slow-consumer warning was last cleared. totalDroppedEvents is never
        /// reset.
        /// </summary>
        private int droppedEvents;
        private long totalDroppedEvents;
        /// <summary>
        /// Final event set by PublishAndStop. It is queued only when the pending count is zero, so
        /// it always comes after everything published before it.
        /// </summary>
        private EventImpl lastEvent;

        public SessionEventManager(
            ISessionEventHandler eventHandler,
            IEventDispatcher dispatcher,
            SessionOptionsImpl options,
            SchemaImpl adminSchema,
            LoggerCreator loggerCreator,
            EventDispatcherFactory eventDispatcherFactory = null)
        {
            logger = loggerCreator.Create("SessionEventManager");
            this.eventHandler = eventHandler;
            this.dispatcher = dispatcher;
            this.adminSchema = adminSchema;
            this.maxPendingEvents = options.MaxEventQueueSize;
            this.slowConsumerHiWater = (int)(this.maxPendingEvents * options.SlowConsumerWarningHiWaterMark);
            this.slowConsumerLoWater = (int)(this.maxPendingEvents * options.SlowConsumerWarningLoWaterMark);
            this.availableItems = new Semaphore(0, Int32.MaxValue);
            this.isUsingOwnDispatcher = false;
            // Handler mode uses dispatcher queues; without a handler, events stay in a
            // DataEventQueue for polling.
            if (this.eventHandler != null)
            {
                if (dispatcher == null)
                {
                    if (eventDispatcherFactory == null)
                    {
                        eventDispatcherFactory = (int numThreads) => new EventDispatcherImpl(numThreads);
                    }
                    dispatcher = eventDispatcherFactory(DefaultDispatcherNumThreads);
                    this.isUsingOwnDispatcher = true;
                }
                LoggerCreator subLoggerFactory = loggerCreator.NewForSubComponents("SessionEventManager");
                // Both queues run on the same dispatcher and hand events to ProcessEvent. Generic
                // and admin events go to eventQueue and subscription data to subsJobQueue, so each
                // is worked off by its own job.
                this.eventQueue = new DispatcherBasedEventQueue(dispatcher, ProcessEvent, subLoggerFactory);
                this.subsJobQueue = new DispatcherBasedEventQueue(dispatcher, ProcessEvent, subLoggerFactory);
                this.genericEventPublisherForced = new EventPublisherImpl(DispatchGenericEventForced);
                this.subscriptionDataPublisher = new EventPublisherImpl(DispatchSubscriptionEvent);
                this.subscriptionDataPublisherForced = new EventPublisherImpl(DispatchSubscriptionEventForced);
            }
            else
            {
                // In polling mode there is a single queue, and the forced subscription publisher
                // is the same object as the generic forced one.
                this.eventQueue = new DataEventQueue();
                this.subsJobQueue = null;
                this.genericEventPublisherForced = new EventPublisherImpl(EnqueueEventForced);
                this.subscriptionDataPublisher = new EventPublisherImpl(EnqueueEvent);
                this.subscriptionDataPublisherForced = this.genericEventPublisherForced;
            }

            // Stores the dispatcher the factory may have created, replacing the value stored
            // above.
            this.dispatcher = dispatcher;
            this.lastEventDelivered = new JaltetraAtomicInteger(Initial);
            this.lastEvent = null;
        }

        public bool IsSlowConsumer
        {
            get
            {
                lock (this.mutex)
                {
                    return this.isSlowConsumer;
                }
            }
        }

        /// <summary>
        /// Must succeed before events can be handled in handler mode. It returns false when the
        /// water marks leave no gap, or when the dispatcher, own or supplied, is not running.
        /// </summary>
        public bool Start()
        {
            if (this.slowConsumerHiWater <= this.slowConsumerLoWater)
            {
                this.logger.Warning(
                        "{0} should be sufficiently greater than {1}",
                        "SlowConsumerWarningHiWaterMark",
                        "SlowConsumerWarningLoWaterMark");
                return false;
            }

            if (this.eventHandler != null)
            {
                // A supplied dispatcher is never started here, only checked.
                if (this.isUsingOwnDispatcher &&
                    !this.dispatcher.start())
                {
                    this.logger.Info("Failed to start local dispatcher");
                    return false;
                }
                if (!this.dispatcher.isStarted())
                {
                    this.logger.Warning("Dispatcher is not running");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Repeated calls after the first are ignored. Setting isStopped makes later publishes
        /// return -2 and be dropped, while events already queued are still consumed.
        /// </summary>
        public void PublishAndStop(EventImpl lastEvent)
        {
            this.logger.Verbose("Publishing last event {0}", lastEvent);
            lock (this.mutex)
            {
                if (this.isStopped)
                {
                    return;
                }

                this.lastEvent = lastEvent;
                // If events are still pending, RemoveEventCommon queues the final event when the
                // count reaches zero.
                if (this.numPendingEvents == 0)
                {
                    EnqueueLastEventLocked();
                }
                this.isStopped = true;
            }
        }

        /// <summary>
        /// Acts only on a dispatcher this manager created. A supplied dispatcher is left running.
        /// </summary>
        public void Stop(AbstractSession.StopOption stopOption)
        {
            if (this.isUsingOwnDispatcher)
            {
                // ASYNC stops the dispatcher without waiting for the final event.
                if (stopOption == AbstractSession.StopOption.ASYNC)
                {
                    this.dispatcher.stop(
                        IEventDispatcher.StopOption.ASYNC);
                    return;
                }

                // A dispatcher that is not running while the final event is undelivered is stopped
                // and started again, so the queued jobs can still drain and deliver it.
                if (!this.dispatcher.isStarted() &&
                    this.lastEventDelivered.get() != Delivered)
                {
                    this.dispatcher.stop(IEventDispatcher.StopOption.SYNC);
                    this.dispatcher.start();
                }
                // Waits only after PublishAndStop has run. RemoveEventCommon sets Delivered and
                // pulses this monitor.
                lock (this.lastEventDelivered)
                {
                    while (this.isStopped && this.lastEventDelivered.get() != Delivered)
                    {
                        Monitor.Wait(this.lastEventDelivered);
                    }
                }
                this.dispatcher.stop(IEventDispatcher.StopOption.SYNC);
            }
        }

        /// <summary>
        /// A timeout of zero or less blocks until an event arrives. Values above Int32.MaxValue are
        /// capped. Internal events are removed and counted as consumed, but never returned.
        /// </summary>
        public EventImpl NextEvent(long timeoutMillis)
        {
            EventImpl eventObj;
            var startTickCount = Environment.TickCount;
            var timeoutMillisInternal = timeoutMillis > Int32.MaxValue
                ? Int32.MaxValue : (int)timeoutMillis;
            var internalTimeoutMillis = timeoutMillisInternal;
            do
            {
              // On the first pass this applies only to a non-positive timeout; the clamp below
              // keeps later passes from turning into an endless wait.
              if (internalTimeoutMillis <= 0)
              {
                  this.availableItems.WaitOne();
              }
              else
              {
                  if (!this.availableItems.WaitOne(internalTimeoutMillis))
                  {
                      return EventFactory.getTimeoutEvent(); //timeout
                  }
                //store whats left from original timeoutMillisInternal value
                  internalTimeoutMillis = timeoutMillisInternal -
                      Math.Abs(Environment.TickCount - startTickCount);

                  // The remaining time is the original timeout minus the time elapsed, with at
                  // least 1 ms kept so a further internal event does not switch to an unbounded
                  // wait. For example, 500 ms with 600 ms elapsed gives -100, which becomes 1.
                  if (internalTimeoutMillis < 1)
                  {
                      internalTimeoutMillis = 1;
                  }
              }
              // The semaphore permit taken above guarantees the queue is not empty here.
              eventObj = RemoveFirstEventFromDefaultQueue();
            } while (eventObj.IsInternal);

            return eventObj;
        }

        /// <summary>
        /// Same as NextEvent but never blocks: it returns null as soon as no permit is available,
        /// even after skipping internal events.
        /// </summary>
        public EventImpl TryNextEvent()
        {
            EventImpl eventObj;
            do
            {
                if (!this.availableItems.WaitOne(0))
                {
                    return null;
                }
                eventObj = RemoveFirstEventFromDefaultQueue();
            } while (eventObj.IsInternal);

            return eventObj;
        }
        public int NumPendingEvents()
        {
            lock (this.mutex)
            {
                return this.numPendingEvents;
            }
        }

        public int NumDroppedEvents()
        {
            lock (this.mutex)
            {
                return this.droppedEvents;
            }
        }

        public long NumTotalDroppedEvents()
        {
            lock (this.mutex)
            {
                return this.totalDroppedEvents;
            }
        }

        public IEventPublisher GenericEventPublisherForced()
        {
            return this.genericEventPublisherForced;
        }

        public IEventPublisher SubscriptionEventPublisher()
        {
            return this.subscriptionDataPublisher;
        }

        public IEventPublisher SubscriptionEventPublisherForced()
        {
            return this.subscriptionDataPublisherForced;
        }

        public IEventDispatcher Dispatcher()
        {
            return this.dispatcher;
        }

        /// <summary>
        /// Dispatcher-queue callback. The count is lowered only after the handler returns, so the
        /// slow-consumer state reflects events still being handled.
        /// </summary>
        private void ProcessEvent(EventImpl eventObj)
        {
            if (!eventObj.IsInternal)
            {
                InvokeEventHandler(eventObj);
            }
            lock (this.mutex)
            {
                RemoveEventCommon();
            }
        }

        /// <summary>
        /// Returns -2 after a stop, -1 when the event was dropped, 1 when this event made the
        /// session slow, and 0 otherwise. The mutex is taken by hand because the drop path releases
        /// it before touching the queue.
        /// </summary>
        private int AddEventCommon(EventImpl eventObj)
        {
            Monitor.Enter(mutex);
            bool needUnlock = true;
            try
            {
                if (this.isStopped)
                {
                    this.logger.Info("Dropping event {0} because Session already stopped", eventObj.GetType());
                    return -2;
                }

                // The event that brings the count up to the high mark trips the warning. With a
                // high mark of 7500, a count of 7499 becomes 7500 and marks the session slow.
                if (this.numPendingEvents >= this.slowConsumerHiWater - 1)
                {
                    // Only subscription events can reach this point, because forced publishers use
                    // AddEventCommonForced. The assert enforces that.
                    if (this.numPendingEvents >= this.maxPendingEvents)
                    {
                        SubscriptionEventImpl subscriptionEvent =
                            eventObj as SubscriptionEventImpl;

                        Trace.Assert(subscriptionEvent != null);

                        ++this.droppedEvents;
                        ++this.totalDroppedEvents;

                        // Dropped data becomes a data-loss event in the queue that would have held
                        // it: subsJobQueue with a handler, eventQueue without one.
                        var queue = eventHandler != null ? subsJobQueue : eventQueue;
                        // The queue call runs without the manager's mutex, so needUnlock is
                        // cleared to stop the finally block from releasing a lock no longer held.
                        Monitor.Exit(mutex);
                        needUnlock = false;
                        // A new data-loss event adds one pending event beyond maxPendingEvents. If
                        // it was merged into an existing one, nothing is counted.
                        if (queue.AppendDataLossEvent(subscriptionEvent) == DataEventQueue.EventAdded)
                        {
                            this.logger.Info("Added a new data loss event");
                            Monitor.Enter(mutex);
                            needUnlock = true;
                            ++this.numPendingEvents;

                            if (eventHandler == null)
                            {
                                this.availableItems.Release();
                            }
                        }
                        this.logger.Verbose(
                            "Dropped a subscription data event. Total events dropped = {0}",
                            this.totalDroppedEvents);
                        return -1;
                    }

                    // Between the high mark and the maximum, events are still accepted. Only the
                    // first one raises the warning.
                    ++this.numPendingEvents;

                    if (!this.isSlowConsumer)
                    {
                        MarkAsSlowConsumerLocked();
                        return 1;
                    }

                    return 0;
                }

                ++this.numPendingEvents;

                return 0;
            }
            finally
            {
                if (needUnlock) Monitor.Exit(mutex);
            }
        }

        /// <summary>
        /// Same as AddEventCommon, except that it never drops for size, so the count may exceed
        /// maxPendingEvents. Only -2, 0 or 1 are returned.
        /// </summary>
        private int AddEventCommonForced(EventImpl eventObj)
        {
            lock (this.mutex)
            {
                if (this.isStopped)
                {
                    this.logger.Info("Dropping event {0} because Session already stopped", eventObj.Type);
                    return -2;
                }

                if (this.numPendingEvents >= this.slowConsumerHiWater - 1)
                {
                    ++this.numPendingEvents;

                    if (!this.isSlowConsumer)
                    {
                        MarkAsSlowConsumerLocked();
                        return 1;
                    }

                    return 0;
                }

                ++this.numPendingEvents;
                return 0;
            }
        }

        /// <summary>
        /// Polling-mode publish: one semaphore permit is released per queued event.
        /// </summary>
        private void EnqueueEvent(EventImpl eventObj)
        {
            if (AddEventCommon(eventObj) >= 0)
            {
                this.eventQueue.Add(eventObj);
                this.availableItems.Release();
            }
        }

        private void EnqueueEventForced(EventImpl eventObj)
        {
            if (AddEventCommonForced(eventObj) >= 0)
            {
                this.eventQueue.Add(eventObj);

                this.availableItems.Release();
            }
        }

        /// <summary>
        /// Handler-mode publish: adding to the dispatcher queue schedules its processing, so no
        /// semaphore permit is released.
        /// </summary>
        private void DispatchGenericEventForced(EventImpl eventObj)
        {
            if (AddEventCommonForced(eventObj) >= 0)
            {
                this.eventQueue.Add(eventObj);
            }
        }

        private void DispatchSubscriptionEvent(EventImpl eventObj)
        {
            if (AddEventCommon(eventObj) >= 0)
            {
                this.subsJobQueue.Add(eventObj);
            }
        }

        private void DispatchSubscriptionEventForced(EventImpl eventObj)
        {
            if (AddEventCommonForced(eventObj) >= 0)
            {
                this.subsJobQueue.Add(eventObj);
            }
        }

        /// <summary>
        /// Called with the mutex held. The warning is put at the head of eventQueue, ahead of
        /// pending data.
        /// </summary>
        private void MarkAsSlowConsumerLocked()
        {
            this.isSlowConsumer = true;
            this.logger.Info(
                    "slow consumer num pending events = {0} water mark = {1}",
                    this.numPendingEvents, this.slowConsumerHiWater);
            this.logger.Info("Marking Session as slow.");
            EventImpl slowConsumerEvent =
                AdminEventsUtil.CreateAdminEvent(
                        this.adminSchema,
                        Names.SlowConsumerWarning);
            AddAdminEvent(slowConsumerEvent);
        }

        /// <summary>
        /// Caller must hold the mutex. When the queue merges the event into an admin event already
        /// at its head, neither the count nor the semaphore changes.
        /// </summary>
        private void AddAdminEvent(EventImpl eventObj)
        {
            this.logger.Verbose("Adding admin event {0}", eventObj.GetType());
            if (this.eventQueue.AddFirst(eventObj as SimpleEventImpl) ==
                DataEventQueue.EventAdded)
            {
                ++this.numPendingEvents;

                if (this.eventHandler == null)
                {
                    this.availableItems.Release();
                }
            }
        }

        /// <summary>
        /// Removes the head of eventQueue first, then updates the count under the mutex. The queue
        /// has its own lock, so the two steps are not one atomic operation.
        /// </summary>
        private EventImpl RemoveFirstEventFromDefaultQueue()
        {
            EventImpl eventObj = this.eventQueue.Remove();

            lock (this.mutex)
            {
                RemoveEventCommon();
            }

            return eventObj;
        }

        /// <summary>
        /// Called with the mutex held each time an event is consumed. It may add a cleared warning
        /// or the final event, which raises the count again.
        /// </summary>
        private void RemoveEventCommon()
        {
            Trace.Assert(this.numPendingEvents >= 1);
            --this.numPendingEvents;

            // The warning clears only at or below the low mark, so a count between the marks
            // leaves the session's state as it is. With 7500 and 5000, dropping back to 6000 keeps
            // it slow.
            if (this.isSlowConsumer &&
                this.numPendingEvents <= this.slowConsumerLoWater)
            {
                this.isSlowConsumer = false;
                this.logger.Verbose(
                        "Slow consumer warning cleared num pending events = {0} water mark = {1}",
                        this.numPendingEvents, this.slowConsumerLoWater);
                this.logger.Info(
                        "Clearing slow consumer warning. " +
                        "Dropped {0} events when consumer was slow. " +
                        "Total events dropped = {1}",
                        this.droppedEvents, this.totalDroppedEvents);
                this.droppedEvents = 0;
                // After a stop, the cleared warning is not queued, so the final event stays last.
                if (this.isStopped)
                {
                  this.logger.Info("Dropping event {0} because session has stopped.",
                                Names.SlowConsumerWarningCleared);
                }
                else
                {
                  EventImpl slowConsumerClearedEvent =
                    AdminEventsUtil.CreateAdminEvent(
                            Names.SlowConsumerWarningCleared);
                  AddAdminEvent(slowConsumerClearedEvent);
                }
            }

            // A count of zero with lastEvent set means either the final event still has to be
            // queued, or the final event itself was just consumed.
            if (this.numPendingEvents == 0 &&
                this.lastEvent != null)
            {
                if (this.lastEventDelivered.get() == Initial)
                {
                    EnqueueLastEventLocked();
                }
                else if (this.eventHandler != null)
                {
                    // Only handler mode marks delivery and wakes Stop. In polling mode the state
                    // stays Enqueued.
                    this.lastEventDelivered.set(Delivered);
                    lock (this.lastEventDelivered)
                    {
                        Monitor.PulseAll(this.lastEventDelivered);
                    }
                }
            }
        }

        /// <summary>
        /// Handler exceptions are logged and swallowed, so ProcessEvent still lowers the pending
        /// count.
        /// </summary>
        private void InvokeEventHandler(EventImpl eventObj)
        {
            try
            {
                this.eventHandler.ProcessEvent(eventObj);
            }
            catch (Exception e)
            {
                this.logger.Warning("Exception in event handler", e);
            }
        }

        /// <summary>
        /// Caller must hold the mutex. The final event is counted like any other and appended at
        /// the tail.
        /// </summary>
        private void EnqueueLastEventLocked()
        {
            ++this.numPendingEvents;

            this.eventQueue.Add(this.lastEvent);

            if (this.eventHandler == null)
            {
                this.availableItems.Release();
            }
            this.lastEventDelivered.set(Enqueued);
        }

        /// <summary>
        /// Each event added starts or feeds a dispatcher job. The job is dispatched only when
        /// queueSize goes from 0 to 1, and a running job either drains the queue to zero or
        /// dispatches itself again.
        /// </summary>
        private sealed class DispatcherBasedEventQueue : DataEventQueue
        {
            /// <summary>
            /// After this many events the job yields, but only if the dispatcher has other jobs
            /// waiting.
            /// </summary>
            private const int JobsPerInvocation = 4;
            private readonly JaltetraAtomicInteger queueSize;
            private readonly IEventDispatcher dispatcher;
            private readonly ProcessQueueJob jobProcessQueue;
            private readonly EventProcessor internalHandler;
            private readonly Logger logger;

            public DispatcherBasedEventQueue(IEventDispatcher dispatcher,
                    EventProcessor internalHandler,
                    LoggerCreator loggerCreator)
            {
                logger = loggerCreator.Create("DispatcherBasedEventQueue");
                this.internalHandler = internalHandler;
                this.queueSize = new JaltetraAtomicInteger(0);
                this.jobProcessQueue = new ProcessQueueJob(this);
                this.dispatcher = dispatcher;
            }

            /// <summary>
            /// The event is placed in the list before queueSize is raised, so a job scheduled by
            /// the increase always finds it.
            /// </summary>
            public override void Add(EventImpl eventObj)
            {
                base.Add(eventObj);
                IncreaseQueueSize();
            }

            /// <summary>
            /// A merged admin event adds no node, so it neither raises the size nor schedules a
            /// job.
            /// </summary>
            public override int AddFirst(SimpleEventImpl e)
            {
                int ret = base.AddFirst(e);

                if (ret == EventAdded)
                {
                    IncreaseQueueSize();
                }
                return ret;
            }

            public override int AppendDataLossEvent(SubscriptionEventImpl subscriptionEvent)
            {
                int ret = base.AppendDataLossEvent(subscriptionEvent);
                if (ret == EventAdded)
                {
                    IncreaseQueueSize();
                }
                return ret;
            }

            /// <summary>
            /// Only the transition to 1 dispatches a job. Any higher value means a job is already
            /// queued or running.
            /// </summary>
            private void IncreaseQueueSize()
            {
                if (this.queueSize.incrementAndGet() == 1)
                {
                    this.dispatcher.dispatch(this.jobProcessQueue);
                }
            }

            /// <summary>
            /// Removes and handles events until queueSize drops to zero. It yields to other
            /// dispatcher jobs every JobsPerInvocation events when some are waiting.
            /// </summary>
            private void ProcessEventsFromQueue()
            {
                int i = 0;
                do
                {
                    EventImpl eventObj = Remove();

                    try
                    {
                        this.internalHandler(eventObj);
                    }
                    catch (Exception e)
                    {
                        // Don't let any exceptions flow back into the session's
                        // event dispatcher (Postel's Law).
                        this.logger.Warning("Uncaught exception in dispatch thread", e);
                    }
                    if (this.queueSize.decrementAndGet() == 0)
                    {
                        return;
                    }

                    // For example, after the fourth event with other jobs pending, i becomes 4 and
                    // the loop exits and dispatches again. If nothing else is pending, i resets to
                    // 0 and the loop continues.
                    i = IncrementAndCheck(i);
                } while (i < JobsPerInvocation);

                this.dispatcher.dispatch(this.jobProcessQueue);
            }

            /// <summary>
            /// Returns the next count, reset to 0 when the limit is reached while the dispatcher
            /// has no pending jobs.
            /// </summary>
            private int IncrementAndCheck(int oldValue)
            {
                int newVal = ++oldValue;
                if (newVal >= JobsPerInvocation &&
                        this.dispatcher.pendingJobs() == 0)
                {
                    // If the dispatcher is more or less idle then adjust our job
                    // count so that if more events come in, they'll cause the job
                    // to be reissued.
                    newVal = 0;
                }
                return newVal;
            }

            /// <summary>
            /// The single job object a queue dispatches each time it needs processing.
            /// </summary>
            class ProcessQueueJob : ThrowableJob
            {
                readonly DispatcherBasedEventQueue instance;

                public ProcessQueueJob(DispatcherBasedEventQueue instance)
                {
                    this.instance = instance;
                }
                public void run()
                {
                    this.instance.ProcessEventsFromQueue();
                }
            }
        }

        // This class is thread safe. For the dispatcher based events, dispatcher
        // thread will use this class to receive the events. However, message iterator
        // threads and the thread that shuts down the session will use this class to
        // publish and queue events.
        private class DataEventQueue : IEventQueue
        {
            /// <summary>
            /// Return codes: EventAdded means a new node entered the list, and EventAppended means
            /// the content was merged into an existing event.
            /// </summary>
            internal const int EventAppended = 0;
            internal const int EventAdded = 1;

            private readonly LinkedList<EventImpl> eventQueue;
            /// <summary>
            /// Admin event most recently placed at the head. Later admin events merge into it while
            /// it is still at the head.
            /// </summary>
            private SimpleEventImpl firstEvent;
            /// <summary>
            /// Data-loss event that later drops may extend. It is cleared by Add, so a data-loss
            /// event is only extended while no regular event has been appended after it.
            /// </summary>
            private SubscriptionDataLossEventImpl dataLossEvent;

            public DataEventQueue()
            {
                this.eventQueue = new LinkedList<EventImpl>();
                this.firstEvent = null;
                this.dataLossEvent = null;
            }

            public virtual void Add(EventImpl e)
            {
                lock (this.eventQueue)
                {
                    this.eventQueue.AddLast(e);
                    this.dataLossEvent = null;
                }
            }

            /// <summary>
            /// If the head is still the previous admin event, the new event's messages are appended
            /// to it. Otherwise, including when the list is empty, the new event becomes the head.
            /// </summary>
            public virtual int AddFirst(SimpleEventImpl e)
            {
                lock (this.eventQueue)
                {
                    if (this.eventQueue.Count > 0 &&
                            object.ReferenceEquals(
                                this.eventQueue.First.Value,
                                this.firstEvent))
                    {
                        foreach (Message msg in e.GetMessages())
                        {
                            this.firstEvent.appendMessage((MessageImpl)msg);
                        }
                        return EventAppended;
                    }

                    this.firstEvent = e;
                    this.eventQueue.AddFirst(e);
                    return EventAdded;
                }
            }

            /// <summary>
            /// Callers must ensure the list is not empty, since First would then be null. Access
            /// callbacks run while the list lock is held.
            /// </summary>
            public virtual EventImpl Remove()
            {
                lock (this.eventQueue)
                {
                    EventImpl result = this.eventQueue.First.Value;
                    this.eventQueue.RemoveFirst();

                    result.InvokeAccessCallbacks();
                    return result;
                }
            }

            // Will not promote any subscription data event received
            // subsequently
            public virtual int AppendDataLossEvent(SubscriptionEventImpl subscriptionEvent)
            {
                // The current data-loss event is read under the lock, but extended outside it.
                SubscriptionDataLossEventImpl tmpDataLossEvent = null;

                lock (this.eventQueue)
                {
                    tmpDataLossEvent = this.dataLossEvent;
                }

                // appendToDataLoss returning false means this event cannot join the existing
                // data-loss event, so a new one is made.
                if (tmpDataLossEvent != null)
                {
                    if (!subscriptionEvent.appendToDataLoss(tmpDataLossEvent))
                    {
                        tmpDataLossEvent = null;
                    }
                }

                // The new data-loss event goes to the tail and becomes the one later drops try to
                // extend.
                if (tmpDataLossEvent == null)
                {
                    var newDataLoss = subscriptionEvent.createDataLoss();
                    lock (this.eventQueue)
                    {
                        this.dataLossEvent = newDataLoss;
                        this.eventQueue.AddLast(newDataLoss);
                    }
                    return EventAdded;
                }
                return EventAppended;
            }

        }

        /// <summary>
        /// Adapts one of the manager's private dispatch methods to IEventPublisher. The null check
        /// makes a missing delegate fail at construction, not on the first publish.
        /// </summary>
        private class EventPublisherImpl : IEventPublisher
        {
            private readonly DispatchEvent dispatchEvent;

            public EventPublisherImpl(DispatchEvent dispatchEvent)
            {
                Precondition.ParameterNotNull(dispatchEvent, "dispatchEvent");
                this.dispatchEvent = dispatchEvent;
            }

            public void PublishEvent(EventImpl eventObj)
            {
                dispatchEvent(eventObj);
            }
        }
        private delegate void DispatchEvent(EventImpl eventObj);
        /// <summary>
        /// Lets the caller supply how an own dispatcher is built. By default an EventDispatcherImpl
        /// with the given thread count is created.
        /// </summary>
        public delegate IEventDispatcher EventDispatcherFactory(int numThreads);
        /// <summary>
        /// Common operations of the polling queue and the dispatcher-driven queue, so the manager
        /// can use either through one field.
        /// </summary>
        private interface IEventQueue
        {
            void Add(EventImpl e);

            int AddFirst(SimpleEventImpl e);

            EventImpl Remove();

            int AppendDataLossEvent(SubscriptionEventImpl subscriptionEvent);
        }
    }
}
