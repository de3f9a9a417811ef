/*
 * Holds one object reference that threads can read, replace or swap conditionally. Reads go
 * straight to the volatile field, while set, compareAndSet and getAndSet all lock on the instance,
 * so a compare or swap sees no other write in between.
 */
using System;

namespace Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic {
    // This class provides an alternate implementation for the
    // 'java.util.concurrent.atomic.AtomicReference' class.
    
    internal class JaltetraAtomicReference
    {
        public JaltetraAtomicReference(object initialValue)
        {
            d_value = initialValue;
        }

        public JaltetraAtomicReference()
        {
        }
        
        public Object get()
        {
            return d_value;
        }

        public void set(Object newValue)
        {
            // Plain get relies on the volatile field only; set takes the lock so that it is
            // ordered against compareAndSet and getAndSet.
            lock (this)
            {
                d_value = newValue;
            }
        }

        public bool compareAndSet(Object expect, Object update)
        {
            lock (this)
            {
                // The == here is reference identity on object, not Equals; two equal strings that
                // are different instances do not match.
                if (get() == expect)
                {
                    set(update);
                    return true;
                }

                return false;
            }
        }
        
        /// <summary>
        /// Behaves exactly like compareAndSet; no weaker variant exists.
        /// </summary>
        public bool weakCompareAndSet(Object expect, Object update)
        {
            return compareAndSet(expect, update);
        }
     
        public Object getAndSet(Object newValue)
        {
            Object retValue = null;
            
            lock (this)
            {
                // C# monitor locks are reentrant, so the nested lock inside set does not block
                // this thread; the previous value, null if never set, is returned.
                retValue = get();
                set(newValue);
            }

            return retValue;
        }
        
        public override string ToString()
        {
            return Convert.ToString(get());
        }
        
        private volatile object d_value;
    }
}
