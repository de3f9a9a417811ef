using System;
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    /// <summary>
    /// Chained hash map from int to int. The table length stays a power of two so that indexFor can
    /// mask instead of using modulo. A return value of -1 means absent, so a stored value of -1
    /// cannot be told apart from a missing key.
    /// </summary>
    internal class HashMapIntKeyIntValue
    {
        /// <summary> The default initial capacity - MUST be a power of two.</summary>
        private const int DEFAULT_INITIAL_CAPACITY = 16;

        /// <summary> The maximum capacity, used if a higher value is implicitly specified
        /// by either of the constructors with arguments.
        /// MUST be a power of two <= 1<<30.
        /// </summary>
        private const int MAXIMUM_CAPACITY = 1 << 30;

        /// <summary> The load factor used when none specified in constructor.</summary>
        private const float DEFAULT_LOAD_FACTOR = 0.5f;

        /// <summary> The table, resized as necessary. Length MUST Always be a power of two.</summary>
        private Entry[] table;

        /// <summary> The number of key-value mappings contained in this hash map.</summary>
        private int size;

        /// <summary> The next size value at which to resize (capacity * load factor).</summary>
        private int threshold;

        /// <summary> The load factor for the hash table.</summary>
        private readonly float loadFactor;

        /// <summary> The number of times this HashMap has been structurally modified
        /// Structural modifications are those that change the number of mappings in
        /// the HashMap or otherwise modify its internal structure (e.g.,
        /// rehash).
        /// </summary>
        private volatile int modCount;

        /// <summary> Constructs a new, empty <tt>HashMapIntKeyIntValue</tt> with the specified
        /// initial capacity and the specified load factor.
        /// 
        /// </summary>
        /// <param name="initialCapacity">     the initial capacity
        /// 
        /// </param>
        /// <param name="loadFactor">          the load factor
        /// </param>
        /// <throws>  ArgumentException  if the initial capacity is negative  </throws>
        /// <summary> or the load factor is nonpositive
        /// </summary>
        public HashMapIntKeyIntValue(int initialCapacity, float loadFactor)
        {
            if (initialCapacity < 0)
            {
                throw new System.ArgumentException("Illegal initial capacity: " + initialCapacity);
            }
            // Requests above 1<<30 are clamped rather than rejected, which keeps the doubling loop
            // below from overflowing.
            if (initialCapacity > MAXIMUM_CAPACITY)
            {
                initialCapacity = MAXIMUM_CAPACITY;
            }
            // NaN fails every comparison, so it needs its own test; without it, NaN would get past
            // the <= 0 check.
            if (loadFactor <= 0 || System.Single.IsNaN(loadFactor))
            {
                throw new System.ArgumentException("Illegal load factor: " + loadFactor);
            }

            // Find a power of 2 >= initialCapacity
            int capacity = 1;
            // Rounds up to a power of two: 20 becomes 32, and 0 or 1 gives 1.
            while (capacity < initialCapacity)
                capacity <<= 1;

            this.loadFactor = loadFactor;
            // With 32 buckets and factor 0.5 the threshold is 16.
            threshold = (int) (capacity * loadFactor);
            table = new Entry[capacity];
        }

        /// <summary> Constructs a new, empty <tt>HashMapIntKeyIntValue</tt> with the specified initial
        /// capacity and the default load factor (0.5).
        /// 
        /// </summary>
        /// <param name="initialCapacity">the initial capacity.</param>
        /// <exception cref="ArgumentException">   if the initial capacity is negative.</exception>
        public HashMapIntKeyIntValue(int initialCapacity) : this(initialCapacity, DEFAULT_LOAD_FACTOR)
        {
        }

        /// <summary> Constructs a new, empty <tt>HashMapIntKeyIntValue</tt> with the default initial capacity
        /// (16) and the default load factor (0.5).
        /// </summary>
        public HashMapIntKeyIntValue()
        {
            loadFactor = DEFAULT_LOAD_FACTOR;
            threshold = (int) (DEFAULT_INITIAL_CAPACITY * DEFAULT_LOAD_FACTOR);
            table = new Entry[DEFAULT_INITIAL_CAPACITY];
        }

        /// <summary> Applies a supplemental hash function to a given hashCode, which
        /// defends against poor quality hash functions.  This is critical
        /// because HashMapIntKeyIntValue uses power-of-two length hash tables, that
        /// otherwise encounter collisions for hashCodes that do not differ
        /// in lower bits
        /// </summary>
        private static int Hash(int h)
        {
            // Mixes the high bits down so that masking to the low bits still spreads keys that
            // differ only in high bits.
            h ^= (h >> 20) ^ (h >> 12);
            return h ^ (h >> 7) ^ (h >> 4);
        }

        /// <summary>	 Returns index for hash code h.</summary>
        private static int indexFor(int h, int length)
        {
            return h & (length - 1);
        }

        /// <summary> Returns the number of key-value mappings in this hash map.
        /// 
        /// </summary>
        /// <returns> the number of key-value mappings in this map.
        /// </returns>
        public int Count()
        {
            return size;
        }

        /// <summary> Returns <tt>true</tt> if this hash map contains no key-value
        /// mappings.
        /// 
        /// </summary>
        /// <returns> <tt>true</tt> if this hash map contains no key-value
        /// mappings.
        /// </returns>
        public bool isEmpty()
        {
            return size == 0;
        }


        /// <summary> Returns the value to which the specified key is mapped in this
        /// hash map, or -1 if the map contains no mapping for this key.
        /// </summary>
        public int GetValue(int key)
        {
            int hash = Hash(key);
            Entry e = table[indexFor(hash, table.Length)];
            while (e != null)
            {
                // The hash is compared first as a cheap filter before the key comparison.
                if (e.hash == hash && key == e.key)
                    return e.value;
                e = e.next;
            }
            return - 1;
        }

        /// <summary> Tests whether the specified key is a key in this
        /// hash map.
        /// </summary>
        /// <param name="key">   possible key.
        /// 
        /// </param>
        /// <returns> <tt>true</tt> if the specified key is a key in
        /// this map.
        /// </returns>
        public bool containsKey(int key)
        {
            int hash = Hash(key);
            int i = indexFor(hash, table.Length);
            Entry e = table[i];
            while (e != null)
            {
                if (e.hash == hash && key == e.key)
                    return true;
                e = e.next;
            }
            return false;
        }

        /// <summary> Associates the specified value with the specified key in this map.
        /// If the map previously contained a mapping for this key, the old
        /// value is replaced.
        /// 
        /// </summary>
        /// <param name="key">     the key.
        /// </param>
        /// <param name="value">   the value.
        /// 
        /// </param>
        /// <returns> the previous value associated with <tt>key</tt>, or
        /// -1 if there was no mapping for <tt>key</tt>.
        /// </returns>
        public int Put(int key, int value)
        {
            int hash = Hash(key);
            int i = indexFor(hash, table.Length);

            // An existing key is overwritten in place with no change to size or modCount; only new
            // keys count as structural changes.
            for (Entry e = table[i]; e != null; e = e.next)
            {
                if (e.hash == hash && key == e.key)
                {
                    int oldValue = e.value;
                    e.value = value;
                    return oldValue;
                }
            }

            modCount++;
            addEntry(hash, key, value, i);
            return - 1;
        }

        /// <summary>	 Rehashes the contents of this map into a new array with a
        /// larger capacity.  This method is called automatically when the
        /// number of keys in this map reaches its threshold.
        /// 
        /// If current capacity is MAXIMUM_CAPACITY, this method does not
        /// resize the map, but but sets threshold to int.MaxValue.
        /// This has the effect of preventing future calls.
        /// 
        /// </summary>
        /// <param name="newCapacity"> the new capacity, MUST be a power of two;
        /// must be greater than current capacity unless current
        /// capacity is MAXIMUM_CAPACITY (in which case value
        /// is irrelevant).
        /// </param>
        private void resize(int newCapacity)
        {
            Entry[] oldTable = table;
            int oldCapacity = oldTable.Length;
            // At maximum capacity the table stops growing, and int.MaxValue as the threshold
            // prevents any further resize attempts.
            if (oldCapacity == MAXIMUM_CAPACITY)
            {
                threshold = int.MaxValue;
                return ;
            }

            Entry[] newTable = new Entry[newCapacity];
            transfer(newTable);
            table = newTable;
            threshold = (int) (newCapacity * loadFactor);
        }

        /// <summary>	 Transfers all entries from current table to newTable.</summary>
        private void transfer(Entry[] newTable)
        {
            Entry[] src = table;
            int newCapacity = newTable.Length;
            for (int j = 0; j < src.Length; j++)
            {
                Entry e = src[j];
                if (e != null)
                {
                    // Clears the old bucket while relinking, so the old array no longer refers to
                    // entries. Each chain's order is reversed in the new table.
                    src[j] = null;
                    do 
                    {
                        Entry next = e.next;
                        int i = indexFor(e.hash, newCapacity);
                        e.next = newTable[i];
                        newTable[i] = e;
                        e = next;
                    }
                    while (e != null);
                }
            }
        }

        /// <summary> Removes the mapping for this key from this map if present.
        /// 
        /// </summary>
        /// <param name="key">   key whose mapping is to be removed from the map.
        /// 
        /// </param>
        /// <returns> previous value associated with specified key, or -1
        /// if there was no entry for key.
        /// </returns>
        public int remove(int key)
        {
            Entry e = removeEntryForKey(key);

            if (e != null)
            {
                return e.value;
            }
            return - 1;
        }

        /// <summary>	 Removes and returns the entry associated with the specified key
        /// in the HashMapIntKeyIntValue.  Returns null if the HashMapIntKeyIntValue contains no mapping
        /// for this key.
        /// 
        /// </summary>
        /// <param name="key">key whose value is to be removed from the HashMapIntKeyIntValue.
        /// 
        /// </param>
        /// <returns> the entry associated with the specified key in the
        /// HashMapIntKeyIntValue.  Returns null if the HashMapIntKeyIntValue contains no mapping
        /// for this key.
        /// </returns>
        private Entry removeEntryForKey(int key)
        {
            int hash = Hash(key);
            int i = indexFor(hash, table.Length);
            Entry prev = table[i];
            Entry e = prev;

            while (e != null)
            {
                Entry next = e.next;
                if (e.hash == hash && key == e.key)
                {
                    modCount++;
                    size--;
                    // When the match is the head of the chain, the bucket slot itself must be
                    // updated instead of a predecessor's link.
                    if ((System.Object) prev == (System.Object) e)
                        table[i] = next;
                    else
                        prev.next = next;
                    return e;
                }
                prev = e;
                e = next;
            }

            // Reached only when the loop ended without a match, so this returns null.
            return e;
        }

        /// <summary> Removes all mappings from this map.
        /// 
        /// </summary>
        public void clear()
        {
            modCount++;
            // Keeps the current table capacity; only the entries are dropped.
            Entry[] tab = table;
            for (int i = 0; i < tab.Length; i++)
            {
                tab[i] = null;
            }
            size = 0;
        }


        /// <summary>	 Adds a new entry with the specified key, value and hash code to
        /// the specified bucket.  It is The responsibility of this 
        /// method to resize the table if appropriate.
        /// </summary>
        private void addEntry(int hash, int key, int value, int bucketIndex)
        {
            Entry e = table[bucketIndex];
            table[bucketIndex] = new Entry(hash, key, value, e);
            // Post-increment compares the old size: with threshold 8 the resize happens on the
            // insert that makes size 9, doubling the table.
            if (size++ >= threshold)
                resize(2 * table.Length);
        }

        /// <summary>	 Like addEntry except that this version does not resize the table.
        /// </summary>
        private void createEntry(int hash, int key, int value, int bucketIndex)
        {
            Entry e = table[bucketIndex];
            table[bucketIndex] = new Entry(hash, key, value, e);
            size++;
        }

        private class Entry
        {
            internal readonly int key;
            internal int value;
            internal readonly int hash;
            internal Entry next;
            
            /// <summary>	 Create new entry.</summary>
            internal Entry(int h, int k, int v, Entry n)
            {
                value = v;
                next = n;
                key = k;
                hash = h;
            }

            public int SetValue(int newValue)
            {
                int oldValue = value;
                value = newValue;
                return oldValue;
            }

            /// <summary>
            /// Equality compares key and value only, while GetHashCode stays identity-based, so
            /// equal entries may hash differently.
            /// </summary>
            public override bool Equals(System.Object o)
            {
                if (!(o is Entry))
                    return false;
                Entry e = (Entry) o;
                if (key == e.key && value == e.value)
                    return true;
                else 
                    return false;
            }

            public override string ToString() {
                return key + "=" + value;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
    }
}
