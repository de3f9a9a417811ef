using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Talrotrolp.Bravelor.Internal.Infrastructure.Utilities.ObjectEx;
using static Talrotrolp.Bravelor.Internal.Infrastructure.Utilities.HashCode<Talrotrolp.Bravelor.Internal.SubServiceCodeEntryRange>;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// An inclusive range of codes: (5, 9) covers 5 through 9. Equality and the hash use only the
    /// two bounds.
    /// </summary>
    class SubServiceCodeEntryRange : System.IEquatable<SubServiceCodeEntryRange>
    {
        /// <summary>
        /// The constructor of SubServiceCodeEntryRange class.
        /// </summary>
        /// <param name="begin">The beginning of the range.</param>
        /// <param name="end">The end of the range, inclusively.</param>
        public SubServiceCodeEntryRange(int begin,
                                        int end)
        {
            d_begin = begin;
            d_end = end;
        }

        /// <summary>
        /// The copy constructor of SubServiceCodeEntryRange class.
        /// </summary>
        /// <param name="other">Another SubServiceCodeEntryRange to be copied.</param>
        public SubServiceCodeEntryRange(SubServiceCodeEntryRange other)
        {
            d_begin = other.d_begin;
            d_end = other.d_end;
        }

        public override bool Equals(object obj)
        {
            return EqualsClass(this, obj);
        }

        public override int GetHashCode()
        {
            return (int)Hash(d_begin)
                              .Hash(d_end);
        }

        /// <summary>
        /// Determines whether the specified object is equal to
        /// the current object.
        /// </summary>
        /// <param name="other">The object to be compared</param>
        /// <returns>true if the specified object is equal to the current object;
        /// otherwise, false.</returns>
        public bool Equals(SubServiceCodeEntryRange other)
        {
            // Throws on a null argument rather than returning false.
            return d_begin == other.d_begin &&
                    d_end == other.d_end;
        }

        internal SubServiceCodeRange AsSubServiceCodeRange()
        {
            var retVal = new SubServiceCodeRange();
            retVal.setStart(d_begin);
            retVal.setEnd(d_end);
            return retVal;
        }

        public readonly int d_begin;
        public readonly int d_end;
    }

    /// <summary>
    /// A set of prioritised sub-service code ranges, kept sorted by SubServiceCodeEntryCompare.
    /// Every lookup by probe entry depends on how that comparer matches ranges.
    /// </summary>
    class SubServiceCodeEntrySet :
    System.Collections.Generic.IEnumerable<
            SubServiceCodeEntry>,
        IEnumerable
    {
        public class Enumerator : System.Collections.Generic.IEnumerator<
                                        SubServiceCodeEntry>,
                                    System.IDisposable,
                                    IEnumerator
        {
            /// <summary>
            /// The constructor of SubServiceCodeEntrySet.Enumerator class.
            /// </summary>
            /// <param name="baseEnum">The base dictionary iterator.</param>
            public Enumerator(
                SortedDictionary<SubServiceCodeEntry,
                                 SubServiceCodeEntry>.Enumerator baseEnum)
            {
                d_baseEnum = baseEnum;
            }

            /// <summary>
            /// Each stored key is also its own value, so only the key is returned.
            /// </summary>
            public SubServiceCodeEntry Current => d_baseEnum.Current.Key;

            public void Dispose()
            {
                d_baseEnum.Dispose();
                System.GC.SuppressFinalize(this);
            }

            public bool MoveNext()
            {
                return d_baseEnum.MoveNext();
            }

            /// <summary>
            /// This moves forward one position instead of going back to the start.
            /// </summary>
            public void Reset()
            {
                d_baseEnum.MoveNext();
            }

            object IEnumerator.Current => Current;

            private SortedDictionary<SubServiceCodeEntry,
                                     SubServiceCodeEntry>.Enumerator d_baseEnum;
        }

        /// <summary>
        /// The default constructor of SubServiceCodeEntrySet class.
        /// </summary>
        public SubServiceCodeEntrySet()
        {
            d_activeSubServiceCodeRanges =
                new SortedDictionary<SubServiceCodeEntry,
                                     SubServiceCodeEntry>(
                                      new SubServiceCodeEntry.SubServiceCodeEntryCompare());
        }

        /// <summary>
        /// The copy constructor of SubServiceCodeEntrySet class.
        /// </summary>
        /// <param name="other">Another SubServiceCodeEntrySet to be copied.</param>
        public SubServiceCodeEntrySet(SubServiceCodeEntrySet other)
        {
            d_activeSubServiceCodeRanges = new SortedDictionary<
                                                SubServiceCodeEntry,
                                                SubServiceCodeEntry>(
                                                    new
                                             SubServiceCodeEntry.SubServiceCodeEntryCompare());
            foreach (var kvPair in other.d_activeSubServiceCodeRanges)
            {
                var newEntry = new SubServiceCodeEntry(kvPair.Key);
                // Entries are copied so the two sets never share entry objects.
                d_activeSubServiceCodeRanges.Add(newEntry, newEntry);
            }
        }

        /// <summary>
        /// Add the given entry to this set.
        /// </summary>
        /// <param name="subServiceCodeEntry">The entry to be added to
        /// this set.</param>
        void AddAndMerge(SubServiceCodeEntry subServiceCodeEntry)
        {
            // Merges with a neighbour of the same priority on either side. Adding (5, 9) next to a
            // stored (10, 12) gives (5, 12). If (1, 4) is then stored, the result becomes (1, 12).
            var newEntry = new SubServiceCodeEntry(subServiceCodeEntry);

            SubServiceCodeEntry nextEntry;

            // The probe reaches one code past the end so that a range starting right after the new
            // one is found by the comparer.
            d_activeSubServiceCodeRanges.TryGetValue(
                new SubServiceCodeEntry(
                        newEntry.d_range.d_begin,
                        newEntry.d_range.d_end + 1,
                        subServiceCodeEntry.d_priority),
                out nextEntry);

            if (nextEntry != null)
            {
                // We want to see if it is necessary to update the
                // d_range.d_end of the newEntry with the d_range.d_end of
                // the nextEntry.
                // It is necessary when the nextEntry.d_range.d_end is larger.

                if (nextEntry.d_range.d_end > newEntry.d_range.d_end)
                {
                    newEntry = newEntry.EndWith(nextEntry.d_range.d_end);
                }

                // Remove the subrange the new range will replace
                d_activeSubServiceCodeRanges.Remove(nextEntry);
            }

            SubServiceCodeEntry prevEntry;

            // The probe starts one code before the beginning to find a range ending right before
            // the new one. If one is found, that range is extended to absorb the new one.
            var prevProbe = new SubServiceCodeEntry(
                                newEntry.d_range.d_begin - 1,
                                newEntry.d_range.d_end,
                                subServiceCodeEntry.d_priority);

            d_activeSubServiceCodeRanges.TryGetValue(prevProbe, out prevEntry);

            if (prevEntry != null)
            {
                // Remove the range we will be replacing and add it back
                // extended to the end of the new entry
                d_activeSubServiceCodeRanges.Remove(prevProbe);
                var adjPrevEntry = prevEntry.EndWith(newEntry.d_range.d_end);

                d_activeSubServiceCodeRanges.Add(adjPrevEntry, adjPrevEntry);
                return;
            }

            d_activeSubServiceCodeRanges.Add(newEntry, newEntry);
        }

        /// <summary>
        /// Add the specified <i>subServiceCodeEntry</i> to this set, replacing
        /// the overlapping ranges and merging it with the adjacent ones.
        /// </summary>
        public void Add(SubServiceCodeEntry subServiceCodeEntry)
        {
            // First clears the span of the new range from every stored range. Splits are re-added,
            // with the priority-less probe matching every priority, and only then is the new entry
            // merged in.
            RemoveIfPrioritySame(new SubServiceCodeEntry(subServiceCodeEntry.d_range));

            AddAndMerge(subServiceCodeEntry);
        }

        /// <summary>
        /// Clear all entries in this set.
        /// </summary>
        public void Clear()
        {
            d_activeSubServiceCodeRanges.Clear();
        }

        /// <summary>
        /// Check if the set is empty.
        /// </summary>
        /// <returns>True if the set is empty, false otherwise.</returns>
        public bool IsEmpty()
        {
            return d_activeSubServiceCodeRanges.Count == 0;
        }

        /// <summary>
        /// Add the content of the specified <i>activeCodes</i> to this set.
        /// </summary>
        /// <param name="activeCodes">Collection of active sub service codes.</param>
        public void Add(IEnumerable<SubServiceCodeEntry> activeCodes)
        {
            if (activeCodes == null)
            {
                return;
            }

            foreach (var code in activeCodes)
            {
                Add(code);
            }
        }

        /// <summary>
        /// Remove the content of the specified <i>inactiveCodes</i>
        /// from this set.
        /// </summary>
        /// <param name="inactiveCodes">Collection of inactive sub service code ranges</param>
        public void Remove(IEnumerable<SubServiceCodeEntryRange> inactiveCodes)
        {
            if (inactiveCodes == null)
            {
                return;
            }

            foreach (var code in inactiveCodes)
            {
                RemoveIfPrioritySame(
                        new SubServiceCodeEntry(code));
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<SubServiceCodeEntry> GetEnumerator()
        {
            return new Enumerator(
                    d_activeSubServiceCodeRanges.GetEnumerator());
        }

        /// <summary>
        /// True when g lies wholly inside h, bounds included.
        /// </summary>
        static bool IsRangeASubset(
            SubServiceCodeEntryRange g,
            SubServiceCodeEntryRange h)
        {
            if (g.d_begin >= h.d_begin && g.d_end <= h.d_end)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes out every stored range that overlaps the entry and puts back what lies outside it.
        /// Ranges of another priority are restored unchanged. Removing (4, 6) from (1, 10) leaves
        /// (1, 3) and (7, 10). Parts that end up empty, where begin is greater than end, are
        /// dropped.
        /// </summary>
        void RemoveIfPrioritySame(
                SubServiceCodeEntry subServiceCodeEntry)
        {
            var rangesToAdd = new List<SubServiceCodeEntry>();

            // Loop over all ranges that overlap with subServiceCodeEntry
            while (true)
            {
                // Each pass removes one match, so the loop ends once no stored range overlaps the
                // entry.
                d_activeSubServiceCodeRanges.TryGetValue(
                        subServiceCodeEntry,
                        out var storedRange);

                if (storedRange == null)
                {
                    break;
                }

                d_activeSubServiceCodeRanges.Remove(storedRange);

                // If the priorities are not the same, its a add otherwise
                // the reprioritization is identical to the first.
                if ((subServiceCodeEntry.d_priority.HasValue &&
                     (storedRange.d_priority !=
                      subServiceCodeEntry.d_priority))
                    ||
                    !IsRangeASubset(storedRange.d_range,
                                    subServiceCodeEntry.d_range))
                {
                    rangesToAdd.Add(storedRange);
                }
            }

            // Update the ranges which have been matched
            foreach (var storedRange in rangesToAdd)
            {
                var adjustedRange = storedRange;

                if (!subServiceCodeEntry.d_priority.HasValue ||
                    adjustedRange.d_priority ==
                    subServiceCodeEntry.d_priority)
                {
                    // The range cuts the incoming
                    if (IsRangeASubset(subServiceCodeEntry.d_range,
                                       adjustedRange.d_range))
                    {
                        var beginRange = adjustedRange.BeginWith(
                                                subServiceCodeEntry.d_range.d_end + 1);

                        // End it right at the point which we were cut off at
                        adjustedRange = adjustedRange.EndWith(
                                                subServiceCodeEntry.d_range.d_begin - 1);

                        if (beginRange.d_range.d_begin <= beginRange.d_range.d_end)
                        {
                            d_activeSubServiceCodeRanges.Add(beginRange, beginRange);
                        }
                    }
                    else if (subServiceCodeEntry.d_range.d_begin >
                                 adjustedRange.d_range.d_begin)
                    {
                        // We start before so we end it where it starts
                        adjustedRange = adjustedRange.EndWith(
                                            subServiceCodeEntry.d_range.d_begin - 1);
                    }
                    else
                    {
                        // We end after so we begin where we end
                        adjustedRange = adjustedRange.BeginWith(
                                            subServiceCodeEntry.d_range.d_end + 1);
                    }
                }

                if (adjustedRange.d_range.d_begin <=
                    adjustedRange.d_range.d_end)
                {
                    d_activeSubServiceCodeRanges.Add(adjustedRange, adjustedRange);
                }
            }
        }

        /// <summary>
        /// Active holds the parts of other that are not covered by this. Inactive holds the ranges
        /// of this not covered by other. Copies are used so that neither input changes.
        /// </summary>
        public SubServiceCodeUpdate ComputeChanges(SubServiceCodeEntrySet other)
        {
            var activeLeft = new SubServiceCodeEntrySet(other);

            foreach (var code in this)
            {
                activeLeft.RemoveIfPrioritySame(code);
            }

            var removedRight = new SubServiceCodeEntrySet(this);

            foreach (var code in other)
            {
                removedRight.RemoveIfPrioritySame(code);
            }

            var inactiveRanges = new List<SubServiceCodeEntryRange>();
            foreach (var entry in removedRight)
            {
                inactiveRanges.Add(entry.d_range);
            }

            return new SubServiceCodeUpdate(
                    activeLeft.d_activeSubServiceCodeRanges.Keys,
                    inactiveRanges);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the
        /// current object.
        /// </summary>
        /// <param name="obj">The object to be compared</param>
        /// <returns>true if the specified object is equal to the current object;
        /// otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }

            var other = obj as SubServiceCodeEntrySet;
            if (other == null)
            {
                return false;
            }

            // Compares the ordered keys, so the sets must match entry by entry in comparer order.
            if (d_activeSubServiceCodeRanges != other.d_activeSubServiceCodeRanges
                && (d_activeSubServiceCodeRanges == null ||
                    !d_activeSubServiceCodeRanges.Keys.SequenceEqual(
                        other.d_activeSubServiceCodeRanges.Keys)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the hash code of this object.
        /// </summary>
        /// <returns>The has code for this object</returns>
        public override int GetHashCode()
        {
            // Throwing here keeps the mutable set from being used as a hash key.
            throw new System.NotSupportedException(
                        "Inhibit the use as a key in a hash.");
        }

        /// <summary>
        /// A live view of the keys, not a copy.
        /// </summary>
        internal ICollection<SubServiceCodeEntry> ActiveRanges()
        {
            return d_activeSubServiceCodeRanges.Keys;
        }

        private SortedDictionary<SubServiceCodeEntry, SubServiceCodeEntry>
            d_activeSubServiceCodeRanges;
    }
}
