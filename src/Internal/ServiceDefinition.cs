/*
 * Keeps per-service metadata for one service definition. A Hashtable maps each ServiceName to a
 * ServiceInformation record holding that service's operations, events, ids, recap settings,
 * resolution and authorization strings and contributor flags. A single SchemaImpl is shared by the
 * whole definition. Every accessor looks the name up in that table, and getters fall back to null,
 * false, 0 or -1 when the service is absent. Only AddOperations, AddEvents,
 * setPublisherSupportsRecap, the two recap event-name setters, both resolution-service-id setters
 * and SetIsPubSubContributor create a missing record. The other setters do nothing for an unknown
 * name, so one of the creating calls must come first for values such as the version or service id
 * to be kept.
 */
using System.Collections;

using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal;

/// <summary>
/// Lookups match keys through ServiceName's own Equals and GetHashCode, so a different ServiceName
/// instance that compares equal finds the same record.
/// </summary>
internal class ServiceDefinition
{
    //-------------------------------------------------------------------------
    public class EventInformation
    {
        //---------------------------------------------------------------------
        private readonly SchemaElementDefinitionImpl d_eventDef;

        //---------------------------------------------------------------------
        private readonly int[] d_eventIds;

        //---------------------------------------------------------------------
        public EventInformation(
            SchemaElementDefinitionImpl eventType,
            int[] eventIds)
        {
            // Pairs one event's element definition with the integer ids it is known by. The array
            // is kept by reference and eventIds hands back that same array, so a change made
            // through either side is seen by both.
            d_eventDef = eventType;
            d_eventIds = eventIds;
        }

        //---------------------------------------------------------------------
        public SchemaElementDefinitionImpl eventDef()
        {
            return d_eventDef;
        }

        //---------------------------------------------------------------------
        public int[] eventIds()
        {
            return d_eventIds;
        }
    }

    /// <summary>
    /// Keys are ServiceName instances and values are ServiceInformation records. The Hashtable
    /// indexer returns null for a missing key, and every null check below relies on that rather
    /// than on ContainsKey.
    /// </summary>
    private readonly Hashtable d_serviceMap = new();
    /// <summary>
    /// One schema for the whole definition, not one per service. It stays null until SetSchema is
    /// called, and Schema returns whatever was last set.
    /// </summary>
    private SchemaImpl d_schemaImpl;

    //-------------------------------------------------------------------------
    public void SetSchema(SchemaImpl schema)
    {
        d_schemaImpl = schema;
    }

    //-------------------------------------------------------------------------
    public void SetSupportsAbArbitration(ServiceName serviceName,
        bool supportsAbArbitration)
    {
        // No record is created here. For a service that no creating setter has added, the flag is
        // dropped and SupportsAbArbitration keeps answering false.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info != null) info.d_supportsAbArbitration = supportsAbArbitration;
    }

    //-------------------------------------------------------------------------
    public bool SupportsAbArbitration(ServiceName serviceName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return false;
        return info.d_supportsAbArbitration;
    }

    //-------------------------------------------------------------------------
    public void AddOperations(ServiceName serviceName,
        OperationImpl[] operations)
    {
        // A first call creates the record with these operations and null events. A later call
        // replaces the stored array rather than merging, so operations from the earlier call are
        // lost while the events and other fields stay.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
        {
            info = new ServiceInformation(serviceName, operations);
            // Hashtable.Add throws on an existing key, but this branch only runs after the lookup
            // found no record.
            d_serviceMap.Add(serviceName, info);
        }
        else
        {
            info.d_operations = operations;
        }
    }

    //-------------------------------------------------------------------------
    public void
        AddEvents(ServiceName serviceName, EventInformation[] events)
    {
        // Mirrors AddOperations: a new record gets only these events, and an existing one has its
        // whole event array replaced.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
        {
            info = new ServiceInformation(serviceName, events);
            d_serviceMap.Add(serviceName, info);
        }
        else
        {
            info.d_events = events;
        }
    }

    //-------------------------------------------------------------------------
    public void SetServiceVersion(ServiceName serviceName,
        string version)
    {
        // Ignored for an unknown service, so Version keeps returning null until the record exists
        // and this is called again.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info != null) info.d_version = version;
    }

    //-------------------------------------------------------------------------
    public void SetServiceID(ServiceName serviceName, uint serviceID)
    {
        // Stored in d_defaultServiceId, the same field that both ServiceID and defaultServiceId
        // read.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return;
        info.d_defaultServiceId = serviceID;
    }

    //-------------------------------------------------------------------------
    public void SetRecapEventID(ServiceName serviceName, int recapEventID)
    {
        // Only updates an existing record. A known service that never gets this call keeps the
        // field default of 0, which RecapEventID returns as is, whereas an unknown service reports
        // -1.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return;
        info.d_recapEventId = recapEventID;
    }

    //-------------------------------------------------------------------------
    public void setPublisherSupportsRecap(ServiceName serviceName,
        bool publisherSupportsRecap)
    {
        // Unlike SetRecapEventID, this creates a bare record (name only, null operations and
        // events) when the service is missing, so it can run before AddOperations or AddEvents. A
        // later AddOperations then fills this existing record instead of making a new one.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
        {
            info = new ServiceInformation(serviceName);
            d_serviceMap[serviceName] = info;
        }

        info.d_publisherSupportsRecap = publisherSupportsRecap;
    }

    //-------------------------------------------------------------------------
    public void SetAuthorizationService(ServiceName serviceName,
        string authorizationService)
    {
        // Ignored when the service has no record, and AuthorizationService then returns null, the
        // same as for a string that was never set.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return;
        info.d_authorizationString = authorizationService;
    }

    //-------------------------------------------------------------------------
    public void SetResolutionService(ServiceName serviceName,
        string resolutionService)
    {
        // A missing service makes this a no-op, like the other non-creating setters.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return;
        info.d_resolutionServiceString = resolutionService;
    }

    //-------------------------------------------------------------------------
    public string ResolutionService(ServiceName serviceName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return null;
        return info.d_resolutionServiceString;
    }

    //-------------------------------------------------------------------------
    public void SetSubscriberResolutionServiceId(ServiceName serviceName,
        uint id)
    {
        // Creates the record if needed, so the id is kept even when this is the first call for the
        // service. The field is nullable, which lets the getter tell an id that was never set
        // apart from an id of 0.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
        {
            info = new ServiceInformation(serviceName);
            d_serviceMap[serviceName] = info;
        }

        info.d_subscriberResolutionServiceId = id;
    }

    //-------------------------------------------------------------------------
    public uint? SubscriberResolutionServiceId(ServiceName serviceName)
    {
        // Null in two cases: no record for the name, or a record whose subscriber id was never
        // set.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return null;
        return info.d_subscriberResolutionServiceId;
    }

    //-------------------------------------------------------------------------
    public void SetContributionPricingSource(ServiceName serviceName,
        string contributionPricingSource)
    {
        // Non-creating: the value is dropped for an unknown service.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info != null)
            info.d_contributionPricingSource = contributionPricingSource;
    }

    //-------------------------------------------------------------------------
    public string ContributionPricingSource(ServiceName serviceName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return null;
        return info.d_contributionPricingSource;
    }

    //-------------------------------------------------------------------------
    public string AuthorizationService(ServiceName serviceName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return null;
        return info.d_authorizationString;
    }

    //-------------------------------------------------------------------------
    public string Version(ServiceName serviceName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return null;
        return info.d_version;
    }

    //-------------------------------------------------------------------------
    public uint? ServiceID(ServiceName serviceName)
    {
        // The stored field is a plain uint, so a known service always yields a value (0 if never
        // set), and null here means only that the service is unknown. defaultServiceId returns 0
        // in that case instead, which cannot be told apart from a stored 0.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return null;
        return info.d_defaultServiceId;
    }

    //-------------------------------------------------------------------------
    public void setSolicitedRecapEventName(ServiceName serviceName,
        string solicitedRecapEventName)
    {
        // Creating setter, like setPublisherSupportsRecap. The solicited and unsolicited recap
        // names are stored independently of each other and of the recap event id.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
        {
            info = new ServiceInformation(serviceName);
            d_serviceMap[serviceName] = info;
        }

        info.d_solicitedRecapEventName = solicitedRecapEventName;
    }

    //-------------------------------------------------------------------------
    public void setUnSolicitedRecapEventName(ServiceName serviceName,
        string unSolicitedRecapEventName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
        {
            info = new ServiceInformation(serviceName);
            d_serviceMap[serviceName] = info;
        }

        info.d_unSolicitedRecapEventName = unSolicitedRecapEventName;
    }

    //-------------------------------------------------------------------------
    public string solicitedRecapEventName(ServiceName serviceName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return null;
        return info.d_solicitedRecapEventName;
    }

    //-------------------------------------------------------------------------
    public string unSolicitedRecapEventName(ServiceName serviceName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        // The null-conditional gives null for an unknown service, the same result
        // solicitedRecapEventName reaches with its explicit check.
        return info?.d_unSolicitedRecapEventName;
    }

    //-------------------------------------------------------------------------
    public bool publisherSupportsRecap(ServiceName serviceName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return false;
        return info.d_publisherSupportsRecap;
    }

    //-------------------------------------------------------------------------
    public int RecapEventID(ServiceName serviceName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return -1;
        return info.d_recapEventId;
    }

    //-------------------------------------------------------------------------
    public SchemaImpl Schema()
    {
        return d_schemaImpl;
    }

    //-------------------------------------------------------------------------
    public OperationImpl[] operations(ServiceName serviceName)
    {
        // Null either when the service is unknown or when its record was created without
        // operations, for example by AddEvents or by a creating flag setter.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return null;
        return info.d_operations;
    }

    //-------------------------------------------------------------------------
    public EventInformation[] Events(ServiceName serviceName)
    {
        // Null for an unknown service, or for a record that was created by AddOperations or a flag
        // setter and never given events.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return null;
        return info.d_events;
    }

    //-------------------------------------------------------------------------
    public uint defaultServiceId(ServiceName serviceName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return 0;
        return info.d_defaultServiceId;
    }

    //-------------------------------------------------------------------------
    public bool serviceExists(ServiceName serviceName)
    {
        // True once any creating setter has run for the name, even if the record holds no
        // operations or events.
        return d_serviceMap.ContainsKey(serviceName);
    }

    //-------------------------------------------------------------------------
    public bool serviceExists(string serviceName)
    {
        // Builds a fresh ServiceName from the string, so a match depends on ServiceName equality
        // with the stored key.
        return d_serviceMap.ContainsKey(new ServiceName(serviceName));
    }

    //-------------------------------------------------------------------------
    public ServiceName originalServiceName(string name)
    {
        // Looks the string up like serviceExists(string), but returns the ServiceName object kept
        // in the record rather than the lookup key built here. That is the instance passed when
        // the record was created. Returns null if no record matches.
        var info =
            (ServiceInformation)d_serviceMap[
                new ServiceName(name)];
        return info?.ServiceName;
    }

    //-------------------------------------------------------------------------
    public void setIsContributer(ServiceName serviceName, bool isContributor)
    {
        // Non-creating: for an unknown service the flag is dropped. This flag is separate from
        // d_isPubSubContributor, whose setter does create records.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return;
        info.d_isContributor = isContributor;
    }

    //-------------------------------------------------------------------------
    public bool isContributer(ServiceName serviceName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
            return false;
        return info.d_isContributor;
    }

    //-------------------------------------------------------------------------
    public void SetIsPubSubContributor(ServiceName serviceName,
        bool isPubSubContributor)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
        {
            info = new ServiceInformation(serviceName);
            d_serviceMap[serviceName] = info;
        }

        info.d_isPubSubContributor = isPubSubContributor;
    }

    //-------------------------------------------------------------------------
    public bool IsPubSubContributor(ServiceName serviceName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        // The property pattern is false both for a missing record and for a record whose flag is
        // false.
        return info is { d_isPubSubContributor: true };
    }

    //-------------------------------------------------------------------------
    public void SetPublisherResolutionServiceId(ServiceName serviceName,
        uint publisherResolutionServiceId)
    {
        // Creating setter. The value goes into d_isPublisherResolutionServiceId, a nullable uint
        // that PublisherResolutionServiceId reads back.
        var info = (ServiceInformation)d_serviceMap[serviceName];
        if (info == null)
        {
            info = new ServiceInformation(serviceName);
            d_serviceMap[serviceName] = info;
        }

        info.d_isPublisherResolutionServiceId = publisherResolutionServiceId;
    }

    //-------------------------------------------------------------------------
    public uint? PublisherResolutionServiceId(ServiceName serviceName)
    {
        var info = (ServiceInformation)d_serviceMap[serviceName];
        // Null for an unknown service, and also for a known one whose publisher id was never set.
        if (info != null) return info.d_isPublisherResolutionServiceId;
        return null;
    }

    //-------------------------------------------------------------------------
    internal class ServiceInformation
    {
        //---------------------------------------------------------------------
        public string d_version;

        //---------------------------------------------------------------------
        public OperationImpl[] d_operations;

        //---------------------------------------------------------------------
        public string d_authorizationString;

        //---------------------------------------------------------------------
        public string d_resolutionServiceString;

        //---------------------------------------------------------------------
        public uint? d_subscriberResolutionServiceId;

        //---------------------------------------------------------------------
        public string d_contributionPricingSource;

        //---------------------------------------------------------------------
        public EventInformation[] d_events;

        //---------------------------------------------------------------------
        public uint d_defaultServiceId;

        //---------------------------------------------------------------------
        public int d_recapEventId;

        //---------------------------------------------------------------------
        public bool d_isContributor;

        //---------------------------------------------------------------------
        public string d_solicitedRecapEventName;

        //---------------------------------------------------------------------
        public string d_unSolicitedRecapEventName;

        //---------------------------------------------------------------------
        public bool d_publisherSupportsRecap;

        //---------------------------------------------------------------------
        public bool d_isPubSubContributor;

        //---------------------------------------------------------------------
        public uint? d_isPublisherResolutionServiceId;

        //---------------------------------------------------------------------
        public bool d_supportsAbArbitration;

        //---------------------------------------------------------------------
        public ServiceInformation(ServiceName serviceName,
            OperationImpl[] operations)
            : this(serviceName)
        {
            // AddOperations builds new records through this overload, so their events stay null.
            d_operations = operations;
        }

        //---------------------------------------------------------------------
        public ServiceInformation(ServiceName serviceName,
            EventInformation[] events)
            : this(serviceName)
        {
            // AddEvents builds new records through this overload, so their operations stay null.
            d_events = events;
        }

        //---------------------------------------------------------------------
        public ServiceInformation(ServiceName serviceName)
        {
            // Every constructor chains here, so ServiceName is always set. Every other field keeps
            // its default (null, 0 or false) until a setter writes it.
            ServiceName = serviceName;
        }

        //---------------------------------------------------------------------
        public ServiceName ServiceName { get; }
    }
}
