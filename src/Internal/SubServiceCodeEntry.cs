using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using static Talrotrolp.Bravelor.Internal.Infrastructure.Utilities.HashCode<Talrotrolp.Bravelor.Internal.SubServiceCodeEntry>;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// An inclusive range of sub-service codes with the priority it is served at. An entry without
    /// a priority is a probe that matches stored ranges of any priority.
    /// </summary>
    class SubServiceCodeEntry : System.IEquatable<SubServiceCodeEntry>
    {
        /// <summary>
        /// Orders the stored ranges of a set by position. Overlapping ranges compare equal when
        /// their priorities match or either has none, so a lookup with a probe finds the stored
        /// range that overlaps it.
        /// </summary>
        public class SubServiceCodeEntryCompare : IComparer<SubServiceCodeEntry>
        {
            public int Compare(SubServiceCodeEntry x, SubServiceCodeEntry y)
            {
                if (x.d_range.d_end < y.d_range.d_begin)
                {
                    return -1;
                }

                if (y.d_range.d_end < x.d_range.d_begin)
                {
                    return 1;
                }

                if (!x.d_priority.HasValue || !y.d_priority.HasValue ||
                    x.d_priority.Value == y.d_priority.Value)
                {
                    return 0;
                }

                // Overlapping with another priority: steer the search to the side where x goes
                // on past y, where a range of x's priority may still lie.
                if (x.d_range.d_end > y.d_range.d_end)
                {
                    return 1;
                }

                if (x.d_range.d_begin < y.d_range.d_begin)
                {
                    return -1;
                }

                return x.d_priority.Value.CompareTo(y.d_priority.Value);
            }
        }

        public SubServiceCodeEntry(int begin, int end, int? priority)
        {
            d_range = new SubServiceCodeEntryRange(begin, end);
            d_priority = priority;
        }

        /// <summary>
        /// An entry with no priority, used to probe a set for ranges of any priority.
        /// </summary>
        public SubServiceCodeEntry(SubServiceCodeEntryRange range)
        {
            d_range = new SubServiceCodeEntryRange(range);
            d_priority = null;
        }

        public SubServiceCodeEntry(SubServiceCodeEntry other)
        {
            d_range = new SubServiceCodeEntryRange(other.d_range);
            d_priority = other.d_priority;
        }

        /// <summary>
        /// A new entry of the same end and priority that begins at <paramref name="begin"/>.
        /// </summary>
        public SubServiceCodeEntry BeginWith(int begin)
        {
            return new SubServiceCodeEntry(begin, d_range.d_end, d_priority);
        }

        /// <summary>
        /// A new entry of the same beginning and priority that ends at <paramref name="end"/>.
        /// </summary>
        public SubServiceCodeEntry EndWith(int end)
        {
            return new SubServiceCodeEntry(d_range.d_begin, end, d_priority);
        }

        internal SubServiceCodeRangePriority AsSubServiceCodeRangePriority()
        {
            var retVal = new SubServiceCodeRangePriority();
            retVal.setRange(d_range.AsSubServiceCodeRange());
            retVal.setPriority(d_priority.GetValueOrDefault());
            return retVal;
        }

        public override bool Equals(object obj)
        {
            var other = obj as SubServiceCodeEntry;
            return other != null && Equals(other);
        }

        public bool Equals(SubServiceCodeEntry other)
        {
            return d_range.Equals(other.d_range) && d_priority == other.d_priority;
        }

        public override int GetHashCode()
        {
            return (int)Hash(d_range)
                              .Hash(d_priority);
        }

        public readonly SubServiceCodeEntryRange d_range;
        public readonly int? d_priority;
    }
}
