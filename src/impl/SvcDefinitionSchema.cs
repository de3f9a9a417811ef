/*
 * Builds, once when the class is first initialized, a tree of schema objects that describes how a
 * service definition document is laid out, and hands out the root and its schema branch. The
 * static field initializer of s_svcDefinitionSchema calls createSvcDefinitionSchema, which calls
 * down a chain of private builders. A type builder makes a SchemaTypeDefinitionImpl, fills an
 * array of child SchemaElementDefinitionImpl entries (made inline from a name, id, field type and
 * optional bounds, or by calling the next builder down), renumbers the children by array position
 * with setID, and attaches them with setElementDefinitions. An element builder wraps such a type
 * with a Name and occurrence bounds, where -1 marks no upper limit. The builders share no objects:
 * each call returns a new subtree, and the only shared state is the static Name fields.
 */
using System;

namespace Talrotrolp.Bravelor.impl
{
    using Schema = Talrotrolp.Bravelor.Schema;

    /// <summary>
    /// All members are static and the class keeps no per-instance state; the only ways out are the
    /// two public accessors below.
    /// </summary>
    class SvcDefinitionSchema
    {
        // Helpers
        public static SchemaElementDefinitionImpl svcDefinitionSchema()
        {
            // Returns the single cached root made by the field initializer, so every caller gets
            // the same instance and a change made through it is visible to all other callers.
            return s_svcDefinitionSchema;
        }

        public static SchemaElementDefinitionImpl schemaOfSchema()
        {
            // Goes from the root element to its sequence type and searches it by s_schemaName, the
            // name that createSchemaDef gives to the root's fourth child, so the lookup depends on
            // that name staying the same in both places.
            return s_svcDefinitionSchema.typeImpl().findDefinitionImplByName(s_schemaName);
        }

        // Private Static Members
        private static Name s_ServiceDefinitionName = Name.GetName("ServiceDefinition");

        /// <summary>
        /// Lower-case names label element definitions and capitalized names label type definitions:
        /// s_serviceName goes on the element from createServiceDef, while s_ServiceName goes on the
        /// type from createServiceType, and the other pairs below follow the same pattern.
        /// </summary>
        private static Name s_serviceName = Name.GetName("service");
        private static Name s_ServiceName = Name.GetName("Service");


        private static Name s_schemaName = Name.GetName("schema");
        private static Name s_SchemaName = Name.GetName("Schema");

        private static Name s_operationName = Name.GetName("operation");
        private static Name s_OperationName = Name.GetName("Operation");

        private static Name s_eventName = Name.GetName("event");
        private static Name s_EventName = Name.GetName("Event");

        private static Name s_simpleTypeName = Name.GetName("simpleType");
        private static Name s_SimpleTypeName = Name.GetName("SimpleType");

        /// <summary>
        /// s_constantsListName and s_constantValueName hold the same text; the first names the list
        /// of constants inside a constraint, the second names the choice element inside each
        /// constant, so both places use the label "value".
        /// </summary>
        private static Name s_constantsListName = Name.GetName("value");
        private static Name s_constantValueName = Name.GetName("value");
        private static Name s_constantName = Name.GetName("constant");
        private static Name s_constraintName = Name.GetName("constraint");
        private static Name s_ConstantValueName = Name.GetName("ConstantValue");
        private static Name s_constraintTypeName = Name.GetName("valueConstraint");
        private static Name s_ConstraintTypeName = Name.GetName("ConstraintType");

        private static Name s_sequenceTypeName = Name.GetName("sequenceType");
        private static Name s_SequenceTypeName = Name.GetName("SequenceType");
        private static Name s_choiceTypeName = Name.GetName("choiceType");
        private static Name s_ChoiceTypeName = Name.GetName("ChoiceType");
        private static Name s_elementName = Name.GetName("element");
        private static Name s_ElementName = Name.GetName("Element");

        private static Name s_enumerationName = Name.GetName("enumerationType");
        private static Name s_EnumerationName = Name.GetName("EnumerationType");
        private static Name s_enumeratorName = Name.GetName("enumerator");

        private static Name s_propertyName = Name.GetName("property");
        private static Name s_PropertyName = Name.GetName("Property");

        /// <summary>
        /// C# runs static field initializers in textual order, and this one calls builders that
        /// read the Name fields above. It must stay below all of them; if it were moved above,
        /// those fields would still be null when setName is called during the build.
        /// </summary>
        private static SchemaElementDefinitionImpl s_svcDefinitionSchema = 
                                        createSvcDefinitionSchema();

        /// <summary>
        /// Makes the root element, named ServiceDefinition, whose type is an unnamed SEQUENCE with
        /// five children: name, version, service, schema and property. The root element gets no
        /// bounds; only its children carry them.
        /// </summary>
        private static SchemaElementDefinitionImpl createSvcDefinitionSchema()
        {
            // Create SvcDefinitionImpl type
            SchemaTypeDefinitionImpl typeSvcDefImpl = new SchemaTypeDefinitionImpl();
            typeSvcDefImpl.setDatatype(Schema.Datatype.SEQUENCE);
            // name and version use the three-argument constructor, so no bounds are passed for
            // them here. The built children bring their own bounds: service 0 to unbounded, schema
            // exactly one, property 0 to unbounded.
            SchemaElementDefinitionImpl[] svcDefElements =
                new SchemaElementDefinitionImpl[] {
                 new SchemaElementDefinitionImpl("name", 0,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                 new SchemaElementDefinitionImpl("version", 1,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                 createServiceDef(),
                 createSchemaDef(),
                 createPropertyDef()
                };

            // Ids follow array position and overwrite any id given to a constructor. Here the
            // service element gets 2, schema 3 and property 4. Inserting a child in the middle
            // shifts the id of every child after it.
            for (int i = 0; i < svcDefElements.Length; ++i)
            {
                svcDefElements[i].setID(i);
            }

            typeSvcDefImpl.setElementDefinitions(svcDefElements);

            // Create top level SvcDefinition object
            SchemaElementDefinitionImpl svcDefinitionSchema =
                    new SchemaElementDefinitionImpl();

            // The root is an element rather than a type, so callers reach its children through its
            // type; schemaOfSchema does this with typeImpl().
            svcDefinitionSchema.setName(s_ServiceDefinitionName);
            svcDefinitionSchema.setType(typeSvcDefImpl);

            return svcDefinitionSchema;
        }

        /// <summary>
        /// Wraps the Service type as the "service" element. The bounds min 0 and max -1 let a
        /// definition hold any number of services, including none.
        /// </summary>
        private static SchemaElementDefinitionImpl createServiceDef()
        {
            SchemaElementDefinitionImpl serviceDef = new SchemaElementDefinitionImpl();
            serviceDef.setName(s_serviceName);
            serviceDef.setType(createServiceType());
            serviceDef.setMinValues(0);
            serviceDef.setMaxValues(-1);
            return serviceDef;
        }

        /// <summary>
        /// Service type with fourteen children, ids 0 to 13. name is the only inline child made
        /// without bounds; the other inline children are optional with 0 to 1. The operation, event
        /// and property children are each repeatable from zero up.
        /// </summary>
        private static SchemaTypeDefinitionImpl createServiceType()
        {
            // Create ServiceType object

            SchemaTypeDefinitionImpl typeServiceDef =
                    new SchemaTypeDefinitionImpl();

            typeServiceDef.setName(s_ServiceName);
            typeServiceDef.setDatatype(Schema.Datatype.SEQUENCE);

            // The literal ids 0 to 3 and 7 to 13 already match array positions. The three built
            // children at positions 4, 5 and 6 (operation, event, property) get their ids only
            // from the loop below.
            SchemaElementDefinitionImpl[] serviceDefElements =
                new SchemaElementDefinitionImpl[] {
                    new SchemaElementDefinitionImpl("name"                   , 0 ,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl("version"                , 1 ,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl("authorizationService"   , 2 ,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl("description"            , 3 ,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    createOperationDef(),
                    createEventDef(),
                    createPropertyDef(),
                    new SchemaElementDefinitionImpl("defaultServiceId"       , 7 ,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_INT64, 0, 1),
                    new SchemaElementDefinitionImpl("resolutionService"      , 8 ,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl("initialValueSupported"  , 9 ,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL, 0, 1),
                    new SchemaElementDefinitionImpl("subscriptionDataCachingScheme", 10,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl("recapEventId"           , 11,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,  0, 1),
                    new SchemaElementDefinitionImpl("wildCardSubscriptionSupport", 12 ,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    new SchemaElementDefinitionImpl("serviceVisibility"      , 13,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1)
                };

            // After this loop, operation is 4, event 5, property 6 and defaultServiceId 7. Adding
            // a child before defaultServiceId would make the loop give it 8, whatever literal the
            // constructor was given.
            for (int i = 0; i < serviceDefElements.Length; ++i)
            {
                serviceDefElements[i].setID(i);
            }

            typeServiceDef.setElementDefinitions(serviceDefElements);

            return typeServiceDef;
        }

        /// <summary>
        /// Wraps the Event type as the "event" element, allowed zero or more times within each
        /// service.
        /// </summary>
        private static SchemaElementDefinitionImpl createEventDef()
        {
            SchemaElementDefinitionImpl eventDef = new SchemaElementDefinitionImpl();
            eventDef.setName(s_eventName);
            eventDef.setType(createEventType());
            eventDef.setMinValues(0);
            eventDef.setMaxValues(-1);
            return eventDef;
        }

        /// <summary>
        /// Event type with five children. name and eventType use the constructor without bounds,
        /// status and description are 0 to 1, and eventId accepts any number of values because its
        /// max is -1.
        /// </summary>
        private static SchemaTypeDefinitionImpl createEventType()
        {
            SchemaTypeDefinitionImpl typeEventDef = new SchemaTypeDefinitionImpl();
            typeEventDef.setName(s_EventName);
            typeEventDef.setDatatype(Schema.Datatype.SEQUENCE);

            SchemaElementDefinitionImpl[] eventDefElements =
                new SchemaElementDefinitionImpl[]{
                 new SchemaElementDefinitionImpl("name" , 0,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                 new SchemaElementDefinitionImpl("status", 1,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                 new SchemaElementDefinitionImpl("eventType", 2,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                 new SchemaElementDefinitionImpl("description", 3,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                 new SchemaElementDefinitionImpl("eventId", 4,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0,
                                                                        -1),
                };

            for (int i = 0; i < eventDefElements.Length; ++i)
            {
                eventDefElements[i].setID(i);
            }

            typeEventDef.setElementDefinitions(eventDefElements);
            return typeEventDef;
        }

        /// <summary>
        /// Wraps the Operation type as the "operation" element, repeatable from zero up within each
        /// service.
        /// </summary>
        private static SchemaElementDefinitionImpl createOperationDef()
        {
            SchemaElementDefinitionImpl operationDef = new SchemaElementDefinitionImpl();
            operationDef.setName(s_operationName);
            operationDef.setType(createOperationType());
            operationDef.setMinValues(0);
            operationDef.setMaxValues(-1);
            return operationDef;
        }

        /// <summary>
        /// Operation type with twelve children, ids 0 to 11. name and request use the constructor
        /// without bounds. responseSelection is the only child with no upper limit (0 to -1); every
        /// other child is optional with 0 to 1.
        /// </summary>
        private static SchemaTypeDefinitionImpl createOperationType()
        {
            SchemaTypeDefinitionImpl typeOperationDef = new SchemaTypeDefinitionImpl();
            typeOperationDef.setName(s_OperationName);
            typeOperationDef.setDatatype(Schema.Datatype.SEQUENCE);
            SchemaElementDefinitionImpl[] operationDefElements =
                new SchemaElementDefinitionImpl[]{
                 new SchemaElementDefinitionImpl("name", 0,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                 new SchemaElementDefinitionImpl("status", 1,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0,
                                                                           1),
                 new SchemaElementDefinitionImpl("serviceId", 2,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                 new SchemaElementDefinitionImpl("description",3,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0,
                                                                               1),
                 new SchemaElementDefinitionImpl("request", 4,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                 new SchemaElementDefinitionImpl("requestSelection", 5,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                                                     0, 1),
                 new SchemaElementDefinitionImpl("response", 6,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0,
                                                                                     1),
                 new SchemaElementDefinitionImpl("responseSelection", 7,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0,
                                                                        -1),
                 new SchemaElementDefinitionImpl("isAuthorizationRequest", 8,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL, 0,
                                                                               1),
                 new SchemaElementDefinitionImpl("pivotElementName", 9,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                                                     0, 1),
                 new SchemaElementDefinitionImpl("maxPivotElementsPerRequest", 10,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0,
                                                                               1),
                 new SchemaElementDefinitionImpl("timeout", 11,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1)
                };

            for (int i = 0; i < operationDefElements.Length; ++i)
            {
                operationDefElements[i].setID(i);
            }

            typeOperationDef.setElementDefinitions(operationDefElements);
            return typeOperationDef;
        }

        /// <summary>
        /// The schema element is the only child of the root that must appear exactly once, because
        /// min and max are both 1.
        /// </summary>
        private static SchemaElementDefinitionImpl createSchemaDef()
        {
            SchemaElementDefinitionImpl schemaDef = new SchemaElementDefinitionImpl();
            schemaDef.setName(s_schemaName);
            schemaDef.setType(createSchemaType());
            schemaDef.setMinValues(1);
            schemaDef.setMaxValues(1);
            return schemaDef;
        }

        /// <summary>
        /// Schema type with six children. Unlike the root, name and version here are optional with
        /// 0 to 1. The four built lists follow at ids 2 (simpleType), 3 (sequenceType), 4
        /// (choiceType) and 5 (enumerationType), and each can repeat from zero up.
        /// </summary>
        private static SchemaTypeDefinitionImpl createSchemaType()
        {
            SchemaTypeDefinitionImpl typeSchemaDef = new SchemaTypeDefinitionImpl();
            typeSchemaDef.setName(s_SchemaName);
            typeSchemaDef.setDatatype(Schema.Datatype.SEQUENCE);
            SchemaElementDefinitionImpl[] schemaDefElements =
                new SchemaElementDefinitionImpl[]{
                 new SchemaElementDefinitionImpl("name", 0,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                 new SchemaElementDefinitionImpl("version", 1,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                 createSimpleTypeDef(),
                 createSequenceFieldTypesDef(),
                 createChoiceFieldTypesDef(),
                 createEnumerationsDef()
                };

            for (int i = 0; i < schemaDefElements.Length; ++i)
            {
                schemaDefElements[i].setID(i);
            }

            typeSchemaDef.setElementDefinitions(schemaDefElements);

            return typeSchemaDef;
        }

        /// <summary>
        /// Repeatable "enumerationType" element used directly under the schema, with 0 to unbounded
        /// occurrences.
        /// </summary>
        private static SchemaElementDefinitionImpl createEnumerationsDef()
        {
            SchemaElementDefinitionImpl enumarationsDef = new SchemaElementDefinitionImpl();
            enumarationsDef.setName(s_enumerationName);
            enumarationsDef.setType(createEnumerationType());
            enumarationsDef.setMinValues(0);
            enumarationsDef.setMaxValues(-1);

            return enumarationsDef;
        }

        /// <summary>
        /// Same name and type layout as createEnumerationsDef, but no bounds are set. It is called
        /// only from createConstraintTypeType, where it is one branch of the constraint choice.
        /// </summary>
        private static SchemaElementDefinitionImpl createEnumerationDef()
        {
            SchemaElementDefinitionImpl enumarationDef = new SchemaElementDefinitionImpl();
            enumarationDef.setName(s_enumerationName);
            enumarationDef.setType(createEnumerationType());

            return enumarationDef;
        }

        /// <summary>
        /// Enumeration type with five children. name and type use the constructor without bounds,
        /// status and description are 0 to 1, and the enumerator list sits at id 4.
        /// </summary>
        private static SchemaTypeDefinitionImpl createEnumerationType()
        {
            SchemaTypeDefinitionImpl enumerationType = new SchemaTypeDefinitionImpl();
            enumerationType.setName(s_EnumerationName);
            enumerationType.setDatatype(Schema.Datatype.SEQUENCE);
            SchemaElementDefinitionImpl[] enumarationElements =
                new SchemaElementDefinitionImpl[]{
                    new SchemaElementDefinitionImpl("name", 0,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl("status", 1,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                    new SchemaElementDefinitionImpl("type", 2,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_INT32),
                    new SchemaElementDefinitionImpl("description", 3,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    createEnumeratorDef()
                };

            for (int i = 0; i < enumarationElements.Length; ++i)
            {
                enumarationElements[i].setID(i);
            }

            enumerationType.setElementDefinitions(enumarationElements);

            return enumerationType;
        }

        /// <summary>
        /// Each enumeration needs at least one enumerator (min 1, max -1). Enumerators use
        /// createConstantType, so an enumerator has the same layout as a constant: name, status,
        /// description and a value choice.
        /// </summary>
        private static SchemaElementDefinitionImpl createEnumeratorDef()
        {
            SchemaElementDefinitionImpl enumeratorDef = new SchemaElementDefinitionImpl();
            enumeratorDef.setName(s_enumeratorName);
            enumeratorDef.setType(createConstantType());
            enumeratorDef.setMinValues(1);
            enumeratorDef.setMaxValues(-1);

            return enumeratorDef;
        }

        /// <summary>
        /// The "simpleType" element under the schema, which can occur any number of times,
        /// including none.
        /// </summary>
        private static SchemaElementDefinitionImpl createSimpleTypeDef()
        {
            SchemaElementDefinitionImpl SimpleTypeDef = new SchemaElementDefinitionImpl();
            SimpleTypeDef.setName(s_simpleTypeName); // "simpleType"
            SimpleTypeDef.setType(createSimpleTypeType());
            SimpleTypeDef.setMinValues(0);
            SimpleTypeDef.setMaxValues(-1);  // unbounded

            return SimpleTypeDef;
        }

        /// <summary>
        /// SimpleType has six children. The built property list lands at id 4 and the optional
        /// valueConstraint at id 5; the four inline children match the enumeration type's first
        /// four.
        /// </summary>
        private static SchemaTypeDefinitionImpl createSimpleTypeType()
        {
            SchemaTypeDefinitionImpl SimpleTypeType = new SchemaTypeDefinitionImpl();
            SimpleTypeType.setName(s_SimpleTypeName); // "SimpleType"
            SimpleTypeType.setDatatype(Schema.Datatype.SEQUENCE);
            SchemaElementDefinitionImpl[] SimpleTypeElements =
                new SchemaElementDefinitionImpl[]{
                 new SchemaElementDefinitionImpl("name", 0,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                 new SchemaElementDefinitionImpl("status", 1,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                 new SchemaElementDefinitionImpl("type", 2,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_INT32),
                 new SchemaElementDefinitionImpl("description", 3,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                 createPropertyDef(),
                 createConstraintTypeDef()
                };

            for (int i = 0; i < SimpleTypeElements.Length; ++i)
            {
                SimpleTypeElements[i].setID(i);
            }

            SimpleTypeType.setElementDefinitions(SimpleTypeElements);

            return SimpleTypeType;
        }

        /// <summary>
        /// Property type as a name and value pair of strings. Both use the constructor without
        /// bounds, and after renumbering their ids are 0 and 1.
        /// </summary>
        private static SchemaTypeDefinitionImpl createPropertyType()
        {
            SchemaTypeDefinitionImpl PropertyType = new SchemaTypeDefinitionImpl();
            PropertyType.setName(s_PropertyName); // "Property"
            PropertyType.setDatatype(Schema.Datatype.SEQUENCE);
            SchemaElementDefinitionImpl[] PropertyElements =
                new SchemaElementDefinitionImpl[]{
                 new SchemaElementDefinitionImpl("name", 0,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                 new SchemaElementDefinitionImpl("value", 1,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING)
                };

            for (int i = 0; i < PropertyElements.Length; ++i)
            {
                PropertyElements[i].setID(i);
            }

            PropertyType.setElementDefinitions(PropertyElements);

            return PropertyType;
        }

        /// <summary>
        /// Called from five builders (root, service, simpleType, sequence and choice field types,
        /// element). Each call makes its own element and type objects, so changing one property
        /// definition later does not affect the others.
        /// </summary>
        private static SchemaElementDefinitionImpl createPropertyDef()
        {
            SchemaElementDefinitionImpl PropertyDef = new SchemaElementDefinitionImpl();
            PropertyDef.setName(s_propertyName); // "property"
            PropertyDef.setType(createPropertyType());
            PropertyDef.setMinValues(0);
            PropertyDef.setMaxValues(-1);  // unbounded

            return PropertyDef;
        }

        /// <summary>
        /// Optional "valueConstraint" element, 0 to 1, that simpleType and element types attach at
        /// their constraint position.
        /// </summary>
        private static SchemaElementDefinitionImpl createConstraintTypeDef()
        {
            SchemaElementDefinitionImpl ConstraintTypeDef = new SchemaElementDefinitionImpl();
            ConstraintTypeDef.setType(createConstraintTypeType());
            ConstraintTypeDef.setName(s_constraintTypeName); // "valueConstraint"
            ConstraintTypeDef.setMinValues(0);
            ConstraintTypeDef.setMaxValues(1);

            return ConstraintTypeDef;
        }

        /// <summary>
        /// CHOICE type with two branches: a constraint list at id 0 and an enumerationType at id 1.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstraintTypeType()
        {
            SchemaTypeDefinitionImpl ConstraintTypeType = new SchemaTypeDefinitionImpl();
            ConstraintTypeType.setName(s_ConstraintTypeName);  // "ConstraintType"
            ConstraintTypeType.setDatatype(Schema.Datatype.CHOICE);
            SchemaElementDefinitionImpl[] ConstraintTypeElements =
                new SchemaElementDefinitionImpl[]{
                 createConstraintsListDef(),    // ConstraintsList
                 createEnumerationDef()         // enumerationType
                };
            // This raises the min of this fresh constraint list from the 0 set in
            // createConstraintsListDef to 1. The change reaches only this instance; the constraint
            // list built for sequence and choice field types keeps its 0 to 1 bounds. The loop
            // below changes only ids, so it can come before or after this line.
            ConstraintTypeElements[0].setMinValues(1);  // require ConstraintsList

            for (int i = 0; i < ConstraintTypeElements.Length; ++i)
            {
                ConstraintTypeElements[i].setID(i);
            }

            ConstraintTypeType.setElementDefinitions(ConstraintTypeElements);

            return ConstraintTypeType;
        }

        /// <summary>
        /// CHOICE of ten primitive value kinds, ids 0 to 9, from Boolean to Time. Boolean uses the
        /// constructor without bounds; the other nine are 0 to 1.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstantValueType()
        {
            SchemaTypeDefinitionImpl ConstantValueType = new SchemaTypeDefinitionImpl();
            ConstantValueType.setName(s_ConstantValueName);  //"ConstantValue"
            ConstantValueType.setDatatype(Schema.Datatype.CHOICE);
            SchemaElementDefinitionImpl[] ConstantValueElements =
                new SchemaElementDefinitionImpl[]{
                 new SchemaElementDefinitionImpl("Boolean", 0,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL),
                 new SchemaElementDefinitionImpl("Char", 1,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_CHAR, 0, 1),
                 new SchemaElementDefinitionImpl("Date", 2,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_DATE, 0, 1),
                 new SchemaElementDefinitionImpl("DateTime", 3,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_DATETIME, 0, 1),
                 new SchemaElementDefinitionImpl("Float32", 4,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_FLOAT32, 0, 1),
                 new SchemaElementDefinitionImpl("Float64", 5,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_FLOAT64, 0, 1),
                 new SchemaElementDefinitionImpl("Int32", 6,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                 new SchemaElementDefinitionImpl("Int64", 7,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_INT64, 0, 1),
                 new SchemaElementDefinitionImpl("String", 8,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                 new SchemaElementDefinitionImpl("Time", 9,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_TIME, 0, 1),
                };

            for (int i = 0; i < ConstantValueElements.Length; ++i)
            {
                ConstantValueElements[i].setID(i);
            }

            ConstantValueType.setElementDefinitions(ConstantValueElements);

            return ConstantValueType;
        }

        /// <summary>
        /// The "value" element inside each constant. No bounds are set, and its type is the
        /// ConstantValue choice above.
        /// </summary>
        private static SchemaElementDefinitionImpl createConstantValueDef()
        {
            SchemaElementDefinitionImpl ConstantValueDef = new SchemaElementDefinitionImpl();
            ConstantValueDef.setName(s_constantValueName);   // "value"
            ConstantValueDef.setType(createConstantValueType());

            return ConstantValueDef;
        }

        /// <summary>
        /// Unnamed SEQUENCE for one constraint: a string "type" followed by a "value" list of
        /// constants.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstraintType()
        {
            SchemaTypeDefinitionImpl constraintType = new SchemaTypeDefinitionImpl();
            constraintType.setDatatype(Schema.Datatype.SEQUENCE);
            SchemaElementDefinitionImpl[] constraintElements =
                new SchemaElementDefinitionImpl[]{
                    new SchemaElementDefinitionImpl("type", 0,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    createConstantsListDef()
                };

            // Only the second child is renumbered. The first keeps id 0 from its constructor,
            // which already equals its position, so the ids end up as they would with the loop
            // used elsewhere.
            constraintElements[1].setID(1);

            constraintType.setElementDefinitions(constraintElements);

            return constraintType;
        }

        /// <summary>
        /// Outer "constraint" element, 0 to 1, that holds the list. The inner entries from
        /// createConstraintDef use the same Name, so the nesting reads constraint inside
        /// constraint.
        /// </summary>
        private static SchemaElementDefinitionImpl createConstraintsListDef()
        {
            SchemaElementDefinitionImpl constraintsListDef =
                                                new SchemaElementDefinitionImpl();
            constraintsListDef.setName(s_constraintName);  // "constraint"
            constraintsListDef.setType(createConstraintsListType());
            constraintsListDef.setMinValues(0);
            constraintsListDef.setMaxValues(1);  // optional

            return constraintsListDef;
        }

        /// <summary>
        /// Unnamed SEQUENCE whose only child is the repeatable inner constraint element.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstraintsListType()
        {
            SchemaTypeDefinitionImpl constraintsListType = new SchemaTypeDefinitionImpl();
            constraintsListType.setDatatype(Schema.Datatype.SEQUENCE);
            SchemaElementDefinitionImpl[] constraintsListElements =
                new SchemaElementDefinitionImpl[]{
                    createConstraintDef()
                    };

            constraintsListType.setElementDefinitions(constraintsListElements);

            return constraintsListType;
        }

        /// <summary>
        /// Inner "constraint" entries, repeatable from zero up. Each entry uses the two-child
        /// layout from createConstraintType.
        /// </summary>
        private static SchemaElementDefinitionImpl createConstraintDef()
        {
            SchemaElementDefinitionImpl constraintDef = new SchemaElementDefinitionImpl();
            constraintDef.setName(s_constraintName); // "constraint"
            constraintDef.setType(createConstraintType());
            constraintDef.setMinValues(0);
            constraintDef.setMaxValues(-1);  // unbounded

            return constraintDef;
        }

        /// <summary>
        /// The "value" element of a constraint, with no bounds set, whose type is the constants
        /// list below.
        /// </summary>
        private static SchemaElementDefinitionImpl createConstantsListDef()
        {
            SchemaElementDefinitionImpl constantListDef = new SchemaElementDefinitionImpl();
            constantListDef.setName(s_constantsListName); // "value"
            constantListDef.setType(createConstantsListType());

            return constantListDef;
        }

        /// <summary>
        /// Constants list type with five children. The first four match the enumeration type's
        /// first four, and the repeatable constant element is at id 4.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstantsListType()
        {
            SchemaTypeDefinitionImpl constantsListType = new SchemaTypeDefinitionImpl();
            constantsListType.setDatatype(Schema.Datatype.SEQUENCE);
            SchemaElementDefinitionImpl[] constantListElements =
                new SchemaElementDefinitionImpl[]{
                    new SchemaElementDefinitionImpl("name", 0,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl("status", 1,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                    new SchemaElementDefinitionImpl("type", 2,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_INT32),
                    new SchemaElementDefinitionImpl("description", 3,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    createConstantDef()
                };

            for (int i = 0; i < constantListElements.Length; ++i)
            {
                constantListElements[i].setID(i);
            }

            constantsListType.setElementDefinitions(constantListElements);

            return constantsListType;
        }

        /// <summary>
        /// Repeatable "constant" element, 0 to unbounded, inside a constants list.
        /// </summary>
        private static SchemaElementDefinitionImpl createConstantDef()
        {
            SchemaElementDefinitionImpl constantDef = new SchemaElementDefinitionImpl();
            constantDef.setName(s_constantName); // "constant"
            constantDef.setType(createConstantType());
            constantDef.setMinValues(0);
            constantDef.setMaxValues(-1);  // unbounded

            return constantDef;
        }

        /// <summary>
        /// Unnamed SEQUENCE shared in layout by constants and enumerators: name, optional status
        /// and description, then the value choice at id 3.
        /// </summary>
        private static SchemaTypeDefinitionImpl createConstantType()
        {
            SchemaTypeDefinitionImpl constantType = new SchemaTypeDefinitionImpl();
            constantType.setDatatype(Schema.Datatype.SEQUENCE);
            SchemaElementDefinitionImpl[] constantElements =
                new SchemaElementDefinitionImpl[]{
                    new SchemaElementDefinitionImpl("name", 0,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl("status", 1,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                    new SchemaElementDefinitionImpl("description", 2,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    createConstantValueDef()
                };

            for (int i = 0; i < constantElements.Length; ++i)
            {
                constantElements[i].setID(i);
            }

            constantType.setElementDefinitions(constantElements);

            return constantType;
        }

        /// <summary>
        /// Thin wrapper: passing false gives the "sequenceType" element and the "SequenceType"
        /// type.
        /// </summary>
        private static SchemaElementDefinitionImpl createSequenceFieldTypesDef()
        {
            return createComplexFieldTypesDef(false);
        }

        /// <summary>
        /// Thin wrapper: passing true gives the "choiceType" element and the "ChoiceType" type.
        /// </summary>
        private static SchemaElementDefinitionImpl createChoiceFieldTypesDef()
        {
            return createComplexFieldTypesDef(true);
        }

        /// <summary>
        /// isChoice chooses only the names. For example, true gives the element name "choiceType"
        /// and a type named "ChoiceType". Both kinds are repeatable from zero up under the schema.
        /// </summary>
        private static SchemaElementDefinitionImpl createComplexFieldTypesDef(bool isChoice)
        {
            SchemaElementDefinitionImpl fieldDef = new SchemaElementDefinitionImpl();
            if (isChoice)
            {
                fieldDef.setName(s_choiceTypeName);  // "choiceType"
            }
            else
            {
                fieldDef.setName(s_sequenceTypeName);  // "sequenceType"
            }

            fieldDef.setType(createComplexFieldTypesType(isChoice));
            fieldDef.setMinValues(0);
            fieldDef.setMaxValues(-1);  // unbounded
            return fieldDef;
        }

        /// <summary>
        /// Only the type name depends on isChoice; the datatype and the six children are the same
        /// for both kinds.
        /// </summary>
        private static SchemaTypeDefinitionImpl createComplexFieldTypesType(bool isChoice)
        {
            SchemaTypeDefinitionImpl fieldType = new SchemaTypeDefinitionImpl();
            if (isChoice)
            {
                fieldType.setName(s_ChoiceTypeName);  // "ChoiceType"
            }
            else
            {
                fieldType.setName(s_SequenceTypeName); // "SequenceType"
            }
            fieldType.setDatatype(Schema.Datatype.SEQUENCE);
            // Children by id: name 0, status 1, description 2, property list 3, element list 4 and
            // constraint list 5. The constraint list keeps the 0 to 1 bounds from
            // createConstraintsListDef.
            SchemaElementDefinitionImpl[] fieldElements =
                new SchemaElementDefinitionImpl[]{
                    new SchemaElementDefinitionImpl("name", 0,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                    new SchemaElementDefinitionImpl("status", 1,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                    new SchemaElementDefinitionImpl("description", 2,
                                                    SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                    createPropertyDef(),
                    createElementDef(),
                    createConstraintsListDef()
                };
            for (int i = 0; i < fieldElements.Length; ++i)
            {
                fieldElements[i].setID(i);
            }

            fieldType.setElementDefinitions(fieldElements);

            return fieldType;
        }

        /// <summary>
        /// Repeatable "element" entry, 0 to unbounded, inside a sequence or choice field type.
        /// </summary>
        private static SchemaElementDefinitionImpl createElementDef()
        {
            SchemaElementDefinitionImpl elementDef = new SchemaElementDefinitionImpl();
            elementDef.setName(s_elementName); // "element"
            elementDef.setType(createElementType());
            elementDef.setMinValues(0);
            elementDef.setMaxValues(-1);  // unbounded

            return elementDef;
        }

        /// <summary>
        /// Element type with twelve children, ids 0 to 11. minOccurs and maxOccurs are held as
        /// strings, not integers. alternateId and alternateName can repeat without limit. The built
        /// property list and valueConstraint fill ids 9 and 10, so the literal 11 on nillable
        /// matches its position.
        /// </summary>
        private static SchemaTypeDefinitionImpl createElementType()
        {
            SchemaTypeDefinitionImpl elementType = new SchemaTypeDefinitionImpl();
            elementType.setName(s_ElementName); // "Element"
            elementType.setDatatype(Schema.Datatype.SEQUENCE);
            SchemaElementDefinitionImpl[] elementElements =
                new SchemaElementDefinitionImpl[]{
                 new SchemaElementDefinitionImpl("name", 0,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                 new SchemaElementDefinitionImpl("id", 1,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                 new SchemaElementDefinitionImpl("type", 2,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING),
                 new SchemaElementDefinitionImpl("minOccurs", 3,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                 new SchemaElementDefinitionImpl("maxOccurs", 4,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                 new SchemaElementDefinitionImpl("status", 5,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_INT32, 0, 1),
                 new SchemaElementDefinitionImpl("description", 6,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING, 0, 1),
                 new SchemaElementDefinitionImpl("alternateId", 7,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_INT32,
                                                      0, -1),  // unbounded
                 new SchemaElementDefinitionImpl("alternateName", 8,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_STRING,
                                                      0, -1),  // unbounded
                 createPropertyDef(),
                 createConstraintTypeDef(),
                 new SchemaElementDefinitionImpl("nillable", 11,
                                                 SchemaTypeDefinitionImpl.FIELD_TYPE_BOOL, 0, 1)
                };

            // Renumbering confirms the literal ids and gives ids to the two built children. Moving
            // nillable before property would give it id 9, whatever literal was passed.
            for (int i = 0; i < elementElements.Length; ++i)
            {
                elementElements[i].setID(i);
            }

            elementType.setElementDefinitions(elementElements);

            return elementType;
        }
    }
}
