/*
 * Bounded blocking FIFO queue. An ArrayList holds the items under lock(this); d_availableSlots
 * starts at the capacity and d_availableItems at zero. Every insert takes from d_availableSlots,
 * appends under the lock, then posts d_availableItems. Every removal mirrors this: it takes an
 * item count, removes index 0 under the lock, then posts a slot. The counter steps sit outside the
 * lock, so a blocked producer or consumer never holds the list lock while it waits.
 */
using System;
using System.Collections;

namespace Talrotrolp.Bravelor.impl.compat.util.concurrent
{
	class JaltetraLinkedBlockingQueue : JaltetraBlockingQueue
	{
		/// <summary>
		/// Count comes from the item counter, not the list, so it lags d_list.Count while an insert
		/// is between its append and its post.
		/// </summary>
		public virtual int Count
		{
			get
			{
				return d_availableItems.value_Renamed();
			}
			
		}
		private JaltetraSemaphore d_availableSlots;
		private JaltetraSemaphore d_availableItems;
		private System.Collections.ArrayList d_list;
		
		/// <summary>
		/// Without a capacity, the queue is bounded only by Int32.MaxValue slots.
		/// </summary>
		public JaltetraLinkedBlockingQueue() : this(System.Int32.MaxValue)
		{
		}
		
		public JaltetraLinkedBlockingQueue(int capacity)
		{
			d_availableSlots = new JaltetraSemaphore(capacity);
			d_availableItems = new JaltetraSemaphore(0);
			d_list = new System.Collections.ArrayList();
		}

        /// <summary>
        /// Null items are rejected because poll and peek use null to mean empty. This overload
        /// never waits and returns false when no slot is free.
        /// </summary>
        public virtual bool offer(object o)
        {
            if (o == null)
                throw new System.NullReferenceException();

            if (d_availableSlots.semTryWait())
            {
                lock (this)
                {
                        d_list.Add(o);
                }
                d_availableItems.semPost();
                return true;
            }
            return false;
        }

        public virtual bool offer(object o, long timeOutMillis)
        {
            if (o == null)
                throw new System.NullReferenceException();

            if (d_availableSlots.semWait(timeOutMillis))
            {
                lock (this)
                {
                    d_list.Add(o);
                }
                d_availableItems.semPost();
                return true;
            }
            return false;
        }

        public virtual void put(object o)
        {
            if (o == null)
                throw new System.NullReferenceException();

            d_availableSlots.semWait();
            lock (this)
            {
                d_list.Add(o);
            }
            d_availableItems.semPost();
        }

        public virtual bool add(object o)
        {
            if (offer(o))
                return true;
            throw new System.InvalidOperationException("Queue full");
        }

        /// <summary>
        /// Returns null at once when no item is counted. An item is counted only after its append,
        /// so a successful take means index 0 exists.
        /// </summary>
        public virtual object poll()
        {
            object removed = null;
            if (d_availableItems.semTryWait())
            {
                object objects;
                lock (this)
                {
                    {
                        objects = d_list[0];
                        d_list.RemoveAt(0);
                        removed = objects;
                    }
                }
                d_availableSlots.semPost();
            }
            return removed;
        }

        /// <summary>
        /// Like poll, but waits up to timeOutMillis for an item; null still means nothing arrived
        /// in time.
        /// </summary>
        public virtual object poll(long timeOutMillis)
        {
            object removed = null;
            if (d_availableItems.semWait(timeOutMillis))
            {
                object objects;
                lock (this)
                {
                    {
                        objects = d_list[0];
                        d_list.RemoveAt(0);
                        removed = objects;
                    }
                }
                d_availableSlots.semPost();
            }
            return removed;
        }

		/// <summary>
		/// Waits with no time limit for an item, so it does not return null for an empty queue.
		/// </summary>
		public virtual object take()
		{
			object removed = null;
			d_availableItems.semWait();
			object objects;
			lock (this)
			{
                    objects = d_list[0];
                    d_list.RemoveAt(0);
                    removed = objects;
            }
			d_availableSlots.semPost();
			return removed;
		}
		
		public virtual object remove()
		{
			object removed = poll();
			if (removed == null)
				throw new System.ArgumentOutOfRangeException("Empty queue");
			return removed;
		}
		
		public virtual object peek()
		{
			object retval;
			lock(this)
			{
				if (d_list.Count > 0)
					retval = d_list[0];
				else
					return null;
			}
			return retval;
		}
		
		public virtual object element()
		{
			object head = peek();
			if (head == null)
				throw new System.ArgumentOutOfRangeException("Empty queue");
			return head;
		}
		
		/// <summary>
		/// Moves items one poll at a time until poll returns null, and returns how many moved. Each
		/// poll re-enters the list lock, which Monitor allows on the same thread.
		/// </summary>
		public virtual int drainTo(IList c)
		{
			if (c == null)
				throw new System.NullReferenceException();
			if (c == this)
				throw new System.ArgumentException();
			int n = 0;
			lock(this)
			{
				for (; ; )
				{
					object o = poll();
					if (o == null)
						break;
					c.Add(o);
					n++;
				}
			}
			return n;
		}
		
		/// <summary>
		/// Stops after maxElements items or when the queue runs dry. A limit of zero or less moves
		/// nothing and returns 0; with 5 queued and a limit of 3, it moves 3 and returns 3.
		/// </summary>
		public virtual int drainTo(IList c, int maxElements)
		{
			if (c == null)
				throw new System.NullReferenceException();
			if (c == this)
				throw new System.ArgumentException();
			int n = 0;
			lock (this)
			{
				for (; n < maxElements; n++)
				{
					object o = poll();
					if (o == null)
						break;
					c.Add(o);
				}
			}
			return n;
		}
		
		/// <summary>
		/// Reads the free-slot counter: capacity 3 with 2 items queued gives 1.
		/// </summary>
		public virtual int remainingCapacity()
		{
            return d_availableSlots.value_Renamed();
		}
		
		public virtual bool addAll(System.Collections.ICollection c)
		{
			throw new System.NotSupportedException();
		}
		
		/// <summary>
		/// The empty loop body just repeats poll until it returns null, and each poll returns its
		/// slot on the way.
		/// </summary>
		public virtual void clear()
		{
			lock(this)
                do
                {
                }
                while (poll() != null);
		}
		
		public virtual bool contains(object o)
		{
			bool retval;
			lock(this)
			{
				retval = d_list.Contains(o);
			}
			return retval;
		}
		
		/// <summary>
		/// Returns false at the first element that ArrayList.Contains, which compares with Equals,
		/// does not find. An empty collection gives true.
		/// </summary>
		public virtual bool containsAll(System.Collections.ICollection c)
		{
			System.Collections.IEnumerator it;
			bool retval;
			lock(this)
			{
				it = c.GetEnumerator();
				while (it.MoveNext())
				{
					if (!d_list.Contains(it.Current))
					{
						return false;
					}
				}
				retval = true;
			}
			return retval;
		}
		
		public virtual bool isEmpty()
		{
            return d_availableItems.value_Renamed() <= 0;
		}
		
		public virtual System.Collections.IEnumerator GetEnumerator()
		{
			return d_list.GetEnumerator();
		}
		
		public virtual bool remove(object o)
		{
			throw new System.NotSupportedException();
		}
		
		public virtual bool removeAll(System.Collections.ICollection c)
		{
			throw new System.NotSupportedException();
		}
		
		public virtual bool retainAll(System.Collections.ICollection c)
		{
			throw new System.NotSupportedException();
		}
		
		public virtual object[] toArray()
		{
			object[] retval;
			lock(this)
			{
				retval = d_list.ToArray();
			}
			return retval;
		}
		
		public virtual void CopyTo(System.Array array, int index)
		{
		}
		
		public virtual object SyncRoot
		{
			get
			{
				return null;
			}
			
		}
		public virtual bool IsSynchronized
		{
			get
			{
				return false;
			}
			
		}
	}
}
