/*
 * Bundles what a resubscription needs: the subscription, its new and old handles, the qualified
 * topic string and the owning service. Every field is set once in the constructor and exposed only
 * through getters, so an instance never changes after construction.
 */
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.impl
{
    sealed class ResubscriptionInfo
    {
        /// <summary>
        /// Arguments are stored as given, with no null checks; note that the new handle comes
        /// before the old one in the parameter list.
        /// </summary>
        public ResubscriptionInfo(Subscription subs,
                                  SubscriptionHandle newSubsHandle,
                                  SubscriptionHandle oldSubsHandle,
                                  string qualifiedTopicString,  
                                  ServiceImpl service)
        {
            d_subscription = subs;
            d_subscriptionHandle = newSubsHandle;
            d_oldSubscriptionHandle = oldSubsHandle;
            d_qualifiedTopicString = qualifiedTopicString;
            d_service = service;
        }

        public Subscription subscription
        {
            get { return d_subscription; } 
        }

        public SubscriptionHandle subscriptionHandle 
        {
            get { return d_subscriptionHandle; } 
        }

        public SubscriptionHandle oldSubscriptionHandle
        {
            get { return d_oldSubscriptionHandle; } 
        }

        public string qualifiedTopicString 
        {
            get { return d_qualifiedTopicString; } 
        }

        public ServiceImpl service 
        {
            get { return d_service; } 
        }

        private Subscription d_subscription;
        private SubscriptionHandle d_subscriptionHandle;
        private SubscriptionHandle d_oldSubscriptionHandle;
        private string d_qualifiedTopicString;
        private ServiceImpl d_service;
    }
}
