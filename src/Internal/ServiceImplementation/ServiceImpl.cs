/*
 * Holds one service's schema and routing data, read from a ServiceDefinition: operations by
 * position and name, event definitions by id and name, the default and resolution service ids,
 * recap and publisher settings. Most state is fixed at construction. Registration state and
 * options change later under @lock, while the catalog id, provider identity and test flag are
 * plain settable properties. The service id comes from the default id, or from the first operation
 * when the default is unset. It drives subscription-code checks, request creation and the choice
 * of event type.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.IO;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Implementation;

namespace Talrotrolp.Bravelor.Internal.ServiceImplementation
{
    internal sealed class ServiceImpl : Service
    {
        /// <summary>
        /// Zero marks an absent default id. GetServiceId then falls back to the first operation's
        /// id.
        /// </summary>
        public const uint UnsetServiceId = 0U;

        private static readonly Name AuthorizationRequest = Talrotrolp.Bravelor.Name.GetName("AuthorizationRequest");

        /// <summary>
        /// Null when there are no operations other than AuthorizationRequest. NumOperations then
        /// reports 0, and indexed access is not possible.
        /// </summary>
        private readonly IList<OperationImpl> operations;
        private readonly Dictionary<Name, OperationImpl> operationsMap;

        private readonly SchemaElementDefinitionImpl[] eventsDefinitions;
        private readonly Dictionary<int, SchemaElementDefinitionImpl> eventIdToDefinitionMap;
        private readonly Dictionary<Name, SchemaElementDefinitionImpl> eventNameToDefinitionMap;

        /// <summary>
        /// Guards isRegistered and registrationOptions, so that clearing the options when
        /// unregistering happens as one step.
        /// </summary>
        private readonly object @lock = new object();
        private readonly uint defaultServiceId;
        private bool isRegistered;
        private ServiceRegistrationOptionsImpl registrationOptions;
        private readonly uint? subscriberResolutionServiceId;

        public ServiceImpl(string serviceName, ServiceDefinition svcDefinition, string resolvedServiceVersion)
        {
            // Every later lookup on the definition is keyed by this mapped name, not by the name
            // passed in.
            ServiceName = svcDefinition.originalServiceName(serviceName);
            RecapEventId = svcDefinition.RecapEventID(ServiceName);
            AuthorizationServiceName = svcDefinition.AuthorizationService(ServiceName);
            ResolvedServiceVersion = resolvedServiceVersion;
            defaultServiceId = svcDefinition.defaultServiceId(ServiceName);
            ResolutionServiceName = svcDefinition.ResolutionService(ServiceName);
            subscriberResolutionServiceId = svcDefinition.SubscriberResolutionServiceId(ServiceName);
            ContributionPricingSource = svcDefinition.ContributionPricingSource(ServiceName);
            PublisherType = svcDefinition.isContributer(ServiceName)
                ? svcDefinition.IsPubSubContributor(ServiceName)
                    ? PublisherType.RequestResponseContributor
                    : PublisherType.PubSubContributor
                : PublisherType.LocalPublisher;
            SolicitedRecapEventName = svcDefinition.solicitedRecapEventName(ServiceName);
            UnSolicitedRecapEventName = svcDefinition.unSolicitedRecapEventName(ServiceName);
            PublisherSupportsRecap = svcDefinition.publisherSupportsRecap(ServiceName);
            PublisherResolutionServiceId = svcDefinition.PublisherResolutionServiceId(ServiceName);

            SupportsAbArbitration = svcDefinition.SupportsAbArbitration(ServiceName);

            ServiceDefinition.EventInformation[] eventsInformation = svcDefinition.Events(ServiceName);
            eventIdToDefinitionMap = new Dictionary<int, SchemaElementDefinitionImpl>();
            eventNameToDefinitionMap = new Dictionary<Name, SchemaElementDefinitionImpl>();

            if (eventsInformation != null)
            {
                // Each definition's ID is set to the first of its event ids, and all its ids map
                // to the same definition. Example: ids [5, 9] give ID 5, with 5 and 9 both mapping
                // to it. Each event must carry at least one id, since eventIds[0] is read
                // directly.
                eventsDefinitions = new SchemaElementDefinitionImpl[eventsInformation.Length];
                for (int i = 0; i < eventsInformation.Length; i++)
                {
                    eventsDefinitions[i] = eventsInformation[i].eventDef();
                    int[] eventIds = eventsInformation[i].eventIds();
                    eventsDefinitions[i].setID(eventIds[0]);
                    foreach (int eventId in eventIds)
                    {
                        eventIdToDefinitionMap[eventId] = eventsDefinitions[i];
                        eventNameToDefinitionMap[eventsDefinitions[i].Name] = eventsDefinitions[i];
                    }
                }
            }
            else
            {
                eventsDefinitions = null;
            }

            OperationImpl[] ops = svcDefinition.operations(ServiceName);

            List<OperationImpl> list = null;
            operationsMap = new Dictionary<Name, OperationImpl>();

            // AuthorizationRequest is kept only in AuthOperationImpl and stays out of the list and
            // map, so it can't be found by index or name. If names repeat, the map keeps the last
            // entry while the list keeps them all.
            if (ops != null)
            {
                list = new List<OperationImpl>(ops.Length);
                foreach (var c in ops)
                {
                    c.SetServiceMetadata(serviceName, resolvedServiceVersion);
                    if (c.Name.Equals(AuthorizationRequest))
                    {
                        AuthOperationImpl = c;
                    }
                    else
                    {
                        list.Add(c);
                        operationsMap[c.Name] = c;
                    }
                }
            }

            // An empty list is stored as null, so that "no operations" has a single
            // representation.
            operations = list != null && list.Count > 0 ? list : null;
        }

        /// <summary>Copy constructor which copies status from <code>original</code></summary>
        public ServiceImpl(ServiceImpl original, string serviceName, uint defaultServiceId)
        {
            // The operation and event collections are shared by reference with the original, not
            // rebuilt. Registration state is copied, but registration options, subscriber
            // resolution and the publisher settings are reset to local-publisher defaults.
            // SupportsAbArbitration, ServiceCatalogId, ProviderIdentity and IsTest keep their
            // defaults.
            ServiceName = new ServiceName(serviceName);
            this.defaultServiceId = defaultServiceId;
            operations = original.operations;
            AuthOperationImpl = original.AuthOperationImpl;
            operationsMap = original.operationsMap;
            eventsDefinitions = original.eventsDefinitions;
            eventIdToDefinitionMap = original.eventIdToDefinitionMap;
            eventNameToDefinitionMap = original.eventNameToDefinitionMap;
            AuthorizationServiceName = original.AuthorizationServiceName;
            ResolvedServiceVersion = original.ResolvedServiceVersion;
            IsRegistered = original.IsRegistered;
            ResolutionServiceName = original.ResolutionServiceName;
            RecapEventId = original.RecapEventId;
            ContributionPricingSource = original.ContributionPricingSource;
            SolicitedRecapEventName = original.SolicitedRecapEventName;
            UnSolicitedRecapEventName = original.UnSolicitedRecapEventName;

            registrationOptions = null;
            subscriberResolutionServiceId = null;
            PublisherType = PublisherType.LocalPublisher;
            PublisherSupportsRecap = false;
            PublisherResolutionServiceId = 0;
        }

        public bool IsRegistered
        {
            get
            {
                lock (@lock)
                {
                    return isRegistered;
                }
            }

            // Setting false also drops the registration options, so a later registration starts
            // from none.
            set
            {
                lock (@lock)
                {
                    isRegistered = value;
                    if (!value)
                    {
                        registrationOptions = null;
                    }
                }
            }
        }

        public uint? ServiceCatalogId { get; set; }

        public override string Name => ServiceName.ToString();

        public ServiceName ServiceName { get; }

        public override string AuthorizationServiceName { get; }


        public string ResolvedServiceVersion { get; }

        public override int NumOperations => operations?.Count ?? 0;

        /// <summary>
        /// This generation's service definitions carry no secure-logging settings, so no service
        /// asks for secure logging.
        /// </summary>
        public bool NeedSecureLogging()
        {
            return false;
        }

        public override int NumEventDefinitions => eventsDefinitions?.Length ?? 0;

        public uint? SubscriberResolutionServiceId => subscriberResolutionServiceId;

        public uint? PublisherResolutionServiceId { get; }

        public string ContributionPricingSource { get; }

        public PublisherType PublisherType { get; }


        public OperationImpl AuthOperationImpl { get; }

        public AbstractIdentity ProviderIdentity { get; set; }

        public string SolicitedRecapEventName { get; }

        public int RecapEventId { get; }

        public bool PublisherSupportsRecap { get; }

        public string ResolutionServiceName { get; }

        public string UnSolicitedRecapEventName { get; }

        public bool IsTest { get; set; }

        public bool SupportsAbArbitration { get; private set; }

        /// <summary>
        /// Builds a new set on each read. The set is empty once the service is registered. Before
        /// that it holds the default id, even when that id is 0, plus the subscriber-resolution id
        /// when there is one.
        /// </summary>
        internal ISetList<uint> SubscriptionServiceCodes
        {
            get
            {
                var subscriptionServiceCodes = new HashSetList<uint>();
                if (!IsRegistered)
                {
                    subscriptionServiceCodes.Add(defaultServiceId);
                    if (SubscriberResolutionServiceId.HasValue)
                        subscriptionServiceCodes.Add(SubscriberResolutionServiceId.Value);
                }
                return subscriptionServiceCodes;
            }
        }


        /// <summary>
        /// An unknown name throws NotFoundException. So does AuthorizationRequest, since it is not
        /// in the operation map.
        /// </summary>
        public RequestImpl CreateRequestImpl(Name operationName)
        {
            OperationImpl operationImpl = OperationImpl(operationName);
            return RequestImpl.CreateRequestWithGuid(this, operationImpl);
        }

        public override Request CreateRequest(string operationName)
        {
            if (operationName == null)
            {
                throw new ArgumentException("Invalid operation.");
            }
            return CreateRequestImpl(new Name(operationName));
        }

        /// <summary>
        /// This is the only path to the authorization operation, and the request is created without
        /// a guid.
        /// </summary>
        public override Request CreateAuthorizationRequest()
        {
            if (AuthOperationImpl == null)
                throw new NotFoundException("No authorization operation available on: " + Name);
            return RequestImpl.CreateRequestWithoutGuid(this, AuthOperationImpl);
        }

        public override Operation GetOperation(int index)
        {
            return operations[index];
        }

        public override Operation GetOperation(string name)
        {
            // A string not known to Name.HasName is reported as not found without calling
            // Name.GetName.
            if (Talrotrolp.Bravelor.Name.HasName(name))
            {
                return GetOperation(Talrotrolp.Bravelor.Name.GetName(name));
            }
            throw new NotFoundException("No operation found with name = " + name + ".");
        }

        public OperationImpl OperationImpl(string name)
        {
            if (Talrotrolp.Bravelor.Name.HasName(name))
            {
                return OperationImpl(Talrotrolp.Bravelor.Name.GetName(name));
            }
            throw new NotFoundException("No operation found with name = " + name + ".");
        }

        public OperationImpl OperationImpl(int i)
        {
            return operations[i];
        }

        public override Operation GetOperation(Name name)
        {
            if (!operationsMap.TryGetValue(name, out OperationImpl ret))
            {
                throw new NotFoundException($"No operation found with name = {name}.");
            }
            return ret;
        }

        public override SchemaElementDefinition GetEventDefinition(int index)
        {
            return eventsDefinitions[index];
        }


        public SchemaElementDefinitionImpl GetEventDefinitionImpl(string name)
        {
            if (Talrotrolp.Bravelor.Name.HasName(name))
            {
                return GetEventDefinitionImpl(Talrotrolp.Bravelor.Name.GetName(name));
            }
            throw new NotFoundException("No Event Definition found with name = " + name + ".");
        }

        public SchemaElementDefinitionImpl GetEventDefinitionImpl(Name name)
        {
            Precondition.ParameterNotNull(name, nameof(name));
            if (!eventNameToDefinitionMap.TryGetValue(name, out SchemaElementDefinitionImpl ret))
            {
                throw new NotFoundException($"No Event Definition found with name = {name}.");
            }
            return ret;
        }

        public override SchemaElementDefinition GetEventDefinition(string name)
        {
            return GetEventDefinitionImpl(name);
        }

        public override SchemaElementDefinition GetEventDefinition(Name name)
        {
            return GetEventDefinitionImpl(name);
        }

        public OperationImpl OperationImpl(Name name)
        {
            if (!operationsMap.TryGetValue(name, out OperationImpl ret))
            {
                throw new NotFoundException($"No operation found with name = {name}.");
            }
            return ret;
        }

        /// <summary>
        /// Example: with the default id 0 and a first operation whose id is 12, the result is 12.
        /// With the default 0 and no operations, the result is 0, and HasServiceId returns false.
        /// </summary>
        public uint GetServiceId()
        {
            if (defaultServiceId == UnsetServiceId && NumOperations > 0)
            {
                return operations[0].ServiceId();
            }
            return defaultServiceId;
        }

        public bool HasServiceId()
        {
            return GetServiceId() != UnsetServiceId;
        }

        [Obsolete("Deprecated. Function implementation same as CreatePublishEvent.")]
        public override Event CreateAdminEvent()
        {
            return new WritableSubscriptionEvent(ServiceManager.AdminService);
        }

        /// <summary>
        /// Only a RequestResponseContributor gets a contribution event. Every other publisher type
        /// gets a subscription event.
        /// </summary>
        public override Event CreatePublishEvent()
        {
            if (PublisherType == PublisherType.RequestResponseContributor) {
                return new WritableContributionEvent(this);
            }
            return new WritableSubscriptionEvent(this);
        }

        public override void Print(Stream output)
        {
            // The writer is flushed but not disposed, so the caller's stream stays open.
            var streamWriter = new StreamWriter(output);
            Print(streamWriter);
            streamWriter.Flush();
        }

        public override void Print(TextWriter writer)
        {
            PrintProxy(new ProxyWriter(writer, 4));
        }

        /// <summary>
        /// If printing fails with an IOException, the result is an empty string instead of an
        /// exception.
        /// </summary>
        public override string ToString()
        {
            try
            {
                var writer = new StringWriter();
                PrintProxy(new ProxyWriter(writer, 4));
                return writer.ToString();
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        public bool IsSubscriptionServiceCode(uint serviceCode)
        {
            // The nullable comparison is false when there is no subscriber-resolution id, so only
            // the default id matches then.
            return serviceCode == defaultServiceId || serviceCode == SubscriberResolutionServiceId;
        }

        public override Event CreateResponseEvent(CorrelationID correlationId)
        {
            return new OutResponseEventImpl(correlationId, this);
        }

        public bool HasResolutionService()
        {
            return !string.IsNullOrEmpty(ResolutionServiceName);
        }

        /// <summary>
        /// Returns distinct operation ids in the order first seen. Example: ids 3, 4, 3 give [3,
        /// 4]. The Contains check is linear, so the cost grows with the square of the operation
        /// count.
        /// </summary>
        public List<uint> GetOperationServiceIds()
        {
            var serviceIds = new List<uint>();
            if (NumOperations == 0)
            {
                return serviceIds;
            }

            foreach (OperationImpl operation in operations)
            {
                uint operationServiceId = operation.ServiceId();
                if (!serviceIds.Contains(operationServiceId))
                    serviceIds.Add(operation.ServiceId());
            }

            return serviceIds;
        }

        /// <summary>
        /// Returns a separate instance built under the lock, or null when no options are stored.
        /// </summary>
        public ServiceRegistrationOptionsImpl GetRegistrationOptionsCopy()
        {
            lock (@lock)
            {
                if (registrationOptions == null)
                {
                    return null;
                }

                return new ServiceRegistrationOptionsImpl(registrationOptions);
            }
        }

        /// <summary>
        /// The first merge stores a new instance built from the options. Later merges fold into it,
        /// unlike UpdateRegistrationOptions, which replaces it.
        /// </summary>
        public void MergeRegistrationOptions(ServiceRegistrationOptionsImpl options)
        {
            lock (@lock)
            {
                if (registrationOptions == null)
                {
                    registrationOptions = new ServiceRegistrationOptionsImpl(options);
                    return;
                }

                registrationOptions.Merge(options);
            }
        }

        public void UpdateRegistrationOptions(ServiceRegistrationOptionsImpl options)
        {
            lock (@lock)
            {
                registrationOptions = new ServiceRegistrationOptionsImpl(options);
            }
        }

        /// <summary>
        /// Returns null for an unknown event id rather than throwing, unlike the name lookups.
        /// </summary>
        internal SchemaElementDefinitionImpl EventDef(int eventId)
        {
            if (eventIdToDefinitionMap == null)
            {
                return null;
            }

            eventIdToDefinitionMap.TryGetValue(eventId, out SchemaElementDefinitionImpl definition);
            return definition;
        }

        /// <summary>
        /// Prints each section only when its collection is non-null. One alias dictionary is shared
        /// across all event definitions, so printProxy sees the aliases recorded by the definitions
        /// before it.
        /// </summary>
        private void PrintProxy(ProxyWriter writer)
        {
            writer.TextWriter.Write("Service " + ServiceName);
            writer.newLine();
            if (operations != null)
            {
                writer.TextWriter.Write("Operations = {");
                writer.nextLevel();
                foreach (var o in operations)
                {
                    o?.PrintProxy(writer);
                }
                writer.prevLevel();
                writer.indent();
                writer.TextWriter.Write("} End Operations");
                writer.newLine();
            }
            if (eventsDefinitions != null)
            {
                writer.TextWriter.Write("Events = {");
                writer.nextLevel();

                var allReferencesToAliases = new Dictionary<Name, Name>();
                foreach (var def in eventsDefinitions)
                {
                    def.printProxy(writer, allReferencesToAliases);
                }

                writer.prevLevel();
                writer.indent();
                writer.TextWriter.Write("} // End Events");
                writer.newLine();
            }
        }
    }
}
