using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Collections
{
    /// <summary>
    /// A dictionary of dictionaries, addressed by a pair of keys. The inner dictionary of a first
    /// key is made on its first Add and stays, even when emptied.
    /// </summary>
    internal class NestedDictionary<TKey1, TKey2, TValue> : Dictionary<TKey1, Dictionary<TKey2, TValue>>
    {
        public void Add(TKey1 key1, TKey2 key2, TValue value)
        {
            if (!TryGetValue(key1, out var inner))
            {
                inner = new Dictionary<TKey2, TValue>();
                Add(key1, inner);
            }

            inner.Add(key2, value);
        }

        public bool Contains(TKey1 key1, TKey2 key2)
        {
            return TryGetValue(key1, out var inner) && inner.ContainsKey(key2);
        }

        public bool TryGetValue(TKey1 key1, TKey2 key2, out TValue value)
        {
            if (TryGetValue(key1, out var inner))
            {
                return inner.TryGetValue(key2, out value);
            }

            value = default(TValue);
            return false;
        }
    }
}
