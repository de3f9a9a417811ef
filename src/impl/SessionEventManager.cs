/*
 * Queues session events and delivers them in one of two modes. With a user event handler, events
 * run as jobs on dispatcher job queues; with no handler, they go into an internal linked list that
 * callers drain through nextEvent or tryNextEvent. Publishers reach dispatchEvent through four
 * EventPublisherImpl wrappers that fix the subscription-data and forced flags. Under the instance
 * lock, dispatchEvent blocks non-forced publishers while the pending count is at the maximum,
 * counts the event, and raises a slow-consumer warning above the high-water mark. Each removal
 * lowers the count, then either emits a warning-cleared event below the low-water mark or wakes
 * one waiting publisher. publishAndStop queues a final event and stops accepting new ones, and
 * stop waits for that event before shutting down a dispatcher created here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic;

using Talrotrolp.Bravelor.impl.intf;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl {
    internal class SessionEventManager : SessionImpl.ISessionEventManager {
        private const int DEFAULT_DISPATCHER_NUM_THREADS = 1;
        /// <summary>
        /// Must match the two job queues created in the constructor. LastQueueJob counts down from
        /// this value, so the final event runs only after it has reached the head of both queues.
        /// </summary>
        private const int NUM_QUEUES_IN_DISPATCHER = 2;

        /// <summary>
        /// Assigned twice in the constructor. The second assignment stores the dispatcher created
        /// locally when none was passed in.
        /// </summary>
        private readonly IEventDispatcher d_dispatcher;
        private readonly SessionImpl.SessionEventHandler d_eventHandler;

        /// <summary>
        /// Used only when there is no event handler, and always accessed under lock(this).
        /// </summary>
        private readonly LinkedList<EventImpl> d_eventQueue;
        /// <summary>
        /// Holds one permit per entry in d_eventQueue. A successful WaitOne therefore guarantees
        /// that the list has an entry to remove.
        /// </summary>
        private readonly Semaphore d_availableItems;
        private readonly int d_maxPendingEvents;
        private readonly int d_slowConsumerHiWater;
        private readonly int d_slowConsumerLoWater;

        /// <summary>
        /// True only when the constructor created the dispatcher. start and stop manage the
        /// dispatcher's lifetime only in that case.
        /// </summary>
        private bool d_isUsingOwnDispatcher;
        private readonly IEventDispatcher.QueueId d_defaultJobQueueId;
        private readonly IEventDispatcher.QueueId d_subsJobQueueId;
        /// <summary>
        /// Counts events not yet consumed, whether they are list entries or jobs still waiting to
        /// run. Guarded by lock(this).
        /// </summary>
        private int d_numPendingEvents;
        private bool d_isSlowConsumer;
        private bool d_isStopped;
        /// <summary>
        /// Becomes nonzero once the final event has been processed. stop waits on this object's
        /// monitor for that change.
        /// </summary>
        private readonly JaltetraAtomicInteger d_lastEventDelivered;
        private SchemaImpl d_adminSchema;
        private readonly EventPublisher d_genericEventPublisher;
        private readonly EventPublisher d_genericEventPublisherForced;
        private readonly EventPublisher d_subscriptionDataPublisher;
        private readonly EventPublisher d_subscriptionDataPublisherForced;
        private Logger d_logger;

        #region admin events
        private readonly Name SLOW_CONSUMER_WARNING = Name.GetName("SlowConsumerWarning");
        private readonly Name SLOW_CONSUMER_WARNING_CLEARED = Name.GetName("SlowConsumerWarningCleared");
        #endregion admin events

        public SessionEventManager(
                SessionImpl.SessionEventHandler eventHandler,
                IEventDispatcher dispatcher,
                SessionOptionsImpl options,
                SchemaImpl adminSchema,
                int sessionId) {
            d_dispatcher = dispatcher;
            d_eventHandler = eventHandler;
            d_eventQueue = new LinkedList<EventImpl>();
            
            d_logger = Logger.getLogger(
                string.Format("bravelor.Session.SessionEventManager.{0}", sessionId));
            d_maxPendingEvents = options.maxEventQueueSize();
            // The water marks are fractions of the maximum, truncated to int. For example, a
            // maximum of 1000 with marks 0.75 and 0.5 gives a high mark of 750 and a low mark of
            // 500.
            d_slowConsumerHiWater = (int) (d_maxPendingEvents * 
                options.slowConsumerWarningHiWaterMark());
            d_slowConsumerLoWater = (int) (d_maxPendingEvents * 
                options.slowConsumerWarningLoWaterMark());
            d_adminSchema = adminSchema;

            // Starts with no permits because the list is empty.
            d_availableItems = new Semaphore(0,Int32.MaxValue); 
            

            d_isUsingOwnDispatcher = false;

            if (d_eventHandler != null) {
                // The user handler will be invoked in the job, so setup job queues.
                if (dispatcher == null) {
                    // Create a dispatcher for user callbacks.  A session may only
                    // have one asynchronous event handler so having just one event
                    // dispatcher thread makes sense.
                    dispatcher = new EventDispatcherImpl(DEFAULT_DISPATCHER_NUM_THREADS);
                    d_isUsingOwnDispatcher = true;
                }

                // Subscription data gets its own queue, separate from all other events. Both
                // queues live on the same dispatcher.
                d_defaultJobQueueId = dispatcher.createJobQueue();
                d_subsJobQueueId = dispatcher.createJobQueue();
            } else {
                // Null queue ids go with polling mode. Every path that uses them checks
                // d_eventHandler first.
                d_defaultJobQueueId = null;
                d_subsJobQueueId = null;
            }
            d_dispatcher = dispatcher;
            d_lastEventDelivered = new JaltetraAtomicInteger(0);

            // The arguments are the manager, the isSubscriptionData flag and the force flag.
            // Together the four publishers cover every combination.
            d_genericEventPublisher = new EventPublisherImpl(this,false,false);
            d_genericEventPublisherForced = new EventPublisherImpl(this,false,true);
            d_subscriptionDataPublisher = new EventPublisherImpl(this,true,false);
            d_subscriptionDataPublisherForced = new EventPublisherImpl(this,true,true);
        }

        /// <summary>
        /// Fails only in handler mode: when a dispatcher created here fails to start, or when the
        /// dispatcher is not running. In polling mode it always returns true.
        /// </summary>
        public bool start() {
            if (d_eventHandler != null) {
                if (d_isUsingOwnDispatcher && !d_dispatcher.start()) {
                    d_logger.log(TraceLevel.Info, "Failed to start local dispatcher");
                    return false;
                }

                if (!d_dispatcher.isStarted()) {
                    d_logger.log(TraceLevel.Warning, "Dispatcher is not running");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Publishes the final event at most once; later calls return without effect. The event is
        /// counted as pending but skips the maximum-size wait in dispatchEvent.
        /// </summary>
        public void publishAndStop(EventImpl lastEvent) {
            if (Logger.isLoggable(TraceLevel.Verbose)) {
                d_logger.verbose("Publishing last event of eventType = " + lastEvent.GetType());
            }
            lock (this) {
                if (d_isStopped) {
                    // Publish the event only once
                    return;
                }
                ++d_numPendingEvents;

                if (d_eventHandler != null) {
                    // Ensure that lastEvent stream is terminated on each event job queue
                    // that was populated with data.
                    JaltetraAtomicInteger pendingDelivery = new JaltetraAtomicInteger(NUM_QUEUES_IN_DISPATCHER);

                    LastQueueJob notifyStoppedJob = new LastQueueJob(this,
                            lastEvent, pendingDelivery, d_lastEventDelivered);

                    d_dispatcher.enqueueJob( notifyStoppedJob, d_defaultJobQueueId );
                    d_dispatcher.enqueueJob( notifyStoppedJob, d_subsJobQueueId );

                    // Tell dispatcher it's okay to discard these queues (without
                    // threading issues)
                    d_dispatcher.deleteJobQueue(d_defaultJobQueueId);
                    d_dispatcher.deleteJobQueue(d_subsJobQueueId);
                } else {
                    // Add at back of the queue so that Session::nextEvent can get it,
                    // do this under lock since d_availableItems is
                    // shared b/w threads.
                    d_eventQueue.AddLast(lastEvent);
                    d_availableItems.Release();
                }
                
                // From here on, dispatchEvent and addAdminEvent drop incoming events.
                d_isStopped = true;
            }
        }


        /// <summary>
        /// Does nothing unless the dispatcher was created here. The synchronous path waits only
        /// while d_isStopped is set. If publishAndStop was never called, the dispatcher is stopped
        /// right away.
        /// </summary>
        public void stop(AbstractSession.StopOption stopOption) {
            if (d_isUsingOwnDispatcher) {
                if (stopOption == AbstractSession.StopOption.ASYNC) {
                    // Not going to wait for event loss to be discovered since
                    // the event will never be discovered if 'next' is no longer
                    // called.
                    d_dispatcher.stop(IEventDispatcher.StopOption.ASYNC);
                } else {
                    // Wait for the last event delivery before stopping
                    lock (d_lastEventDelivered) {
                        while (d_isStopped && d_lastEventDelivered.get() == 0) {
                            Monitor.Wait(d_lastEventDelivered);
                        }
                    }

                    d_dispatcher.stop(IEventDispatcher.StopOption.SYNC);
                }
            }
        }

        public void updateAdminSchema(SchemaImpl adminSchema) {
            // Later slow-consumer admin events are built from this schema.
            d_adminSchema = adminSchema;
        }

        #region SessionImpl.ISessionEventManager:Members

        public EventPublisher genericEventPublisher() {
            return d_genericEventPublisher;
        }

        public EventPublisher genericEventPublisherForced() {
            return d_genericEventPublisherForced;
        }

        public EventPublisher subscriptionEventPublisher() {
            return d_subscriptionDataPublisher;
        }

        public EventPublisher subscriptionEventPublisherForced() {
            return d_subscriptionDataPublisherForced;
        }

        #endregion

        public IEventDispatcher dispatcher() {
            return d_dispatcher;
        }

        #region event handlers

        /// <summary>
        /// Handler-mode job that runs processEvent for one event on a dispatcher thread.
        /// </summary>
        private class EventQueueJob : ThrowableJob {
            private SessionEventManager d_instance;
            private EventImpl d_eventObj;

            public EventQueueJob(SessionEventManager instance, EventImpl eventObj) {
                d_instance = instance;
                d_eventObj = eventObj;
            }

            public void run() {
                d_instance.processEvent(d_eventObj);
            }
        }
        
        private class LastQueueJob : ThrowableJob {
            private SessionEventManager d_instance;
            private EventImpl d_eventObj;
            private readonly JaltetraAtomicInteger d_pendingDelivery;
            private readonly JaltetraAtomicInteger d_lastEventDelivered;

            public LastQueueJob(
                    SessionEventManager instance,
                    EventImpl eventObj,
                    JaltetraAtomicInteger pendingDelivery,
                    JaltetraAtomicInteger lastEventDelivered) {
                d_instance = instance;
                d_eventObj = eventObj;
                d_pendingDelivery = pendingDelivery;
                d_lastEventDelivered = lastEventDelivered;
            }

            // ThrowableJob Members
            public void run() {
                // The run from the first queue only decrements the counter. The run that brings it
                // to zero delivers the event.
                if (d_pendingDelivery.decrementAndGet() == 0) {
                    // This is the last job queue event to deliver and it's
                    // okay to send off this last event to the event handler
                    d_instance.processEvent(d_eventObj);
                    // Incremented before the pulse, so the waiter in stop sees a nonzero value
                    // when it rechecks.
                    d_lastEventDelivered.incrementAndGet();
                    
                    // wake waiting thread in d_instance.stop() since
                    // the last event has now been delivered
                    lock(d_lastEventDelivered) {
                        Monitor.PulseAll(d_lastEventDelivered);
                    }
                }
            }
        }

        #region private interface

        /// <summary>
        /// The handler runs outside the lock, so publishers are not blocked while it runs.
        /// invokeEventHandler catches exceptions, so the pending count is still decremented
        /// afterward.
        /// </summary>
        private void processEvent(EventImpl eventObj) {
            // The callback may throw exceptions.
            invokeEventHandler(eventObj);

            lock (this) {
                removeFirstEventCommon_unlocked();
            }
        }

        #endregion
        #endregion

        #region EventPublisher

        /// <summary>
        /// Binds routing (subscription queue or default queue) and back-pressure (wait or force) to
        /// a publisher object, so callers choose both by choosing a publisher.
        /// </summary>
        private class EventPublisherImpl :
            EventPublisher {
            private bool d_isSubscriptionData;
            private bool d_force;
            private SessionEventManager d_instance;
            public EventPublisherImpl(SessionEventManager instance,
                    bool isSubscriptionData, bool force) {
                d_instance = instance;
                d_isSubscriptionData = isSubscriptionData;
                d_force = force;
            }

            public void publishEvent(EventImpl eventObj) {
                d_instance.dispatchEvent(eventObj, d_isSubscriptionData, d_force);
            }
        }

        #endregion

        private enum Position {
            FRONT,
            BACK
        };

        private void dispatchEvent(EventImpl eventObj,
                bool isSubscriptionDataEvent,
                bool isForced) {
            // A null event is ignored and never counted.
            if (eventObj == null) {
                return;
            }

            lock (this)
            {
                // Forced events skip the wait and can push the count above the maximum. Wait
                // releases the lock until a Pulse from removeFirstEventCommon_unlocked. Interrupts
                // are swallowed and the condition is checked again.
                while (!isForced && d_numPendingEvents >= d_maxPendingEvents) {
                    //
                    // The event queue is above the configured limit.
                    // Keep waiting until space becomes available in
                    // the event queue for new events.
                    //
                    try {
                        Monitor.Wait(this);
                    } catch (ThreadInterruptedException) {
                        // ignore
                    }
                }

                // Checked after any wait, so a publisher that was blocked on a full queue drops
                // its event if the session stopped in the meantime.
                if (d_isStopped) {                   
                    d_logger.log(TraceLevel.Info,
                                 string.Format(
                                     "Dropping event {0} because Session already stopped",
                                     eventObj.Type)
                                );
                    return;
                }
                addEvent(eventObj, isSubscriptionDataEvent);

                // Fires once per episode, because the flag stays set until the count drops below
                // the low mark. With a high mark of 750, the 751st pending event triggers it, and
                // the admin event itself adds one more to the count.
                if (!d_isSlowConsumer &&
                        d_numPendingEvents > d_slowConsumerHiWater) {
                    // place the SlowConsumerWarningStart message in the front
                    d_isSlowConsumer = true;
                    if (Logger.isLoggable(TraceLevel.Verbose)) {
                        d_logger.verbose("slow consumer num pending events = " +
                                    d_numPendingEvents +
                                    " water mark = " + d_slowConsumerHiWater);
                    }

                    EventImpl adminEvent =
                        AdminEventsUtil.createAdminEvent(d_adminSchema, SLOW_CONSUMER_WARNING);
                    addAdminEvent(adminEvent);
                }
            }
        }

        #region user API
        /// <summary>
        /// A timeout of zero or less waits indefinitely. A positive timeout returns the timeout
        /// event if no item arrives in time.
        /// </summary>
        public EventImpl nextEvent(long timeoutMillis) {
            if (timeoutMillis > 0) {
                if (!d_availableItems.WaitOne((int)timeoutMillis, false)) {
                    // timeout
                    return EventFactory.getTimeoutEvent();
                }                
            } else {
                d_availableItems.WaitOne();
            }
            EventImpl event_;
            lock (this) {
                event_ = removeFirstEvent_unlocked(d_eventQueue);
            }

            return event_;
        }

        /// <summary>
        /// Polls with a zero timeout and returns null when the list is empty.
        /// </summary>
        public EventImpl tryNextEvent() {
            EventImpl event_;
            if (d_availableItems.WaitOne(0,false))
            { 
                lock (this)
                {
                    event_ = removeFirstEvent_unlocked(d_eventQueue);
                }
            } else {
                return null;
            }

            return event_;
        }
        #endregion

        public int numPendingEvents() {
            lock (this) {
                int n = d_numPendingEvents;
                return n;
            }
        }


        /// <summary>
        /// Called with lock(this) held. The event is counted but skips the maximum-size wait. In
        /// polling mode it goes to the front of the list, so it is read before events already
        /// queued.
        /// </summary>
        private void addAdminEvent(EventImpl eventObj) {
            if (Logger.isLoggable(TraceLevel.Verbose)) {
                d_logger.verbose("Adding admin event " + eventObj.GetType());
            }

            if (d_isStopped) {
                d_logger.log(TraceLevel.Verbose,
                    string.Format(
                        "Dropping admin event {0} because Session already stopped",
                        eventObj.GetType()));

                return;
            }
            ++d_numPendingEvents;
            if (d_eventHandler != null) {
                ThrowableJob evJob = new EventQueueJob(this, eventObj);
                d_dispatcher.enqueueJob(evJob, d_defaultJobQueueId);
            } else {
                d_eventQueue.AddFirst(eventObj);
                d_availableItems.Release();
            }
        }

        /// <summary>
        /// Called with lock(this) held. In handler mode the flag selects the subscription queue or
        /// the default queue.
        /// </summary>
        private void addEvent(EventImpl eventObj, bool isSubscriptionDataEvent) {
            ++d_numPendingEvents;

            if (d_eventHandler != null) {
                ThrowableJob evJob = new EventQueueJob(this, eventObj);
                d_dispatcher.enqueueJob(evJob, isSubscriptionDataEvent ? d_subsJobQueueId
                                                                    : d_defaultJobQueueId );
            } else {
                // Add at back of the queue so that Session::nextEvent can get it,
                // do this under lock since d_availableItems is
                // shared b/w threads
                d_eventQueue.AddLast(eventObj);
                d_availableItems.Release();
            }
        }

        /// <summary>
        /// Called with lock(this) held. Example: with a low mark of 500 and the warning set, the
        /// count dropping from 500 to 499 clears the warning, and the cleared event brings the
        /// count back to 500. Only the other branch pulses a waiting publisher.
        /// </summary>
        private void removeFirstEventCommon_unlocked() {
            Trace.Assert(d_numPendingEvents >= 1);

            --d_numPendingEvents;
            if (d_isSlowConsumer && d_numPendingEvents < d_slowConsumerLoWater) {
                d_isSlowConsumer = false;
                EventImpl adminEvent =
                    AdminEventsUtil.createAdminEvent(d_adminSchema,SLOW_CONSUMER_WARNING_CLEARED);
                if (Logger.isLoggable(TraceLevel.Verbose)) {
                    d_logger.verbose("slow consumer cleared num pending events = " +
                                d_numPendingEvents +
                                " water mark = " + d_slowConsumerLoWater);
                }
                addAdminEvent(adminEvent);
            } else {
                // There may be a waiting publisher and there is space in the
                // queue so wake up the publisher if it was waiting.
                Monitor.Pulse(this);
            }
        }

        private EventImpl removeFirstEvent_unlocked(LinkedList<EventImpl> queue) {
            // Assumes the list is non-empty, which is guaranteed by the semaphore permit the
            // caller has already taken.
            EventImpl event_ = queue.First.Value;
            queue.RemoveFirst();
            removeFirstEventCommon_unlocked();
            return event_;
        }

        /// <summary>
        /// Handler exceptions are logged as warnings and not rethrown, so delivery and counting
        /// continue.
        /// </summary>
        private void invokeEventHandler(EventImpl eventObj) {
            try {
                d_eventHandler.processEvent(eventObj);
            } catch (Exception e) {
                d_logger.log(TraceLevel.Warning, "Exception in event handler", e);
            }
        }
    }
}
