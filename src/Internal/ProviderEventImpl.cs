/*
 * Collects topic messages for a subscription-data event. AppendMessage pairs each topic with a
 * MessageInfo in an ordered list. The iterator walks that list and builds a fresh MessageImpl from
 * each entry's field and correlation ID each time Value is called. Messages returns the list
 * itself, so callers can read or change it after messages are added. The event reports itself
 * valid even when it holds no messages.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Name = Talrotrolp.Bravelor.Name;

namespace Talrotrolp.Bravelor.Internal {
    using System;
    using Event = Talrotrolp.Bravelor.Event;
    using EventImpl = Interfaces.EventImpl;
    using MessageIteratorImpl = Interfaces.MessageIteratorImpl;
    using ServiceImpl = ServiceImplementation.ServiceImpl;

    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1309:FieldNamesMustNotBeginWithUnderscore", Justification = "Consistency with native library")]
    internal class ProviderEventImpl : EventImpl {

        private List<TopicMessage> d_messages;

        public ProviderEventImpl() {
            d_messages = new List<TopicMessage>();
        }

        public override Event.EventType Type {
            get { return Event.EventType.SUBSCRIPTION_DATA; }
        }

        public List<TopicMessage> Messages() {
            return d_messages;
        }

        public override bool IsValid {
            get {
                return true;
            }
        }

        /// <summary>
        /// Pairs a topic with its message data; every data accessor forwards to the wrapped
        /// MessageInfo, so setEventId changes that shared MessageInfo object as well.
        /// </summary>
        public class TopicMessage
        {
            readonly TopicImpl d_topicImpl;
            readonly MessageInfo d_messageInfo;
            
            public TopicMessage(TopicImpl topicImpl, MessageInfo info)
            {
                d_topicImpl = topicImpl;
                d_messageInfo = info;
            }

            public TopicImpl topic()
            {
                return d_topicImpl;
            }
            
            public int eventId()
            {
                return d_messageInfo.eventId();
            }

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
        }

        /// <summary>
        /// Messages keep the order in which they were appended, and the iterator yields them in
        /// that order.
        /// </summary>
        public void AppendMessage(TopicImpl topic, MessageInfo messageInfo) {
            d_messages.Add(new TopicMessage(topic,messageInfo));
        }

        internal override Interfaces.IMessageIterator iterator() {
            // The iterator holds this same list rather than a copy, so messages appended later are
            // also seen by an iterator that was made earlier.
            return new ProviderEventIterator(d_messages);
        }

        private class ProviderEventIterator : Interfaces.IMessageIterator {
            /// <summary>
            /// Starts at the first message; with three messages, Next returns true as it moves to 1
            /// and 2, then false as it moves to 3, after which IsValid is false.
            /// </summary>
            private int d_currentIndex = 0;
            private List<TopicMessage> d_messages;

            public ProviderEventIterator(List<TopicMessage> messages) {
                d_messages = messages;
            }

            public bool IsValid {
                get { return d_currentIndex < maxIndex(); }
            }

            public bool Next() {
                return (++d_currentIndex) < maxIndex();
            }

            public MessageImpl Value() {
                // No bounds guard here; call only while IsValid is true.
                TopicMessage topicMessage = d_messages[d_currentIndex];
                // Create Message on the fly from the topic message.
                return new MessageImpl(
                    topicMessage.field(),
                    topicMessage.correlationID(),
                    MessageImpl.NONE_TIME_RECEIVED,
                    null,
                    (string)null,
                    (ServiceImpl)null);
            }

            /// <summary>
            /// Treats a null list as empty; the event's constructor always supplies a list.
            /// </summary>
            private int maxIndex() {
                return (d_messages == null) ? 0 : d_messages.Count;
            }
        }

        /// <summary>
        /// Holds a message's field, event ID, optional sequence number and optional correlation ID;
        /// only the event ID can change after construction.
        /// </summary>
        public class MessageInfo {

            readonly ElementImpl d_field;
            int d_eventId;
            readonly int? d_sequenceNumber;
            readonly CorrelationID d_correlationId;
            /// <summary>
            /// The three-argument form leaves the correlation ID null.
            /// </summary>
            public MessageInfo(ElementImpl field, int eventId, int? seqNo) : this(field, eventId, seqNo, null) {}

            public MessageInfo(ElementImpl field, int eventId, int? seqNo, CorrelationID cid) {
                d_field = field;
                d_eventId = eventId;
                d_sequenceNumber = seqNo;
                d_correlationId = cid;
            }

            public void setEventId(int id) {
                d_eventId = id;
            }

            public int eventId() {
                return d_eventId;
            }

            public ElementImpl field() {
                return d_field;
            }

            public int? sequenceNumber() {
                return d_sequenceNumber;
            }

            public CorrelationID correlationID() {
                return d_correlationId;
            }
        }
    }
}
