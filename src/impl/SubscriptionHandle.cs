/*
 * Holds the state of one subscription: its topic and subscription strings, correlation id, the
 * handle assigned later, the owning service, user handle, options and completion callback. The
 * status lives in an atomic integer, so it can be read, swapped or compared-and-set through one
 * holder from several threads. Every other field is a plain field, and its setter writes it
 * without locking.
 */
using System;
using Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic;
using Talrotrolp.Bravelor.impl.intf;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;

namespace Talrotrolp.Bravelor.impl
{
    sealed class SubscriptionHandle
    {
        private string d_topicString;
        private string d_subscriptionString;
        private Int64 d_subscriptionHandle;
        private CorrelationID d_correlationId;
        private JaltetraAtomicInteger d_subscriptionStatus;
        private ServiceImpl d_service;
        private UserHandleImpl d_userHandle;
        private bool d_isFailOver = false;
        private string d_userOptions;
        private SubscriptionStatusCallback d_completionCb;

        /// <summary>
        /// The handle starts at -1 and failover at false, whatever the caller passes. Both change
        /// only through their setters.
        /// </summary>
        public SubscriptionHandle(String topicString,
                                  String subscriptionString,
                                  CorrelationID correlationId,
                                  Int32 status,
                                  ServiceImpl service,
                                  UserHandleImpl userHandle,
                                  String userOptions,
                                  SubscriptionStatusCallback cb)
        {
            d_topicString = topicString;
            d_subscriptionString = subscriptionString;
            d_subscriptionHandle = -1;
            d_correlationId = correlationId;
            // The initial status is wrapped once here, and all later status reads and writes go
            // through this holder.
            d_subscriptionStatus = new JaltetraAtomicInteger(status);
            d_service = service;
            d_userHandle = userHandle;
            d_isFailOver = false;
            d_userOptions = userOptions;
            d_completionCb = cb;
        }

        public String topicString()
        {
            return d_topicString;
        }

        public String subscriptionString()
        {
            return d_subscriptionString;
        }

        public long subscriptionHandle()
        {
            return d_subscriptionHandle;
        }

        public CorrelationID correlationId()
        {
            return d_correlationId;
        }

        public Int32 subscriptionStatus()
        {
            return d_subscriptionStatus.get();
        }

        public ServiceImpl serviceImpl()
        {
            return d_service;
        }

        public UserHandleImpl userHandle()
        {
            return d_userHandle;
        }

        public bool isFailOver()
        {
            return d_isFailOver;
        }

        public String userOptions()
        {
            return d_userOptions;
        }

        public SubscriptionStatusCallback completionCb()
        {
            return d_completionCb;
        }

        // The below functions should only be called by SubscriptionList,
        // not by the end user.
        public void setSubscriptionHandle(Int64 subscriptionHandle)
        {
            d_subscriptionHandle = subscriptionHandle;
        }

        /// <summary>
        /// Passes the new status to the holder's getAndSet and returns its result, so the read and
        /// the write happen in one call on the holder.
        /// </summary>
        public Int32 setSubscriptionStatus(Int32 status)
        {
            return d_subscriptionStatus.getAndSet(status);
        }

        /// <summary>
        /// Passes both values to the holder's compareAndSet and returns its result. Use it instead
        /// of separate get and set calls when a status change must depend on the current value.
        /// </summary>
        public bool compareAndSetSubscriptionStatus(Int32 expectedStatus, Int32 updateStatus)
        {
            return d_subscriptionStatus.compareAndSet(expectedStatus, updateStatus);
        }

        public void setServiceImpl(ServiceImpl service)
        {
            d_service = service;
        }

        public void setTopicString(String topicString)
        {
            d_topicString = topicString;
        }

        public void setSubsriptionString(String subscriptionString)
        {
            d_subscriptionString = subscriptionString;
        }

        public void setUserHandle(UserHandleImpl userHandle)
        {
            d_userHandle = userHandle;
        }

        public void setFailOver(bool isFailOver)
        {
            d_isFailOver = isFailOver;
        }
    }
}
