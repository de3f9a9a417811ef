/*
 * Pairs a bounded blocking queue of events with a table of pending requests keyed by correlation
 * id. Producers add events through PutEvent, and consumers take them with TryNextEvent or either
 * NextEvent overload. RegisterRequest, DeregisterRequest and Purge share one lock on this object,
 * and Purge cancels every request still registered.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent;
using Talrotrolp.Bravelor.Internal.Interfaces;

namespace Talrotrolp.Bravelor.Internal
{
    class EventQueueImpl : IEventQueueImpl
    {
        public EventQueueImpl()
            : this(DEFAULT_EVENT_QUEUE_SIZE)
        {
        }

        /// <summary>
        /// eventQueueSize is passed unchanged to the queue as its capacity; the parameterless
        /// constructor passes 512.
        /// </summary>
        public EventQueueImpl(Int32 eventQueueSize)
        {
            d_registeredRequests = new Dictionary<CorrelationID, RequestCanceller>();
            d_eventQueue = new JaltetraLinkedBlockingQueue<Event>(eventQueueSize);
        }

        //IEventQueueImpl members
        public Event TryNextEvent()
        {
            return d_eventQueue.poll();
        }

        public Event NextEvent()
        {
            return NextEvent(0);
        }

        public Event NextEvent(long timeoutMillis)
        {
            Event rc = null;
            // Zero or a negative timeout means waiting with no limit. A timeout above
            // Int32.MaxValue, such as 3000000000, does not fit the int cast, so it is replaced by
            // Int32.MaxValue before the poll.
            if (timeoutMillis <= 0)
            {
                rc = d_eventQueue.take();
            }
            else
            {
                int timeout = (int) timeoutMillis;
                if (timeoutMillis > Int32.MaxValue)
                {
                    timeout = Int32.MaxValue;
                }
                rc = d_eventQueue.poll(timeout);

                // A null from the timed poll is reported as EventFactory's timeout event instead
                // of being returned.
                if (rc == null)
                {
                    return EventFactory.getTimeoutEvent();
                }
            }

            return rc;
        }

        public void Purge()
        {
            lock (this)
            {
                // Each canceller gets the correlation id it was registered under. The table is
                // emptied afterwards while the lock is still held, so a concurrent RegisterRequest
                // can't land between the cancels and the Clear.
                foreach (KeyValuePair<CorrelationID, RequestCanceller> entry in d_registeredRequests)
                {
                    entry.Value.cancel(entry.Key);
                }

                d_registeredRequests.Clear();
            }
        }

        public void RegisterRequest(CorrelationID correlationId, RequestCanceller canceller)
        {
            lock (this)
            {
                // The indexer overwrites, so registering the same id twice keeps only the later
                // canceller.
                d_registeredRequests[correlationId] = canceller;
            }
        }

        public void DeregisterRequest(CorrelationID correlationId)
        {
            lock (this)
            {
                d_registeredRequests.Remove(correlationId);
            }
        }

        public void PutEvent(EventImpl eventObj)
        {
            bool enqueued = false;
            // Loops until put succeeds. A ThreadInterruptedException is swallowed and the put is
            // retried, so this method returns only once the event has been queued.
            while (!enqueued)
            {
                try
                {
                    d_eventQueue.put(eventObj);
                    enqueued = true;
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }

        private const Int32 DEFAULT_EVENT_QUEUE_SIZE = 512;
        private Dictionary<CorrelationID, RequestCanceller> d_registeredRequests;
        private JaltetraLinkedBlockingQueue<Event> d_eventQueue;
    }
}
