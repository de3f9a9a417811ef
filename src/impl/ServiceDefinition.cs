/*
 * Keeps the registration details of services in a table keyed by ServiceName, plus one schema
 * shared by all of them. Each key maps to a ServiceInformation record; setters write one field of
 * that record and getters read it back, returning null, -1 or false when the name has no record.
 * Only AddOperations, AddEvents, setPublisherSupportsRecap and the two recap event name setters
 * create a record. Every other per-name setter does nothing for an unknown name, so one of those
 * five must run first for a name before its version, ids, strings, logging info or contributor
 * flag can be stored.
 */
using System;
using System.Collections;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// The entity that holds all the information required for a service definition.
    /// </summary>
    /// <exclude/>
    internal class ServiceDefinition
    {
        public ServiceDefinition() { }

        /// <summary>
        /// Maps each ServiceName to its ServiceInformation. Lookups go through the Hashtable
        /// indexer, which yields null for an absent key, and that null is what every method below
        /// tests; a null ServiceName key makes the Hashtable throw ArgumentNullException instead.
        /// </summary>
        private Hashtable d_serviceMap = new Hashtable();

        /// <summary>
        /// @exclude 
        /// </summary>
        public void SetSchema(SchemaImpl schema)
        {
            // Replaces the single schema held for the whole definition. It is not tied to any
            // service name, and Schema() returns whatever was stored last, or null before any
            // call.
            d_schemaImpl = schema;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public void AddOperations(ServiceName serviceName, OperationImpl[] operations)
        {
            ServiceInformation sInfo = (ServiceInformation) d_serviceMap[serviceName];
            // On first sight of the name this creates a record carrying only the operations. For a
            // known name only the operations array is swapped, so events, version and ids set
            // earlier survive, and a second call with the same name keeps the later array.
            if (sInfo == null)
            {
                sInfo = new ServiceInformation(operations);
                // Add cannot meet an existing key here: the lookup just returned null, and the
                // table never holds null values. Add would throw ArgumentException on a duplicate
                // key.
                d_serviceMap.Add(serviceName, sInfo);
            }
            else
                sInfo.d_operations = operations;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public void AddEvents(ServiceName serviceName, EventInformation[] events)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            // Mirrors AddOperations for events: a new record gets only the events, while an
            // existing one keeps its operations and other fields and has only its events array
            // replaced.
            if (sInfo == null)
            {
                sInfo = new ServiceInformation(events);
                d_serviceMap.Add(serviceName, sInfo);
            }
            else
                sInfo.d_events = events;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public void SetServiceVersion(ServiceName serviceName, String version)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            // An unknown name leaves the call without effect, so the version is stored only once
            // some record-creating call has run for this name.
            if (sInfo != null)
            {
                sInfo.d_version = version;
            }
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public void SetServiceID(ServiceName serviceName, int serviceID)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            // Does nothing for an unknown name, like the other plain setters; ServiceID then keeps
            // returning -1.
            if (sInfo == null) return;
            sInfo.d_defaultServiceId = serviceID;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public void SetRecapEventID(ServiceName serviceName, int recapEventID)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return;
            sInfo.d_recapEventId = recapEventID;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public void setPublisherSupportsRecap(ServiceName serviceName, bool publisherSupportsRecap)
        {
            
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            // Unlike most setters, this one creates an empty record for an unknown name through
            // indexer assignment, so the flag is always stored. A record created here starts with
            // default field values: ids 0, strings and arrays null, the contributor flag false.
            if (sInfo == null)
            {
                sInfo = new ServiceInformation();
                d_serviceMap[serviceName] = sInfo;
            }
            sInfo.d_publisherSupportsRecap = publisherSupportsRecap;
            
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public void SetAuthorizationService(ServiceName serviceName, String authorizationService)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return;
            sInfo.d_authorizationString = authorizationService;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public void SetResolutionService(ServiceName serviceName, String resolutionService)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return;
            sInfo.d_resolutionServiceString = resolutionService;

        }

        /// <summary>
        /// @exclude
        /// </summary>
        public string ResolutionService(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            // Null means either that the name has no record or that its resolution service was
            // never set; the result alone does not tell these cases apart.
            if (sInfo == null) return null;
            return sInfo.d_resolutionServiceString;
        }
        
            /// <summary>
        /// @exclude
        /// </summary>
        /// <param name="serviceName">Name of the service</param>
        /// <param name="id">Subscriber resolution service id</param>
        public void setSubscriberResolutionServiceId(ServiceName serviceName,
                                                                int id)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            // Stored only when a record exists. The field is Nullable, so a record that never
            // received an id reports null rather than 0.
            if ( sInfo != null )
            {
                sInfo.d_subscriberResolutionServiceId = id;
            }
        }

        /// <summary>
        /// @exclude
        /// </summary>
        /// <param name="serviceName">Name of the service</param>
        /// <returns>Subscriber resolution service id</returns>
        public Nullable<int> subscriberResolutionServiceId(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return null;
            return sInfo.d_subscriberResolutionServiceId;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public void SetContributionPricingSource(ServiceName serviceName, String contributionPricingSource)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return;
            sInfo.d_contributionPricingSource = contributionPricingSource;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public string ContributionPricingSource(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return null;
            return sInfo.d_contributionPricingSource;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public void SetLoggingInfo(ServiceName serviceName, ServiceLoggingInfo loggingInfo)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return;
            sInfo.d_loggingInfo = loggingInfo;
        }
        
        /// <summary>
        /// @exclude
        /// </summary>
        public String AuthorizationService(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return null;
            return sInfo.d_authorizationString;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public string Version(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return null;
            return sInfo.d_version;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public int ServiceID(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            // -1 marks an unknown name. A known record whose id was never set returns 0, the int
            // default: after only AddOperations for a name, ServiceID yields 0, not -1.
            if (sInfo == null) return -1;
            return sInfo.d_defaultServiceId;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public void setSolicitedRecapEventName(ServiceName serviceName, string solicitedRecapEventName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            // Creates the record if needed, as setPublisherSupportsRecap does, so recap event
            // names can be stored before operations or events are added. A later AddOperations or
            // AddEvents then updates this same record instead of making a new one.
            if (sInfo == null)
            {
                sInfo = new ServiceInformation();
                d_serviceMap[serviceName] = sInfo;
            }
            sInfo.d_solicitedRecapEventName = solicitedRecapEventName;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public void setUnSolicitedRecapEventName(ServiceName serviceName,
                                                 string unSolicitedRecapEventName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null)
            {
                sInfo = new ServiceInformation();
                d_serviceMap[serviceName] = sInfo;
            }
            sInfo.d_unSolicitedRecapEventName = unSolicitedRecapEventName;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public string solicitedRecapEventName(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return null;
            return sInfo.d_solicitedRecapEventName;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public string unSolicitedRecapEventName(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return null;
            return sInfo.d_unSolicitedRecapEventName;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public Boolean publisherSupportsRecap(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            // False both for an unknown name and for a record whose flag was never set.
            if (sInfo == null) return false;
            return sInfo.d_publisherSupportsRecap;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public int RecapEventID(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            // Uses the same -1 convention as ServiceID for an unknown name; a record without a
            // recap event id yields 0.
            if (sInfo == null) return -1;
            return sInfo.d_recapEventId;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public ServiceLoggingInfo loggingInfo(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return null;
            return sInfo.d_loggingInfo;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public SchemaImpl Schema()
        {
            return d_schemaImpl;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public OperationImpl[] operations(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return null;
            // Returns the stored array itself rather than a copy, so element changes made by the
            // caller show up in later calls.
            return sInfo.d_operations;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public EventInformation[] Events(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return null;
            return sInfo.d_events;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public int defaultServiceId(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return -1;
            // Reads the same field as ServiceID and gives the same results: -1 for an unknown
            // name, 0 for an id never set.
            return sInfo.d_defaultServiceId;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public ServiceInformation serviceInformation(ServiceName serviceName)
        {
            // Returns the record itself, or null for an unknown name. Writing to its public fields
            // changes what every getter above reports.
            return (ServiceInformation)d_serviceMap[serviceName];
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public ServiceInformation serviceInformation(string serviceName)
        {
            // Wraps the string in a new ServiceName for the lookup. A record is found only when
            // that new key equals a stored key under ServiceName's Equals and GetHashCode.
            return (ServiceInformation)d_serviceMap[new ServiceName(serviceName)];
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public void setIsContributer(ServiceName serviceName, Boolean isContributor)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            // Ignored for an unknown name, so isContributer then returns false.
            if (sInfo == null) return;
            sInfo.d_isContributor = isContributor;
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public Boolean isContributer(ServiceName serviceName)
        {
            ServiceInformation sInfo = (ServiceInformation)d_serviceMap[serviceName];
            if (sInfo == null) return false;
            return sInfo.d_isContributor;
        }

        /// <summary>
        /// Plain record of every per-service value, with public fields written directly by
        /// ServiceDefinition. Its three constructors match the ways a record is first created: with
        /// operations, with events, or empty.
        /// </summary>
        internal class ServiceInformation
        {
            public string d_version;
            public OperationImpl[] d_operations;
            public string d_authorizationString;
            public string d_resolutionServiceString;
            public Nullable<int> d_subscriberResolutionServiceId;
            public string d_contributionPricingSource;
            public EventInformation[] d_events;
            public ServiceLoggingInfo d_loggingInfo;

            /// <summary>
            /// Value-type fields start at 0 or false, and the getters return those values unchanged
            /// for a record that never had them set.
            /// </summary>
            public int d_defaultServiceId;
            public int d_recapEventId;
            public Boolean d_isContributor;
            public string d_solicitedRecapEventName;
            public string d_unSolicitedRecapEventName;
            public Boolean d_publisherSupportsRecap;

            public ServiceInformation(OperationImpl[] operations)
            {
                d_operations = operations;
            }

            public ServiceInformation(EventInformation[] events)
            {
                d_events = events;
            }

            public ServiceInformation() { }
        }

        /// <summary>
        /// @exclude
        /// </summary>
        public class EventInformation
        {
            /// <summary>
            /// Pairs one event definition with its event id array. Both references are kept exactly
            /// as passed, and eventDef and eventIds hand back those same objects.
            /// </summary>
            private SchemaElementDefinitionImpl d_eventDef;
            private int[] d_eventIds;
            
            /// <summary>
            /// @exclude
            /// </summary>
            public EventInformation(SchemaElementDefinitionImpl eventType, int[] eventIds)
            {
                d_eventDef = eventType;
                d_eventIds = eventIds;
            }

            /// <summary>
            /// @exclude
            /// </summary>
            public SchemaElementDefinitionImpl eventDef()
            {
                return d_eventDef;
            }

            /// <summary>
            /// @exclude
            /// </summary>
            public int[] eventIds()
            {
                return d_eventIds;
            }
        }
        
        private const int ENCRYPTION_KEY_SIZE = 16;
        private SchemaImpl d_schemaImpl;
    }
}
