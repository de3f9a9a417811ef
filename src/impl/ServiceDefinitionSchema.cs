/*
 * Builds an in-memory description of the service-definition format: a root element named
 * "ServiceDefinition" whose type comes from a tree of private factory methods, each returning a
 * SchemaTypeDefinitionImpl made of ordered SchemaElementDefinitionImpl children. The root is
 * stored in a static field that is set before any static member is used, and svcDefinitionSchema
 * hands back that same instance on every call. schemaOfSchema looks up the root type's "schema"
 * child on its first call and caches it. The factories call each other top-down: service
 * definition to service, then to operation, event and property; schema to simple, sequence, choice
 * and enumeration types. Each call creates new objects, so shared shapes such as Property exist as
 * separate copies under each parent.
 */
using System;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// Has only static members, and all of its schema state lives in the two static fields at the
    /// end of the class.
    /// </summary>
    internal class ServiceDefinitionSchema
    {
        /// <summary>
        /// Every caller receives the same root element, named "ServiceDefinition" at position 0,
        /// which is built during static initialisation rather than copied per call.
        /// </summary>
        public static SchemaElementDefinitionImpl svcDefinitionSchema()
        {
            // The field initialiser has already run before this line can execute, so no null check
            // is needed here, unlike in schemaOfSchema.
            return s_svcDefinitionSchema;
        }

        /// <summary>
        /// Returns the "schema" child of the ServiceDefinition type, which sits at position 3 there
        /// and whose type is built by createSchemaType.
        /// </summary>
        public static SchemaElementDefinitionImpl schemaOfSchema()
        {
            // The search runs only while the cache is null. If findDefinitionByName ever yielded
            // null, the field would stay null and the search would repeat on the next call.
            if (s_schemaElement == null)
            {
                // The child is found by name through the root's typeImpl(), so renaming the
                // "schema" entry in createServiceDefinitionType would break this lookup.
                s_schemaElement 
                = s_svcDefinitionSchema.typeImpl().findDefinitionByName("schema");
            }
            return s_schemaElement;
        }

        /// <summary>
        /// Builds the root type: name and version strings, any number of "service" entries, one
        /// "schema" block and an optional "deprecated_dont_use" flag. The running counter gives
        /// name 0, version 1, service 2, schema 3 and deprecated_dont_use 4, so reordering the
        /// array entries renumbers them. Entries written without a trailing pair use whatever the
        /// three-argument constructor sets. Pairs such as 0, 1 or 0, Schema.UNBOUNDED give the
        /// lower and upper count.
        /// </summary>
        private static SchemaTypeDefinitionImpl createServiceDefinitionType()
        {
            // The post-increment hands out 0, 1, 2 and so on in array order, because C# evaluates
            // array-initialiser elements left to right. Every factory below relies on this.
            int position = 0;

            // The createServiceType and createSchemaType calls run while this array is being
            // filled, so the whole subtree exists before this SEQUENCE type is constructed.
            return new SchemaTypeDefinitionImpl(
                "ServiceDefinition",
                Schema.Datatype.SEQUENCE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "name", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "version", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "service", position++, createServiceType(),
                        0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "schema", position++, createSchemaType()),
                    new SchemaElementDefinitionImpl(
                        "deprecated_dont_use", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL,
                        0, 1),
                });
        }

        /// <summary>
        /// The Service type has 19 elements at positions 0 to 18. Only name, publisherSupportsRecap
        /// and authoritativeSourceSupportsRecap are written without a bound pair. Operation, event
        /// and property may repeat without limit, and the other thirteen take 0, 1. The last entry,
        /// SubscriberResolutionServiceId, gets 18, so an element appended after it would get 19.
        /// </summary>
        private static SchemaTypeDefinitionImpl createServiceType()
        {
            int position = 0;

            // Each call builds fresh Operation, Event and Property types, and createEventType
            // makes another Property of its own. The Property under a service and the one under an
            // event are therefore distinct objects.
            return new SchemaTypeDefinitionImpl(
                "Service",
                Schema.Datatype.SEQUENCE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "name", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "version", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "authorizationService", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "description", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "operation", position++, createOperationType(),
                        0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "event", position++, createEventType(),
                        0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "property", position++, createPropertyType(),
                        0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "defaultServiceId", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT64, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "resolutionService", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "initialValueSupported", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "subscriptionDataCachingScheme", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "recapEventId", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "wildCardSubscriptionSupport", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "serviceVisibility", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "publisherType", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "contributionPricingSource", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "publisherSupportsRecap", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL),
                    new SchemaElementDefinitionImpl(
                        "authoritativeSourceSupportsRecap", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL),
            new SchemaElementDefinitionImpl(
                        "SubscriberResolutionServiceId", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                        0, 1),
            });
        }

        /// <summary>
        /// The Event type has positions 0 to 5. Name and eventType have no bound pair, status and
        /// description take 0, 1, and the eventId integers and property children may repeat without
        /// limit.
        /// </summary>
        private static SchemaTypeDefinitionImpl createEventType()
        {
            int position = 0;

            return new SchemaTypeDefinitionImpl(
                "Event",
                Schema.Datatype.SEQUENCE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "name", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "status", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "eventType", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "description", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "eventId", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                        0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "property", position++, createPropertyType(),
                        0, Schema.UNBOUNDED),
                });
        }

        /// <summary>
        /// The Operation type has twelve elements at positions 0 to 11. Name and request carry no
        /// bound pair, and responseSelection may repeat without limit. The other nine, including
        /// the INT32 timeout and maxPivotElementsPerRequest, take 0, 1.
        /// </summary>
        private static SchemaTypeDefinitionImpl createOperationType()
        {
            int position = 0;

            return new SchemaTypeDefinitionImpl(
                "Operation",
                Schema.Datatype.SEQUENCE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "name", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "status", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "serviceId", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                        0, 1),
                    new SchemaElementDefinitionImpl(
                        "description", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                         0, 1),
                    new SchemaElementDefinitionImpl(
                        "request", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "requestSelection", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "response", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "responseSelection", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                        0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "isAuthorizationRequest", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL, 0, 1),
                    new SchemaElementDefinitionImpl(
                       "pivotElementName", position++,
                       SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "maxPivotElementsPerRequest", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "timeout", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                });
        }

        /// <summary>
        /// The Schema block has positions 0 to 5: optional name and version, then unbounded lists
        /// of simple, sequence, choice and enumeration type definitions in that order. The
        /// sequenceType and choiceType entries share createComplexTypesType and differ only by its
        /// flag.
        /// </summary>
        private static SchemaTypeDefinitionImpl createSchemaType()
        {
            int position = 0;

            return new SchemaTypeDefinitionImpl(
                "Schema",
                Schema.Datatype.SEQUENCE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "name", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "version", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "simpleType", position++, createSimpleTypeType(),
                        0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "sequenceType", position++, createComplexTypesType(false),
                        0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "choiceType", position++, createComplexTypesType(true),
                        0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "enumerationType", position++, createEnumerationType(),
                        0, Schema.UNBOUNDED),
                });
        }

        /// <summary>
        /// Enumerator is the only element in the whole schema whose pair starts at 1, giving it a
        /// lower bound of one. Here "type" is an INT32, whereas in Element it is a string.
        /// </summary>
        private static SchemaTypeDefinitionImpl createEnumerationType()
        {
            int position = 0;

            return new SchemaTypeDefinitionImpl(
                "EnumerationType",
                Schema.Datatype.SEQUENCE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "name", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "status", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "type", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32),
                    new SchemaElementDefinitionImpl(
                        "description", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "enumerator", position++,
                        createConstantType(), 1, Schema.UNBOUNDED),
                });
        }

        /// <summary>
        /// SimpleType shares the name, status, type and description layout of EnumerationType. It
        /// adds repeatable property entries and at most one "constraint" block, whose own type
        /// holds the repeatable inner "constraint" list.
        /// </summary>
        private static SchemaTypeDefinitionImpl createSimpleTypeType()
        {
            int position = 0;

            return new SchemaTypeDefinitionImpl(
                "SimpleType",
                Schema.Datatype.SEQUENCE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "name", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "status", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "type", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32),
                    new SchemaElementDefinitionImpl(
                        "description", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "property", position++,
                        createPropertyType(), 0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "constraint", position++,
                        createConstraintsListType(), 0, 1),
                });
        }

        /// <summary>
        /// This is a nameless wrapper type (name null) with a single element. The outer
        /// "constraint" in SimpleType or in a complex type therefore holds zero or more inner
        /// "constraint" entries at position 0.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstraintsListType()
        {
            int position = 0;

            return new SchemaTypeDefinitionImpl(
                null,
                Schema.Datatype.SEQUENCE,
                     new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "constraint", position++,
                        createConstraintType(), 0, Schema.UNBOUNDED)
                     });
        }

        /// <summary>
        /// A nameless type for one constraint: a string "type" at position 0 and a "value" at
        /// position 1 whose type is a constants list. Neither has a bound pair.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstraintType()
        {
            int position = 0;

            return new SchemaTypeDefinitionImpl(
                null,
                Schema.Datatype.SEQUENCE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "type", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "value", position++,
                        createConstantsListType()),
                });
        }

        /// <summary>
        /// This nameless constants list repeats the name, status, type and description layout of
        /// EnumerationType. Its "constant" children may be absent (0, Schema.UNBOUNDED), whereas
        /// enumerators start at 1. Both use createConstantType, and each gets its own copy.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstantsListType()
        {
            int position = 0;

            return new SchemaTypeDefinitionImpl(
                null,
                Schema.Datatype.SEQUENCE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "name", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "status", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "type", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32),
                    new SchemaElementDefinitionImpl(
                        "description", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "constant", position++,
                        createConstantType(), 0, Schema.UNBOUNDED),
                });
        }

        /// <summary>
        /// A nameless constant with name, optional status and description, then one "value" whose
        /// type is the ConstantValue choice. This closes the chain from constraint, through value
        /// list and constant, down to ConstantValue.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstantType()
        {
            int position = 0;

            return new SchemaTypeDefinitionImpl(
                null,
                Schema.Datatype.SEQUENCE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "name", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "status", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "description", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "value", position++,
                        createConstantValueType()),
                });
        }

        /// <summary>
        /// This is the only type in this schema declared as Schema.Datatype.CHOICE. Its ten
        /// alternatives run from position 0 (Boolean) to 9 (Time), each carrying one primitive
        /// field type. Boolean is the only one written without a bound pair; the other nine use 0,
        /// 1.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstantValueType()
        {
            int position = 0;

            return new SchemaTypeDefinitionImpl(
                "ConstantValue",
                Schema.Datatype.CHOICE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "Boolean", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL),
                    new SchemaElementDefinitionImpl(
                        "Char", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_CHAR, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "Date", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_DATE, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "DateTime", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_DATETIME, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "Float32", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_FLOAT32, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "Float64", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_FLOAT64, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "Int32", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "Int64", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT64, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "String", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "Time", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_TIME, 0, 1),
                });
        }

        /// <summary>
        /// Shared builder for sequenceType and choiceType. isChoice only picks the type name,
        /// "ChoiceType" when true and "SequenceType" when false. The datatype stays SEQUENCE and
        /// the six elements are identical, so the two results differ in name alone.
        /// </summary>
        private static SchemaTypeDefinitionImpl createComplexTypesType(bool isChoice)
        {
            int position = 0;

            // Each call builds its own Property, Element and constraints-list types, so the
            // sequence and choice definitions share no child objects.
            return new SchemaTypeDefinitionImpl(
                isChoice ? "ChoiceType" : "SequenceType",
                Schema.Datatype.SEQUENCE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "name", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "status", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "description", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "property", position++,
                        createPropertyType(), 0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "element", position++,
                        createElementType(), 0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "constraint", position++,
                        createConstraintsListType(), 0, 1),
                });
        }

        /// <summary>
        /// The Element type has positions 0 to 11. Name and type, a string here, carry no bound
        /// pair. MinOccurs and maxOccurs are optional strings rather than integers. AlternateId,
        /// alternateName and property repeat without limit, and deprecated and nillable are
        /// optional booleans.
        /// </summary>
        private static SchemaTypeDefinitionImpl createElementType()
        {
            int position = 0;

            return new SchemaTypeDefinitionImpl(
                "Element",
                Schema.Datatype.SEQUENCE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "name", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "id", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "type", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "minOccurs", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "maxOccurs", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "status", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "description", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "alternateId", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                        0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "alternateName", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                        0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "property", position++,
                        createPropertyType(), 0, Schema.UNBOUNDED),
                    new SchemaElementDefinitionImpl(
                        "deprecated", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL, 0, 1),
                    new SchemaElementDefinitionImpl(
                        "nillable", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL, 0, 1),
                });
        }

        /// <summary>
        /// A name/value pair of strings at positions 0 and 1, both without a bound pair. It is
        /// reused by five builders: Service, Event, SimpleType, the complex types and Element.
        /// </summary>
        private static SchemaTypeDefinitionImpl createPropertyType()
        {
            int position = 0;

            return new SchemaTypeDefinitionImpl(
                "Property",
                Schema.Datatype.SEQUENCE,
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl(
                        "name", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl(
                        "value", position++,
                        SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                });
        }

        // DATA
        private static SchemaElementDefinitionImpl s_svcDefinitionSchema 
            = new SchemaElementDefinitionImpl("ServiceDefinition", 0,
            createServiceDefinitionType());
        /// <summary>
        /// This is the cache for schemaOfSchema. Static initialisers run in textual order, so it is
        /// set to null after s_svcDefinitionSchema is built and is filled on the first
        /// schemaOfSchema call.
        /// </summary>
        private static SchemaElementDefinitionImpl s_schemaElement = null;
    }

}
