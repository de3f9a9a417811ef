using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.TickDelivery;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Subscription data or admin data as received: the payload is decoded only when the event is
    /// iterated, each time from a duplicate of the buffer.
    /// </summary>
    internal sealed class SubscriptionEventImpl : AbstractEventImpl
    {
        private bool d_isValid;
        private bool d_foldCorrelators;
        private SubscriptionTickDeliveryInfoRegistry d_subscriptionRegistry;
        private SubscriptionTickDeliveryInfoRegistry.SnapshotFunc d_snapshotFunc;
        private ByteBuffer d_eventData;
        private DateTime d_timeReceived;
        private ConnectionContext d_ctx;

        public SubscriptionEventImpl(Event.EventType eventType,
                                     SubscriptionTickDeliveryInfoRegistry subscriptionRegistry,
                                     SubscriptionTickDeliveryInfoRegistry.SnapshotFunc snapshotFunc,
                                     bool foldCorrelators,
                                     ByteBuffer eventData,
                                     DateTime timeReceived,
                                     ConnectionContext ctx)
            : base(eventType)
        {
            // Always valid: no argument is checked, so a null buffer only fails once iterator() is
            // called.
            d_isValid = true;
            d_subscriptionRegistry = subscriptionRegistry;
            d_snapshotFunc = snapshotFunc;
            d_foldCorrelators = foldCorrelators;
            d_eventData = eventData;
            d_timeReceived = timeReceived;
            d_ctx = ctx;
        }

        public override bool IsValid
        {
            get { return d_isValid; }
        }

        public bool appendToDataLoss(SubscriptionDataLossEventImpl dataLossEvent)
        {
            return dataLossEvent.Append(Type);
        }

        public SubscriptionDataLossEventImpl createDataLoss()
        {
            return new SubscriptionDataLossEventImpl(Type);
        }

        /// <summary>
        /// The registry is read through the snapshot function when one was given, so the iterator
        /// sees the subscriptions as they are when iteration starts.
        /// </summary>
        internal override IMessageIterator iterator()
        {
            SubscriptionTickDeliveryInfoRegistry registry =
                d_snapshotFunc != null ? d_snapshotFunc() : d_subscriptionRegistry;
            return new SubscriptionDataIterator(
                d_eventData.Duplicate(),
                d_ctx,
                registry,
                d_foldCorrelators,
                (Type == Event.EventType.ADMIN),
                d_timeReceived);
        }
    }
}
