namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// One subscription of a subscription list: the subscription string and the correlation id
    /// the data for it will carry.
    /// </summary>
    public class Subscription
    {
        private readonly string d_subscriptionString;
        private readonly CorrelationID d_correlationId;
        private readonly Session.SubscriptionStatus d_subscriptionStatus;

        /// <summary>
        /// A subscription with a new, library generated correlation id.
        /// </summary>
        public Subscription(string subscriptionString)
            : this(subscriptionString, new CorrelationID())
        {
        }

        public Subscription(string subscriptionString, CorrelationID correlationId)
            : this(subscriptionString, correlationId, Session.SubscriptionStatus.UNSUBSCRIBED)
        {
        }

        public Subscription(string subscriptionString, CorrelationID correlationId,
                            Session.SubscriptionStatus subscriptionStatus)
        {
            d_subscriptionString = subscriptionString;
            d_correlationId = correlationId;
            d_subscriptionStatus = subscriptionStatus;
        }

        public string SubscriptionString
        {
            get { return d_subscriptionString; }
        }

        public CorrelationID CorrelationID
        {
            get { return d_correlationId; }
        }

        /// <summary>
        /// The status the subscription had when this object was made.
        /// </summary>
        public Session.SubscriptionStatus SubscriptionStatus
        {
            get { return d_subscriptionStatus; }
        }

        /// <summary>
        /// True when the subscription string names a topic that needs no resolution.
        /// </summary>
        public bool IsResolved { get; set; }

        /// <summary>
        /// True to end the subscription, instead of moving it, when its connection fails over.
        /// </summary>
        public bool TerminateOnFailover { get; set; }
    }
}
