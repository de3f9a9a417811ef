//Implementes a subset of Java's LinkedBlockingQueue

using System;
using System.Collections.Generic;
using System.Threading;

namespace Talrotrolp.Bravelor.impl.compat.util.concurrent
{
    /// <summary>
    /// A bounded first-in, first-out queue for threads that add and remove items at the same time,
    /// built from two counting semaphores and a list. d_availableSlots counts free capacity and
    /// d_availableItems counts queued items. Every insert takes a slot, appends to the list under
    /// the lock, then releases an item. Every removal takes an item, removes index 0 under the
    /// lock, then releases a slot. So between calls the two counts add up to the capacity, and the
    /// list is only touched while the queue object is locked.
    /// </summary>
    class JaltetraLinkedBlockingQueue<T>
    {
        private Semaphore d_availableSlots;
        private Semaphore d_availableItems;
        private List<T> d_list;

        public JaltetraLinkedBlockingQueue()
            : this(int.MaxValue )
        {
        }

        public JaltetraLinkedBlockingQueue(int capacity)
        {
            // capacity is the number of free slots at the start. A negative value makes the
            // Semaphore constructor throw. With 0 no slot is ever free, so offer always returns
            // false and put never returns.
            d_availableSlots = new Semaphore(capacity, int.MaxValue);
            d_availableItems = new Semaphore(0, int.MaxValue);
            d_list = new List<T>();
        }


        public bool offer(T o)
        {
            // Null items are rejected, which lets remove treat a null result from poll as an empty
            // queue.
            if (o == null)
                throw new NullReferenceException();

            // WaitOne(0) takes a slot without waiting; on false the queue is full and nothing is
            // changed.
            if (d_availableSlots.WaitOne(0))
            {
                lock (this)
                {
                    d_list.Add(o);
                }
                // The item count is released only after the element is in the list, so a consumer
                // that gets this count always finds an element at index 0.
                d_availableItems.Release();
                return true;
            }
            else
                return false;
        }

        public void put(T o)
        {
            if (o == null)
                throw new NullReferenceException();

            d_availableSlots.WaitOne();
            lock (this)
            {
                d_list.Add(o);
            }
            d_availableItems.Release();
        }

        public bool add(T o)
        {
            // Same as offer, except that a full queue throws InvalidOperationException instead of
            // returning false.
            if (offer(o))
                return true;
            else
                throw new InvalidOperationException("Queue full"); 
        }

        public T poll()
        {
            T result = default(T);

            // On an empty queue this returns default(T) at once instead of waiting.
            if (d_availableItems.WaitOne(0))
            {
                lock (this)
                {
                    result = d_list[0];
                    d_list.RemoveAt(0);
                }
                d_availableSlots.Release();
            }

            return result;
        }

        public T poll(int timeOutMillis)
        {
            T result = default(T);

            // Waits up to timeOutMillis for an item; if none arrives, returns default(T) and
            // leaves the queue unchanged.
            if (d_availableItems.WaitOne(timeOutMillis))
            {
                lock (this)
                {
                    result = d_list[0];
                    d_list.RemoveAt(0);
                }
                d_availableSlots.Release();
            }

            return result;
        }

        public T take()
        {
            T result = default(T);
        
            // Blocks with no timeout until an item is available.
            d_availableItems.WaitOne();
            lock (this)
            {
                result = d_list[0];
                d_list.RemoveAt(0);
            }
            d_availableSlots.Release();

            return result;
        }

        public T remove()
        {
            T result = poll();
            // Throws ArgumentOutOfRangeException when poll returns null, that is, when it found
            // the queue empty.
            if (result == null)
                throw new ArgumentOutOfRangeException("Empty queue");

            return result;
        }

        public T peek()
        {
            // Reads the head under the lock without taking a semaphore count, so another thread
            // may remove that item right after it is returned.
            lock (this)
            {
                if (d_list.Count > 0)
                    return d_list[0];
            }

            return default(T);
        }

        public int Count
        {
            get
            {
                int result;
                // The count is a snapshot and may change as soon as the lock is released.
                lock (this)
                {
                     result = d_list.Count;
                }
                return result;
            }
        }
    };
}
