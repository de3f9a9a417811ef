/*
 * Builds a service description from a ServiceDefinition once, at construction. It copies the
 * per-service settings, indexes event definitions by every event id and by name, and splits the
 * operations into one AuthorizationRequest operation plus a name-indexed list of the others.
 * Lookups by string first check Name.HasName and then go to the Name overloads, which read the
 * dictionaries and turn a miss into NotFoundException. Publisher state (publish event maker, admin
 * service, provider identity, group, priority and recap event names) can change after construction
 * through setters. CreatePublishEvent and CreateAdminEvent work only after setPublisher has stored
 * a non-null maker.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// This class is the implementation of the Service.
    /// </summary>
    internal sealed class ServiceImpl : Service
    {
        /// <summary>
        /// Set first in the constructor, because every ServiceDefinition query there takes it as
        /// the key; the Name property returns its ToString.
        /// </summary>
        private readonly ServiceName d_serviceName;

        /// <summary>
        /// Holds the non-authorization operations in definition order, or null rather than an empty
        /// list when there are none, so NumOperations, serviceId and printProxy test for null
        /// before using it.
        /// </summary>
        private readonly IList<OperationImpl> d_operations;
        /// <summary>
        /// Holds the operation named AuthorizationRequest, which is kept out of d_operations and
        /// d_operationsMap; it stays null when the definition has none, and if several share that
        /// name the last one kept is used.
        /// </summary>
        private readonly OperationImpl        d_authorizationOperation;
        /// <summary>
        /// Maps names to the same operations as d_operations; it is created even when there are no
        /// operations, so a lookup misses instead of failing on null.
        /// </summary>
        private readonly Dictionary<Name, OperationImpl> d_operationsMap;

        /// <summary>
        /// Holds one definition per EventInformation in definition order, or null when the
        /// definition returns no events array.
        /// </summary>
        private readonly SchemaElementDefinitionImpl[] d_events;
        /// <summary>
        /// Has one key per event id, so an event with several ids can be reached through each of
        /// them; if two events share an id, the later one replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<int, SchemaElementDefinitionImpl> d_eventIdToDefinitionMap;
        private readonly Dictionary<Name, SchemaElementDefinitionImpl> d_eventNameToDefinitionMap;

        // A service might have separate AuthorizationService as different operation may
        // need different ACL entitlements to perform, this could happen when separate requests
        // go to underlying different LAN.
        private readonly string d_authorizationService;

        /// <summary>
        /// The initializer is always overwritten by the constructor; a value of UNSET_SERVICE_ID
        /// makes serviceId() fall back to the first operation's id.
        /// </summary>
        private readonly int d_defaultServiceId = UNSET_SERVICE_ID;
        private readonly string d_serviceVersion;
        /// <summary>
        /// Stays null unless logging info is present and enabled; needSecureLogging reports whether
        /// it was created.
        /// </summary>
        private readonly SecureLogger d_secureLogger;

        /// <summary>
        /// A non-null value is what marks this service as a publisher; only setPublisher assigns
        /// it.
        /// </summary>
        private PublishEventMaker d_publishEventMaker;
        private string d_resolutionServiceName;
        private readonly int? d_subscriberResolutionServiceId;

        private readonly int d_recapEventId;

        private readonly bool d_isContributor;

        /// <summary>
        /// The admin service, provider identity, priority and group start as null or zero and are
        /// filled in later through their setters.
        /// </summary>
        private ServiceImpl d_adminService;
        private UserHandleImpl d_providerIdentity;
        private int d_priority;
        private string d_groupId;

        private readonly string d_contributionPricingSource;

        private string d_solicitedRecapEventName;
        private string d_unSolicitedRecapEventName;
        private bool d_publisherSupportsRecap;

        /// <summary>
        /// Each operation's name is compared with this Name in the constructor to pick out the
        /// authorization operation.
        /// </summary>
        private static readonly Name AUTHORIZATION_REQUEST
                                    = Talrotrolp.Bravelor.Name.GetName("AuthorizationRequest");
        /// <summary>
        /// Zero is the sentinel for a default service id that was not set.
        /// </summary>
        private static readonly int UNSET_SERVICE_ID = 0;

        /// <summary>
        /// Create a new instance of ServiceImpl for service with the
        /// specified <c>serviceName</c> and <c>svcDefinition</c>
        /// </summary>
        /// <param name="serviceName">The name of a service.</param>
        /// <param name="svcDefinition">The <c>ServiceDefinition</c> as defined
        ///                             by the <c>Service Definition Language(SDL)</c>
        ///                             </param>
        public ServiceImpl(string serviceName, ServiceDefinition svcDefinition)
        {
            d_serviceName = new ServiceName(serviceName);
            d_recapEventId = svcDefinition.RecapEventID(d_serviceName);
            d_authorizationService = svcDefinition.AuthorizationService(d_serviceName);
            d_serviceVersion = svcDefinition.Version(d_serviceName);
            d_defaultServiceId = svcDefinition.defaultServiceId(d_serviceName);

            d_resolutionServiceName = svcDefinition.ResolutionService(d_serviceName);
            d_subscriberResolutionServiceId = svcDefinition.subscriberResolutionServiceId(d_serviceName);
            d_contributionPricingSource = svcDefinition.ContributionPricingSource(d_serviceName);

            d_isContributor = svcDefinition.isContributer( d_serviceName );

            d_solicitedRecapEventName = svcDefinition.solicitedRecapEventName( d_serviceName );
            d_unSolicitedRecapEventName = svcDefinition.unSolicitedRecapEventName( d_serviceName );

            d_publisherSupportsRecap = svcDefinition.publisherSupportsRecap( d_serviceName );


            ServiceDefinition.EventInformation[] events = svcDefinition.Events(d_serviceName);

            // Both maps are created even when there are no events, so a name lookup misses and
            // throws NotFoundException instead of failing on a null map.
            d_eventIdToDefinitionMap = new Dictionary<int, SchemaElementDefinitionImpl>();
            d_eventNameToDefinitionMap = new Dictionary<Name, SchemaElementDefinitionImpl>();
            if (events != null) {
                d_events = new SchemaElementDefinitionImpl[events.Length];
                for (int i = 0; i < events.Length; ++i) {
                    d_events[i] = events[i].eventDef();
                    int[] eventIds = events[i].eventIds();
                    // The first id becomes the definition's own ID and the rest serve only as
                    // extra map keys, so each event needs a non-empty id array; for example ids
                    // {7, 9} give setID(7), and both 7 and 9 map to this definition.
                    d_events[i].setID(eventIds[0]);
                    for (int j = 0; j < eventIds.Length; j++) {
                        d_eventIdToDefinitionMap[eventIds[j]] = d_events[i];
                        // The name entry is rewritten once per id with the same value; across
                        // events, only the last event with a given name stays in the map.
                        d_eventNameToDefinitionMap[d_events[i].Name] = d_events[i];
                    }
                }
            } else {
                d_events = null;
            }


            OperationImpl[] ops = svcDefinition.operations(d_serviceName);
            IList<OperationImpl> operations     = null;
            d_operationsMap = new Dictionary<Name, OperationImpl> ( );
            if (ops != null) {
                operations = new List<OperationImpl> ( ops.Length );
                for (int i = 0; i < ops.Length; ++i) {
                    // An AuthorizationRequest operation goes only to d_authorizationOperation, so
                    // GetOperation, NumOperations and CreateRequest never see it.
                    if (ops[i].Name.Equals(AUTHORIZATION_REQUEST)) {
                        d_authorizationOperation = ops[i];
                    }
                    else {
                        operations.Add(ops[i]);
                        d_operationsMap[ops[i].Name] = ops[i];
                    }
                }
            }
            // A definition whose only operation is AuthorizationRequest leaves an empty list, and
            // that is stored as null too, so there is one empty state to test.
            if (null != operations && operations.Count > 0) {
                d_operations = operations;
            } else {
                d_operations = null;
            }

            ServiceLoggingInfo loggingInfo = svcDefinition.loggingInfo( d_serviceName );
            // The logger is built from the raw serviceName string together with the logging info.
            if (loggingInfo != null && loggingInfo.serviceLoggingEnabled()) {
                d_secureLogger = new SecureLogger(serviceName, loggingInfo);
            }
        }

        public override string Name {
            get {
                return d_serviceName.ToString();
            }
        }
        /// <summary>
        /// Return a reference to the service name used to create this
        /// <c>ServiceImpl</c>.
        /// </summary>
        public ServiceName serviceName() {
            return d_serviceName;
        }

        public override string AuthorizationServiceName {
            get {
                return d_authorizationService;
            }
        }

        // Service interface implementation
        public string ServiceVersion {
            get {
                return d_serviceVersion;
            }
        }

        /// <summary>
        /// Resolves the operation through operationImpl(Name), which throws NotFoundException for
        /// unknown names and for AuthorizationRequest; use CreateAuthorizationRequest for the
        /// latter.
        /// </summary>
        public Request CreateRequestImpl(Name operationName)
        {
            OperationImpl operation = this.operationImpl(operationName);
            return new RequestImpl(this, operation);
        }

        public override Request CreateRequest(string operationName)
        {
            // A null name is rejected with ArgumentException before any lookup; a name that is
            // unknown but not null throws NotFoundException from operationImpl instead.
            if (operationName == null) {
                throw new ArgumentException("Invalid operation.");
            }
            OperationImpl operation = this.operationImpl(operationName);
            return new RequestImpl(this, operation);
        }

        public override Request CreateAuthorizationRequest()
        {
            // Each call returns a new request on the single authorization operation, or throws
            // NotFoundException when the definition had none.
            if (null != d_authorizationOperation) {
                Request request = new RequestImpl(this, d_authorizationOperation);
                return request;
            }
            throw new NotFoundException("No authorization operation available on: " + this.Name);
        }

        public override int NumOperations
        {
            get {
                // The count leaves out the authorization operation, matching the indexes
                // GetOperation(int) accepts.
                if (null == d_operations) {
                    return 0;
                }
                return d_operations.Count;
            }
        }

        public override Operation GetOperation(int index)
        {
            // The index follows definition order with the authorization operation removed.
            return d_operations[index];
        }

        public override Operation GetOperation(string name)
        {
            // HasName is checked first, so a string that is not already a known Name is reported
            // as not found rather than passed to GetName.
            if (Talrotrolp.Bravelor.Name.HasName(name)) {
                return GetOperation(Talrotrolp.Bravelor.Name.GetName(name));
            }
            throw new NotFoundException("No operation found with name = " + name + ".");
        }

        public OperationImpl operationImpl(string name)
        {
            if (Talrotrolp.Bravelor.Name.HasName(name)) {
                return operationImpl(Talrotrolp.Bravelor.Name.GetName(name));
            }
            throw new NotFoundException("No operation found with name = " + name + ".");
        }

        public override Operation GetOperation(Name name)
        {
            OperationImpl ret;
            // On a miss, TryGetValue leaves ret null, and the null is turned into
            // NotFoundException.
            d_operationsMap.TryGetValue(name, out ret);
            if (ret == null) {
                throw new NotFoundException("No operation found with name = "
                        + name + ".");
            }
            return ret;
        }

        public override int NumEventDefinitions
        {
            get
            {
                if (d_events != null) {
                    return d_events.Length;
                }
                return 0;
            }
        }

        public override SchemaElementDefinition GetEventDefinition(int index)
        {
            // Indexes d_events in definition order, so the same positions as NumEventDefinitions.
            return d_events[index];
        }

        public SchemaElementDefinitionImpl GetEventDefinitionImpl(string name)
        {
            if (Talrotrolp.Bravelor.Name.HasName(name)) {
                return GetEventDefinitionImpl(Talrotrolp.Bravelor.Name.GetName(name));
            }
            throw new NotFoundException("No Event Definition found with name = " + name + ".");
        }

        public SchemaElementDefinitionImpl GetEventDefinitionImpl(Name name)
        {
            SchemaElementDefinitionImpl ret;
            // Lookup by name only; an event reachable under several ids still has a single name
            // entry.
            d_eventNameToDefinitionMap.TryGetValue(name, out ret);
            if (ret == null) {
                throw new NotFoundException("No Event Definition found with name = "
                        + name + ".");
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

        public OperationImpl operationImpl(Name name)
        {
            OperationImpl ret;
            d_operationsMap.TryGetValue(name, out ret);
            if (ret == null) {
                // The message here holds only the name and a period, unlike the GetOperation
                // message.
                throw new NotFoundException(name.ToString() + ".");
            }

            return ret;
        }

        /// <summary>
        /// Unlike the name lookups, an unknown id returns null rather than throwing, so callers
        /// must check the result.
        /// </summary>
        internal SchemaElementDefinitionImpl eventDef(int eventId)
        {
            if (d_eventIdToDefinitionMap == null) {
                return null;
            }

            SchemaElementDefinitionImpl ret;
            d_eventIdToDefinitionMap.TryGetValue(eventId, out ret);
            return ret;
        }

        public int serviceId()
        {
            // Example: an unset default (0) with the first operation's id 42 returns 42; a default
            // of 5 returns 5; an unset default with no operations returns 0.
            if (UNSET_SERVICE_ID == d_defaultServiceId && NumOperations > 0) {
                return d_operations[0].serviceId();
            }
            return d_defaultServiceId;
        }

        // If this is a registered service then create and return a
        // PublishEvent for it.
        public override Event CreateAdminEvent()
        {
            if (!isPublisher()) {
                throw new ArgumentException(
                        "Attempt to create an admin Event for non-registered service '"
                        + Name + "'");
            }
            // Passes d_adminService, which is null unless setAdminService was called beforehand.
            return d_publishEventMaker.createAdminEvent(d_adminService);
        }

        public SecureLogger secureLogger()
        {
            return d_secureLogger;
        }

        public bool needSecureLogging()
        {
            // True exactly when the constructor created a logger.
            return !(null == d_secureLogger);
        }

        // If this is a registered service then create and return a
        // PublishEvent for it.
        public override Event CreatePublishEvent()
        {
            if (!isPublisher()) {
                throw new ArgumentException(
                        "Attempt to create a PublishEvent for non-registered service '"
                        + Name + "'");
            }
            // The maker receives this service itself, whereas the admin event path passes the
            // admin service.
            return d_publishEventMaker.createPublishEvent(this);
        }

        public OperationImpl authOperationImpl()
        {
            return d_authorizationOperation;
        }


        public bool isPublisher() {
            // Only a non-null maker counts, so setPublisher(null) turns publishing off again.
            return !(null == d_publishEventMaker);
        }
        public void setPublisher(PublishEventMaker publishEventMaker) {
            d_publishEventMaker = publishEventMaker;
        }

        //printing
        public override void Print(Stream output)
        {
            // The writer is flushed but not disposed, so this method leaves the caller's stream
            // open.
            StreamWriter streamWriter = new StreamWriter(output);
            Print(streamWriter);
            streamWriter.Flush();
        }

        public override void Print(TextWriter writer)
        {
            // Four is the indentation step each nesting level adds.
            printProxy(new ProxyWriter(writer, 4));
        }

        public override string ToString()
        {
            try {
                StringWriter writer = new StringWriter();
                // Uses the same layout as Print, built in memory; if an IOException is caught, an
                // empty string is returned.
                printProxy(new ProxyWriter(writer, 4));
                return writer.ToString();
            } catch (IOException) {
                // Cannot happen, ignore.
            }
            return "";
        }

        private void printProxy(ProxyWriter writer)
        {

            writer.TextWriter.Write("Service " + d_serviceName);
            writer.newLine();

            // The operations block is printed only when there are non-authorization operations,
            // and null entries are skipped.
            if (d_operations != null) {
                writer.TextWriter.Write("Operations = {");
                writer.nextLevel();
                for (int i = 0; i < d_operations.Count; ++i) {
                    if (d_operations[i] != null) {
                        d_operations[i].printProxy(writer);
                    }
                }
                writer.prevLevel();
                // Indenting after prevLevel puts the closing line at the outer level, matching the
                // opening line.
                writer.indent();
                writer.TextWriter.Write("} End Operations");
                writer.newLine();
            }

            if (d_events != null) {
                writer.TextWriter.Write("Events = {");
                writer.nextLevel();
                // One dictionary is shared by every event printed in this call, and each event's
                // printProxy receives it.
                Dictionary<Name, Name>  printedEventNames = new Dictionary<Name,Name>();
                for (int i = 0; i < d_events.Length; ++i) {
                    d_events[i].printProxy(writer, printedEventNames);
                }
                writer.prevLevel();
                writer.indent();
                writer.TextWriter.Write("} // End Events");
                writer.newLine();
            }
        }

        public int RecapEventId()
        {
            return d_recapEventId;
        }

        public bool publisherSupportsRecap()
        {
            return d_publisherSupportsRecap;
        }

        public override Event CreateResponseEvent(CorrelationID correlationId)
        {
            return new OutResponseEventImpl (correlationId, this);
        }

        public string resolutionServiceName()
        {
            return d_resolutionServiceName;
        }

        public bool hasResolutionService()
        {
            // A null name and an empty name both mean there is no resolution service.
            return d_resolutionServiceName != null && d_resolutionServiceName.Length != 0;
        }

        public int? subscriberResolutionServiceId()
        {
            // Returned exactly as the definition supplied it, so null means the definition gave no
            // value.
            return d_subscriberResolutionServiceId;
        }

        public string contributionPricingSource()
        {
            return d_contributionPricingSource;
        }

        public ServiceImpl adminService()
        {
            return d_adminService;
        }

        public bool isContributor()
        {
            return d_isContributor;
        }

        public void setAdminService(ServiceImpl adminService)
        {
            // Must be called before CreateAdminEvent for that event to receive a non-null admin
            // service.
            d_adminService = adminService;
        }

        public UserHandleImpl providerIdentity()
        {
            return d_providerIdentity;
        }

        public void setProviderIdentity(UserHandleImpl identity)
        {
            d_providerIdentity = identity;
        }

        public string groupId()
        {
            return d_groupId;
        }

        public void setGroupId(string groupId)
        {
            d_groupId = groupId;
        }

        public int priority()
        {
            return d_priority;
        }

        public void setPriority(int priority)
        {
            d_priority = priority;
        }

        public string solicitedRecapEventName() {
            return d_solicitedRecapEventName;
        }
        public void setSolicitedRecapEventName(string eventName) {
            // These setters replace the recap event names that the constructor read from the
            // definition.
            d_solicitedRecapEventName = eventName;
        }

        public string unSolicitedRecapEventName() {
            return d_unSolicitedRecapEventName;
        }
        public void setUnSolicitedRecapEventName(string eventName) {
            d_unSolicitedRecapEventName = eventName;
        }

    }
}
