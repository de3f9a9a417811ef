/*
 * Decodes BER-encoded service-definition and schema data from a byte-buffer stream into in-memory
 * definition objects. Both public parse methods shape an empty composite from a fixed meta-schema
 * and fill it with BerDecoderUtil.decode. They return null on a nonzero decode code or an
 * IOException. createSvcDefinition builds and stores the schema first, then adds each service's
 * operations, events and optional settings, looking their types up in that schema. createSchema
 * adds simple, sequence, choice and enumeration types in that order and then refreshes type
 * references. The helpers rethrow failures as InvalidOperationException, while many optional
 * status and description reads discard their own errors.
 */
namespace Talrotrolp.Bravelor.impl
{
        using System;
        using System.Collections;
        using System.Diagnostics;

        using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
        using Talrotrolp.Bravelor.impl.infr.io;
        using Talrotrolp.Bravelor.impl.infr.util;

        /// <summary>
        /// Holds no instance state: every member is static. The readonly Name fields are the keys
        /// used to pull child elements out of decoded composites, so each key's spelling must match
        /// the meta-schema's element names exactly.
        /// </summary>
        internal sealed class SvcDefinitionParser
        {
                /// <summary>
                /// Shared logger: decode failures go out at Info, schema-build failures at Warning,
                /// and rejected services or operations through warning().
                /// </summary>
                private static readonly Logger    s_logger =
                        Logger.getLogger(typeof(SvcDefinitionParser).FullName);
                
                /// <summary>
                /// Keys for the top-level definition and the per-service fields read by
                /// createSvcDefinition and addService.
                /// </summary>
                private static readonly Name SCHEMA             = Name.GetName("schema");
                private static readonly Name SERVICE            = Name.GetName("service");
                private static readonly Name AUTHORIZATION_SERVICE     = Name.GetName("authorizationService");
                private static readonly Name DEFAULT_SERVICE_ID = Name.GetName("defaultServiceId");
                private static readonly Name RECAP_EVENT_ID   = Name.GetName("recapEventId");
                private static readonly Name INITIAL_VALUE_SUPPORTED        =
                        Name.GetName("initialValueSupported");
                private static readonly Name RESOLUTION_SERVICE = Name.GetName("resolutionService");
                private static readonly Name SUBSCRIPTION_DATA_CACHING_SCHEME =
                        Name.GetName("subscriptionDataCachingScheme");
                /// <summary>
                /// Keys for operation and event entries read by operationFromField and
                /// eventFromField; everything from RESPONSE down to TIMEOUT is optional per
                /// operation.
                /// </summary>
                private static readonly Name OPERATION          = Name.GetName("operation");
                private static readonly Name EVENT              = Name.GetName("event");
                private static readonly Name EVENT_TYPE         = Name.GetName("eventType");
                private static readonly Name EVENT_ID           = Name.GetName("eventId");
                private static readonly Name REQUEST            = Name.GetName("request");
                private static readonly Name REQUEST_SELECTION = Name.GetName("requestSelection");
                private static readonly Name RESPONSE           = Name.GetName("response");
                private static readonly Name RESPONSE_SELECTION = Name.GetName("responseSelection");
                private static readonly Name IS_AUTHORIZATION_REQUEST =
                        Name.GetName("isAuthorizationRequest");
                private static readonly Name PIVOT_ELEMENT_NAME =
                        Name.GetName("pivotElementName");
                private static readonly Name MAX_PIVOT_ELEMENTS_PER_REQUEST =
                        Name.GetName("maxPivotElementsPerRequest");
                private static readonly Name TIMEOUT = Name.GetName("timeout");
                private static readonly Name SERVICE_ID         = Name.GetName("serviceId");
                private static readonly Name NAME               = Name.GetName("name");
                
                /// <summary>
                /// Keys for type, constant, constraint and element-definition fields read by the
                /// schema helpers further down.
                /// </summary>
                private static readonly Name VERSION            = Name.GetName("version");
                private static readonly Name DESCRIPTION        = Name.GetName("description");
                private static readonly Name TYPE               = Name.GetName("type");
                private static readonly Name STATUS             = Name.GetName("status");
                private static readonly Name VALUE              = Name.GetName("value");
                private static readonly Name SIMPLE_TYPE        = Name.GetName("simpleType");
                private static readonly Name SEQUENCE_TYPE      = Name.GetName("sequenceType");
                private static readonly Name CHOICE_TYPE        = Name.GetName("choiceType");
                private static readonly Name ENUMERATION_TYPE   = Name.GetName("enumerationType");
                private static readonly Name CONSTRAINT         = Name.GetName("constraint");
                private static readonly Name PROPERTY           = Name.GetName("property");
                /// <summary>
                /// Unlike every other key this one is upper case, and constantsListFromField looks
                /// up constants under exactly this spelling.
                /// </summary>
                private static readonly Name CONSTANT           = Name.GetName("CONSTANT");
                private static readonly Name ID                 = Name.GetName("id");
                private static readonly Name MIN_OCCURS         = Name.GetName("minOccurs");
                private static readonly Name MAX_OCCURS         = Name.GetName("maxOccurs");
                private static readonly Name ALTERNATE_ID        = Name.GetName("alternateId");
                private static readonly Name ALTERNATE_NAME    = Name.GetName("alternateName");
                private static readonly Name NILLABLE_NAME     = Name.GetName("nillable");
                private static readonly Name ENUMERATOR     = Name.GetName("enumerator");
                private static readonly Name ELEMENT        = Name.GetName("element");


                /// <summary>
                /// Decodes a complete service definition by filling a composite shaped by the
                /// service-definition meta-schema and converting it. A nonzero decoder code or an
                /// IOException yields null, but structural problems found later in createSchema
                /// escape as InvalidOperationException.
                /// </summary>
                public static SvcDefinition parseSvcDefinition(ByteBufferInputStream bbis)
                {
                        ElementImplComposite sdfmt =
                                (ElementImplComposite)ElementImplFactory.createField(
                                        SvcDefinitionSchema.svcDefinitionSchema(),true);
                        try {
                                // Any nonzero return code counts as failure; the code itself is
                                // only visible in the Info log.
                                int rc = BerDecoderUtil.decode(bbis, sdfmt);
                                if(rc != 0)
                                {
                                        if (Logger.isLoggable(TraceLevel.Info))
                                        {
                                                s_logger.log(
                                                        TraceLevel.Info, "Failed to decode DataDictionary rcode: " + rc);
                                        }
                                        return null;
                                }
                        }
                        catch (System.IO.IOException e) {
                                // Logged without an isLoggable check, unlike the return-code
                                // branch above.
                                s_logger.log(TraceLevel.Info, "Failed to parse datadictionary", e);
                                return null;
                        }

                        // May still return null when addService rejects a service.
                        return createSvcDefinition(sdfmt);
                }

                /// <summary>
                /// Uses the same decode steps as parseSvcDefinition but against the
                /// schema-of-schema meta-schema. The decoded root itself goes to createSchema,
                /// rather than a child named schema.
                /// </summary>
                public static SchemaImpl parseSchema(ByteBufferInputStream bbis)
                {
                        ElementImplComposite sdfmt =
                                (ElementImplComposite)ElementImplFactory.createField(
                                        SvcDefinitionSchema.schemaOfSchema(), true);
                        try {
                                int rc = BerDecoderUtil.decode(bbis, sdfmt);
                                if(rc != 0)
                                {
                                        if (Logger.isLoggable(TraceLevel.Info))
                                        {
                                                s_logger.log(
                                                        TraceLevel.Info, "Failed to decode DataDictionary rcode: " + rc);
                                        }
                                        return null;
                                }
                        }
                        catch (System.IO.IOException e) {
                                s_logger.log(
                                        TraceLevel.Info, "Failed to parse datadictionary", e);
                                return null;
                        }

                        // createSchema exceptions are not caught here, so a schema that decodes
                        // but is malformed throws InvalidOperationException instead of returning
                        // null.
                        return createSchema(sdfmt);
                }
                
                // Parse

                private static SvcDefinition createSvcDefinition(
                        ElementImplComposite svcDefinitionData)
                {
                        // Turning the entire decoded tree into a string is skipped unless Info
                        // tracing is on.
                        if (Logger.isLoggable(TraceLevel.Info))
                        {
                            s_logger.log(TraceLevel.Info, svcDefinitionData.ToString());
                        }

                        SvcDefinition svcDefn = new SvcDefinition();

                        // The schema must be built and stored on svcDefn before any service is
                        // added, because addService reads it back through Schema() to resolve
                        // request, response and event type names.
                        SchemaImpl schema = createSchema(svcDefinitionData.elementImpl(SCHEMA));

						svcDefn.SetSchema(schema);

                        ElementImpl serviceData =
                                svcDefinitionData.elementImpl(SERVICE);

                        // A definition with no service element is still returned, holding only its
                        // schema.
                        if(!serviceData.IsNull)
                        {
                            int numServices = serviceData.NumValues;
                            for (int i = 0; i < numServices; i++) {
                                // Services are added one at a time, so earlier services are
                                // already stored in svcDefn when a later one fails.
                                int rc = addService(
                                        svcDefn,
                                        (ElementImpl)serviceData.GetValueAsElement(i));
                                if (rc != 0)
                                {
                                        // Any nonzero code discards the whole definition: -1 for
                                        // an operation with no usable service id, -2 for a service
                                        // with neither operations nor events.
                                        return null;
                                }
                            }
                        }

                        return svcDefn;

                }

                // method to parse service from the service metadata. it also adds this service
                // to the service list in this instance of the schema.
                private static Int32 addService(
                        SvcDefinition svcDefinition,
                        ElementImpl serviceData)
                {
                    // parse the service name.
                    SchemaImpl schema = svcDefinition.Schema();
                    // The service name is read without a null check, and it keys every per-service
                    // setting stored below.
                    String     serviceName =
                    serviceData.elementImpl(NAME).GetValueAsString();
                    // -1 means no default; operationFromField rejects any operation whose
                    // effective id ends up as this value.
                    Int32      defaultServiceId = -1;
                    ElementImpl defaultServiceIdElem = serviceData.elementImpl(DEFAULT_SERVICE_ID);
                    if(!defaultServiceIdElem.IsNull) {
                        // The 64-bit value is narrowed by a cast that, unless overflow checking is
                        // enabled, wraps out-of-range ids; for example 4294967297 becomes 1.
                        defaultServiceId = (Int32)defaultServiceIdElem.GetValueAsInt64();
                    }

                    // get the operation from the service $defn. (there should be atleast one..)
                    ElementImpl opnData = serviceData.elementImpl(OPERATION);
                    // Zero operations is allowed here: the loop and AddOperations are then
                    // skipped, and the service survives only if it has events.
                    Int32 opnCount = opnData.NumValues;

                    OperationImpl[] operations = new OperationImpl[opnCount];
                    for (Int32 i = 0; i<opnCount; i++) {
                        ElementImpl opField = (ElementImpl) opnData.GetValueAsElement(i);
                        // Each operation is built against the shared schema. A null result aborts
                        // this service with -1 before AddOperations runs, so none of its
                        // operations are stored.
                        operations[i] = operationFromField(schema, opField, defaultServiceId);
                        if (operations[i] == null) {
                            return -1;
                        }
                    }

                    if (opnCount > 0) {
                        svcDefinition.AddOperations (serviceName, operations);
                    }

                    // get the event ws types from the service defn -
                    ElementImpl eventData = serviceData.elementImpl(EVENT);
                    // opnCount is reused to hold the event count.
                    opnCount = eventData.NumValues;
                    SvcDefinition.EventInformation[] events =
                        new SvcDefinition.EventInformation[opnCount];
                    for (Int32 i = 0; i<opnCount; i++) {
                        ElementImpl opField = (ElementImpl) eventData.GetValueAsElement(i);
                        // eventFromField never returns null, so no per-event check is needed;
                        // exceptions it does not swallow propagate out of addService.
                        events[i] = eventFromField(schema, opField);
                    }

                    if (opnCount > 0) {
                        svcDefinition.AddEvents(serviceName, events);
                    }
                    
                    // Reached only when both counts are zero, in which case nothing for this
                    // service has been stored yet, and -2 makes createSvcDefinition return null.
                    if ((operations.Length <= 0) && (events.Length <= 0)) {
                        // we have no valid operation and event !
                        s_logger.warning(
                                "No events and operations specified for: " + serviceName);
                        return -2;
                    }
                    // This call runs whatever the event count is, so a service with only
                    // operations is still passed an empty events array.
                    svcDefinition.AddEvents(serviceName, events);

                    // at this point we have one or more valid operations for the service. ..
                    // other optional information may be safely set - 

                    // set the authorization service name..
                    // this may be null in the 'blacklist' service..
                    ElementImpl elem = serviceData.elementImpl(AUTHORIZATION_SERVICE);

                    // Each setting from here on is optional and applied only when its element is
                    // non-null; absent fields are simply not set by this method.
                    if (!elem.IsNull)
                    {
                        String authorizationService = elem.GetValueAsString();
                        svcDefinition.SetAuthorizationService(serviceName, authorizationService);
                    }
                    
                    // set the resolution service : we may not have it..
                    // implying that we may not be able to resolve this service...
                    elem = serviceData.elementImpl(RESOLUTION_SERVICE);
                    if (!elem.IsNull) {
                        String resolutionService =  elem.GetValueAsString();
                        svcDefinition.SetResolutionService(
                                        serviceName, resolutionService);
                    }

                    // set the service id (if-set)
                    if (!defaultServiceIdElem.IsNull) {
                        // Reuses the element fetched before the operations were parsed, so the id
                        // stored here is the same default that was handed to each operation.
                        svcDefinition.SetServiceID(serviceName, defaultServiceId);
                    }

                    // set recapevent id (if-set)
                    elem = serviceData.elementImpl(RECAP_EVENT_ID);
                    if(!elem.IsNull)
                    {
                        // Read as Int32, whereas the default service id above is read as Int64 and
                        // narrowed.
                        svcDefinition.SetRecapEventID(serviceName, elem.GetValueAsInt32());
                    }


                    // set initial value
                    elem = serviceData.elementImpl(INITIAL_VALUE_SUPPORTED);
                    if (!elem.IsNull) {
                        svcDefinition.SetInitialValueSupported(serviceName,
                                                                elem.GetValueAsBool());
                    }

                    elem = serviceData.elementImpl(SUBSCRIPTION_DATA_CACHING_SCHEME);
                    if (!elem.IsNull) {
                        svcDefinition.SetSubscriptionDataCachingScheme(serviceName,
                                                                elem.GetValueAsString());
                    }

                    // anything in the emrc definition is considered a property
                    // for the emrc service as of now..
                    elem = serviceData.elementImpl(PROPERTY);
                    // Each property entry carries a name and a value string. A service with no
                    // properties still gets an empty ServiceLoggingInfo stored for it.
                    int propertiesCount = elem.NumValues;
                    ServiceLoggingInfo loggingInfo = new ServiceLoggingInfo();
                    for (Int32 i=0; i< propertiesCount; i++) {
                        ElementImpl prop = elem.valueAsFieldImpl(i);
                        loggingInfo.setPropery(prop.elementImpl(NAME).GetValueAsString(),
                                               prop.elementImpl(VALUE).GetValueAsString());
                    }
                    svcDefinition.SetLoggingInfo(serviceName, loggingInfo);
                    
                    // 0 signals success to createSvcDefinition.
                    return 0;
                }

                /// <summary>
                /// Builds one event entry from a schema type looked up by the eventType name,
                /// wrapped in an element definition named after the event and paired with its
                /// integer event ids.
                /// </summary>
                private static SvcDefinition.EventInformation eventFromField(
                        SchemaImpl schema,
                        ElementImpl field)
                {
                    // retrieve the event type..
                    SchemaTypeDefinitionImpl eventType =
                        schema.getTypeDefinitionImpl(
                                Name.GetName(field.GetElementAsString(EVENT_TYPE)));

                    // get the integer array of event ids ..
                    ElementImpl eventIdData = field.elementImpl(EVENT_ID);
                    // The array length follows the id element's value count, and ids are copied in
                    // encoded order.
                    int[] eventIds = new int[eventIdData.NumValues];
                    for (int i = 0; i < eventIds.Length; ++i) {
                            eventIds[i] = eventIdData.GetValueAsInt32(i);
                    }

                    SchemaElementDefinitionImpl eventDefn =
                        new SchemaElementDefinitionImpl(eventType);

                    eventDefn.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));

                    ElementImpl status = field.elementImpl(STATUS);
                    // Only IndexOutOfRangeException is swallowed for status and description here,
                    // whereas operationFromField swallows every exception on its optional fields;
                    // anything else propagates to addService.
                    try {
                        if(!status.IsNull) {
                            eventDefn.setStatus((Schema.Status)status.GetValueAsInt32());
                        }
                    }
                    catch(IndexOutOfRangeException) {}

                    // The variable named status is reused here for the description element.
                    status = field.elementImpl(DESCRIPTION);
                    try {
                        if (!status.IsNull) {
                                eventDefn.setDescription(status.GetValueAsString());
                        }
                    }
                    catch(IndexOutOfRangeException) {}
		
                    return new SvcDefinition.EventInformation(eventDefn, eventIds);
                }



                /// <summary>
                /// Builds an operation from its name, effective service id and request type, then
                /// applies each optional field. It returns null only when no service id can be
                /// determined.
                /// </summary>
                private static OperationImpl operationFromField(
                        SchemaImpl schema,
                        ElementImpl field,
                        Int32 defaultSvcId)
                {
                        ElementImpl element = null;

                        // retrieve the required elements -
                        // name, serviceId and the operation types.
                        String name = field.elementImpl(NAME).GetValueAsString();
                                
                        element = field.elementImpl(SERVICE_ID);
                        // An explicit serviceId overrides the service default: with serviceId 7
                        // and default 12 the operation gets 7, and with no serviceId and default
                        // 12 it gets 12. With neither present, -1 triggers the rejection below.
                        Int32 serviceId = (!element.IsNull)? 
                             (int)element.GetValueAsInt32() : defaultSvcId;
                        if (serviceId == -1) {
                            s_logger.warning("Bad svc schema: No service id provided for operation - " + 
                                             name);
                            return null;
                        }

                        // request is required: it is read without a null check and resolved by
                        // name in the schema passed in from addService.
                        String requestOperation = field.elementImpl(REQUEST).GetValueAsString();
                        SchemaTypeDefinitionImpl requestType =
                                schema.getTypeDefinitionImpl(Name.GetName(requestOperation));
						OperationImpl operation =
								new OperationImpl(Name.GetName(name), serviceId, requestType);

                        // retrieve the optional fields.
                        element = field.elementImpl(STATUS);
                        // Each optional field sits in its own try that discards any exception, so
                        // a malformed field only leaves that property unset while the remaining
                        // fields are still read.
                        try {
                                if (!element.IsNull)
                                {
                                        operation.setStatus((Schema.Status)
                                                                 (element.GetValueAsInt32()));
                                }
                        }
                        catch(Exception) {}
                        
                        element = field.elementImpl(DESCRIPTION);
                        try {
                                if (!element.IsNull)
                                {
                                        operation.setDescription(element.GetValueAsString());
                                }
                        }
                        catch(Exception) {}

                        // The response type is resolved by name in the same schema as the request
                        // type.
                        element = field.elementImpl(RESPONSE);
                        try {
                                if (!element.IsNull)
                                {
                                        operation.setResponseType(
                                                schema.getTypeDefinitionImpl(
                                                   Name.GetName(element.GetValueAsString()))); 
                                }
                        }
                        catch(Exception){ }

                        // A single selection string for the request, unlike the response side
                        // below, which may hold several.
                        element = field.elementImpl(REQUEST_SELECTION);
                        try {
                                if (!element.IsNull)
                                {
                                        operation.setRequestSelection(element.GetValueAsString());
                                }
                        } catch (Exception) {}


                        element = field.elementImpl(RESPONSE_SELECTION);
                        try {
                                // No IsNull test here; the value count decides. Zero entries leave
                                // the response selection unset, and a failure partway through the
                                // loop also leaves it unset because setResponseSelection is never
                                // reached.
                                int selectCount = element.NumValues;
                                if (selectCount > 0) {
                                    String[] selections = new String[selectCount];
                                    for (int i = 0; i< selectCount; ++i)
                                    {
                                            selections[i] = element.GetValueAsString(i);
                                    }
                                    operation.setResponseSelection(selections);
                                }
                        } catch (Exception) {}


                        element = field.elementImpl(IS_AUTHORIZATION_REQUEST);
                        try {
                                if (!element.IsNull)
                                {
                                        operation.setAuthorizationRequest(element.GetValueAsBool());
                                }
                        } catch (Exception) {}

                        element = field.elementImpl(PIVOT_ELEMENT_NAME);
                        try {
                                if (!element.IsNull)
                                {
                                        operation.setPivotElementName(element.GetValueAsString());
                                }
                        } catch (Exception) {}

                        element = field.elementImpl(MAX_PIVOT_ELEMENTS_PER_REQUEST);
                        try {
                                if (!element.IsNull)
                                {
                                        operation.setMaxPivotElementsPerRequest(
                                           (int)element.GetValueAsInt32());
                                }
                        } catch (Exception) {}

                        element = field.elementImpl(TIMEOUT);
                        try {
                          if (!element.IsNull)
                          {
                            operation.setTimeout(element.GetValueAsInt32());
                          }
                        } catch (Exception) {}

                        // Returned even when every optional field was missing or failed to read.
                        return operation;
                }


                /*
                 * Helper method to parse Schema data model from the 'schema'
                 * element. this is the explicit 'schema' element from
                 * //schema of the schema.xdr . */
                private static SchemaImpl createSchema(ElementImpl schemaData)
                {
                        // Types are added in a fixed order: simple, sequence, choice, enumeration.
                        // Element definitions only record their type names as strings, so
                        // refreshTypesOfDefs is called once, after every type has been added.
                        SchemaImpl schema = new SchemaImpl();
                        try {
                                // for each of the types that we had parsed , create a SchemaType.

                                // first for the simpleTypes.
                                ElementImplArray simpleDefns = (ElementImplArray)
                                        schemaData.elementImpl(SIMPLE_TYPE);
                                // Besides the cast above, this asserts the element reports itself
                                // as an array.
                                Trace.Assert(simpleDefns.IsArray);

                                int simpleTypeCount = simpleDefns.NumValues;
                                for (int i = 0; i < simpleTypeCount; ++i) {
                                        SchemaTypeDefinitionImpl type =
                                                simpleFieldTypeFromField(
                                                        (ElementImplComposite)
                                                          simpleDefns.valueAsFieldImpl(i));
                                        schema.addFieldTypeImpl(type);
                                }

                                // now for the sequences.
                                ElementImplArray sequenceDefns = (ElementImplArray)
                                             schemaData.elementImpl(SEQUENCE_TYPE);
                                 Trace.Assert(sequenceDefns.IsArray);

                                // simpleTypeCount is reused as the loop bound for sequences,
                                // choices and enumerations in turn.
                                simpleTypeCount = sequenceDefns.NumValues;
                                for (int i = 0; i < simpleTypeCount; ++i) {

                                        SchemaTypeDefinitionImpl type =
                                            sequenceFieldTypeFromField(
                                              (ElementImplComposite)
                                                sequenceDefns.valueAsFieldImpl(i));
                                        schema.addFieldTypeImpl(type);

                                }

                                // and the choices.
                                sequenceDefns = (ElementImplArray) schemaData.elementImpl(CHOICE_TYPE);
                                 Trace.Assert(sequenceDefns.IsArray);

                                simpleTypeCount = sequenceDefns.NumValues;
                                for (int i = 0; i < simpleTypeCount; ++i) {

                                        SchemaTypeDefinitionImpl type =
                                            choiceFieldTypeFromField(
                                                (ElementImplComposite)
                                                   sequenceDefns.valueAsFieldImpl(i));
                                        schema.addFieldTypeImpl(type);

                                }
                                // and finally - the enumerations.

                                ElementImplArray enumDefns = (ElementImplArray)
                                                    schemaData.elementImpl(ENUMERATION_TYPE);
                                 Trace.Assert(enumDefns.IsArray);

                                simpleTypeCount = enumDefns.NumValues;
                                for (int i = 0; i < simpleTypeCount; ++i) {

                                        SchemaTypeDefinitionImpl type =
                                            enumerationFromField(
                                                (ElementImplComposite)
                                                   enumDefns.valueAsFieldImpl(i));
                                        schema.addFieldTypeImpl(type);

                                }

                                // now, refresh the definitions...

                                schema.refreshTypesOfDefs();
                                return schema;
                        } catch(Exception ex) {
                          // Failures from any helper end up here, including the
                          // InvalidOperationExceptions they throw themselves. Each is logged with
                          // the exception, then rethrown carrying only its message, without the
                          // original attached as an inner exception.
                          s_logger.log(TraceLevel.Warning, "Failed to refresh types", ex);
                          throw new System.InvalidOperationException(ex.Message);
                        }
                }


                /*
                 * Helper Static Method to create a simple type from its field. */
                private static SchemaTypeDefinitionImpl simpleFieldTypeFromField(
                        ElementImplComposite field)
                {
                    // Builds a non-composite type. Name and type code are required, status and
                    // description are optional and dropped on any error, and constraints and
                    // properties are added when present.
                    try {
                        // create the new simple type. required fields should be present...
                        SchemaTypeDefinitionImpl newType =
                                        new SchemaTypeDefinitionImpl();
                        newType.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));

                        ElementImpl elem = field.elementImpl(STATUS);
                        try {
                          if (!elem.IsNull)
                          {
                                newType.setStatus((Schema.Status)
                                                        (elem.GetValueAsInt32()));
                          }
                        }
                        catch(Exception) {}

                        elem = field.elementImpl(DESCRIPTION);
                        try {
                            if(!elem.IsNull)
                            {
                                newType.setDescription(elem.GetValueAsString());
                            }
                        } catch(Exception) {}

                        elem = field.elementImpl(TYPE);
                        // The encoded integer is cast straight to Schema.Datatype, and an enum
                        // cast performs no range check, so a code with no matching member is
                        // stored as is.
                        newType.setDatatype((Schema.Datatype)(elem.GetValueAsInt32()));

                        elem = field.elementImpl(CONSTRAINT);
                        // Constraints are optional; when present, the element is treated as a
                        // composite whose first child lists the constraints.
                        if(!elem.IsNull)
                        {
                            newType.setConstraints(constraintsListFromField(
                                                    (ElementImplComposite)elem));
                        }

                        elem = field.elementImpl(PROPERTY);
                        // Properties are name and value string pairs copied onto the type in
                        // encoded order.
                        int propertiesCount = elem.NumValues;
                        for (Int32 i=0; i< propertiesCount; i++) {
                                ElementImpl prop = elem.valueAsFieldImpl(i);
                                newType.setProperty(prop.elementImpl(NAME).GetValueAsString(),
                                                    prop.elementImpl(VALUE).GetValueAsString());
                        }
                        return newType;
                    } catch (Exception ex) {
                      // Keeps only the message of the failure, for createSchema to log and
                      // rethrow.
                      throw new System.InvalidOperationException(ex.Message);
                    }
                }

                /// <summary>
                /// Builds a single constant with a name, optional status and description, and a
                /// value taken from the value element.
                /// </summary>
                private static ConstantImpl constantFromField(ElementImpl field) {
                    try {
                        ConstantImpl newConstant = new ConstantImpl();
                        newConstant.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));

                    ElementImpl elem = field.elementImpl(STATUS);
                        try {
                          if (!elem.IsNull)
                          {
                                newConstant.setStatus((Schema.Status)
                                                        (elem.GetValueAsInt32()));
                          }
                        }
                        catch(Exception){}

                        elem = field.elementImpl(DESCRIPTION);
                        try {
                            if(!elem.IsNull) {
                                newConstant.setDescription(elem.GetValueAsString());
                            }
                        } catch (Exception) {}

                        // Only the first child of the value element is read. Both its value object
                        // and its own Datatype are copied, so a constant's type follows the
                        // encoded data rather than the Datatype set on the enclosing list.
                        elem = (field.elementImpl(VALUE).elementImplAt(0));
                        newConstant.SetValue(elem.valueAsObject());
                        newConstant.setDatatype(elem.Datatype);

                        return newConstant;
                    } catch (Exception ex) {
                               throw new System.InvalidOperationException(ex.Message);
                    }

                }

                private static ConstantImpl[] constantsFromField(ElementImpl field) {

                    // Sized before the try from the same value count the loop uses, so zero
                    // entries give an empty array.
                    ConstantImpl[] newConstants = new ConstantImpl[field.NumValues];

                    try {

                        int numConstants = field.NumValues;
                        for (Int32 i=0; i< numConstants; i++) {
                          // A failure in any one constant aborts the whole array.
                          newConstants[i] = constantFromField(field.valueAsFieldImpl(i));
                        }
                        return newConstants;
                    } catch (Exception ex) {
                               throw new System.InvalidOperationException(ex.Message);
                    }
                }

                /// <summary>
                /// Reads a named, typed list of constants with optional status and description,
                /// taking the constants from entries under the CONSTANT key; constraintFromField
                /// uses it for constraint values.
                /// </summary>
                private static ConstantsListImpl constantsListFromField(ElementImplComposite field)
                {

                    ConstantsListImpl newConstants = new ConstantsListImpl();

                    try {

                    newConstants.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));
                    // type is read without a null check and cast to Schema.Datatype without
                    // validation.
                    newConstants.setDatatype((Schema.Datatype)
                                (field.elementImpl(TYPE).GetValueAsInt32()));

                    ElementImpl elem = field.elementImpl(STATUS);
                        try {
                          if (!elem.IsNull)
                          {
                                newConstants.setStatus((Schema.Status)
                                                                (elem.GetValueAsInt32()));
                          }
                        }
                        catch(Exception){}
                    elem = field.elementImpl(DESCRIPTION);
                        // Unlike the status read above, only IndexOutOfRangeException is ignored
                        // for the description; other errors reach the outer catch and fail the
                        // whole list.
                        try {
                          if(!elem.IsNull) {
                            newConstants.setDescription(elem.GetValueAsString());
                          }
                        } catch(IndexOutOfRangeException){}

                    newConstants.setConstants(constantsFromField(field.elementImpl(CONSTANT)));

                    return newConstants;
                    } catch (Exception ex) {
                      throw new System.InvalidOperationException(ex.Message);
                    }
                }

                /// <summary>
                /// Pairs a constraint type name with a constants list decoded from its value
                /// element; failure in either part throws InvalidOperationException.
                /// </summary>
                private static ConstraintImpl constraintFromField(ElementImplComposite field)
                {
                    try {
                        ConstraintImpl result = new ConstraintImpl(
                        Name.GetName(field.elementImpl(TYPE).GetValueAsString()),
                        constantsListFromField((ElementImplComposite)
                                               field.elementImpl(VALUE)));

                        return result;

                } catch(Exception ex) {
                      throw new System.InvalidOperationException(ex.Message);
                    }
                }

                private static ConstraintsListImpl constraintsListFromField(ElementImplComposite field)
                {
                    try {
                        // The constraint element is a wrapper whose first child holds the array of
                        // individual constraints, one composite per entry.
                        ElementImpl constraintsField = field.elementImplAt(0);
                        ConstraintImpl[] constraintImpls =
                                new ConstraintImpl[constraintsField.NumValues];

                        for (int i = 0; i < constraintImpls.Length; ++i) {
                            constraintImpls[i] = constraintFromField(
                                (ElementImplComposite)constraintsField.valueAsFieldImpl(i));
                        } 
                        return new ConstraintsListImpl(constraintImpls);
                } catch(Exception ex) {
                      throw new System.InvalidOperationException(ex.Message);
                    }
                }


                /// <summary>
                /// Converts an occurrence bound: null gives 1, and "unbounded" in any letter case
                /// gives -1. Any other text goes through Int32.Parse, so "3" gives 3, while "many"
                /// throws FormatException, which definitionFromField rethrows as
                /// InvalidOperationException.
                /// </summary>
                public static Int32 occursStringToInt(String occurs) {
                    if(null == occurs) return 1;
                        if (0==String.Compare(occurs, "unbounded", true)) {
                            return -1;
                        }
                    return Int32.Parse(occurs);
                }

                /// <summary>
                /// Builds one element definition. index is the element's position in its parent's
                /// list and becomes its ID when none is encoded, so a third element with no id gets
                /// ID 2.
                /// </summary>
                public static SchemaElementDefinitionImpl definitionFromField(
                        ElementImplComposite field,
                        Int32 index)
                {
                    try {
                        SchemaElementDefinitionImpl defn = new SchemaElementDefinitionImpl();

                        // parse and set the name. required field
                        defn.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));
                        ElementImpl elem = field.elementImpl(ID);
                        if(elem.IsNull) {
                            defn.setID(index);
                        } else {
                            defn.setID((Int32)elem.GetValueAsInt32());
                        }

                        // Description errors of any kind are dropped.
                        elem = field.elementImpl(DESCRIPTION);
                        try {
                                if(!elem.IsNull) defn.setDescription(elem.GetValueAsString());
                        } catch(Exception) {}

                        // get the type name..
                        defn.setTypeName(field.elementImpl(Name.GetName("type")).GetValueAsString());

                        // min occurs - optional.
                        elem = field.elementImpl(MIN_OCCURS);
                        // When minOccurs is absent, setMinValues is not called at all;
                        // occursStringToInt's null-to-1 rule applies only when the element exists
                        // but yields a null string.
                        if (!elem.IsNull) {
                            defn.setMinValues(occursStringToInt(elem.GetValueAsString()));
                        }

                        // max occurs - optional.
                        elem = field.elementImpl(MAX_OCCURS);
                        // Same rule as minOccurs: absent leaves the maximum unset, and "unbounded"
                        // stores -1.
                        if(!elem.IsNull) {
                            defn.setMaxValues(occursStringToInt(elem.GetValueAsString()));
                        }

                        // now, the remaining optional fields - related to
                        // Schema data model. these are optional.
                        // status is an enumeration - 'optional' 'experimental' or 'deprecated'
                        // by default - optional.
                    elem = field.elementImpl(STATUS);
                    // Status is again dropped on any error.
                    try {
                      if (!elem.IsNull)
                      {
                            defn.setStatus((Schema.Status)(elem.GetValueAsInt32()));
                      }
                    } catch(Exception)   {}
                        //  alternate ids - integer array ([alternateId])
                        elem = field.elementImpl(ALTERNATE_ID);
                        if (!elem.IsNull) {

                            // Ids are gathered into an ArrayList, which boxes each int, then
                            // copied in the same order into an int array of equal length.
                            System.Collections.ArrayList intArrayList = new System.Collections.ArrayList();
                            Int32 numIds = elem.NumValues;
                            for (int i = 0; i < numIds; ++i) {
                                intArrayList.Add(elem.GetValueAsInt32(i));
                            }

                            int[] ints = new int[intArrayList.Count];
                            for(int i = 0; i < ints.Length; i++)
                            {
                                ints[i] = (int)intArrayList[i];
                            }
                            defn.setAlternateIds(ints);
                        }


                        // alternate names : NAME[].
                        elem = field.elementImpl(ALTERNATE_NAME);
                        if(!elem.IsNull) {

                            // Names are collected as Name objects and copied in encoded order into
                            // a Name array.
                            System.Collections.ArrayList alternateNames =
                                               new System.Collections.ArrayList();
                            Int32 numNames = elem.NumValues;
                            for (int i=0; i< numNames; ++i) {
                                alternateNames.Add(Name.GetName(
                                                    elem.GetValueAsString(i)));
                            }
                            Name[] names = new Name[alternateNames.Count];
                            for (int i = 0; i< names.Length; ++i) {
                                          names[i] = (Name) alternateNames[i];
                                    }

                            defn.setAlternateNames(names);
                        }

                        // nillable : optional 'true' or 'false'
                        if(field.HasElement(NILLABLE_NAME)) {
                            // Only this field is checked with HasElement before elementImpl is
                            // called, and the value is applied only when the element both exists
                            // and is non-null.
                            elem = field.elementImpl(NILLABLE_NAME);
                            if (!elem.IsNull) {
                                defn.setNillable(elem.GetValueAsBool());
                            }
                        }

                        return defn;
                    } catch(Exception ex) {
                      // Any failure in this definition surfaces as InvalidOperationException with
                      // the original message.
                      throw new System.InvalidOperationException(ex.Message);
                    }
                }

                /// <summary>
                /// Converts each entry of an element array in order, passing its position so
                /// entries without an explicit id are numbered 0, 1, 2 and so on.
                /// </summary>
                private static SchemaElementDefinitionImpl[]
                definitionsFromField(ElementImplArray field)
                {
                    Trace.Assert(field.IsArray);

                    SchemaElementDefinitionImpl[] result =
                                    new SchemaElementDefinitionImpl[field.NumValues];

                    for (int i = 0; i < result.Length; ++i) {
                        result[i] = definitionFromField(
                                        (ElementImplComposite)
                                          field.valueAsFieldImpl(i), i);
                    }
                    return result;
                }

                /// <summary>
                /// Sequences and choices share one parser; only the Datatype set on the result
                /// differs.
                /// </summary>
                private static SchemaTypeDefinitionImpl sequenceFieldTypeFromField(
                        ElementImplComposite field)
                {
                    return complexFieldTypeFromField(field, false);
                }

                private static SchemaTypeDefinitionImpl choiceFieldTypeFromField(
                        ElementImplComposite field)
                {
                    return complexFieldTypeFromField(field, true);
                }

                /// <summary>
                /// Builds an enumeration as a constants list read from ENUMERATOR entries and wraps
                /// it in a type definition. The field handling mirrors constantsListFromField
                /// except for that key and for catching every exception on the description.
                /// </summary>
                private static SchemaTypeDefinitionImpl enumerationFromField(
                        ElementImplComposite field)
                {
                    try {
                        ConstantsListImpl newConstants = new ConstantsListImpl();

                        newConstants.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));
                        newConstants.setDatatype((Schema.Datatype)
                                        (field.elementImpl(TYPE).GetValueAsInt32()));

                        ElementImpl elem = field.elementImpl(STATUS);
                        try {
                          if (!elem.IsNull)
                          {
                                newConstants.setStatus((Schema.Status)
                                                                (elem.GetValueAsInt32()));
                          }
                        }
                        catch(Exception) {}
                        
                        elem = field.elementImpl(DESCRIPTION);
                        try {
                          if(!elem.IsNull)
                          {
                            newConstants.setDescription(elem.GetValueAsString());
                          }
                        } catch(Exception) {}

                    newConstants.setConstants(constantsFromField(field.elementImpl(ENUMERATOR)));
                    // Here the type definition is built around the constants list, whereas simple
                    // and complex types start empty and are filled through setters.
                    SchemaTypeDefinitionImpl newDefn = new SchemaTypeDefinitionImpl(newConstants);

                    return newDefn;

                    } catch (Exception ex) {
                      throw new System.InvalidOperationException(ex.Message);
                    }
                }

                /// <summary>
                /// Builds a sequence or choice in this order: Datatype, name, optional status and
                /// description, constraints, properties, and finally the member element
                /// definitions.
                /// </summary>
                private static SchemaTypeDefinitionImpl complexFieldTypeFromField(
                        ElementImplComposite field,
                        bool isChoice)
                {
                        try {
                                SchemaTypeDefinitionImpl newType =
                                        new SchemaTypeDefinitionImpl();

                                if (isChoice) {
                                        newType.setDatatype(Schema.Datatype.CHOICE);
                                }
                                else {
                                        newType.setDatatype(Schema.Datatype.SEQUENCE);
                                }

                                newType.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));

                                ElementImpl elem = field.elementImpl(STATUS);
                                try {
                                  if (!elem.IsNull)
                                  {
                                        newType.setStatus((Schema.Status)
                                                                (elem.GetValueAsInt32()));
                                  }
                                }
                                catch(Exception){}

                                elem = field.elementImpl(DESCRIPTION);
                                try {
                                    if(!elem.IsNull) {
                                        newType.setDescription(elem.GetValueAsString());
                                    }
                                } catch(Exception) {}

                                elem = field.elementImpl(CONSTRAINT);
                                if(!elem.IsNull)
                                {
                                    newType.setConstraints(constraintsListFromField(
                                                            (ElementImplComposite)elem));
                                }

                                elem = field.elementImpl(PROPERTY);
                                int propertiesCount = elem.NumValues;
                                for (Int32 i=0; i< propertiesCount; i++) {
                                        ElementImpl prop = elem.valueAsFieldImpl(i);
                                        newType.setProperty(prop.elementImpl(NAME).GetValueAsString(),
                                                            prop.elementImpl(VALUE).GetValueAsString());
                                }

                                //populate the definitions
                                elem = field.elementImpl(ELEMENT);
                                // The element list must be an ElementImplArray. A failed cast, or
                                // a failure in any member definition, is rethrown as
                                // InvalidOperationException.
                                newType.setElementDefinitions(
                                        definitionsFromField((ElementImplArray)elem));

                                return newType;

                        } catch(Exception ex) {
                          throw new System.InvalidOperationException(ex.Message);
                        }
                }
        }
}
