/*
 * Declares the enums for session status events, provider connection event types and keep-alive
 * modes, along with an internal callback interface. That interface takes a provider connection
 * event, registration and deregistration results, and ArrayList batches for subscription,
 * resubscription, desubscription and resolve requests, each tagged with a long context id.
 */
namespace Talrotrolp.Bravelor.impl
{
    using System;
    using System.Collections;
    
    using Talrotrolp.Bravelor.impl;
    using Talrotrolp.Bravelor.impl.infr.io;
    using Talrotrolp.Bravelor.impl.infr.util;

    /// <summary>
    /// Members take the implicit values 0 to 4 in declaration order, so reordering them changes any
    /// stored or compared numeric value.
    /// </summary>
    internal enum SESSION_STATUS_EVENT
    {
        STATUS_CONNECTED,
        STATUS_CONNECTED_FAILOVER,
        STATUS_START_ATTEMPT_FAILED,
        STATUS_FAILED,
        STATUS_TERMINATED
    };

    internal interface ProviderConnectionEventHandler {
        void onConnectionEvent(ProviderConnectionEvent eventObj);
        void onRegistrationResponse(int            result,
                                           ServiceImpl              service, 
                                           CorrelationID                   id);
        void onDeregistrationResponse(int           result,
                                             String    serviceName);
        void onSubscriptionRequest(ArrayList            utsList,
                                             long                        contextId);
        void onResubscriptionRequest(ArrayList                utsList,
                                           long                               contextId);
        void onDesubscriptionRequest(ArrayList        handleList,
                                              long                        contextId);
        void onResolveRequest(ArrayList topicStringList,
                                    int      uuid,
                                    long    contextId);
    }

    public enum ProviderConnectionEventType
    {
        EVENT_NONE,
        EVENT_CONNECTED,
        EVENT_FAILED,
        EVENT_TERMINATED
    };

    /// <summary>
    /// No Flags attribute is applied, so KEEPALIVE_SENDRECV is its own member, with the sequential
    /// values running 0 to 3 in declaration order.
    /// </summary>
    internal enum KeepAliveType
    {
        KEEPALIVE_NONE,
        KEEPALIVE_SEND,
        KEEPALIVE_RECV,
        KEEPALIVE_SENDRECV
    };
}
