/*
 * Keeps per-service metadata in a Hashtable keyed by service name, next to one shared schema.
 * AddOperations and AddEvents are the only methods that create an entry; each fills its own part
 * and replaces it on later calls. Every other setter changes an existing entry and does nothing
 * for an unknown name. Getters return null, -1 or false for an unknown name, so a service must be
 * added before its other fields can be set or read.
 */
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl
{
    using System.Collections;
    class SvcDefinition
    {

        /// <summary>
        /// Pairs an event's schema element definition with its event ids. Both references are kept
        /// as given, so later changes to the array show through eventIds().
        /// </summary>
        public class EventInformation
        {
            public EventInformation(SchemaElementDefinitionImpl eventType,
                                    int[] eventIds)
            {
                d_eventDef = eventType;
                d_eventIds = eventIds;
            }

            public SchemaElementDefinitionImpl eventDef()
            {
                return d_eventDef;
            }

            public int[] eventIds()
            {
                return d_eventIds;
            }

            private readonly SchemaElementDefinitionImpl d_eventDef;
            private readonly int[] d_eventIds;
        }

        /// <summary>
        /// Entry for one service. Fields not set by the chosen constructor start at 0, false or
        /// null, so an added service has a default service id of 0 while an unknown one reports -1.
        /// </summary>
        internal class ServiceInformation
        {
            internal ServiceInformation(OperationImpl[] operations)
            {
                d_operations = operations;
            }

            internal ServiceInformation(EventInformation[] events)
            {
                d_events = events;
            }

            internal OperationImpl[] d_operations;
            internal int d_defaultServiceId;
            internal int d_recapEventId;
            internal bool d_initialValueSupported;
            internal string d_authorizationString;
            internal string d_resolutionServiceString;
            internal string d_subscriptionDataCachingSchemeString;
            internal EventInformation[] d_events;
            internal ServiceLoggingInfo d_loggingInfo;
        }


        /// <summary>
        /// Replaces the single schema shared by all services; nothing here ties it to the service
        /// entries.
        /// </summary>
        public void SetSchema(SchemaImpl schema)
        {
            d_schemaImpl = schema;
        }

        /// <summary>
        /// Creates the entry on first use; otherwise it only replaces the operations, leaving
        /// events and other settings intact. The lookup before Add keeps Hashtable.Add from meeting
        /// a duplicate key, and a null serviceName makes the Hashtable lookup throw.
        /// </summary>
        public void AddOperations(string serviceName,
                                  OperationImpl[] operations)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                svcInfo = new ServiceInformation(operations);
                d_serviceMap.Add(serviceName, svcInfo);
            }
            else
            {
                svcInfo.d_operations = operations;
            }
        }

        /// <summary>
        /// Works like AddOperations but for events, so calling AddOperations and then AddEvents for
        /// the same name fills both parts of one entry.
        /// </summary>
        public void AddEvents(string serviceName, EventInformation[] events)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                svcInfo = new ServiceInformation(events);
                d_serviceMap.Add(serviceName, svcInfo);
            }
            else
            {
                svcInfo.d_events = events;
            }
        }

        /// <summary>
        /// Ignored for an unknown name: SetServiceID("x", 5) before any Add call leaves
        /// ServiceID("x") returning -1.
        /// </summary>
        public void SetServiceID(string serviceName, int serviceID)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return;
            }
            svcInfo.d_defaultServiceId = serviceID;
        }

        public void SetRecapEventID(string serviceName, int recapEventID)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return;
            }
            svcInfo.d_recapEventId = recapEventID;
        }

        public void SetInitialValueSupported(string serviceName,
                                             bool initialValueSupported)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return;
            }
            svcInfo.d_initialValueSupported = initialValueSupported;
        }

        /// <summary>
        /// Stored as given, null included, so a null from AuthorizationService does not tell an
        /// unset value from an unknown service.
        /// </summary>
        public void SetAuthorizationService(string serviceName,
                                            string authorizationService)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return;
            }
            svcInfo.d_authorizationString = authorizationService;
        }

        public void SetResolutionService(string serviceName,
                                         string resolutionService)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return;
            }
            svcInfo.d_resolutionServiceString = resolutionService;
        }

        /// <summary>
        /// Returns null both for an unknown service and for one whose resolution service was never
        /// set.
        /// </summary>
        public string ResolutionService(string serviceName)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return null;
            }

            return svcInfo.d_resolutionServiceString;
        }

        public void SetSubscriptionDataCachingScheme(
                string serviceName,
                string subscriptionDataCachingScheme)
        {
            ServiceInformation svcInfo =
                    (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return;
            }
            svcInfo.d_subscriptionDataCachingSchemeString =
                subscriptionDataCachingScheme;
        }

        public string SubscriptionDataCachingScheme(string serviceName)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return null;
            }

            return svcInfo.d_subscriptionDataCachingSchemeString;
        }

        public void SetLoggingInfo(string serviceName,
                                   ServiceLoggingInfo loggingInfo)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return;
            }
            svcInfo.d_loggingInfo = loggingInfo;
        }

        public string AuthorizationService(string serviceName)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return null;
            }

            return svcInfo.d_authorizationString;
        }

        /// <summary>
        /// Reads the same field as defaultServiceId: -1 marks an unknown name, and 0 marks an added
        /// service whose id was never set.
        /// </summary>
        public int ServiceID(string serviceName)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return -1;
            }

            return svcInfo.d_defaultServiceId;
        }

        /// <summary>
        /// Uses the same -1 and 0 convention as ServiceID, applied to the recap event id.
        /// </summary>
        public int RecapEventID(string serviceName)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return -1;
            }

            return svcInfo.d_recapEventId;
        }

        /// <summary>
        /// Returns false both for an unknown service and for one never marked as supporting initial
        /// values.
        /// </summary>
        public bool IsInitialValueSupported(string serviceName)
        {
            ServiceInformation svcInfo =
                    (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return false;
            }

            return svcInfo.d_initialValueSupported;
        }

        public ServiceLoggingInfo loggingInfo(string serviceName)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return null;
            }

            return svcInfo.d_loggingInfo;
        }

        public SchemaImpl Schema()
        {
            return d_schemaImpl;
        }

        /// <summary>
        /// Returns the array stored by AddOperations itself, or null for an unknown service or one
        /// added only with events.
        /// </summary>
        public OperationImpl[] operations(string serviceName)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return null;
            }

            return svcInfo.d_operations;
        }

        /// <summary>
        /// Returns null for an unknown service or for one added only with operations.
        /// </summary>
        public EventInformation[] Events(string serviceName)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return null;
            }

            return svcInfo.d_events;
        }

        public int defaultServiceId(string serviceName)
        {
            ServiceInformation svcInfo =
                (ServiceInformation)d_serviceMap[serviceName];
            if (null == svcInfo)
            {
                return -1;
            }
            return svcInfo.d_defaultServiceId;
        }

        /// <summary>
        /// Returns the stored entry itself, or null if unknown, so changes to its fields are seen
        /// by every getter.
        /// </summary>
        public ServiceInformation serivceInformation(string serviceName)
        {
            return (ServiceInformation)d_serviceMap[serviceName];
        }

        const int ENCRYPTION_KEY_SIZE = 16;

        /// <summary>
        /// Maps service name to ServiceInformation; entries are added but never removed.
        /// </summary>
        Hashtable d_serviceMap = new Hashtable();
        SchemaImpl d_schemaImpl;
    }
}
