/*
 * Collects every subscription entry from the session's subscription registry into a private list
 * and walks that list with an enumerator. Each call to next() copies the current entry's
 * correlation id, topic string and status into fields, and the accessors return those fields. The
 * constructor already calls next(), so a new iterator either sits on the first entry or is invalid
 * when the registry has none. Once the iterator is past the end it stays invalid, and every
 * accessor throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Talrotrolp.Bravelor.impl;

namespace Talrotrolp.Bravelor.impl
{
    // Iterator class for all subscriptions
    class SubscriptionsIteratorImpl
    {
        public SubscriptionsIteratorImpl(SessionImpl session)
        {
            d_correlationRegistryEntries = new List<SubscriptionRegistry.SubscriptionRegEntry>();
            // The registry fills the list, and iteration reads only this list.
            session.subscriptionRegistry().findAllSubscriptionEntries(d_correlationRegistryEntries);
            d_correlationsIter = d_correlationRegistryEntries.GetEnumerator();
            d_isValid = true;
            // Loads the first entry so callers can read it before calling next(); with no entries
            // isValid() is false right away.
            next();
        }

        public bool isValid()
        {
            return d_isValid;
        }

        public bool next()
        {
            // Once the iterator is invalid it returns false without calling MoveNext again.
            if (!d_isValid)
            {
                return false;
            }
           
            if (d_correlationsIter.MoveNext())
            {
                SubscriptionRegistry.SubscriptionRegEntry curEntry = d_correlationsIter.Current;
                d_currCorrelator = curEntry.correlationId();
                SubscriptionHandle sh = curEntry.subscriptionHandle();
                d_currSubscriptionString = sh.topicString();
                // The values are copied here so the accessors don't go back to the handle on each
                // call.
                d_currSubscriptionStatus = sh.subscriptionStatus();
            }
            else
            {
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
            if (!d_isValid) {
                throw new InvalidOperationException("Invalid iterator");
            }
    
            return d_currSubscriptionString;
        }
        
        public int subscriptionStatus()
        {
            if (!d_isValid) {
                throw new InvalidOperationException("Invalid iterator");
            }
    
            return d_currSubscriptionStatus;
        }

        private List<SubscriptionRegistry.SubscriptionRegEntry> d_correlationRegistryEntries;
        private bool d_isValid;
        private IEnumerator<SubscriptionRegistry.SubscriptionRegEntry> d_correlationsIter;
        private CorrelationID d_currCorrelator;
        private string d_currSubscriptionString;
        private int d_currSubscriptionStatus;
    }
}
