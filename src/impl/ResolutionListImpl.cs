/*
 * Keeps an ordered list of topic entries, each holding a correlation id, a resolution status and a
 * message, and a hashtable from correlation id to list position, so an entry can be reached by
 * index or by id. Entries are added through Add or AddFromMessage, start UNRESOLVED, and are later
 * filled in by UpdateEntry, which sets message and status together. A repeated correlation id is
 * reported on the console and rejected with -1. Lookups by an unknown id throw ArgumentException.
 */
using System;
using System.Collections;

namespace Talrotrolp.Bravelor.impl {

    // Impl of ResolutionList
    internal class ResolutionListImpl
    {
        public ResolutionListImpl()
        {
            d_list = new ArrayList();
            d_cid2indexMap = new Hashtable();
            d_attributes = new ArrayList();
        }
        
        public int Add(string topicName, CorrelationID correlationId)
        {
            // The map stores each entry's list index; entries are only appended, never removed, so
            // Count - 1 stays the right index for that id. Example: adding to a list of 2 entries
            // stores index 2.
            if (d_cid2indexMap.ContainsKey(correlationId)) {
                Console.WriteLine("Correlation Id " + correlationId + " has been used for some other topic");
                return -1;
            }
            d_list.Add(new Entry(topicName, correlationId));
            d_cid2indexMap[correlationId] = d_list.Count - 1;
            return 0;
        }

        public int AddFromMessage(MessageImpl msg, CorrelationID correlationId)
        {
            // Only a TopicSubscribed message is accepted; any other type returns -1 before the id
            // check, and the topic name is read from the message's "topic" element.
            if (msg.MessageType != Name.GetName("TopicSubscribed")) {
                return -1;
            }
            if (d_cid2indexMap.ContainsKey(correlationId)) {
                Console.WriteLine("Correlation Id " + correlationId + " has been used for some other topic");
                return -1;
            }
            string topicName = msg.GetElementAsString("topic");
            d_list.Add(new Entry(topicName, correlationId));
            d_cid2indexMap[correlationId] = d_list.Count - 1;
            return 0;
        }

        public int AddAttribute(string attributeName)
        {
           // Attribute names are appended as given, duplicates included, and the call always
           // returns 0.
           d_attributes.Add(attributeName);
           return 0;
        }

        public string TopicString(CorrelationID correlationId)
        {
            return GetEntry(correlationId).Uts();
        }

        public string TopicString(int index)
        {
            return ((Entry)d_list[index]).Uts();
        }

        public ResolutionStatus Status(CorrelationID correlationId)
        {
            return GetEntry(correlationId).Status();
        }

        public ResolutionStatus Status(int index)
        {
            return ((Entry)d_list[index]).Status();
        }
       
        public MessageImpl Message(CorrelationID correlationId)
        {
            if (!d_cid2indexMap.ContainsKey(correlationId)) {
                throw new System.ArgumentException("Unknown CorrelationID");
            }
            return GetEntry(correlationId).Message();
        }

        /// <summary>
        /// The returned message stays null until UpdateEntry sets one for this entry.
        /// </summary>
        public MessageImpl Message(int index)
        {
            return ((Entry)d_list[index]).Message();
        }

        public int Size()
        {
            return d_list.Count;
        }
        
        /// <summary>
        /// The internal list itself is returned, not a copy.
        /// </summary>
        public ArrayList List()
        {
            return d_list;
        }

        public CorrelationID CorrelationId(int index)
        {
              return ((Entry)d_list[index]).CorrelationId();
        }
        
        /// <summary>
        /// The int status is cast straight to ResolutionStatus, so it must match one of its values;
        /// the message and status are replaced together.
        /// </summary>
        public void UpdateEntry(int i, int status, MessageImpl msg)
        {
            Entry entry = (Entry)d_list[i];
            entry.SetMessage(msg);
            entry.SetStatus((ResolutionStatus)status);
        }

        public void UpdateEntry(CorrelationID correlationId, int status, MessageImpl msg)
        {
            Entry entry = GetEntry(correlationId);
            entry.SetMessage(msg);
            entry.SetStatus((ResolutionStatus)status);
        }

        private Entry GetEntry(CorrelationID correlationId)
        {
            if (!d_cid2indexMap.ContainsKey(correlationId)) {
                throw new System.ArgumentException("Unknown CorrelationID");
            }

            // The hashtable holds boxed ints, so the value is unboxed back to an int index.
            int index = (int)d_cid2indexMap[correlationId];
            return (Entry)d_list[index];
        }
       
        // class Entry
        private sealed class Entry
        {
            public Entry(string uts, CorrelationID correlationID)
            {
                d_uts = uts;
                d_correlationId = correlationID;
                // Each new entry starts UNRESOLVED with no message until UpdateEntry is called.
                d_status = ResolutionStatus.UNRESOLVED;
            }

            public ResolutionStatus Status()
            {
                return d_status;
            }

            public void SetStatus(ResolutionStatus status)
            {
                d_status = status;
            }

            public void SetMessage(MessageImpl msg)
            {
                d_message = msg;
            }

            public MessageImpl Message()
            {
                return d_message;
            }

            public string Uts()
            {
                return d_uts;
            }

            public CorrelationID CorrelationId()
            {
                return d_correlationId;
            }

            private string d_uts;
            private CorrelationID d_correlationId;
            private ResolutionStatus d_status;
            private MessageImpl d_message;
        }
        
        private ArrayList d_list;
        private Hashtable d_cid2indexMap;
        private ArrayList d_attributes;
    }
}
