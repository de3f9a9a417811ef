/*
 * Helpers for content managers: two overloads take one result id out of a key-to-id map and drop
 * the key once it holds none, and a third builds an order-independent string from a set of names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
    internal static class ContentManagerUtil
    {
        public static bool GetResultIdAndRemoveMapping<TKey>(out long resultId, [NotNull] TKey key, [NotNull] IDictionary<TKey, long> resultIdMap)
        {
            // On a miss resultId is 0 and the map is untouched; on a hit the key is removed
            // outright.
            if (!resultIdMap.TryGetValue(key, out resultId))
            {
                return false;
            }

            resultIdMap.Remove(key);

            return true;
        }

        public static bool GetResultIdAndRemoveMapping<TKey>(out long resultId, [NotNull] TKey key, [NotNull] IDictionary<TKey, HashSet<long>> resultIdMap)
        {
            if (!resultIdMap.TryGetValue(key, out var set))
            {
                resultId = 0;
                return false;
            }

            // HashSet order is unspecified, so with ids {4, 9} either may come out, the other
            // staying under the key.
            resultId = set.First();

            set.Remove(resultId);
            
            // Dropping an emptied set keeps the map from holding keys with no ids.
            if (set.Count < 1)
            {
                resultIdMap.Remove(key);
            }

            return true;
        }

        [NotNull]
        public static string NormalizedConnectivity([ItemNotNull] [NotNull] IEnumerable<string> input)
        {
            // Sorting a copy leaves the caller's collection unchanged, and {"b","a"} and {"a","b"}
            // both give "a|b"; duplicates are kept, so {"a","a"} gives "a|a".
            var sortedList = new List<string>(input);
            sortedList.Sort();

            var result = new StringBuilder();

            var seperator = false;

            foreach (var item in sortedList)
            {
                if (seperator)
                {
                    result.Append('|');
                }

                seperator = true;
                result.Append(item);
            }

            return result.ToString();
        }
    }
}
