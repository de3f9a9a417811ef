/*
 * Stores an ordered list of topic entries plus a map from correlation id to list index, so that
 * entries can be found by position or by id. add assigns the next index and rejects duplicate ids.
 * Lookups by id hold d_mutex and throw ArgumentException for unknown ids, while accessors by index
 * read the list directly without locking. The copy constructor duplicates the list, map and
 * attributes under the source's lock, but the Entry objects are shared, so updating an entry
 * through one copy is also visible through the other.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl
{
    class TopicListImpl 
    {
        private static readonly Logger s_logger = Logger.getLogger(
           "bravelor.TopicListImpl");
        
         /// <summary>
         /// Status and message are mutable, set by updateEntry; the topic string, correlation id
         /// and optional topic id are fixed at construction, and the three-argument constructor
         /// leaves the topic id null.
         /// </summary>
         public class Entry
         {
            // Data Members
            private string d_uts; //!< Provider specific topic string
            private CorrelationID   d_correlationId;
            private int d_status;
            private MessageImpl d_message;
            private long? d_topicId;

            public Entry(int status, string uts,  CorrelationID correlationId) :
                this(status, uts, correlationId,null)
            {
            }

            public Entry(int status, string uts,  CorrelationID correlationId,long? topicId)
            {
                d_status = status;
                d_uts = uts;
                d_correlationId = correlationId;
                d_topicId = topicId;
            }

            public void setStatus(int status)
            {
                d_status = status;
            }

            public void setMessage(MessageImpl message) 
            {
                d_message = message;
            }

            public string getUts()
            {
                return d_uts;
            }

            public CorrelationID getCorrelationId()
            {
                return d_correlationId;
            }

            public int getStatus()
            {
                return d_status;
            }

            public MessageImpl getMessage()
            {
                return d_message;
            }

            public long? getTopicId()
            {
                return d_topicId;
            }
        }

       
        /// <summary>
        /// The status given to every entry at add time, before any updateEntry.
        /// </summary>
        private readonly int d_defaultStatus;
        private readonly List<Entry> d_list;
        /// <summary>
        /// Invariant: each value is the index of that id's entry in d_list. Nothing here removes
        /// entries, so indices stay valid.
        /// </summary>
        private readonly Dictionary<CorrelationID, int> d_cid2IndexMap;
        private readonly List<string> d_attributes;
        private readonly object d_mutex;
       
        // Constructors/Destructor/Operators
        public TopicListImpl(int defaultStatus)
        {
            d_defaultStatus = defaultStatus;
            d_list = new List<Entry>();
            d_cid2IndexMap = new Dictionary<CorrelationID, int>();
            d_attributes = new List<string>();
            d_mutex = new object();
        }
        
        /// <summary>
        /// The copy gets its own new mutex, so later locking on the copy does not block the source.
        /// </summary>
        public TopicListImpl(TopicListImpl other)
        {
            lock (other.d_mutex)
            {
                d_defaultStatus = other.d_defaultStatus;
                d_list = new List<Entry>(other.d_list);
                d_cid2IndexMap = new Dictionary<CorrelationID, int>(other.d_cid2IndexMap);
                d_attributes = new List<string>(other.d_attributes);
                d_mutex=new object();
            }

        }

        // MANIPULATORS
        public List<Entry> list()
        {
            return d_list;
        }

        public int size() { return d_list.Count; }

        // ACCESSORS
        public CorrelationID getCorrelationId(int index)
        {
            return d_list[index].getCorrelationId();
        }

        /// <summary>
        /// The map lookup happens under the lock; an unknown id is logged and rejected only after
        /// the lock is released.
        /// </summary>
        public string getTopicString(CorrelationID correlationId )
        {
            lock (d_mutex) {
                int it;
                if (d_cid2IndexMap.TryGetValue(correlationId, out it))
                {
                    return d_list[it].getUts();
                }
            }
            s_logger.error("Unknown correlation id");
            throw new
                  ArgumentException(
                      "Correlation id does not exist in the list");
        }

        public string getTopicString(int index)
        {
            return d_list[index].getUts();
        }

        public int getStatus(CorrelationID correlationId)
        {
            lock (d_mutex)
            {
                int it;
                if (d_cid2IndexMap.TryGetValue(correlationId, out it))
                {
                    return d_list[it].getStatus();
                }
            }
                    s_logger.error("Unknown correlation id");
                    throw new
                        ArgumentException(
                            "Correlation id does not exist in the list");
        }

        public int getStatus(int index)
        {
            return d_list[index].getStatus();
        }

        public MessageImpl getMessage(CorrelationID correlationId)
        {
            lock (d_mutex) {
                int it;
                if (d_cid2IndexMap.TryGetValue(correlationId, out it))
                {
                    return d_list[it].getMessage();
                }
            }
                s_logger.error("Unknown correlation id");
                throw new
                    ArgumentException(
                        "Correlation id does not exist in the list");
        }

        public MessageImpl getMessage(int index)
        {
            return d_list[index].getMessage();
        }

        public int getIndex(CorrelationID correlationId)
        {
            lock (d_mutex) {
                int it;
                if (d_cid2IndexMap.TryGetValue(correlationId, out it))
                    return it;
            }
                s_logger.error("Unknown correlation id");
                throw new
                    ArgumentException(
                        "Correlation id does not exist in the list");
        }

        public void add(String topic, CorrelationID cid) 
        {
            add(new Entry(d_defaultStatus, topic, cid));
        }

       public void add(String topic, CorrelationID cid, Int64? topicId)
        {
            add(new Entry(d_defaultStatus, topic, cid, topicId));
        }

        /// <summary>
        /// The duplicate check and the insert share one locked section, so two concurrent adds with
        /// the same id cannot both succeed. The new entry's index is Count - 1 after the add; for
        /// example, the third entry maps to 2.
        /// </summary>
        private void add(Entry entry) 
        {
            lock (d_mutex)
            {
                if (!d_cid2IndexMap.ContainsKey(entry.getCorrelationId()))
                {
                    d_list.Add(entry);
                    d_cid2IndexMap[entry.getCorrelationId()] = d_list.Count - 1;
                }
                else
                {
                    throw new
                        DuplicateCorrelationIDException(
                            "Correlation id " + entry.getCorrelationId()
                            + " has already been used to add some other topic");
                }
            }
        }

        public void addAttribute(string attribute)
        {
            // Null and empty strings are both rejected before the lock is taken.
            if (attribute == null || attribute.Length == 0)
            {
                throw new ArgumentException("Empty string");
            }

            lock(d_mutex){
                d_attributes.Add(attribute);
            }

        }

        /// <summary>
        /// Sets the message first and then the status, without locking; the index must be within 0
        /// to size() - 1.
        /// </summary>
        public void updateEntry(int i, int status, MessageImpl msg)
        {
            Entry entry  = d_list[i];
            entry.setMessage(msg);
            entry.setStatus(status);
        }

        /// <summary>
        /// The lookup and the update run under one lock; an unknown id throws without the error log
        /// that the getters write.
        /// </summary>
        public void updateEntry(CorrelationID correlationId, int status, MessageImpl msg)
        {
            lock (d_mutex)
            {
                int i;
                if (d_cid2IndexMap.TryGetValue(correlationId, out i))
                {
                    updateEntry(i, status, msg);
                }
                else
                {

                    throw new
                          ArgumentException(
                              "Correlation id does not exist in the list");
                }
            }
        }
    }
}
