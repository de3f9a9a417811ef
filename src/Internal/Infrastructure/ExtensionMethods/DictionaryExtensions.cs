/*
 * Extension methods that treat a dictionary as a multimap or a lookup cache. Each one looks up a
 * key and, when the key is missing, creates and stores a new set, list, inner dictionary or
 * generated value before adding to it or returning it. AddToNestedSet relies on AddToSet for its
 * inner level, and RemoveFromSet undoes AddToSet and can drop a key once its set is empty.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods
{
    using System;
    using System.Collections.Generic;

    using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

    internal static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the set's own Add result, so adding a value that is already present returns
        /// false. A missing key gets a new set seeded with the value and returns true.
        /// </summary>
        public static Boolean AddToSet<TKey, TSet, TValue>(this IDictionary<TKey, TSet> source, TKey key, TValue value)
            where TSet : ISet<TValue>, new()
        {
            if (source.TryGetValue(key, out TSet set))
            {
                return set.Add(value);
            }

            // The collection initializer calls Add on the new set, so a key is never stored here
            // with an empty set.
            set = new TSet {value};
            source.Add(key, set);
            return true;
        }

        public static Boolean RemoveFromSet<TKey, TSet, TValue>(
            this IDictionary<TKey, TSet> source,
            TKey key,
            TValue value,
            Boolean deleteEmptySet = true)
            where TSet : ISet<TValue>
        {
            if (!source.TryGetValue(key, out TSet set))
            {
                return false;
            }

            var result = set.Remove(value);
            // When deleteEmptySet is true, a key whose set ends up empty is removed, so a later
            // AddToSet starts a fresh set. The check also runs when the value was not in the set,
            // so a set that was already empty is dropped as well.
            if (set.Count == 0 & deleteEmptySet)
            {
                source.Remove(key);
            }

            return result;
        }

        public static void AddToList<TKey, TList, TValue>(this IDictionary<TKey, TList> source, TKey key, TValue value)
            where TList : IList<TValue>, new()
        {
            if (source.TryGetValue(key, out TList list))
            {
                list.Add(value);
                return;
            }

            list = new TList {value};
            source.Add(key, list);
        }

        public static TValue GetValueOrDefault<TKey, TValue>(
            this IDictionary<TKey, TValue> source,
            TKey key,
            TValue defaultValue = default)
        {
            return source.TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// defaultGen runs only when the key is missing. Its result is stored before it is
        /// returned, so later calls get that same instance.
        /// </summary>
        public static TValue GetValueOrStoreDefault<TKey, TValue>(
            this IDictionary<TKey, TValue> source,
            TKey key,
            Func<TValue> defaultGen)
        {
            if (source.TryGetValue(key, out TValue value))
            {
                return value;
            }

            var defaultValue = defaultGen();
            source.Add(key, defaultValue);
            return defaultValue;
        }

        public static TValue GetValueOrStoreNew<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key)
            where TValue : new()
        {
            if (source.TryGetValue(key, out TValue value))
            {
                return value;
            }

            var defaultValue = new TValue();
            source.Add(key, defaultValue);
            return defaultValue;
        }

        public static Boolean Remove<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, out TValue value)
        {
            if (source.TryGetValue(key, out value))
            {
                // If the lookup succeeds but Remove returns false, value is reset to default, so a
                // false return does not hand back the stored value.
                if (source.Remove(key))
                {
                    return true;
                }

                value = default;
                return false;
            }

            return false;
        }

        public static void AddToNestedDict<TKey, TDict, TInnerKey, TValue>(
            this IDictionary<TKey, TDict> source,
            TKey key,
            TInnerKey innerKey,
            TValue value)
            where TDict : IDictionary<TInnerKey, TValue>, new()
        {
            if (!source.TryGetValue(key, out TDict dict))
            {
                dict = new TDict();
                source.Add(key, dict);
            }

            // Only the outer level is created on demand. The inner Add follows TDict's own rules,
            // so a repeated innerKey in a Dictionary throws ArgumentException.
            dict.Add(innerKey, value);
        }

        public static void AddToNestedSet<TKey, TDict, TInnerKey, TValue>(
            this IDictionary<TKey, TDict> source,
            TKey key,
            TInnerKey innerKey,
            TValue value)
            where TDict : IDictionary<TInnerKey, HashSet<TValue>>, new()
        {
            if (!source.TryGetValue(key, out TDict dict))
            {
                dict = new TDict();
                source.Add(key, dict);
            }

            // Each inner key maps to a HashSet, so a value repeated under the same key and
            // innerKey is kept only once.
            dict.AddToSet<TInnerKey, HashSet<TValue>, TValue>(innerKey, value);
        }
    }
}
