/*
 * Turns connection and route changes into updates for the availability map, request provider,
 * subscription manager and failover, and publishes SERVICE_STATUS admin events when a service code
 * goes down or comes back. Two pieces of state are shared under @lock: the active connection list
 * and the set of codes for which a DOWN event has gone out without a later UP. Because of that
 * set, notifications fire only on a transition. Callers update the availability map before asking
 * for a DOWN event, because the check counts the connections still available.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Implementation;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement;

namespace Talrotrolp.Bravelor.Internal.ServiceConnections.Implementation
{
    internal class ServiceConnectionController
    {
        /// <summary>
        /// Element names in the admin service-state message that CreateServiceNotificationMessage
        /// fills in.
        /// </summary>
        private static readonly Name ServicePart = Name.GetName("servicePart");
        private static readonly Name Publishing = Name.GetName("publishing");
        private static readonly Name SubscriberResolution = Name.GetName("subscriberResolution");
        private static readonly Name PublisherResolution = Name.GetName("publisherResolution");
        private static readonly Name Operations = Name.GetName("operations");
        private static readonly Name OperationNames = Name.GetName("operationNames");
        /// <summary>
        /// The one value stored for every key, because the sorted list serves only as an ordered
        /// set of connections.
        /// </summary>
        private static readonly object dummyObject = new object();

        private readonly IServiceConnectionView serviceConnectionView;
        /// <summary>
        /// The list is kept sorted by ConnectionContext, so Keys[0] in AddServiceCodes is the
        /// lowest-ordered live connection, not the oldest.
        /// </summary>
        private readonly SortedList<ConnectionContext, object> activeConnectionList;
        private readonly object @lock;
        private readonly IRequestProvider requestProvider;
        private readonly ISubscriptionManager subscriptionManager;
        private readonly IServiceManager serviceManager;
        private readonly IEventPublisher eventPublisher;
        private readonly SchemaImpl adminSchema;
        private readonly IServiceAvailabilityMap serviceAvailabilityMap;
        private readonly ISubscriptionFailover subscriptionFailover;
        private readonly HashSet<uint> serviceDownGenerated = new HashSet<uint>();
        private readonly Logger logger;

        internal ServiceConnectionController(IServiceConnectionView view,
            IRequestProvider requestProvider,
            ISubscriptionManager subsManager,
            IServiceManager serviceManager,
            IEventPublisher eventPublisher,
            SchemaImpl adminSchema,
            IServiceAvailabilityMap serviceAvailabilityMap,
            ISubscriptionFailover subscriptionFailover,
            LoggerCreator loggerCreator)
        {
            serviceConnectionView = view;
            activeConnectionList = new SortedList<ConnectionContext, object>();
            @lock = new object();
            this.requestProvider = requestProvider;
            subscriptionManager = subsManager;
            this.serviceManager = serviceManager;
            this.eventPublisher = eventPublisher;
            this.adminSchema = adminSchema;
            this.serviceAvailabilityMap = serviceAvailabilityMap;
            logger = loggerCreator.Create("ServiceConnectionController");
            this.subscriptionFailover = subscriptionFailover;
        }

        public enum ServiceStatus
        {
            UP,
            DOWN
        }

        /// <summary>
        /// Builds one state-change message for a service. The servicePart is filled only when the
        /// message type defines it. For each code, the part is selected via elementImpl when the
        /// code matches the subscriber-resolution id, the publisher-resolution id, or the service
        /// id of a service with event definitions. The name of every operation with that code is
        /// appended. Example: for code 7 with operations A (7) and B (8), operationNames gets only
        /// "A".
        /// </summary>
        public static MessageImpl CreateServiceNotificationMessage(
            SchemaImpl schema,
            ServiceImpl service,
            IEnumerable<uint> serviceCodes,
            ServiceStatus serviceStatus)
        {
            var eventMessageImpl = (MessageImpl)AdminEventsUtil.CreateServiceStateChangeMessage(
                schema, serviceStatus == ServiceStatus.DOWN, new CorrelationID(), service.Name);
            var messageImpl = (ElementImpl)eventMessageImpl.AsElement;
            if (messageImpl.TypeDefinition.HasElementDefinition(ServicePart))
            {
                ElementImpl servicePartEl = messageImpl.elementImpl(ServicePart);
                foreach (uint serviceCode in serviceCodes)
                {
                    if (service.SubscriberResolutionServiceId == serviceCode)
                        servicePartEl.elementImpl(SubscriberResolution);
                    if (service.PublisherResolutionServiceId == serviceCode)
                        servicePartEl.elementImpl(PublisherResolution);
                    if (service.NumEventDefinitions > 0 && service.GetServiceId() == serviceCode)
                        servicePartEl.elementImpl(Publishing);
                    for (int j = 0; j < service.NumOperations; j++)
                    {
                        OperationImpl operation = service.OperationImpl(j);
                        if (operation.ServiceId() == serviceCode)
                            servicePartEl.elementImpl(Operations).elementImpl(OperationNames)
                                .appendValueImpl(operation.Name.ToString());
                    }
                }
            }

            return eventMessageImpl;
        }

        /// <summary>
        /// With no live connection, the only step is to run the failover check on the service's id.
        /// Otherwise the sub-connection is updated on the first connection in sort order.
        /// </summary>
        internal void AddServiceCodes(ServiceImpl service)
        {
            lock (@lock)
            {
                if (activeConnectionList.Count == 0)
                {
                    subscriptionFailover.Check(service.GetServiceId());
                    return;
                }

                serviceConnectionView.UpdateSubConnection(activeConnectionList.Keys[0], service);
            }
        }

        /// <summary>
        /// SortedList.Add throws on a connection that is already present. The set is copied first
        /// because TryPublishServiceUp removes entries, and removing from a HashSet while
        /// enumerating it would throw. A new connection publishes UP for every code marked down,
        /// whatever its routes.
        /// </summary>
        internal void AddConnection(ConnectionContext ctx)
        {
            lock (@lock)
            {
                activeConnectionList.Add(ctx, dummyObject);
                var tmpList = new List<uint>(serviceDownGenerated);
                foreach (var tmpEntry in tmpList)
                {
                    TryPublishServiceUp(tmpEntry);
                }
            }

            // The request provider and failover are called after the lock is released, so @lock is
            // not held during their work.
            requestProvider.ConnectionUp(ctx);
            subscriptionFailover.CheckAllPending();
        }

        /// <summary>
        /// The availability map drops the connection first, so that TryPublishServiceDown finds no
        /// remaining connection for the codes it served. The codes are read before the lock is
        /// taken. A connection that isn't in the list is simply not removed.
        /// </summary>
        internal void RemoveConnection(ConnectionContext ctx)
        {
            serviceAvailabilityMap.ConnectionDown(ctx);
            IEnumerable<uint> serviceCodes = requestProvider.GetServiceCodes(ctx);
            lock (@lock)
            {
                activeConnectionList.Remove(ctx);
                foreach (uint affectedServiceCode in serviceCodes)
                {
                    TryPublishServiceDown(affectedServiceCode);
                }
            }

            subscriptionFailover.RemoveConnection(ctx);
        }

        internal void AddServiceCodeOnConnection(ConnectionContext ctx, uint serviceCode)
        {
            // The route is marked up before the event check. A code that was never marked down
            // publishes nothing.
            serviceAvailabilityMap.RouteUp(ctx, serviceCode);
            lock (@lock)
            {
                TryPublishServiceUp(serviceCode);
            }

            requestProvider.RouteUp(ctx, serviceCode);
            subscriptionManager.ServiceUp(ctx, serviceCode);
            subscriptionFailover.CheckPending(serviceCode);
        }

        /// <summary>
        /// Unknown codes are logged and ignored. A subscription code, meaning the default id or the
        /// subscriber-resolution id, goes to the subscription manager and failover without a status
        /// event. Any other code may publish DOWN, and then the request provider drops the route.
        /// </summary>
        internal void RemoveServiceCodeOnConnection(ConnectionContext ctx, uint serviceCode)
        {
            Precondition.ParameterNotNull(ctx, nameof(ctx));
            ServiceImpl serviceImpl = serviceManager.GetService(serviceCode);
            if (serviceImpl == null)
            {
                logger.Info("RouteDown for unexpected service code {0}", serviceCode);
                return;
            }

            serviceAvailabilityMap.RouteDown(ctx, serviceCode);
            if (serviceImpl.IsSubscriptionServiceCode(serviceCode))
            {
                subscriptionManager.ServiceDown(ctx, serviceCode);
                subscriptionFailover.Check(serviceCode);
            }
            else
            {
                lock (@lock)
                {
                    TryPublishServiceDown(serviceCode);
                }

                requestProvider.RouteDown(ctx, serviceCode);
            }
        }

        internal void AppendServiceNotification(SimpleEventImpl evt, ServiceImpl service,
            IEnumerable<uint> serviceCodes, ServiceStatus serviceStatus)
        {
            // A null service gets a warning with the codes and nothing is appended, so the caller
            // still publishes the event, now without this message.
            if (service == null)
            {
                if (Logger.IsLoggable(System.Diagnostics.TraceLevel.Warning))
                {
                    logger.Warning("Ignoring service notification for unknown null service. Service codes: {0}",
                        string.Join(", ", serviceCodes));
                }

                return;
            }

            MessageImpl message = CreateServiceNotificationMessage(adminSchema, service, serviceCodes, serviceStatus);
            logger.Debug("Publishing message: {0}", message);
            evt.appendMessage(message);
        }

        internal void TryPublishServiceUp(uint serviceCode)
        {
            if (!serviceDownGenerated.Remove(serviceCode))
            {
                return;
            }

            SendServiceStatusNotification(serviceCode, ServiceStatus.UP);
        }

        internal void TryPublishServiceDown(uint affectedServiceCode)
        {
            // there is no any active connections for this service.
            if (serviceAvailabilityMap.GetAvailableConnectionsForService(affectedServiceCode, null).Count == 0)
            {
                // HashSet.Add returns false if the code is already marked down, so repeated losses
                // send only one DOWN event.
                if (!serviceDownGenerated.Add(affectedServiceCode))
                {
                    return;
                }

                SendServiceStatusNotification(affectedServiceCode, ServiceStatus.DOWN);
            }
        }

        /// <summary>
        /// Every service that shares the code is checked. For each service where the code is not a
        /// subscription code, a separate SERVICE_STATUS event is built with one message for that
        /// code alone.
        /// </summary>
        internal void SendServiceStatusNotification(uint serviceCode, ServiceStatus serviceStatus)
        {
            var services = serviceManager.GetAllServices(serviceCode);
            foreach (var service in services)
            {
                if (!service.IsSubscriptionServiceCode(serviceCode))
                {
                    var evt = (SimpleEventImpl)EventFactory.createSimpleEvent(Event.EventType.SERVICE_STATUS,
                        new List<MessageImpl>());
                    AppendServiceNotification(evt, service, new[] { serviceCode }, serviceStatus);
                    eventPublisher.PublishEvent(evt);
                }
            }
        }
    }
}
