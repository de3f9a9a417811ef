using System.Collections;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Interfaces;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// A container of messages of one <see cref="EventType"/>, delivered to the application by a
    /// session or an event queue. Enumerating an event yields its messages in order.
    /// </summary>
    public abstract class Event : IEnumerable<Message>
    {
        /// <summary>
        /// The kinds of event. The members are numbered from 0 in declaration order, which
        /// getOrderOfEventType relies on.
        /// </summary>
        public enum EventType
        {
            ADMIN,
            SESSION_STATUS,
            SUBSCRIPTION_STATUS,
            REQUEST_STATUS,
            RESPONSE,
            PARTIAL_RESPONSE,
            SUBSCRIPTION_DATA,
            SERVICE_STATUS,
            TIMEOUT,
            AUTHORIZATION_STATUS,
            RESOLUTION_STATUS,
            TOPIC_STATUS,
            TOKEN_STATUS,
            REQUEST
        }

        /// <summary>
        /// The type of this event.
        /// </summary>
        public abstract EventType Type { get; }

        /// <summary>
        /// False for an event that carries no usable messages.
        /// </summary>
        public abstract bool IsValid { get; }

        /// <summary>
        /// A new iterator over the messages of this event, or null for an event that has none.
        /// </summary>
        internal abstract IMessageIterator iterator();

        /// <summary>
        /// Position of the event type within EventType, from 0 to the number of types minus 1.
        /// </summary>
        internal static int getOrderOfEventType(EventType eventType)
        {
            return (int)eventType;
        }

        /// <summary>
        /// The messages of this event, read through a new iterator on each enumeration.
        /// </summary>
        public IEnumerable<Message> GetMessages()
        {
            IMessageIterator it = iterator();
            if (it == null) {
                yield break;
            }
            for (; it.IsValid; it.Next()) {
                yield return it.Value();
            }
        }

        public IEnumerator<Message> GetEnumerator()
        {
            return GetMessages().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
