/*
 * Builds the throwing and bulk queue operations on three abstract primitives that a subclass
 * supplies: offer reports whether an item was accepted, and poll and peek return null for an empty
 * queue. add turns a refused offer into InvalidOperationException, remove and element turn a null
 * into ArgumentOutOfRangeException, and clear polls until null.
 */
using System;

namespace Talrotrolp.Bravelor.impl.compat.util
{
	abstract class JaltetraAbstractQueue : JaltetraQueue
	{
		protected internal JaltetraAbstractQueue()
		{
		}
		
		public virtual bool add(System.Object o)
		{
			if (offer(o))
				return true;
			throw new System.InvalidOperationException("Queue full");
		}
		
		public virtual System.Object remove()
		{
			object x = poll();
			if (x != null)
				return x;
			throw new System.ArgumentOutOfRangeException();
		}
		
		public virtual System.Object element()
		{
			object x = peek();
			if (x != null)
				return x;
			throw new System.ArgumentOutOfRangeException();
		}
		
		public virtual void  clear()
		{
			while (poll() != null)
				continue;
		}
		
		/// <summary>
		/// Each item goes through add, so a refusal part-way throws and leaves the earlier items
		/// queued. The result is true when at least one add succeeded.
		/// </summary>
		public virtual bool addAll(System.Collections.ICollection c)
		{
			if (c == null)
				throw new System.NullReferenceException();
			if (c == this)
				throw new System.ArgumentException();
			bool modified = false;
			System.Collections.IEnumerator e = c.GetEnumerator();
			while (e.MoveNext())
				if (add(e.Current))
					modified = true;
			return modified;
		}

        public abstract object peek();

        public abstract object poll();

        public abstract bool offer(object param1);

        public abstract void CopyTo(System.Array array, int index);

        public abstract System.Collections.IEnumerator GetEnumerator();

        public abstract int Count
        {
            get;
        }

        public abstract object SyncRoot
        {
            get;
        }

        public abstract bool IsSynchronized
        {
            get;
        }
    }
}
