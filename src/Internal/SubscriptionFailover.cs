/*
 * Moves the subscriptions of services to a usable connection as connections come and go, and
 * tracks the services that have none. Each public check gathers candidate services and then, under
 * one lock, runs FailoverIfPossible on each. That either points the service at an available
 * connection and asks the subscription manager to fail over, or records the service as pending.
 * Status notifications are published only when a service enters or leaves the pending set, so a
 * service's DOWN and UP events alternate rather than repeat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.ServiceConnections.Implementation;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement;

namespace Talrotrolp.Bravelor.Internal
{
    internal class SubscriptionFailover : ISubscriptionFailover
    {
        private readonly object @lock = new object();
        private readonly ISubscriptionManager subscriptionManager;
        private readonly IServiceManager serviceManager;
        private readonly IServiceConnectionView serviceConnectionView;
        private readonly IServiceAvailabilityMap serviceAvailabilityMap;
        private readonly IEventPublisher eventPublisher;
        private readonly SchemaImpl adminSchema;
        /// <summary>
        /// Services with no available connection. Whether a service enters or leaves this set
        /// decides if a DOWN or UP notification is published.
        /// </summary>
        private readonly SetWrapper<ServiceImpl> pendingServiceFailovers = Wrapper.Set<ServiceImpl>();
        private readonly Logger logger;

        public SubscriptionFailover(ISubscriptionManager subscriptionManager, IServiceManager serviceManager, 
            IServiceConnectionView serviceConnectionView,
            IServiceAvailabilityMap serviceAvailabilityMap,
            IEventPublisher eventPublisher,
            SchemaImpl schema,
            LoggerCreator loggerCreator)
        {
            this.subscriptionManager = subscriptionManager;
            this.serviceManager = serviceManager;
            this.serviceConnectionView = serviceConnectionView;
            this.serviceAvailabilityMap = serviceAvailabilityMap;
            this.eventPublisher = eventPublisher;
            this.adminSchema = schema;
            this.logger = loggerCreator.Create(nameof(SubscriptionFailover));
        }

        public Infrastructure.Collections.IReadOnlySet<ServiceImpl> PendingServiceFailovers
        {
            get
            {
                lock (@lock)
                {
                    return pendingServiceFailovers;
                }
            }
        }

        /// <summary>
        /// Services are fetched outside the lock. Only those for which this code is a subscription
        /// service code are considered, whether or not they are pending.
        /// </summary>
        public void Check(uint serviceCode)
        {
            var services = serviceManager.GetAllServices(serviceCode);
            lock (@lock)
            {
                foreach (var service in services)
                {
                    if (service.IsSubscriptionServiceCode(serviceCode))
                    {
                        FailoverIfPossible(service);
                    }
                }
            }
        }

        /// <summary>
        /// FailoverIfPossible removes services from pendingServiceFailovers, so the loop walks the
        /// set returned by ToSet instead of the field itself.
        /// </summary>
        public void CheckAllPending()
        {
            lock (@lock)
            {
                foreach (var service in pendingServiceFailovers.ToSet())
                {
                    FailoverIfPossible(service);
                }
            }
        }

        /// <summary>
        /// Works like Check but only for services already pending, so a service that still has its
        /// connection is left alone.
        /// </summary>
        public void CheckPending(uint serviceCode)
        {
            var services = serviceManager.GetAllServices(serviceCode);
            lock (@lock)
            {
                foreach (var service in services)
                {
                    if (service.IsSubscriptionServiceCode(serviceCode) && pendingServiceFailovers.Contains(service))
                    {
                        FailoverIfPossible(service);
                    }
                }
            }
        }

        /// <summary>
        /// Every service the view links to this connection is rechecked against the connections
        /// still available.
        /// </summary>
        public void RemoveConnection(ConnectionContext ctx)
        {
            var affectedServices = serviceConnectionView.GetAllSubServiceCodes(ctx);
            lock (@lock)
            {
                foreach (var service in affectedServices)
                {
                    FailoverIfPossible(service);
                }
            }
        }

        void FailoverIfPossible(ServiceImpl service)
        {
            // A service id of zero ends here, with no connection change, no pending entry and no
            // notification.
            var successorServiceId = service.GetServiceId();
            if (successorServiceId == 0u)
            {
                return;
            }

            var allServiceCodes = service.SubscriptionServiceCodes;
            var availableConnections = serviceAvailabilityMap.GetAvailableConnectionsForServices(allServiceCodes);

            // Any available connection for any of the service's subscription codes counts.
            if (availableConnections.Count > 0)
            {
                // The current subscription connection is kept if it is still available. Otherwise
                // the first connection the collection yields replaces it; for example, current c1
                // with available {c2, c3} in that order moves to c2.
                var fallback = serviceConnectionView.GetSubConnection(service);
                if (!availableConnections.Contains(fallback))
                {
                    var newConnection = availableConnections.First<ConnectionContext>();
                    serviceConnectionView.UpdateSubConnection(newConnection, service);
                }

                if (pendingServiceFailovers.Remove(service))
                {
                    DeliverServiceNotification(service, allServiceCodes, ServiceConnectionController.ServiceStatus.UP);
                }

                // Runs whether or not the connection changed or the service was pending.
                subscriptionManager.Failover(successorServiceId);
            }
            else
            {
                logger.Info("No connection available for service '{0}', failover pending.", service.Name);
                // A DOWN notification is published only when Add reports a new entry. Repeated
                // checks while no connection exists still log each time.
                if (pendingServiceFailovers.Add(service))
                {
                    DeliverServiceNotification(service, allServiceCodes, ServiceConnectionController.ServiceStatus.DOWN);
                }
            }
        }

        /// <summary>
        /// The notification is built from the admin schema and published as a SERVICE_STATUS event
        /// while the caller still holds the lock.
        /// </summary>
        void DeliverServiceNotification(ServiceImpl service, IEnumerable<uint> serviceCodes, ServiceConnectionController.ServiceStatus serviceStatus)
        {
            var message = ServiceConnectionController.CreateServiceNotificationMessage(adminSchema, service, serviceCodes, serviceStatus);
            logger.Verbose("Publishing service notification: {0}", message);
            EventImpl evt = EventFactory.createSimpleEvent(Event.EventType.SERVICE_STATUS, new List<MessageImpl> { message });
            eventPublisher.PublishEvent(evt);
        }
    }
}
