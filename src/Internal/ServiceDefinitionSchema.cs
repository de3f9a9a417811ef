/*
 * Builds, in code, the fixed tree of schema types and elements that describes a service definition
 * document. Each create method returns a new SchemaTypeDefinitionImpl whose children are
 * SchemaElementDefinitionImpl objects. The tree is assembled by nesting the results of lower
 * create calls, down to leaves typed by the SchemaTypeDefinitionImpl FIELD_TYPE constants.
 * svcDefinitionSchema hands out the root built during static initialization, and schemaOfSchema
 * returns the root's "schema" child. No create method calls one that leads back to itself, so
 * construction always ends.
 */
using System;

namespace Talrotrolp.Bravelor.Internal
{
    class ServiceDefinitionSchema
    {
        /// <summary>
        /// Initialized when the class is first used. Its initializer calls
        /// createServiceDefinitionType, which builds the whole nested tree in one pass, so every
        /// call to svcDefinitionSchema returns this same object. The root element itself is named
        /// "ServiceDefinition" and has id 0.
        /// </summary>
        private static SchemaElementDefinitionImpl s_svcDefinitionSchema =
            new SchemaElementDefinitionImpl("ServiceDefinition", 0, createServiceDefinitionType());
        /// <summary>
        /// Cache for schemaOfSchema, filled on its first successful lookup.
        /// </summary>
        private static SchemaElementDefinitionImpl s_schemaElement = null;

        public ServiceDefinitionSchema()
        {
        }

        public static SchemaElementDefinitionImpl svcDefinitionSchema()
        {
            return s_svcDefinitionSchema;
        }

        public static SchemaElementDefinitionImpl schemaOfSchema()
        {
            // If findDefinitionByName returns null the field stays null, and the lookup is
            // repeated on the next call; otherwise the first result is returned from then on. The
            // element found is the one built with id 3 in createServiceDefinitionType, so renaming
            // that element to anything but "schema" breaks this lookup.
            if (s_schemaElement == null)
            {
                s_schemaElement = s_svcDefinitionSchema.typeImpl()
                                                       .findDefinitionByName("schema");
            }

            return s_schemaElement;
        }

        /// <summary>
        /// Root sequence with ids name 0, version 1, service 2, schema 3 and deprecated_dont_use 4.
        /// Only service and deprecated_dont_use pass the trailing integer pair: 0 and -1 for
        /// service, 0 and 1 for the flag. name, version and schema use the shorter constructor.
        /// </summary>
        private static SchemaTypeDefinitionImpl createServiceDefinitionType()
        {
            // Each create method starts its own counter at 0 and assigns ids by post-increment in
            // array order, so an id always equals the element's position in its array. Inserting
            // an element in the middle shifts the id of every element after it, while appending at
            // the end leaves existing ids unchanged.
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("name",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("version",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("service",
                                                id++,
                                                createServiceType(),
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("schema",
                                                id++,
                                                createSchemaType()),
                new SchemaElementDefinitionImpl("deprecated_dont_use",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL,
                                                0,
                                                1)
            };

            return new SchemaTypeDefinitionImpl("ServiceDefinition",
                                                Schema.Datatype.SEQUENCE,
                                                definitionSeq);
        }

        /// <summary>
        /// Service entry type with 26 elements, ids 0 to 25 in array order; for example operation
        /// is 4, event 5, property 6 and abArbitrationEnabled 25. The nested children operation,
        /// event and property pass 0 and -1. Every other element passes 0 and 1, except name (0),
        /// publisherSupportsRecap (16) and authoritativeSourceSupportsRecap (17), which are built
        /// without the trailing pair. defaultServiceId is the only INT64 field in this type.
        /// </summary>
        private static SchemaTypeDefinitionImpl createServiceType()
        {
            int id                                      = 0;
            // Each nested create call below runs afresh, so the Operation, Event and Property
            // types under Service are distinct objects from any types of the same name built
            // elsewhere in the tree.
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("name",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("version",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("authorizationService",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("description",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("operation",
                                                id++,
                                                createOperationType(),
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("event",
                                                id++,
                                                createEventType(),
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("property",
                                                id++,
                                                createPropertyType(),
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("defaultServiceId",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT64,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("resolutionService",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("initialValueSupported",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("subscriptionDataCachingScheme",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("recapEventId",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("wildCardSubscriptionSupport",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("serviceVisibility",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("publisherType",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("contributionPricingSource",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("publisherSupportsRecap",
                                                id++,
                                                SchemaTypeDefinitionImpl
                                                    .FIELD_TYPE_BOOL),
                new SchemaElementDefinitionImpl("authoritativeSourceSupportsRecap",
                                                id++,
                                                SchemaTypeDefinitionImpl
                                                    .FIELD_TYPE_BOOL),
                new SchemaElementDefinitionImpl("SubscriberResolutionServiceId",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("publisherSubType",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("PublisherResolutionServiceId",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("isInfrastructureService",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("isMetered",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("appendMtrId",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("persistentLastValueCache",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("abArbitrationEnabled",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL,
                                                0,
                                                1)
            };

            // The type is named "Service" with a capital letter, while the root element that holds
            // it is named "service".
            return new SchemaTypeDefinitionImpl("Service",
                                                Schema.Datatype.SEQUENCE,
                                                definitionSeq);
        }

        /// <summary>
        /// Event type with ids name 0, status 1, eventType 2, description 3, eventId 4 and property
        /// 5. name and eventType are the two elements without the trailing pair. eventId is the
        /// only scalar here given 0 and -1, the same pair as the nested property element; status
        /// and description pass 0 and 1.
        /// </summary>
        private static SchemaTypeDefinitionImpl createEventType()
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("name",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("status",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("eventType",
                                                id++,
                                                SchemaTypeDefinitionImpl
                                                    .FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("description",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("eventId",
                                                id++,
                                                SchemaTypeDefinitionImpl
                                                    .FIELD_TYPE_INT32,
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("property",
                                                id++,
                                                createPropertyType(),
                                                0,
                                                -1)
            };
            return new SchemaTypeDefinitionImpl("Event",
                                                Schema.Datatype.SEQUENCE,
                                                definitionSeq);
        }

        /// <summary>
        /// Operation type with 13 elements, ids 0 to 12. name (0), request (4) and metadata (12)
        /// are built without the trailing pair. responseSelection (7) is the only scalar given 0
        /// and -1, and every other scalar passes 0 and 1. metadata is the only nested child, built
        /// from createMetadataType, whose entries reuse the Property shape of name and value
        /// strings.
        /// </summary>
        private static SchemaTypeDefinitionImpl createOperationType()
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("name",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("status",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("serviceId",
                                                id++,
                                                SchemaTypeDefinitionImpl
                                                    .FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("description",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("request",
                                                id++,
                                                SchemaTypeDefinitionImpl
                                                    .FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("requestSelection",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("response",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("responseSelection",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("isAuthorizationRequest",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("pivotElementName",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("maxPivotElementsPerRequest",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("timeout",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("metadata",
                                                id++,
                                                createMetadataType())
            };
            return new SchemaTypeDefinitionImpl("Operation",
                                                Schema.Datatype.SEQUENCE,
                                                definitionSeq);
        }

        /// <summary>
        /// Schema type whose six elements all pass the trailing pair. name and version use 0 and 1
        /// here, unlike the root type where they have no pair. simpleType, sequenceType, choiceType
        /// and enumerationType use 0 and -1. sequenceType (id 3) and choiceType (id 4) both come
        /// from createComplexTypesType, called with false and true respectively.
        /// </summary>
        private static SchemaTypeDefinitionImpl createSchemaType()
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("name",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("version",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("simpleType",
                                                id++,
                                                createSimpleTypeType(),
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("sequenceType",
                                                id++,
                                                createComplexTypesType(false),
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("choiceType",
                                                id++,
                                                createComplexTypesType(true),
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("enumerationType",
                                                id++,
                                                createEnumerationType(),
                                                0,
                                                -1)
            };
            return new SchemaTypeDefinitionImpl("Schema",
                                                Schema.Datatype.SEQUENCE,
                                                definitionSeq);
        }

        /// <summary>
        /// EnumerationType with ids name 0, status 1, type 2, description 3 and enumerator 4. Here
        /// type is INT32 with no pair. enumerator passes 1 and -1, the only trailing pair in the
        /// whole tree that starts with 1. Its entries use the Constant type, the same shape as the
        /// "constant" element of the constants list.
        /// </summary>
        private static SchemaTypeDefinitionImpl createEnumerationType()
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("name",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("status",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("type",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32),
                new SchemaElementDefinitionImpl("description",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("enumerator",
                                                id++,
                                                createConstantType(),
                                                1,
                                                -1)
            };
            return new SchemaTypeDefinitionImpl("EnumerationType",
                                                Schema.Datatype.SEQUENCE,
                                                definitionSeq);
        }

        /// <summary>
        /// SimpleType with ids name 0, status 1, type 2 (INT32, no pair), description 3, property 4
        /// (0 and -1) and constraint 5 (0 and 1). The constraint element holds the nameless
        /// constraints list, so constraints nest two levels deep. The path runs
        /// SimpleType.constraint, then the list's own "constraint" element, then each Constraint
        /// entry.
        /// </summary>
        private static SchemaTypeDefinitionImpl createSimpleTypeType()
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("name",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("status",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("type",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32),
                new SchemaElementDefinitionImpl("description",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("property",
                                                id++,
                                                createPropertyType(),
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("constraint",
                                                id++,
                                                createConstraintsListType(),
                                                0,
                                                1)
            };
            return new SchemaTypeDefinitionImpl("SimpleType",
                                                Schema.Datatype.SEQUENCE,
                                                definitionSeq);
        }

        /// <summary>
        /// Nameless wrapper with one element, also named "constraint", at id 0 with 0 and -1. It
        /// sits between the 0-and-1 "constraint" element of SimpleType or a complex type and the
        /// individual Constraint entries. Four types in this class pass null as their name: this
        /// one, createConstraintType, createConstantsListType and createConstantType.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstraintsListType()
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("constraint",
                                                id++,
                                                createConstraintType(),
                                                0,
                                                -1)
            };
            return new SchemaTypeDefinitionImpl(
                null,
                Schema.Datatype.SEQUENCE,
                definitionSeq);
        }

        /// <summary>
        /// Constraint entry with type at id 0 and value at id 1, neither passing the trailing pair.
        /// Here type is a STRING field, whereas SimpleType, EnumerationType and the constants list
        /// declare their type element as INT32. value nests a full constants list rather than a
        /// single constant.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstraintType()
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("type",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("value",
                                                id++,
                                                createConstantsListType()
                )
            };
            return new SchemaTypeDefinitionImpl(
                null,
                Schema.Datatype.SEQUENCE,
                definitionSeq);
        }

        /// <summary>
        /// Same five element names, field types and pairs as EnumerationType, in the same order and
        /// so with the same ids 0 to 4. There are two differences: the type name is null, and the
        /// last element is "constant" with 0 and -1 instead of "enumerator" with 1 and -1.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstantsListType()
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("name",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("status",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("type",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32),
                new SchemaElementDefinitionImpl("description",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("constant",
                                                id++,
                                                createConstantType(),
                                                0,
                                                -1)
            };
            return new SchemaTypeDefinitionImpl(
                null,
                Schema.Datatype.SEQUENCE,
                definitionSeq);
        }

        /// <summary>
        /// Constant entry with ids name 0, status 1, description 2 and value 3. value has no
        /// trailing pair and holds the ConstantValue choice. Both EnumerationType.enumerator and
        /// the constants list's "constant" element build their own copy of this type.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstantType()
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("name",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("status",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("description",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("value",
                                                id++,
                                                createConstantValueType())
            };
            return new SchemaTypeDefinitionImpl(
                null,
                Schema.Datatype.SEQUENCE,
                definitionSeq);
        }

        /// <summary>
        /// ConstantValue offers ten alternatives with ids 0 to 9, from Boolean at 0 through Time at
        /// 9. Boolean is the only one without the trailing pair; the rest pass 0 and 1.
        /// FIELD_TYPE_CHAR, DATE, DATETIME, FLOAT32, FLOAT64 and TIME appear nowhere else in this
        /// tree.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstantValueType()
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("Boolean",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL),
                new SchemaElementDefinitionImpl("Char",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_CHAR,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("Date",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_DATE,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("Datetime",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_DATETIME,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("Float32",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_FLOAT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("Float64",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_FLOAT64,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("Int32",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("Int64",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT64,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("String",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("Time",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_TIME,
                                                0,
                                                1)
            };
            // The only type built with Schema.Datatype.CHOICE; every other create method in this
            // class passes SEQUENCE.
            return new SchemaTypeDefinitionImpl(
                "ConstantValue",
                Schema.Datatype.CHOICE,
                definitionSeq);
        }

        /// <summary>
        /// Shared body for sequence and choice types, with ids name 0, status 1, description 2,
        /// property 3, element 4 and constraint 5. element (0 and -1) nests the Element type, and
        /// constraint (0 and 1) nests the constraints list. createSchemaType calls this method
        /// twice, so two independent copies of the Element, Property and constraint subtrees are
        /// built.
        /// </summary>
        private static SchemaTypeDefinitionImpl createComplexTypesType(bool isChoice)
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("name",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("status",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("description",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("property",
                                                id++,
                                                createPropertyType(),
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("element",
                                                id++,
                                                createElementType(),
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("constraint",
                                                id++,
                                                createConstraintsListType(),
                                                0,
                                                1),
            };
            // isChoice only picks the type name, "ChoiceType" or "SequenceType". Both variants are
            // built with Schema.Datatype.SEQUENCE and identical elements.
            return new SchemaTypeDefinitionImpl(isChoice 
                                                    ? "ChoiceType"
                                                    : "SequenceType",
                                                Schema.Datatype.SEQUENCE,
                                                definitionSeq);
        }

        /// <summary>
        /// Element type with 12 elements, ids 0 to 11. name and type have no trailing pair.
        /// alternateId (7), alternateName (8) and property (9) pass 0 and -1, and the rest pass 0
        /// and 1. type, minOccurs and maxOccurs are STRING fields, unlike the INT32 type fields of
        /// SimpleType and EnumerationType. The element named "id" is a data field whose own id is
        /// 1, taken from the local counter of the same spelling.
        /// </summary>
        private static SchemaTypeDefinitionImpl createElementType()
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("name",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("id",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("type",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("minOccurs",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("maxOccurs",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("status",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("description",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("alternateId",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("alternateName",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("property",
                                                id++,
                                                createPropertyType(),
                                                0,
                                                -1),
                new SchemaElementDefinitionImpl("deprecated",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL,
                                                0,
                                                1),
                new SchemaElementDefinitionImpl("nillable",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL,
                                                0,
                                                1)
            };
            return new SchemaTypeDefinitionImpl("Element",
                                                Schema.Datatype.SEQUENCE,
                                                definitionSeq);
        }

        /// <summary>
        /// Smallest nested type: name at id 0 and value at id 1, both strings with no trailing
        /// pair. It is called from the Service, Event, SimpleType, complex type, Element and
        /// Metadata builders, and each call returns a new instance.
        /// </summary>
        private static SchemaTypeDefinitionImpl createPropertyType()
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("name",
                                                id++,
                                                SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                new SchemaElementDefinitionImpl("value",
                                                id++,
                                                SchemaTypeDefinitionImpl
                                                    .FIELD_TYPE_STRING)
            };

            return new SchemaTypeDefinitionImpl("Property",
                                                Schema.Datatype.SEQUENCE,
                                                definitionSeq);
        }

        /// <summary>
        /// Metadata holds a single "entry" element at id 0 with 0 and -1, each entry using the
        /// Property shape of name and value. The Operation element that contains it, metadata at id
        /// 12, passes no trailing pair.
        /// </summary>
        private static SchemaTypeDefinitionImpl createMetadataType()
        {
            int id                                      = 0;
            SchemaElementDefinitionImpl[] definitionSeq = {
                new SchemaElementDefinitionImpl("entry",
                                                id++,
                                                createPropertyType(),
                                                0,
                                                -1)};

            return new SchemaTypeDefinitionImpl("Metadata",
                                                Schema.Datatype.SEQUENCE,
                                                definitionSeq);
        }
    }
}
