/*
 * Collects the messages of a provider-side event as a list of topic and message-info pairs and
 * lets callers walk them. AppendMessage adds pairs in call order. iterator() gives the same list,
 * not a copy, to a private iterator that turns each pair into a MessageImpl when asked. The event
 * always reports SUBSCRIPTION_DATA and is always valid, whatever it holds.
 */
namespace Talrotrolp.Bravelor.impl
{
    using System;
    using System.Collections.Generic;

    using Talrotrolp.Bravelor;
    using Talrotrolp.Bravelor.impl.intf;

    internal class ProviderEventImpl : EventImpl {
        public ProviderEventImpl()
        {
            d_messages = new List<TopicMessage>();
        }

        override public Event.EventType Type {
            get { return Event.EventType.SUBSCRIPTION_DATA; }
        }

        /// <summary>
        /// Returns the live list, so a caller that counts or indexes messages sees every later
        /// append.
        /// </summary>
        public List<TopicMessage> Messages()
        {
            return d_messages;
        }

        override public bool IsValid
        {
            get { return true; }
        }
        
        public void AppendMessage(TopicImpl topic, MessageInfo messageInfo)
        {
            d_messages.Add(new TopicMessage(topic, messageInfo));
        }

        /// <summary>
        /// The iterator shares d_messages, so messages appended after this call are still reached
        /// if iteration has not yet passed their index.
        /// </summary>
        internal override MessageIteratorImpl iterator()
        {
             return new ProviderEventIterator(d_messages);
        }

        public class TopicMessage {
            private readonly TopicImpl d_topicImpl;
            private readonly MessageInfo d_messageInfo;

            public TopicMessage(TopicImpl topicImpl, MessageInfo info)
            {
                d_topicImpl = topicImpl;
                d_messageInfo = info;
            }

            public TopicImpl topic() { return d_topicImpl; }

            public int eventId() { return d_messageInfo.eventId(); }

            public ElementImpl field()
            {
                return d_messageInfo.field();

            }

            public int? sequenceNumber()
            {
                return d_messageInfo.sequenceNumber();
            }

            public CorrelationID correlationID()
            {
                return d_messageInfo.correlationID();
            }

            public void setEventId(int id)
            {
                d_messageInfo.setEventId(id);
            }
        };

        /// <summary>
        /// Holds one message's payload element, event id, optional sequence number and optional
        /// correlation id; only the event id can change after construction.
        /// </summary>
        public class MessageInfo {
            private readonly ElementImpl d_field;
            private int d_eventId;
            private int? d_sequenceNumber;
            private CorrelationID d_correlationId;

            public MessageInfo(ElementImpl field, int eventId, 
                              int? seqNo) : this(field, eventId, seqNo, null)
                { }

            public MessageInfo(ElementImpl field, int eventId,
                              int? seqNo, CorrelationID cid) {
                d_field = field;
                d_eventId = eventId;
                d_sequenceNumber = seqNo;
                d_correlationId = cid;
            }

            public void setEventId(int id) {
                d_eventId = id;
            }

            public int eventId() { return d_eventId; }

            public ElementImpl field() {
                return d_field;
            }

            public int? sequenceNumber()
            {
                return d_sequenceNumber;
            }

            public CorrelationID correlationID() {
                return d_correlationId;
            }
        };

        /// <summary>
        /// Walks the list by index from 0, so isValid() is already true before any next() call when
        /// the list has items. With two messages, isValid() checks 0&lt;2 and value() reads item 0;
        /// next() moves to 1 and returns true; the next call moves to 2 and returns false.
        /// </summary>
        private class ProviderEventIterator : MessageIteratorImpl {
            public ProviderEventIterator(List<TopicMessage> messages) { 
                d_messages = messages;
            }

            public  bool isValid()
            {
                return d_currentIndex < maxIndex();
            }

            public  bool next() 
            {
                 return ++d_currentIndex < maxIndex();

            }

            /// <summary>
            /// Builds a new MessageImpl on each call from the field and correlation id only; topic,
            /// event id and sequence number are not passed on. A call past the end throws from the
            /// List indexer.
            /// </summary>
            public MessageImpl value() {
                TopicMessage msg = d_messages[d_currentIndex];
                return new MessageImpl(msg.field(),
                                       msg.correlationID(),
                                       (string) null,
                                       (ServiceImpl) null);
            }

            /// <summary>
            /// A null list counts as empty, so isValid() and next() return false.
            /// </summary>
            private int maxIndex() {
                if (d_messages == null) {
                   return 0;
                }
                return d_messages.Count;
            }
            private int d_currentIndex; 
            private List<TopicMessage> d_messages;
        };
        private List<TopicMessage> d_messages;
    }
}
