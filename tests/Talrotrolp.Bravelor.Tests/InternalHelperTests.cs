/*
 * Tests small internal helpers one at a time: reader and writer lock guards, a set of sub-service
 * code ranges that splits, trims and merges by priority, an ordered hash list, sequence
 * comparison, the mapping from init paint type to recap kind, and a time-windowed circular buffer.
 * Each test builds its own instance and checks it through public calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Xunit;

namespace Talrotrolp.Bravelor.Tests
{
    public class InternalHelperTests
    {
        [Fact]
        public void LockGuardsReleaseTheirLockOnDispose()
        {
            var rwLock = new ReaderWriterLock();
            // The guard takes the reader lock when constructed and must release it on Dispose at
            // the end of the using block.
            using (new ThreadingUtil.ReaderLockGuard(rwLock))
            {
                Assert.True(rwLock.IsReaderLockHeld);
            }
            Assert.False(rwLock.IsReaderLockHeld);

            var locker = new ThreadingUtil.WriterLockGuard(rwLock);
            using (locker)
            {
                Assert.True(rwLock.IsWriterLockHeld);
            }
            Assert.False(rwLock.IsWriterLockHeld);
        }

        [Fact]
        public void SubServiceCodeRangesAreSplitTrimmedAndMerged()
        {
            var set = new SubServiceCodeEntrySet();
            set.Add(new SubServiceCodeEntry(1, 10, 5));
            // Removing 4..6 splits the stored range 1..10 into 1..3 and 7..10, and both keep
            // priority 5.
            set.Remove(new[] { new SubServiceCodeEntryRange(4, 6) });
            Assert.Equal(new[] { (1, 3, 5), (7, 10, 5) }, Ranges(set));

            // A neighbour of the same priority merges, one of another priority does not.
            set.Add(new SubServiceCodeEntry(11, 12, 5));
            set.Add(new SubServiceCodeEntry(13, 14, 6));
            Assert.Equal(new[] { (1, 3, 5), (7, 12, 5), (13, 14, 6) }, Ranges(set));

            // An overlapping range cuts the stored ones back to its edges.
            set.Add(new SubServiceCodeEntry(2, 8, 9));
            // Range 2..8 with priority 9 trims 1..3 to 1..1 and 7..12 to 9..12, while 13..14 is
            // untouched.
            Assert.Equal(new[] { (1, 1, 5), (2, 8, 9), (9, 12, 5), (13, 14, 6) }, Ranges(set));
        }

        /// <summary>
        /// Tuples come in the set's enumeration order, so each assertion checks order as well as
        /// contents.
        /// </summary>
        private static (int, int, int)[] Ranges(SubServiceCodeEntrySet set)
        {
            return set.Select(e => (e.d_range.d_begin, e.d_range.d_end, e.d_priority.Value)).ToArray();
        }

        [Fact]
        public void HashSetListKeepsFirstOrderOnceAndRotates()
        {
            // The second "c" is dropped and the first position is kept, giving c, a, b.
            var list = new HashSetList<string>(new[] { "c", "a", "c", "b" });
            Assert.Equal(new[] { "c", "a", "b" }, list);
            Assert.False(list.Add("a"));
            Assert.True(list.Add("d"));

            // From c, a, b, d, rotating by 2 moves the first two entries to the end: b, d, c, a.
            list.Rotate(2);
            Assert.Equal(new[] { "b", "d", "c", "a" }, list);

            Assert.True(list.Remove("d"));
            Assert.Equal(new[] { "b", "c", "a" }, list);
            Assert.Equal(1, list.IndexOf("c"));
            Assert.Contains("a", list);
        }

        [Fact]
        public void EnumerableCompareTakesQueriesAndIterators()
        {
            Assert.True(EnumerableUtil.Compare(new[] { 1, 2, 3 }.Where(i => i > 0), new List<int> { 1, 2, 3 }));
            // The doubled sequence 2, 4 differs from 1, 2 at the first element, so lazy queries on
            // both sides are still compared element by element.
            Assert.False(EnumerableUtil.Compare(new[] { 1, 2 }.Select(i => i * 2), new[] { 1, 2 }.Select(i => i)));
        }

        [Fact]
        public void InitPaintTypesMapToTheirRecapKinds()
        {
            Assert.Equal(Message.Recap.UNSOLICITED, InitPaintType.InitPaint.ToRecap());
            Assert.Equal(Message.Recap.SOLICITED, InitPaintType.SolicitedInitPaint.ToRecap());
            Assert.Equal(Message.Recap.NONE, InitPaintType.NotInitPaint.ToRecap());
        }

        [Fact]
        public void CircularBufferKeepsAWrappedWindowWhenGrowingPastDouble()
        {
            // Entries older than 100 expire, so the window ends as 6..9 in slots 2, 3, 0, 1.
            var buffer = new CircularBuffer<string>(100, null, 4);
            long[] timestamps = { 0, 0, 50, 50, 100, 100, 150, 150, 200, 200 };
            for (int seqNo = 0; seqNo < timestamps.Length; ++seqNo)
            {
                buffer.append(seqNo, "v" + seqNo, timestamps[seqNo], false);
            }

            // Sequence number 20 jumps past 10..19, so the buffer must grow while 6..9 stay
            // readable by number.
            buffer.append(20, "v20", 210, false);
            Assert.Equal(new[] { "v6", "v7", "v8", "v9", "v20" },
                new[] { 6, 7, 8, 9, 20 }.Select(buffer.get));
        }
    }
}
