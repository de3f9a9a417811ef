using System;
using System.Collections.Generic;
using System.Threading;

namespace Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent
{
    /// <summary>
    /// A bounded FIFO queue. One semaphore counts free slots and another counts queued items; the
    /// lock guards only the underlying Queue.
    /// </summary>
    internal class JaltetraLinkedBlockingQueue<T>
    {
        /// used to bound the size of the buffer
        private Semaphore d_availableSlots;

        /// used to determine whether or not we should block on extraction
        private Semaphore d_availableItems;

        /// underlying queue we delegate to
        private readonly object mutex = new object();
        private Queue<T> d_list;

        /// <summary>
        /// by default the queue is unbounded
        /// </summary>
        public JaltetraLinkedBlockingQueue()
            : this(Int32.MaxValue)
        {
        }

        /// <summary>
        /// takes the maximum size of the queue as its argument
        /// </summary>
        /// <param name="capacity"></param>
        public JaltetraLinkedBlockingQueue(int capacity)
        {
            // The slots semaphore starts at capacity. Its maximum is Int32.MaxValue, so Release
            // after take cannot exceed the maximum.
            this.d_availableSlots = new Semaphore(capacity, Int32.MaxValue);
            this.d_availableItems = new Semaphore(0, Int32.MaxValue);
            this.d_list = new Queue<T>();
        }

        /// <summary>
        /// adds an element to the queue. blocks until there is room
        /// </summary>
        /// <param name="o"></param>
        public void put(T o)
        {
            // Null is refused, because poll uses default(T) to signal that nothing was available.
            if (o == null) throw new ArgumentNullException("o");

            // blocks until there are free slots available
            this.d_availableSlots.WaitOne();

            // returns immediately because the thread previously blocked has taken
            // care of it.
            lock (mutex)
            {
                this.d_list.Enqueue(o);
            }

            this.d_availableItems.Release();
        }

        /// <summary>
        /// removes and returns the head of the queue if one is available.  returns null immediately
        /// otherwise
        /// </summary>
        /// <returns></returns>
        public T poll()
        {
            T item = default(T);

            // A zero timeout makes this a non-blocking check. A false result leaves the queue
            // untouched and returns default(T).
            if (this.d_availableItems.WaitOne(0, false))
            {
                // returns immediately because the thread previously blocked has taken
                // care of it.
                lock (mutex)
                {
                    item = this.d_list.Dequeue();
                }

                // allow other threads to enq
                this.d_availableSlots.Release();
            }
            return item;
        }

        /// <summary>
        /// removes and returns the head of the queue after the specified timeout has elapsed.
        /// null otherwise
        /// </summary>
        /// <param name="timeOutMillis"></param>
        /// <returns></returns>
        public T poll(int timeOutMillis)
        {
            T item = default(T);

            // Waits up to timeOutMillis; on timeout it returns default(T), which for value types
            // cannot be told apart from a real item.
            if (this.d_availableItems.WaitOne(timeOutMillis, false))
            {
                // returns immediately because the thread previously blocked has taken
                // care of it.
                lock (mutex)
                {
                    item = this.d_list.Dequeue();
                }

                // let another thread enq
                this.d_availableSlots.Release();
            }
            return item;
        }

        /// <summary>
        /// remove and return the head of the queue. waits forever until an item becomes available
        /// </summary>
        /// <returns></returns>
        public T take()
        {
            T item = default(T);

            this.d_availableItems.WaitOne();
            // returns immediately because the thread previously blocked has taken
            // care of it.
            lock (mutex)
            {
                item = this.d_list.Dequeue();
            }
            // tell any waiting threads that there is a new free slot available
            this.d_availableSlots.Release();
            return item;
        }
        /// <summary>
        /// Returns a number of items in the queue
        /// </summary>
        public int Count
        {
            get
            {
                lock (mutex)
                {
                    return d_list.Count;
                }
            }
        }
    }

}
