/*
 * Walks a snapshot of a session's subscriptions. The constructor copies them into its own list
 * through GetAllSubscriptions and advances to the first, and each next() caches the current
 * entry's correlation id, qualified subscription string and status as an int. The accessors return
 * those cached values and throw InvalidOperationException once the end is passed.
 */
using System;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Iterator to access the details of active subscriptions on a session.
    /// </summary>
    internal class SubscriptionsIteratorImpl
    {
        public SubscriptionsIteratorImpl(SessionImplementation.ISessionImpl session)
        {
            d_subscriptions = new List<SubscriptionInfo>();
            // The list belongs to this iterator, so subscriptions added to or removed from the
            // session afterward do not change what it visits.
            session.GetAllSubscriptions(d_subscriptions);
            d_subscriptionsIter = d_subscriptions.GetEnumerator();
            d_isValid = true;
            // Moves to the first subscription; with none, isValid() is false right away.
            next();
        }

        public bool isValid()
        {
            return d_isValid;
        }

        public bool next()
        {
            if (!d_isValid)
            {
                return false;
            }

            if (d_subscriptionsIter.MoveNext())
            {
                SubscriptionInfo info = d_subscriptionsIter.Current;
                d_currCorrelator = info.CorrelationID;
                d_currSubscriptionString =
                    info.QualifiedSubscriptionString.ToString();
                // Cached at this moment, so a later status change on the subscription is not seen
                // here.
                d_currSubscriptionStatus = (int)info.SubscriptionStatus();
            }
            else
            {
                // Once false it stays false, since the check above stops any further MoveNext
                // call.
                d_isValid = false;
            }

            return d_isValid;
        }

        public CorrelationID correlationID()
        {
            if (!d_isValid)
            {
                throw new InvalidOperationException("Invalid iterator");
            }

            return d_currCorrelator;
        }

        public string subscriptionString()
        {
            if (!d_isValid)
            {
                throw new InvalidOperationException("Invalid iterator");
            }

            return d_currSubscriptionString;
        }

        public int subscriptionStatus()
        {
            if (!d_isValid)
            {
                throw new InvalidOperationException("Invalid iterator");
            }

            return d_currSubscriptionStatus;
        }

        private List<SubscriptionInfo> d_subscriptions;
        private bool d_isValid;
        private IEnumerator<SubscriptionInfo> d_subscriptionsIter;
        private CorrelationID d_currCorrelator;
        private string d_currSubscriptionString;
        private int d_currSubscriptionStatus;
    }
}
