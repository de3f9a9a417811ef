/*
 * Decodes BER-encoded bytes into a generic element tree, then walks that tree to build typed
 * service definition and schema objects. parseServiceDefinition and parseSchema decode their
 * input, log any IOException and return null, and otherwise hand the tree to
 * createServiceDefinition or createSchema. A service definition is built schema first, because its
 * operations and events look up their request, response and event types by name in that schema.
 * createSchema adds simple, sequence, choice and enumeration types in that order, then calls
 * refreshTypesOfDefs; element definitions store only a type name through setTypeName. Most
 * builders rethrow any failure as an InvalidOperationException that keeps only the message, while
 * many optional fields are read inside try blocks whose exceptions are dropped.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using System.Diagnostics;

namespace Talrotrolp.Bravelor.impl {

    internal sealed class ServiceDefinitionParser
    {
        private static readonly Logger s_logger =
            Logger.getLogger("bravelor.ServiceDefinitionParser");

        /// <summary>
        /// These are field names looked up in the decoded service definition tree. Each lookup uses
        /// the exact text given here.
        /// </summary>
        static readonly Name SCHEMA                        =   Name.GetName("schema");
        static readonly Name SERVICE                        =   Name.GetName("service");
        static readonly Name AUTHORIZATION_SERVICE          =   Name.GetName("authorizationService");
        static readonly Name DEFAULT_SERVICE_ID             =   Name.GetName("defaultServiceId");
        static readonly Name RECAP_EVENT_ID                 =   Name.GetName("recapEventId");
        static readonly Name PUBLISHER_SUPPORTS_RECAP       =   Name.GetName("publisherSupportsRecap");
        static readonly Name RESOLUTION_SERVICE             =   Name.GetName("resolutionService");
        /// <summary>
        /// Unlike its neighbours, this name begins with a capital letter, and the lookup matches
        /// that exact spelling.
        /// </summary>
        static readonly Name SUBSCRIBER_RESOLUTION_SERVICE_ID        =   Name.GetName("SubscriberResolutionServiceId");
        static readonly Name CONTRIBUTION_PRICING_SOURCE    =   Name.GetName("contributionPricingSource");
        static readonly Name PUBLISHER_TYPE                 = Name.GetName("publisherType");
        //If is contribution service call setIsContributer(service, true)

        static readonly Name OPERATION                      =   Name.GetName("operation");
        /// <summary>
        /// These name the fields inside each operation entry and each event entry of a service.
        /// </summary>
        static readonly Name EVENT                          =   Name.GetName("event");
        static readonly Name EVENT_TYPE                     =   Name.GetName("eventType");
        static readonly Name EVENT_ID                       =   Name.GetName("eventId");
        static readonly Name REQUEST                        =   Name.GetName("request");
        static readonly Name REQUEST_SELECTION              =   Name.GetName("requestSelection");
        static readonly Name RESPONSE                       =   Name.GetName("response");
        static readonly Name RESPONSE_SELECTION             =   Name.GetName("responseSelection");
        static readonly Name IS_AUTHORIZATION_REQUEST       =   Name.GetName("isAuthorizationRequest");
        static readonly Name PIVOT_ELEMENT_NAME             =   Name.GetName("pivotElementName");
        static readonly Name MAX_PIVOT_ELEMENTS_PER_REQUEST =   Name.GetName("maxPivotElementsPerRequest");
        static readonly Name TIMEOUT                        =   Name.GetName("timeout");

        /// <summary>
        /// These names are shared by services, operations, events, types and constants.
        /// </summary>
        static readonly Name SERVICE_ID                     =   Name.GetName("serviceId");
        static readonly Name NAME                           =   Name.GetName("name");
        static readonly Name VERSION                        =   Name.GetName("version");
        static readonly Name DESCRIPTION                    =   Name.GetName("description");
        static readonly Name TYPE                           =   Name.GetName("type");
        static readonly Name STATUS                         =   Name.GetName("status");
        static readonly Name VALUE                          =   Name.GetName("value");

        /// <summary>
        /// These name the parts of schema data: the four kinds of type definition and the fields of
        /// their elements, constraints and constants.
        /// </summary>
        static readonly Name SIMPLE_TYPE                    =   Name.GetName("simpleType");
        static readonly Name SEQUENCE_TYPE                  =   Name.GetName("sequenceType");
        static readonly Name CHOICE_TYPE                    =   Name.GetName("choiceType");
        static readonly Name ENUMERATION_TYPE               =   Name.GetName("enumerationType");
        static readonly Name CONSTRAINT                     =   Name.GetName("constraint");
        static readonly Name PROPERTY                       =   Name.GetName("property");
        static readonly Name CONSTANT                       =   Name.GetName("constant");
        static readonly Name ID                             =   Name.GetName("id");
        static readonly Name MIN_OCCURS                     =   Name.GetName("minOccurs");
        static readonly Name MAX_OCCURS                     =   Name.GetName("maxOccurs");
        static readonly Name ALTERNATE_ID                   =   Name.GetName("alternateId");
        static readonly Name ALTERNATE_NAME                 =   Name.GetName("alternateName");
        static readonly Name NILLABLE_NAME                  =   Name.GetName("nillable");
        static readonly Name ENUMERATOR                     =   Name.GetName("enumerator");
        static readonly Name ELEMENT                        =   Name.GetName("element");


        /// <summary>
        /// Decodes a whole service definition from the stream into a fresh element shaped by
        /// svcDefinitionSchema, then converts it. An IOException from decoding is logged at Info
        /// level and yields null. Exceptions of other types, including the
        /// InvalidOperationException that createSchema throws, reach the caller.
        /// </summary>
        public static ServiceDefinition parseServiceDefinition(ByteBufferInputStream bbis)
        {
            ElementImplComposite svcDefinitionData =   (ElementImplComposite)ElementImplFactory.createField(
                    ServiceDefinitionSchema.svcDefinitionSchema(),true);

            try
            {
                BerDecoderUtil.decode(bbis, svcDefinitionData);
            }
            catch (System.IO.IOException ex)
            {
                s_logger.log(TraceLevel.Info, "Failed to parse datadictionary", ex);
                return null;
            }
            return createServiceDefinition(svcDefinitionData);
        }

        /// <summary>
        /// Follows the same decode-then-convert path as parseServiceDefinition, but for a
        /// standalone schema, using schemaOfSchema as the decode template. It returns null only on
        /// an IOException.
        /// </summary>
        public static SchemaImpl parseSchema(ByteBufferInputStream bbis )
        {
            ElementImplComposite schemaData = (ElementImplComposite)ElementImplFactory.createField(
                    ServiceDefinitionSchema.schemaOfSchema(),true);
            try
            {

                BerDecoderUtil.decode(bbis, schemaData);

            }
            catch (System.IO.IOException ex)
            {
                s_logger.log(TraceLevel.Info, "Failed to parse datadictionary", ex);
                return null;
            }
            return createSchema(schemaData);
        }

        /// <summary>
        /// The schema is stored on the definition before any service is added, because addService
        /// reads it back through Schema() to resolve type names. As soon as one service returns a
        /// nonzero code, the method returns null and the services already added are dropped with
        /// it. A null SERVICE field gives a definition that holds only its schema.
        /// </summary>
        public static ServiceDefinition createServiceDefinition(ElementImplComposite svcDefinitionData)
        {

            // Guarding the log call means the ToString of the whole tree is built only when
            // Verbose output is enabled.
            if (Logger.isLoggable(TraceLevel.Verbose))
            {
                s_logger.log(TraceLevel.Verbose, svcDefinitionData.ToString());
            }

            ServiceDefinition svcDefinition = new ServiceDefinition();
            // createSchema either returns a schema or throws InvalidOperationException, so this
            // step never yields null.
            SchemaImpl schema =
                createSchema(svcDefinitionData.elementImpl(SCHEMA));

            svcDefinition.SetSchema(schema);

            ElementImpl element = svcDefinitionData.elementImpl(SERVICE);
            if (!element.IsNull)
            {
                // Services are added in the order they appear in the data, each through
                // addService.
                for (int i = 0, nValues = element.NumValues; i < nValues; ++i)
                {
                    int ret = addService(svcDefinition, (ElementImpl)element.GetValueAsElement(i));
                    if (ret != 0) return null;
                }
            }

            return svcDefinition;
        }

        // addService is helper function for createServiceDefinition which parses and
        // add service to the service definition.
        static int addService(ServiceDefinition svcDefinition, ElementImpl serviceData)
        {
            // addService returns 0 on success. It returns -1 when operationFromField rejects an
            // operation for having no service id, and -2 when the service has neither operations
            // nor events.
            SchemaImpl schema = svcDefinition.Schema();

            string serviceNameStr = serviceData.elementImpl(NAME).GetValueAsString();
            ServiceName serviceName = new ServiceName(serviceNameStr);

            // A value of -1 means no default id was given. operationFromField treats -1 as
            // missing, so an operation without its own serviceId is then rejected. For example,
            // with defaultServiceId 5, an operation lacking serviceId gets 5.
            int defaultSvcId = -1;
            ElementImpl defaultSvcIdElement = serviceData.elementImpl(DEFAULT_SERVICE_ID);
            if (!defaultSvcIdElement.IsNull)
            {
                defaultSvcId = (int)defaultSvcIdElement.GetValueAsInt64();
            }

            // for Operation
            ElementImpl element = serviceData.elementImpl(OPERATION);
            // Every operation is parsed before AddOperations runs. The first null result returns
            // -1 at once, so none of this service's operations are added.
            int nValues = element.NumValues;
            OperationImpl[] operations = new OperationImpl[nValues];
            for (int i = 0; i < nValues; ++i)
            {
                ElementImpl tmpElement = (ElementImpl)element.GetValueAsElement(i);
                operations[i] = operationFromField(schema, tmpElement, defaultSvcId);
                if (operations[i] == null)
                    return -1;
            }
            if (nValues > 0)
            {
                svcDefinition.AddOperations(serviceName, operations);
            }

            //for Events
            element = serviceData.elementImpl(EVENT);
            // eventFromField can also record the service's solicited or unsolicited recap event
            // name on svcDefinition while it builds each entry.
            nValues = element.NumValues;
            ServiceDefinition.EventInformation[] eventInfo = new ServiceDefinition.EventInformation[nValues];
            for (int i = 0; i < nValues; ++i)
            {
                ElementImpl tmpElement = (ElementImpl)element.GetValueAsElement(i);
                eventInfo[i] = eventFromField(schema, tmpElement,serviceName, svcDefinition);
            }
            if (nValues > 0)
            {
                svcDefinition.AddEvents(serviceName, eventInfo);
            }

            // The two array lengths equal the operation count and the event count, so only a
            // service with neither is rejected. A service with events only, or with operations
            // only, passes.
            if (operations.Length <= 0 && eventInfo.Length <= 0)
            {
                s_logger.warning("No events and operations specified for: " + serviceName);
                return -2;
            }

            svcDefinition.AddEvents(serviceName, eventInfo);

            // Each optional service attribute from here down is applied only when its field is
            // present and non-null in the data.
            element = serviceData.elementImpl(AUTHORIZATION_SERVICE);
            if (!element.IsNull)
            {
                svcDefinition.SetAuthorizationService(serviceName, element.GetValueAsString());
            }

            element = serviceData.elementImpl(VERSION);
            if (!element.IsNull)
            {
                svcDefinition.SetServiceVersion((ServiceName)serviceName, element.GetValueAsString());
            }

            element = serviceData.elementImpl(RESOLUTION_SERVICE);
            if (!element.IsNull)
            {
                svcDefinition.SetResolutionService((ServiceName)serviceName, element.GetValueAsString());
            }

            element = serviceData.elementImpl(SUBSCRIBER_RESOLUTION_SERVICE_ID);
            if (!element.IsNull)
            {
                svcDefinition.setSubscriberResolutionServiceId(serviceName, element.GetValueAsInt32());
            }

            element = serviceData.elementImpl(CONTRIBUTION_PRICING_SOURCE);
            if (!element.IsNull)
            {
                svcDefinition.SetContributionPricingSource(serviceName, element.GetValueAsString());
            }

            // The default id is stored only when the data supplied one. A service whose operations
            // all carry their own serviceId has none set.
            if (!defaultSvcIdElement.IsNull)
            {
                svcDefinition.SetServiceID(serviceName, defaultSvcId);
            }

            element = serviceData.elementImpl(RECAP_EVENT_ID);
            if (!element.IsNull)
            {
                svcDefinition.SetRecapEventID(serviceName, element.GetValueAsInt32());
            }

            // The recap flag is set from the field's boolean value only when HasElement reports
            // the field.
            if (serviceData.HasElement(PUBLISHER_SUPPORTS_RECAP, true))
            {
                svcDefinition.setPublisherSupportsRecap(serviceName,
                        serviceData.GetElementAsBool(PUBLISHER_SUPPORTS_RECAP));
            }

            if (serviceData.HasElement(PUBLISHER_TYPE, true))
            {
                // The comparison is an exact, case-sensitive string match. A publisherType of
                // "contribution" gives true, and any other present value, such as "Contribution",
                // gives false.
                bool isContributer =
                    (serviceData.GetElementAsString(PUBLISHER_TYPE).Equals("contribution"));
                svcDefinition.setIsContributer(serviceName, isContributer);
            }
         
            //for property
            element = serviceData.elementImpl(PROPERTY);
            // Each property entry supplies a NAME and VALUE pair. SetLoggingInfo runs even when
            // there are no properties, so every accepted service gets a logging info, possibly an
            // empty one.
            nValues = element.NumValues;
            ServiceLoggingInfo info = new ServiceLoggingInfo();
            for (int i = 0; i < nValues; ++i)
            {
                ElementImpl tmpElement = element.valueAsFieldImpl(i);
                info.setPropery(tmpElement.elementImpl(NAME).GetValueAsString(),
                            tmpElement.elementImpl(VALUE).GetValueAsString());
            }

            svcDefinition.SetLoggingInfo(serviceName, info);

            return 0;

        }

        /// <summary>
        /// Builds the element definition for one event. Its type is found through the EVENT_TYPE
        /// name in the already-built schema. The definition is returned together with all of the
        /// entry's event ids, kept in their original order.
        /// </summary>
        static ServiceDefinition.EventInformation eventFromField(SchemaImpl schema,ElementImpl field,
                                                                 ServiceName serviceName,
                                                                 ServiceDefinition svcDefinition)
        {
            SchemaTypeDefinitionImpl eventTypeDef = schema.getTypeDefinitionImpl(
                                Name.GetName(field.GetElementAsString(EVENT_TYPE)));

            ElementImpl eventIdField = field.elementImpl(EVENT_ID);
            int[] eventIds = new int[eventIdField.NumValues];
            for (int i = 0; i < eventIds.Length; ++i)
            {
                eventIds[i] = eventIdField.GetValueAsInt32(i);
                // An id of 9999 records the event's NAME as the service's solicited recap event,
                // and TickTypes.FORCED_RECAP_TICK_TYPE records it as the unsolicited one. Each
                // matching id makes its own call, while other ids only go into eventIds.
                if (9999 == eventIds[i])
                {
                    svcDefinition.setSolicitedRecapEventName(serviceName,
                                            field.GetElementAsString(NAME));
                }
                else if (TickTypes.FORCED_RECAP_TICK_TYPE == eventIds[i])
                {
                    svcDefinition.setUnSolicitedRecapEventName(serviceName,
                        field.GetElementAsString(NAME));
                }
            }
            // The element definition wraps the looked-up event type and takes its name from the
            // event's NAME field.
            SchemaElementDefinitionImpl eventElementDef = new SchemaElementDefinitionImpl(eventTypeDef);

            eventElementDef.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));

            ElementImpl tmpElement = field.elementImpl(STATUS);
            // Here only an IndexOutOfRangeException is ignored, which leaves the status or
            // description at its default. Exceptions of any other type escape to addService's
            // caller.
            try
            {
                if (!tmpElement.IsNull)
                {
                    eventElementDef.setStatus((Schema.Status)tmpElement.GetValueAsInt32());
                }
            } catch (System.IndexOutOfRangeException)
            {
            }

            tmpElement = field.elementImpl(DESCRIPTION);
            try
            {
                if (!tmpElement.IsNull)
                {
                    eventElementDef.setDescription(tmpElement.GetValueAsString());
                }
            } catch (System.IndexOutOfRangeException)
            {
            }

            // Each property becomes a Name key with a string value on the event's own element
            // definition, not on the service.
            if (field.HasElement(PROPERTY))
            {
                tmpElement = field.elementImpl(PROPERTY);
                int nValues = tmpElement.NumValues;
                for (int i = 0; i < nValues; ++i)
                {
                    ElementImpl item = tmpElement.valueAsFieldImpl(i);
                    Name name = Name.GetName(item.elementImpl(NAME).GetValueAsString());
                    String value = item.elementImpl(VALUE).GetValueAsString();
                    eventElementDef.setProperty(name, value);
                }
            }

            return new ServiceDefinition.EventInformation(eventElementDef, eventIds);
        }

        /// <summary>
        /// Returns null only when no service id can be found. Failures reading STATUS, DESCRIPTION,
        /// RESPONSE, IS_AUTHORIZATION_REQUEST, PIVOT_ELEMENT_NAME, MAX_PIVOT_ELEMENTS_PER_REQUEST
        /// or TIMEOUT are caught and ignored, so each of these simply stays unset.
        /// </summary>
        static OperationImpl operationFromField(SchemaImpl schema, ElementImpl field,
                                                int defaultSvcId)
        {
            ElementImpl element = null;
            //check the existence of the required fields first
            String name = field.elementImpl(NAME).GetValueAsString();
            element = field.elementImpl(SERVICE_ID);
            // A serviceId of 7 gives 7. When serviceId is absent, the default is used: 3 gives 3,
            // while -1 rejects the operation. An explicit serviceId of -1 is rejected the same
            // way.
            int svcId = !element.IsNull ? element.GetValueAsInt32() : defaultSvcId;
            if (svcId == -1)
            {
                s_logger.warning("Bad svc schema: No service id provided for operation - " + name);
                return null;
            }

            // REQUEST is read with no null check and no try block, so a failure reading it or
            // looking up its type leaves this method as an exception.
            element = field.elementImpl(REQUEST);
            string strRequest = element.GetValueAsString();
            SchemaTypeDefinitionImpl requestTypeDef = schema.getTypeDefinitionImpl(Name.GetName(strRequest));

            OperationImpl opImpl = new OperationImpl(Name.GetName(name), svcId, requestTypeDef);

            element = field.elementImpl(STATUS);
            try
            {
                if (!element.IsNull)
                {
                    opImpl.setStatus((Schema.Status)element.GetValueAsInt32());
                }
            } catch (Exception)
            {
            }

            element = field.elementImpl(DESCRIPTION);
            try
            {
                if (!element.IsNull)
                {
                    opImpl.setDescription(element.GetValueAsString());
                }
            } catch (Exception)
            {
            }

            // The response type, like the request type, is resolved by name in the schema. Any
            // failure in that lookup is swallowed, and the response type then stays unset.
            element = field.elementImpl(RESPONSE);
            try
            {
                if (!element.IsNull)
                {
                    opImpl.setResponseType(schema.getTypeDefinitionImpl(Name.GetName(element.GetValueAsString())));
                }
            } catch (Exception)
            {
            }

            // REQUEST_SELECTION is read outside any try block, so an exception here propagates to
            // the caller.
            element = field.elementImpl(REQUEST_SELECTION);
            if (!element.IsNull)
            {
                opImpl.setRequestSelection(element.GetValueAsString());
            }

            element = field.elementImpl(RESPONSE_SELECTION);
            // Every response selection value is kept, in order. With none present,
            // setResponseSelection is never called.
            int nValues = element.NumValues;
            if (nValues > 0)
            {
                string[] responseSelections = new string[nValues];
                for (int i = 0; i < nValues; ++i)
                {
                    responseSelections[i] = element.GetValueAsString(i);
                }

                opImpl.setResponseSelection(responseSelections);
            }

            element = field.elementImpl(IS_AUTHORIZATION_REQUEST);
            try
            {
                if (!element.IsNull)
                {
                    opImpl.setAuthorizationRequest(element.GetValueAsBool());
                }
            } catch (Exception)
            {
            }

            element = field.elementImpl(PIVOT_ELEMENT_NAME);
            try
            {
                if (!element.IsNull)
                {
                    opImpl.setPivotElementName(element.GetValueAsString());
                }
            } catch (Exception)
            {
            }

            element = field.elementImpl(MAX_PIVOT_ELEMENTS_PER_REQUEST);
            try
            {
                if (!element.IsNull)
                {
                    opImpl.setMaxPivotElementsPerRequest(element.GetValueAsInt32());
                }
            } catch (Exception)
            {
            }

            element = field.elementImpl(TIMEOUT);
            try
            {
                if (!element.IsNull)
                {
                    opImpl.setTimeout(element.GetValueAsInt32());
                }
            } catch (Exception)
            {
            }

            return opImpl;
        }

        /// <summary>
        /// Types are added in the order simple, sequence, choice, enumeration, and
        /// refreshTypesOfDefs runs only after all four kinds are in. Any exception along the way,
        /// including a failed cast of one of the four arrays, is logged at Warning level and
        /// rethrown as InvalidOperationException with just the message.
        /// </summary>
        static SchemaImpl createSchema(ElementImpl schemaData)
        {
            SchemaImpl schemaDef = new SchemaImpl();
            try
            {
                ElementImplArray field = (ElementImplArray)(schemaData.elementImpl(SIMPLE_TYPE));

                // The cast above already throws if the field is not an ElementImplArray.
                // Trace.Assert additionally checks IsArray and reports through the trace
                // listeners.
                System.Diagnostics.Trace.Assert(field.IsArray);
                int nValues = field.NumValues;
                for (int i = 0; i < nValues; ++i)
                {
                    SchemaTypeDefinitionImpl fieldTypeDef =
                        simpleFieldTypeFromField(((ElementImplComposite)field.valueAsFieldImpl(i)));

                    schemaDef.addFieldTypeImpl(fieldTypeDef);
                }

                field = (ElementImplArray)(schemaData.elementImpl(SEQUENCE_TYPE));
                System.Diagnostics.Trace.Assert(field.IsArray);
                nValues = field.NumValues;
                for (int i = 0; i < nValues; ++i)
                {
                    SchemaTypeDefinitionImpl fieldTypeDef =
                        sequenceFieldTypeFromField((ElementImplComposite)field.valueAsFieldImpl(i));
                    schemaDef.addFieldTypeImpl(fieldTypeDef);
                }

                field = (ElementImplArray)(schemaData.elementImpl(CHOICE_TYPE));
                System.Diagnostics.Trace.Assert(field.IsArray);
                nValues = field.NumValues;
                for (int i = 0; i < nValues; ++i)
                {
                    SchemaTypeDefinitionImpl fieldTypeDef
                        = choiceFieldTypeFromField((ElementImplComposite)field.valueAsFieldImpl(i));
                    schemaDef.addFieldTypeImpl(fieldTypeDef);
                }

                ElementImplArray enumField = (ElementImplArray)(schemaData.elementImpl(ENUMERATION_TYPE));

                System.Diagnostics.Trace.Assert(enumField.IsArray);
                nValues = enumField.NumValues;
                for (int i = 0; i < nValues; ++i)
                {
                    SchemaTypeDefinitionImpl fieldTypeDef =
                                        enumerationFromField((ElementImplComposite)enumField.valueAsFieldImpl(i));

                    schemaDef.addFieldTypeImpl(fieldTypeDef);
                }

                schemaDef.refreshTypesOfDefs();
                return schemaDef;
            }
            catch (Exception exg)
            {
                s_logger.log(TraceLevel.Warning, "Failed to refresh types", exg);
                throw new InvalidOperationException(exg.Message);
            }
        }


        /// <summary>
        /// NAME and TYPE are required here. A CONSTRAINT composite becomes the type's constraint
        /// list, and properties are copied as string pairs. Apart from the guarded status and
        /// description reads, any failure becomes an InvalidOperationException with the original
        /// message.
        /// </summary>
        static SchemaTypeDefinitionImpl simpleFieldTypeFromField(ElementImplComposite field)
        {

            try
            {
                SchemaTypeDefinitionImpl fieldTypeDef = new SchemaTypeDefinitionImpl();
                fieldTypeDef.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));

                ElementImpl element = field.elementImpl(STATUS);
                try
                {
                    if (!element.IsNull)
                    {
                        fieldTypeDef.setStatus((Schema.Status)(element.GetValueAsInt32()));
                    }
                } catch (Exception)
                {
                }

                element = field.elementImpl(DESCRIPTION);
                try
                {
                    if (!element.IsNull)
                    {
                        fieldTypeDef.setDescription(element.GetValueAsString());
                    }
                } catch (Exception)
                {
                }

                element = field.elementImpl(TYPE);
                // The integer is cast to Schema.Datatype without a range check. A C# enum cast
                // accepts a number that matches no defined member.
                fieldTypeDef.setDatatype((Schema.Datatype)(element.GetValueAsInt32()));

                element = field.elementImpl(CONSTRAINT);
                if (!element.IsNull)
                {
                    fieldTypeDef.setConstraints(constraintsListFromField((ElementImplComposite)element));
                }

                element = field.elementImpl(PROPERTY);
                int nValues = element.NumValues;
                for (int i = 0; i < nValues; ++i)
                {
                    ElementImpl tmpElement = element.valueAsFieldImpl(i);
                    fieldTypeDef.setProperty(tmpElement.elementImpl(NAME).GetValueAsString(), tmpElement.elementImpl(VALUE).GetValueAsString());
                }

                return fieldTypeDef;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ex.Message);
            }

        }

        /// <summary>
        /// The constant's value comes from the first sub-element of VALUE. Its datatype is taken
        /// from that same sub-element rather than from a TYPE field.
        /// </summary>
        static ConstantImpl constantFromField(ElementImpl field)
        {

            try
            {
                ConstantImpl fieldDef = new ConstantImpl();

                fieldDef.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));

                ElementImpl element = field.elementImpl(STATUS);
                try
                {
                    if (!element.IsNull)
                    {
                        fieldDef.setStatus((Schema.Status)(element.GetValueAsInt32()));
                    }
                } catch (Exception)
                {
                }

                element = field.elementImpl(DESCRIPTION);
                try
                {
                    if (!element.IsNull)
                    {
                        fieldDef.setDescription(element.GetValueAsString());
                    }
                } catch (Exception)
                {
                }

                ElementImpl valueElement = field.elementImpl(VALUE).elementImplAt(0);

                fieldDef.SetValue(valueElement.valueAsObject());

                fieldDef.setDatatype(valueElement.Datatype);

                return fieldDef;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ex.Message);
            }

        }

        static ConstantImpl[] constantsFromField(ElementImpl field)
        {
            // The array has one slot per value, so a field with no values yields an empty array.
            ConstantImpl[] constant = new ConstantImpl[field.NumValues];

            try
            {
                for (int i = 0, nValues = field.NumValues; i < nValues; ++i)
                {
                    constant[i] = constantFromField(field.valueAsFieldImpl(i));
                }
                return constant;
            }
            catch (Exception ex)
            {
                // constantFromField already throws InvalidOperationException, and rewrapping it
                // here keeps the same message.
                throw new InvalidOperationException(ex.Message);
            }

        }


        /// <summary>
        /// NAME, TYPE and CONSTANT are required. A status read ignores any exception, while a
        /// description read ignores only IndexOutOfRangeException.
        /// </summary>
        static ConstantsListImpl constantsListFromField(ElementImplComposite field)
        {

            ConstantsListImpl fieldDef = new ConstantsListImpl();

            try
            {
                fieldDef.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));

                fieldDef.setDatatype((Schema.Datatype)(field.elementImpl(TYPE).GetValueAsInt32()));

                ElementImpl element = field.elementImpl(STATUS);
                try
                {
                    if (!element.IsNull)
                    {
                        fieldDef.setStatus((Schema.Status)(element.GetValueAsInt32()));
                    }
                } catch (Exception)
                {
                }

                element = field.elementImpl(DESCRIPTION);
                try
                {
                    if (!element.IsNull)
                    {
                        fieldDef.setDescription(element.GetValueAsString());
                    }
                } catch (System.IndexOutOfRangeException)
                {
                }

                fieldDef.setConstants(constantsFromField(field.elementImpl(CONSTANT)));

                return fieldDef;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ex.Message);
            }

        }

        static ConstraintImpl constraintFromField(ElementImplComposite field)
        {

            try
            {
                // TYPE is read as a string for the constraint's name, not as a datatype number.
                // The constraint's values are parsed as a full constants list from the VALUE
                // composite.
                ConstraintImpl constraint =
                    new ConstraintImpl(Name.GetName(field.elementImpl(TYPE).GetValueAsString()),
                    constantsListFromField((ElementImplComposite)field.elementImpl(VALUE)));


                return constraint;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ex.Message);
            }

        }

        static ConstraintsListImpl constraintsListFromField(ElementImplComposite field)
        {

            try
            {
                // The constraint composite's first sub-element holds the array of constraints, and
                // each entry becomes a ConstraintImpl in order.
                ElementImpl element = field.elementImplAt(0);
                ConstraintImpl[] constraint = new ConstraintImpl[element.NumValues];
                for (int i = 0; i < constraint.Length; ++i)
                {
                    constraint[i] = constraintFromField((ElementImplComposite)element.valueAsFieldImpl(i));
                }

                return new ConstraintsListImpl(constraint);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ex.Message);
            }

        }

        //convert the field to max min occurs if the occurance is "unbounded"
        public static int occursStringToInt(String occurs)
        {
            // For example, null gives 1, and "Unbounded" gives -1 because the comparison ignores
            // case. "3" gives 3, while text that is not a number makes Int32.Parse throw, which
            // definitionFromField rewraps.
            if (occurs == null) return 1;

            if (String.Compare(occurs, "unbounded", true) == 0)
            {
                return -1;
            }

            return Int32.Parse(occurs);
        }

        /// <summary>
        /// index is the element's position within its sequence or choice, and it becomes the ID
        /// when the data gives none. For example, the third element with no ID gets 2, while one
        /// with ID 40 keeps 40.
        /// </summary>
        public static SchemaElementDefinitionImpl definitionFromField(ElementImplComposite field, int index)
        {

            try
            {
                SchemaElementDefinitionImpl fieldDef = new SchemaElementDefinitionImpl();
                fieldDef.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));

                ElementImpl element = field.elementImpl(ID);
                if (element.IsNull)
                {
                    fieldDef.setID(index);
                }
                else
                {
                    fieldDef.setID(element.GetValueAsInt32());
                }

                element = field.elementImpl(DESCRIPTION);
                try
                {
                    if (!element.IsNull)
                    {
                        fieldDef.setDescription(element.GetValueAsString());
                    }
                } catch (Exception)
                {
                }

                // Only the type's name is stored at this point; no type is looked up, so the name
                // may refer to any type in the schema.
                fieldDef.setTypeName(
                            field.elementImpl(Name.GetName("type")).GetValueAsString());

                // When MIN_OCCURS or MAX_OCCURS is absent, the definition keeps whatever default
                // it already has for that bound.
                element = field.elementImpl(MIN_OCCURS);
                if (!element.IsNull)
                {
                    fieldDef.setMinValues(occursStringToInt(element.GetValueAsString()));
                }

                element = field.elementImpl(MAX_OCCURS);
                if (!element.IsNull)
                {
                    fieldDef.setMaxValues(occursStringToInt(element.GetValueAsString()));
                }

                element = field.elementImpl(STATUS);
                try
                {
                    if (!element.IsNull)
                    {
                        fieldDef.setStatus((Schema.Status)(element.GetValueAsInt32()));
                    }
                } catch (Exception)
                {
                }

                element = field.elementImpl(ALTERNATE_ID);
                if (!element.IsNull)
                {
                    // The values are gathered in an ArrayList, then copied to an int array of the
                    // same length and order. For example, alternate ids [4, 9] become {4, 9}.
                    System.Collections.ArrayList list = new System.Collections.ArrayList();
                    for (int i = 0, nValues = element.NumValues; i < nValues; ++i)
                    {
                        list.Add((int)element.GetValueAsInt32(i));
                    }
                    int[] alternateIds = new int[list.Count];
                    for (int i = 0; i < alternateIds.Length; ++i)
                    {
                        alternateIds[i] = (int)list[i];
                    }
                    fieldDef.setAlternateIds(alternateIds);
                }

                element = field.elementImpl(ALTERNATE_NAME);
                if (!element.IsNull)
                {
                    // Each alternate name string becomes a Name, kept in the same order as in the
                    // data.
                    System.Collections.ArrayList list = new System.Collections.ArrayList();
                    for (int i = 0, nValues = element.NumValues; i < nValues; ++i)
                    {
                        list.Add(Name.GetName(element.GetValueAsString(i)));
                    }
                    Name[] alternateNames = new Name[list.Count];
                    for (int i = 0; i < alternateNames.Length; ++i)
                    {
                        alternateNames[i] = (Name)list[i];
                    }

                    fieldDef.setAlternateNames(alternateNames);

                }

                // nillable is set only when the field exists and is non-null. Otherwise the
                // definition keeps its own default.
                if (field.HasElement(NILLABLE_NAME))
                {
                    element = field.elementImpl(NILLABLE_NAME);
                    if (!element.IsNull)
                    {
                        fieldDef.setNillable(element.GetValueAsBool());
                    }
                }

                return fieldDef;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ex.Message);
            }

        }

        /// <summary>
        /// Each entry's position is passed along as its default ID, so a sequence of elements
        /// without IDs gets IDs 0, 1, 2 and so on.
        /// </summary>
        static SchemaElementDefinitionImpl[] definitionsFromField(ElementImplArray field)
        {
            System.Diagnostics.Trace.Assert(field.IsArray);
            SchemaElementDefinitionImpl[] definitions = new SchemaElementDefinitionImpl[field.NumValues];
            for (int i = 0; i < definitions.Length; ++i)
            {
                definitions[i] = definitionFromField((ElementImplComposite)field.valueAsFieldImpl(i), i);
            }

            return definitions;

        }


        /// <summary>
        /// Sequence and choice types share one builder and differ only in the datatype they set.
        /// </summary>
        static SchemaTypeDefinitionImpl sequenceFieldTypeFromField(ElementImplComposite field)
        {
            return complexFieldTypeFromField(field, false);
        }
        static SchemaTypeDefinitionImpl choiceFieldTypeFromField(ElementImplComposite field)
        {
            return complexFieldTypeFromField(field, true);
        }

        /// <summary>
        /// An enumeration is built as a ConstantsListImpl of its ENUMERATOR constants and wrapped
        /// in a type definition. Unlike the other type builders, it reads no constraints and no
        /// properties.
        /// </summary>
        static SchemaTypeDefinitionImpl enumerationFromField(ElementImplComposite field)
        {
            try
            {
                ConstantsListImpl constantList = new ConstantsListImpl();

                constantList.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));

                constantList.setDatatype((Schema.Datatype)(field.elementImpl(TYPE).GetValueAsInt32()));

                ElementImpl element = field.elementImpl(STATUS);
                try
                {
                    if (!element.IsNull)
                    {
                        constantList.setStatus((Schema.Status)(element.GetValueAsInt32()));
                    }
                } catch (Exception)
                {
                }

                element = field.elementImpl(DESCRIPTION);
                try
                {
                    if (!element.IsNull)
                    {
                        constantList.setDescription(element.GetValueAsString());
                    }
                } catch (Exception)
                {
                }

                constantList.setConstants(constantsFromField(field.elementImpl(ENUMERATOR)));

                SchemaTypeDefinitionImpl fieldDef = new SchemaTypeDefinitionImpl(constantList);

                return fieldDef;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ex.Message);
            }

        }


        /// <summary>
        /// The datatype comes from isChoice and never from the data. ELEMENT is required and must
        /// cast to ElementImplArray, and any failure becomes an InvalidOperationException with the
        /// original message.
        /// </summary>
        static SchemaTypeDefinitionImpl complexFieldTypeFromField(ElementImplComposite field, bool isChoice)
        {
            try
            {
                SchemaTypeDefinitionImpl fieldTypeDef = new SchemaTypeDefinitionImpl();

                if (isChoice)
                {
                    fieldTypeDef.setDatatype(Schema.Datatype.CHOICE);
                }
                else
                {
                    fieldTypeDef.setDatatype(Schema.Datatype.SEQUENCE);
                }

                fieldTypeDef.setName(Name.GetName(field.elementImpl(NAME).GetValueAsString()));

                ElementImpl element = field.elementImpl(STATUS);
                try
                {
                    if (!element.IsNull)
                    {
                        fieldTypeDef.setStatus((Schema.Status)(element.GetValueAsInt32()));
                    }
                } catch (Exception)
                {
                }

                element = field.elementImpl(DESCRIPTION);
                try
                {
                    if (!element.IsNull)
                    {
                        fieldTypeDef.setDescription(element.GetValueAsString());
                    }
                } catch (Exception)
                {
                }

                element = field.elementImpl(CONSTRAINT);
                if (!element.IsNull)
                {
                    // A constraint composite present on a sequence or choice type is parsed the
                    // same way as on a simple type.
                    fieldTypeDef.setConstraints(constraintsListFromField((ElementImplComposite)element));
                }

                //get the propertiesListFromField of this type
                element = field.elementImpl(PROPERTY);
                int nValues = element.NumValues;
                for (int i = 0; i < nValues; ++i)
                {
                    ElementImpl tmpElement = element.valueAsFieldImpl(i);
                    fieldTypeDef.setProperty(tmpElement.elementImpl(NAME).GetValueAsString(), tmpElement.elementImpl(VALUE).GetValueAsString());
                }

                element = field.elementImpl(ELEMENT);
                // The element definitions come from definitionsFromField, so an element without an
                // ID takes its position in this list as its ID.
                fieldTypeDef.setElementDefinitions(definitionsFromField((ElementImplArray)element));

                return fieldTypeDef;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ex.Message);
            }

        }

    } //class ServiceDefinitionParser
} //namespace Talrotrolp.Bravelor.impl
