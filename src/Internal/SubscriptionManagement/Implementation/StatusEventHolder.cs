/*
 * Collects messages into two events and hands both to a publisher: snapshot messages go to the
 * admin event, and all other messages go to the subscription-status event. Access callbacks are
 * attached only to the status event. Null messages and null callbacks are silently ignored.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Interfaces;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class StatusEventHolder
    {
        private readonly SimpleEventImpl subscriptionEvent = new SimpleEventImpl(Event.EventType.SUBSCRIPTION_STATUS);

        private readonly SimpleEventImpl snapshotEvent = new SimpleEventImpl(Event.EventType.ADMIN);

        public void AppendMessage(MessageImpl message, bool isSnapshot)
        {
            if (message == null)
            {
                return;
            }

            if (isSnapshot)
            {
                this.snapshotEvent.appendMessage(message);
            }
            else
            {
                this.subscriptionEvent.appendMessage(message);
            }
        }

        public void AppendAccessCallback(AccessCallback callback)
        {
            if (callback == null)
            {
                return;
            }

            this.subscriptionEvent.AppendAccessCallback(callback);
        }

        /// <summary>
        /// A null sequence is skipped, and null entries inside it are dropped by
        /// AppendAccessCallback.
        /// </summary>
        public void AppendAccessCallbacks(IEnumerable<AccessCallback> callbacks)
        {
            if (callbacks != null)
            {
                foreach (var c in callbacks)
                {
                    this.AppendAccessCallback(c);
                }
            }
        }

        public void Publish(IEventPublisher publisher)
        {
            // The status event is published before the admin event, and both are passed to
            // PublishEvent even if nothing was appended to them.
            SubscriptionManager.PublishEvent(publisher, this.subscriptionEvent);
            SubscriptionManager.PublishEvent(publisher, this.snapshotEvent);
        }
    }
}
