using System;
using Talrotrolp.Bravelor.Internal.Interfaces;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Stands in the event queue for the subscription events dropped while the queue was full:
    /// it counts the drops of one event type and carries no message.
    /// </summary>
    internal sealed class SubscriptionDataLossEventImpl : AbstractEventImpl
    {
        private int d_numDropped;

        public SubscriptionDataLossEventImpl(Event.EventType eventType)
            : base(eventType)
        {
            d_numDropped = 1;
        }

        public int NumDropped
        {
            get { return d_numDropped; }
        }

        /// <summary>
        /// Counts one more dropped event of this event's type; a dropped event of another type
        /// is not absorbed.
        /// </summary>
        public bool Append(Event.EventType eventType)
        {
            if (eventType != Type)
            {
                return false;
            }
            ++d_numDropped;
            return true;
        }

        public override bool IsValid
        {
            get { return true; }
        }

        internal override IMessageIterator iterator()
        {
            return null;
        }
    }
}
