/*
 * Holds one subscribe or resubscribe request: topic and subscription strings, the qualified form,
 * a resolved flag, the target service, a request label and an optional resub id. Everything is
 * fixed at construction except Service, which can be filled in once afterward. The topic values
 * sit in a private nested holder and are exposed through pass-through properties.
 */
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using static Talrotrolp.Bravelor.Internal.TopicString;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// This class is responsible for representing a request to subscribe to
    /// a service for resubscription/subscription information
    /// </summary>
    internal sealed class SubscriptionRequestInfo
    {
        public SubscriptionRequestInfo(
            string topicString,
            string subscriptionString,
            FromUser qualifiedSubscriptionString,
            ServiceImpl service,
            bool isResolved,
            string requestLabel,
            int? resubId)
        {
            // The four topic values are grouped in one immutable holder and never change for this
            // request.
            d_userTopic = new UserTopicString(
                    topicString,
                    subscriptionString,
                    qualifiedSubscriptionString,
                    isResolved);

            d_service = service;
            d_requestLabel = requestLabel;
            d_resubId = resubId;
        }

        public string TopicString => d_userTopic.TopicString;

        public string SubscriptionString => d_userTopic.SubscriptionString;

        public FromUser QualifiedSubscriptionString => d_userTopic.QualifiedSubscriptionString;

        public bool IsResolved => d_userTopic.IsResolved;

        public ServiceImpl Service
        {
            get => d_service;
            set
            {
                // A service is accepted only while none is set, so once a service is present later
                // assignments are ignored, including null.
                if (d_service == null)
                {
                    d_service = value;
                }
            }
        }

        public string RequestLabel => d_requestLabel;

        public int? ResubId => d_resubId;

        /// <summary>
        /// Immutable bundle of the topic values, private to this class and reached only through the
        /// outer properties.
        /// </summary>
        private class UserTopicString
        {
            public UserTopicString(
                string topicString,
                string subscriptionString,
                FromUser qualifiedSubscriptionString,
                bool isResolved)
            {
                d_topicString = topicString;
                d_subscriptionString = subscriptionString;
                d_qualifiedSubscriptionString = qualifiedSubscriptionString;
                d_isResolved = isResolved;
            }

            public string TopicString => d_topicString;

            public string SubscriptionString => d_subscriptionString;

            public FromUser QualifiedSubscriptionString => d_qualifiedSubscriptionString;

            public bool IsResolved => d_isResolved;

            private readonly string d_topicString;
            private readonly string d_subscriptionString;
            private readonly FromUser d_qualifiedSubscriptionString;
            private readonly bool d_isResolved;
        }

        private readonly UserTopicString d_userTopic;
        private ServiceImpl d_service;
        private readonly string d_requestLabel;
        private readonly int? d_resubId;
    }
}
