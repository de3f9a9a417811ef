/*
 * Keeps an ordered list of topic entries, each with a correlation id, plus a dictionary from
 * correlation id to list position, so entries can be read either by index or by id. Add only
 * appends, so the index stored for an id always matches the entry's position at insertion. Every
 * getter, Add and UpdateEntry take the one lock object. After adding, callers record each entry's
 * status and message through UpdateEntry, by index or by id.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal
{
    internal class TopicListImpl
    {
        public class Entry
        {
            /// <summary>
            /// Used by Add(topic, cid): no topic id is set and NeedResolve is true.
            /// </summary>
            public Entry(int status, string uts, CorrelationID correlationId)
                : this(status, uts, correlationId, null, true)
            {
            }

            /// <summary>
            /// Add(topic, cid, topicId) uses this with needResolve false, so an entry that carries
            /// a topic id is marked as not needing resolution.
            /// </summary>
            public Entry(int status, string uts, CorrelationID correlationId, long? topicId, bool needResolve)
            {
                Status = status;
                d_uts = uts;
                d_correlationId = correlationId;
                d_topicId = topicId;
                d_needResolve = needResolve;
            }

            public int Status { get; set; }

            /// <summary>
            /// Starts null and is set only through UpdateEntry.
            /// </summary>
            public MessageImpl Message { get; set; }

            public string Uts
            {
                get { return d_uts; }
            }

            public CorrelationID CorrelationId
            {
                get { return d_correlationId; }
            }

            public long? TopicId
            {
                get { return d_topicId; }
            }

            public bool NeedResolve
            {
                get { return d_needResolve; }
            }

            private string d_uts;
            private CorrelationID d_correlationId;
            private long? d_topicId;
            private bool d_needResolve;
        };

        public TopicListImpl(int defaultStatus)
        {
            d_defaultStatus = defaultStatus;
            d_list = new List<Entry>();
            d_cid2IndexMap = new Dictionary<CorrelationID, int>();
        }

        /// <summary>
        /// The source's lock is held while copying. The list copy holds the same Entry objects,
        /// since Entry is a class, so a later UpdateEntry on either list changes the status and
        /// message seen by both.
        /// </summary>
        public TopicListImpl(TopicListImpl other)
        {
            lock (other.d_mutex)
            {
                d_defaultStatus = other.d_defaultStatus;
                d_list = new List<Entry>(other.d_list);
                d_cid2IndexMap = new Dictionary<CorrelationID, int>(other.d_cid2IndexMap);
                // The copy gets a lock of its own, separate from the source's.
                d_mutex = new object();
            }
        }

        /// <summary>
        /// Returns the backing list itself, not a copy, and reading it does not take d_mutex.
        /// </summary>
        public List<Entry> List
        {
            get { return d_list; }
        }

        public int Size()
        {
            lock (d_mutex)
            {
                return d_list.Count;
            }
        }

        public CorrelationID GetCorrelationId(int index)
        {
            lock (d_mutex)
            {
                return d_list[index].CorrelationId;
            }
        }

        /// <summary>
        /// On a miss the lock is released first, then the error is logged and ArgumentException is
        /// thrown. GetStatus, GetMessage and GetIndex follow the same pattern.
        /// </summary>
        public string GetTopicString(CorrelationID correlationId)
        {
            lock (d_mutex)
            {
                int index;
                if (d_cid2IndexMap.TryGetValue(correlationId, out index))
                {
                    return d_list[index].Uts;
                }
            }

            Logger.Error("Unknown correlation id", null);

            throw new ArgumentException("Correlation id does not exist in the list");
        }

        /// <summary>
        /// The index overloads hand the index straight to the list, so an out-of-range index throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string GetTopicString(int index)
        {
            lock (d_mutex)
            {
                return d_list[index].Uts;
            }
        }

        public int GetStatus(CorrelationID correlationId)
        {
            lock (d_mutex)
            {
                int index;
                if (d_cid2IndexMap.TryGetValue(correlationId, out index))
                {
                    return d_list[index].Status;
                }
            }

            Logger.Error("Unknown correlation id", null);

            throw new ArgumentException("Correlation id does not exist in the list");
        }

        public int GetStatus(int index)
        {
            lock (d_mutex)
            {
                return d_list[index].Status;
            }
        }

        public MessageImpl GetMessage(CorrelationID correlationId)
        {
            lock (d_mutex)
            {
                int index;
                if (d_cid2IndexMap.TryGetValue(correlationId, out index))
                {
                    return d_list[index].Message;
                }
            }

            Logger.Error("Unknown correlation id", null);

            throw new ArgumentException("Correlation id does not exist in the list");
        }

        public MessageImpl GetMessage(int index)
        {
            lock (d_mutex)
            {
                return d_list[index].Message;
            }
        }

        public int GetIndex(CorrelationID correlationId)
        {
            lock (d_mutex)
            {
                int index;
                if (d_cid2IndexMap.TryGetValue(correlationId, out index))
                {
                    return index;
                }
            }

            Logger.Error("Unknown correlation id", null);

            throw new ArgumentException("Correlation id does not exist in the list");
        }

        public void Add(string topic, CorrelationID cid)
        {
            Add(new Entry(d_defaultStatus, topic, cid));
        }

        public void Add(string topic, CorrelationID cid, long? topicId)
        {
            Add(new Entry(d_defaultStatus, topic, cid, topicId, false));
        }

        /// <summary>
        /// The id is checked before appending, so a duplicate leaves both collections unchanged.
        /// Example: the first id added is stored at Count - 1 = 0, the second at 1.
        /// </summary>
        private void Add(Entry entry)
        {
            lock (d_mutex)
            {
                if (!d_cid2IndexMap.ContainsKey(entry.CorrelationId))
                {
                    d_list.Add(entry);
                    d_cid2IndexMap[entry.CorrelationId] = d_list.Count - 1;
                }
                else
                {
                    throw new DuplicateCorrelationIDException("Correlation id " + entry.CorrelationId.ToString() + " has already been used to add some other topic");
                }
            }
        }

        public void UpdateEntry(int i, int status, MessageImpl msg)
        {
            lock (d_mutex)
            {
                UpdateEntryLocked(i, status, msg);
            }
        }

        /// <summary>
        /// Unlike the getters, a missing id here throws without logging, and the exception leaves
        /// the lock as it unwinds.
        /// </summary>
        public void UpdateEntry(CorrelationID correlationId, int status, MessageImpl msg)
        {
            lock (d_mutex)
            {
                int index;
                if (d_cid2IndexMap.TryGetValue(correlationId, out index))
                {
                    UpdateEntryLocked(index, status, msg);
                    return;
                }
                throw new ArgumentException("Correlation id does not exist in the list");
            }
        }

        /// <summary>
        /// The caller must already hold d_mutex. The Entry is changed in place rather than
        /// replaced.
        /// </summary>
        private void UpdateEntryLocked(int index, int status, MessageImpl message)
        {
            var entry = d_list[index];
            entry.Message = message;
            entry.Status = status;
        }

        private readonly object d_mutex = new object();
        /// <summary>
        /// Becomes the starting Status of every entry created by Add.
        /// </summary>
        private readonly int d_defaultStatus;
        private readonly List<Entry> d_list;
        /// <summary>
        /// Keys use CorrelationID equality, which is what decides whether Add sees a duplicate.
        /// </summary>
        private readonly Dictionary<CorrelationID, int> d_cid2IndexMap;
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped("TopicListImpl");
    };
}
