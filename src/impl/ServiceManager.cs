/*
 * Looks up services by string name, ServiceName or numeric code, and opens or registers them under
 * a correlation ID, reporting each result through a ServiceManager_Types.CompletionCallback.
 * Requests are cancelled by a single ID, by a list of IDs, or through the CorrelationCanceler it
 * hands out. Connection activity and loss, failover and stop are driven by callers. failover
 * reports through the parameterless intf.CompletionCallback instead.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl
{
    interface ServiceManager {

        ServiceImpl getService(String name);
        ServiceImpl getService(ServiceName serviceName);
        ServiceImpl getService(int serviceCode);

        void openService(String name, CorrelationID correlationId,
                ServiceManager_Types.CompletionCallback completionCallback);

        void registerService(String name, UserHandleImpl providerIdentity,
                CorrelationID correlationId, ServiceRegistrationOptionsImpl registrationOptions,
                ServiceManager_Types.CompletionCallback callback);

        /// <summary>
        /// Sets a callback for registration announcements, separate from the per-call callbacks of
        /// openService and registerService.
        /// </summary>
        void setRegistrationAnnouncementCb(ServiceManager_Types.CompletionCallback callback);
        void failover(CompletionCallback callback);
        void cancel(CorrelationID correlationId);
        void cancelRequests(IList<CorrelationID> correlationIds);
        CorrelationCanceler correlationCanceler();
        void connectionActive(ConnectionContext connectionContext);
        void connectionDown(ConnectionContext connectionContext);
        void stop();
    };
}
