/*
 * Decodes a BER-encoded service definition or schema from a byte stream into a generic element
 * tree shaped by a fixed schema, then walks that tree to build ServiceDefinition, SchemaImpl,
 * OperationImpl and event definition objects. The public entry points decode first and then call
 * createServiceDefinition or createSchema. createServiceDefinition builds the type schema before
 * any service, because each service's operations and events look up their request, response and
 * event types in that schema by name. Type construction fans out from createSchema into simple,
 * sequence, choice and enumeration types, which in turn build element definitions, constraints and
 * constants. Failures on optional attributes such as status or description are logged and skipped,
 * while failures on required parts are rethrown as InvalidOperationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal
{
  /// <summary>
  /// Has only static members, and the only shared state is the logger, so each parse builds every
  /// object afresh and calls don't depend on one another.
  /// </summary>
  internal sealed class ServiceDefinitionParser
  {
    // Constants
    private const string ContributionPublisherType = "contribution";
    /// <summary>
    /// Checked with ordinal comparison in SetFieldsOnService: this value is accepted without any
    /// flag being set, while the pub-sub value below also marks the service as a pub-sub
    /// contributor.
    /// </summary>
    private const string RequestResponseSubtype = "request-response";
    private const string PubSubSubtype = "pub-sub";
    /// <summary>
    /// This name and value pair is matched exactly and case-sensitively with ==, and a match only
    /// produces a deprecation warning.
    /// </summary>
    private const string PropertyLoggingEnabled = "Logging.Enabled";
    private const string PropertyValueTrue = "true";
    private static readonly Logger Logger = LoggerCreator.CreateUnscoped(
      "ServiceDefinitionParser");

    /// <summary>
    /// Passes a null generator, so a service without its own DefaultServiceId field gets no service
    /// id, and its operations must each carry a ServiceId.
    /// </summary>
    public static ServiceDefinition parseServiceDefinition(
      ByteBufferInputStream bbis, Boolean logSchema = true)
    {
      return parseServiceDefinition(bbis, null, logSchema);
    }

    /// <summary>
    /// Creates an empty composite shaped by the service-definition schema, BER-decodes the stream
    /// into it, then converts it. An IOException during decoding is logged and yields null, and so
    /// does a service whose operation lacks a service id. Other exceptions, such as
    /// InvalidOperationException from createSchema, reach the caller, so callers must handle both
    /// null and exceptions.
    /// </summary>
    public static ServiceDefinition parseServiceDefinition(
      ByteBufferInputStream bbis, DefaultServiceIdGenerator defaultServiceIdGenerator, Boolean logSchema = true)
    {
      var serviceDefinitionSchema = ServiceDefinitionSchema.svcDefinitionSchema();
      var valueDdf =
        (ElementImplComposite)ElementImplFactory.createField(serviceDefinitionSchema, true);
      try {
        BerDecoderUtil.Decode(bbis, valueDdf);
      }
      catch (System.IO.IOException ex) {
        Logger.Info("Failed to parse datadictionary", ex);
        return null;
      }

      return createServiceDefinition(valueDdf, defaultServiceIdGenerator, logSchema);
    }

    /// <summary>
    /// Same decode-then-convert pattern as parseServiceDefinition, but the schema-of-schema shapes
    /// the tree and only a type schema is produced. It returns null on IOException.
    /// </summary>
    public static SchemaImpl parseSchema(ByteBufferInputStream bbis) {
      SchemaElementDefinitionImpl schemaSchema = ServiceDefinitionSchema.schemaOfSchema();
      ElementImplComposite valueDdf =
        (ElementImplComposite)ElementImplFactory.createField(schemaSchema, true);
      try {
        BerDecoderUtil.Decode(bbis, valueDdf);
      }
      catch (System.IO.IOException ex) {
        Logger.Info("Failed to parse datadictionary", ex);
        return null;
      }

      return createSchema(valueDdf);
    }

    /// <summary>
    /// Passes a null generator, so missing service ids are not filled in.
    /// </summary>
    public static ServiceDefinition createServiceDefinition(ElementImplComposite svcDefinitionData, bool logSchema = true) {
      return createServiceDefinition(svcDefinitionData, null, logSchema);
    }

    /// <summary>
    /// Builds the schema first and stores it on the definition, because AddService reads it back
    /// through svcDefinition.Schema() to resolve type names. A null Service field yields a
    /// definition that holds only the schema.
    /// </summary>
    public static ServiceDefinition createServiceDefinition(ElementImplComposite svcDefinitionData, DefaultServiceIdGenerator defaultServiceIdGenerator, bool logSchema = true) {
      if (logSchema) {
        Logger.Verbose("Creating service definition {0}", svcDefinitionData);
      }

      ServiceDefinition svcDefinition = new ServiceDefinition();

      // Exceptions from createSchema are not caught here and reach the caller.
      var schema = createSchema(svcDefinitionData.elementImpl(ServiceDefinitionNames.Schema));
      svcDefinition.SetSchema(schema);

      var serviceData = svcDefinitionData.elementImpl(ServiceDefinitionNames.Service);
      if (!serviceData.IsNull) {
        var numServices = serviceData.NumValues;
        for (int i = 0; i < numServices; ++i) {
          // A nonzero result means some operation had no service id. The whole definition is then
          // discarded, including services already added to it.
          if (AddService(svcDefinition,
                (ElementImpl)serviceData.GetValueAsElement(i), defaultServiceIdGenerator) != 0) {
            return null;
          }
        }
      }

      return svcDefinition;
    }

    /// <summary>
    /// Returns 0 on success and -1 when an operation could not be built. Operations are stored only
    /// after all of them succeed, so a failing service leaves nothing of its own in svcDefinition.
    /// </summary>
    private static int AddService(ServiceDefinition svcDefinition, ElementImpl serviceData, DefaultServiceIdGenerator defaultServiceIdGenerator)
    {
      var schema = svcDefinition.Schema();
      var serviceName = new ServiceName(serviceData.elementImpl(ServiceDefinitionNames.Name).GetValueAsString());

      // Resolution order is the service's DefaultServiceId field, then one call to the generator,
      // then null. With a counting generator, for example, the services that lack the field get
      // consecutive ids in the order they appear.
      System.Nullable<uint> defaultSvcId = null;
      var defaultServiceIdField = serviceData.elementImpl(ServiceDefinitionNames.DefaultServiceId);
      if (!defaultServiceIdField.IsNull) {
        // The Int64 value is cast to uint, and in the default unchecked context only the low 32
        // bits are kept, so 4294967297 becomes 1.
        defaultSvcId = (uint)defaultServiceIdField.GetValueAsInt64();
      }
      else
      {
        // Use default increment service ID if supplied
        if(defaultServiceIdGenerator != null)
        {
          defaultSvcId = defaultServiceIdGenerator();
        }
      }

      ElementImpl ops = serviceData.elementImpl(ServiceDefinitionNames.Operation);
      int numOps = ops.NumValues;
      // The array is sized from the decoded count. A null entry stops the loop and rejects the
      // whole service.
      OperationImpl[] operations = new OperationImpl[numOps];
      for (int i = 0; i < numOps; ++i) {
        var field = (ElementImpl)ops.GetValueAsElement(i);
        operations[i] = operationFromField(schema, field, defaultSvcId);
        if (operations[i] == null) {
          return -1;
        }
      }

      // Operations are registered only when there is at least one.
      if (numOps > 0) {
        svcDefinition.AddOperations(serviceName, operations);
      }

      ElementImpl events = serviceData.elementImpl(ServiceDefinitionNames.Event);
      // numOps is reused here as the event count.
      numOps = events.NumValues;
      ServiceDefinition.EventInformation[] eventsInfo = new ServiceDefinition.EventInformation[numOps];
      for (int i = 0; i < numOps; ++i) {
        var field = (ElementImpl)events.GetValueAsElement(i);
        // Besides building the event, eventFromField records recap event names on svcDefinition as
        // a side effect.
        eventsInfo[i] = eventFromField(schema, field, serviceName, svcDefinition);
      }

      if (numOps > 0) {
        svcDefinition.AddEvents(serviceName, eventsInfo);
      }

      // Runs even when the service has no operations or events, so that service-level settings and
      // the resolved service id are still applied.
      SetFieldsOnService(svcDefinition, serviceName, eventsInfo, defaultSvcId, serviceData);

      return 0;
    }

    /// <summary>
    /// Copies optional service-level fields onto the definition, keyed by serviceName.
    /// ResolutionService is stored before PublisherResolutionServiceId, so the final warning can
    /// see whether both are present.
    /// </summary>
    private static void SetFieldsOnService(ServiceDefinition svcDefinition, ServiceName serviceName, ServiceDefinition.EventInformation[] events, uint? defaultSvcId, ElementImpl serviceData)
    {
      var fieldImpl = serviceData.elementImpl(ServiceDefinitionNames.SubscriberResolutionServiceId);
      if (!fieldImpl.IsNull) {
        // The Int32 value is cast to uint, so a negative value wraps around; -1 becomes
        // 4294967295.
        svcDefinition.SetSubscriberResolutionServiceId(serviceName, (uint)fieldImpl.GetValueAsInt32());
      }

      // The events array may be empty when the service declares no events.
      svcDefinition.AddEvents(serviceName, events);

      fieldImpl = serviceData.elementImpl(ServiceDefinitionNames.AuthorizationService);
      if (!fieldImpl.IsNull) svcDefinition.SetAuthorizationService(serviceName, fieldImpl.GetValueAsString());

      fieldImpl = serviceData.elementImpl(ServiceDefinitionNames.AbArbitrationEnabled);
      if (!fieldImpl.IsNull) svcDefinition.SetSupportsAbArbitration(serviceName, fieldImpl.GetValueAsBool());

      fieldImpl = serviceData.elementImpl(ServiceDefinitionNames.Version);
      if (!fieldImpl.IsNull) svcDefinition.SetServiceVersion(serviceName, fieldImpl.GetValueAsString());

      fieldImpl = serviceData.elementImpl(ServiceDefinitionNames.ResolutionService);
      if (!fieldImpl.IsNull) svcDefinition.SetResolutionService(serviceName, fieldImpl.GetValueAsString());

      fieldImpl = serviceData.elementImpl(ServiceDefinitionNames.ContributionPricingSource);
      if (!fieldImpl.IsNull) svcDefinition.SetContributionPricingSource(serviceName, fieldImpl.GetValueAsString());

      // Set only when AddService resolved an id. Otherwise the service has no id of its own, and
      // each operation relies on its explicit ServiceId.
      if (defaultSvcId != null) {
        svcDefinition.SetServiceID(serviceName, defaultSvcId.Value);
      }

      fieldImpl = serviceData.elementImpl(ServiceDefinitionNames.RecapEventId);
      if (!fieldImpl.IsNull) {
        svcDefinition.SetRecapEventID(serviceName, fieldImpl.GetValueAsInt32());
      }

      // The field is read only when it is present, so an absent field leaves the definition's
      // recap-support setting unchanged.
      if (serviceData.HasElement(ServiceDefinitionNames.PublisherSupportsRecap, true)) {
        svcDefinition.setPublisherSupportsRecap(serviceName, serviceData.GetElementAsBool(ServiceDefinitionNames.PublisherSupportsRecap));
      }

      // "contribution" marks the service as a contributor. A pub-sub subtype additionally marks it
      // as a pub-sub contributor, request-response adds nothing, and any other subtype is warned
      // about and ignored. Any publisher type other than "contribution" is only warned about.
      if (serviceData.HasElement(ServiceDefinitionNames.PublisherType, true)) {
        var pubType = serviceData.GetElementAsString(ServiceDefinitionNames.PublisherType);
        if (pubType.EqualsOrdinal(ContributionPublisherType)) {
          svcDefinition.setIsContributer(serviceName, true);

          fieldImpl = serviceData.elementImpl(ServiceDefinitionNames.PublisherSubType);
          if (!fieldImpl.IsNull) {
            var subType = fieldImpl.GetValueAsString();
            if (subType.EqualsOrdinal(PubSubSubtype)) {
              svcDefinition.SetIsPubSubContributor(serviceName, true);
            }
            else if (!subType.EqualsOrdinal(RequestResponseSubtype)) {
              Logger.Warning("Unrecognized contributor subtype: \"{0}\"; ignoring", subType);
            }
          }
        }
        else {
          Logger.Warning("Unrecognized contributor subtype: \"{0}\"; ignoring", pubType);
        }
      }

      // Properties are scanned here only to detect the deprecated logging setting, and no other
      // property is stored. The break stops at the first match, so the warning appears at most
      // once per service.
      fieldImpl = serviceData.elementImpl(ServiceDefinitionNames.Property);
      int count = fieldImpl.NumValues;
      for (int i = 0; i < count; i++) {
        var prop = fieldImpl.valueAsFieldImpl(i);
        var propertyName = prop.elementImpl(ServiceDefinitionNames.Name).GetValueAsString();
        var propertyValue = prop.elementImpl(ServiceDefinitionNames.Value).GetValueAsString();
        if (propertyName == PropertyLoggingEnabled && propertyValue == PropertyValueTrue) {
          Logger.Warning("Service '{0}' is configured to use secure logging, which is now deprecated. Ignoring the setting.", serviceName);
          break;
        }
      }

      // Processed last so that the ResolutionService value stored earlier can be checked. Both
      // values stay stored, and the warning only notes the override.
      fieldImpl = serviceData.elementImpl(ServiceDefinitionNames.PublisherResolutionServiceId);
      if (!fieldImpl.IsNull)
      {
        svcDefinition.SetPublisherResolutionServiceId(serviceName, (uint)fieldImpl.GetValueAsInt32());

        if (svcDefinition.ResolutionService(serviceName) != null) {
          Logger.Warning("PublisherResolutionServiceID overrides resolutionService for publisher topic resolution");
        }
      }
    }

    /// <summary>
    /// Resolves the event's data type from the schema by name, reads all of its event ids, builds
    /// an element definition carrying the event's name, status, description and properties, and
    /// pairs that definition with the ids. For example, ids of RECAP_TICK_TYPE and 5 record this
    /// event as the solicited recap event, and both ids are kept.
    /// </summary>
    private static ServiceDefinition.EventInformation eventFromField(
      SchemaImpl schema,
      ElementImpl field,
      ServiceName serviceName,
      ServiceDefinition svcDefinition)
    {
      var eventDataType = schema.getTypeDefinitionImpl(
        Name.GetName(field.GetElementAsString(ServiceDefinitionNames.EventType)));

      var idsField = field.elementImpl(ServiceDefinitionNames.EventId);
      int[] ids = new int[idsField.NumValues];
      for (int id = 0; id < ids.Length; id++) {
        ids[id] = idsField.GetValueAsInt32(id);
        // Each id is examined on its own. Recap ids store the event name on the service, and an id
        // in the reserved range only causes a warning but is still kept in ids.
        if (ids[id] == TickTypes.RECAP_TICK_TYPE) {
          svcDefinition.setSolicitedRecapEventName(serviceName, field.GetElementAsString(ServiceDefinitionNames.Name));
        }
        else if (ids[id] == TickTypes.FORCED_RECAP_TICK_TYPE) {
          svcDefinition.setUnSolicitedRecapEventName(serviceName, field.GetElementAsString(ServiceDefinitionNames.Name));
        }
        else if (ids[id] >= TickTypes.PROTOCOL_RESERVED_RANGE_BEGIN && ids[id] <= TickTypes.PROTOCOL_RESERVED_RANGE_END) {
          Logger.Warning("Service '{0}' is using event ID {1} which is reserved for use by the RDP protocol. ({2} - {3})",
            serviceName,
            ids[id],
            TickTypes.PROTOCOL_RESERVED_RANGE_BEGIN,
            TickTypes.PROTOCOL_RESERVED_RANGE_END);
        }
      }

      var eventDef = new SchemaElementDefinitionImpl(eventDataType);
      eventDef.setName(Name.GetName(field.elementImpl(ServiceDefinitionNames.Name).GetValueAsString()));

      var o = field.elementImpl(ServiceDefinitionNames.Status);
      // Only IndexOutOfRangeException is swallowed, silently, which leaves the default status. Any
      // other exception propagates out of the event and the service.
      try {
        if (!o.IsNull) {
          eventDef.setStatus((Schema.Status)o.GetValueAsInt32());
        }
      }
      catch (IndexOutOfRangeException) {
      }

      o = field.elementImpl(ServiceDefinitionNames.Description);
      try {
        if (!o.IsNull) {
          eventDef.setDescription(o.GetValueAsString());
        }
      }
      catch (IndexOutOfRangeException) {
      }

      // Unlike service-level properties, these are stored on the event definition, with names
      // converted to Name.
      if (field.HasElement(ServiceDefinitionNames.Property)) {
        o = field.elementImpl(ServiceDefinitionNames.Property);
        int count = o.NumValues;
        for (int i = 0; i < count; i++) {
          var prop = o.valueAsFieldImpl(i);
          var propertyName = Name.GetName(prop.elementImpl(ServiceDefinitionNames.Name).GetValueAsString());
          var propertyValue = prop.elementImpl(ServiceDefinitionNames.Value).GetValueAsString();
          eventDef.setProperty(propertyName, propertyValue);
        }
      }

      return new ServiceDefinition.EventInformation(eventDef, ids);
    }

    /// <summary>
    /// Returns null only when neither the operation nor the service supplies a service id, and the
    /// caller then drops the whole service. The name and request type are read outside any try, so
    /// a failure there propagates. Most optional attributes are wrapped so that a bad value is
    /// logged and left at its default instead of failing the operation.
    /// </summary>
    private static OperationImpl operationFromField(
      SchemaImpl schema, ElementImpl field, uint? defaultSvcId)
    {
      ElementImpl sub = null;
      string opName = field.elementImpl(ServiceDefinitionNames.Name).GetValueAsString();

      // scope specific service ID
      sub = field.elementImpl(ServiceDefinitionNames.ServiceId);
      // The operation's own ServiceId wins over the service default. An operation with ServiceId 7
      // under a service default of 3 gets 7, one without it gets 3, and with neither the id is
      // null.
      var svcId = !sub.IsNull ? (uint)sub.GetValueAsInt32() : defaultSvcId;
      if (svcId == null) {
        Logger.Warning(
          "Bad svc schema: No service id provided for operation - {0}",
          opName);
        return null;
      }

      // Operation request:
      string reqType = field.elementImpl(ServiceDefinitionNames.Request).GetValueAsString();
      // The request type name is looked up in the schema built by createSchema before any service
      // was added.
      SchemaTypeDefinitionImpl field_type_req = schema.getTypeDefinitionImpl(Name.GetName(reqType));
      OperationImpl theOp = new OperationImpl(Name.GetName(opName), svcId.Value, field_type_req);

      // Operation status:
      sub = field.elementImpl(ServiceDefinitionNames.Status);
      try {
        if (!sub.IsNull) {
          theOp.SetStatus((Schema.Status)sub.GetValueAsInt32());
        }
      }
      catch (Exception ex) {
        Logger.Warning("Failed to SetStatus on operation: {0}.", theOp.Name, ex);
      }

      // Operation description:
      sub = field.elementImpl(ServiceDefinitionNames.Description);
      try {
        if (!sub.IsNull) {
          theOp.SetDescription (sub.GetValueAsString());
        }
      }
      catch (Exception ex) {
        Logger.Warning("Failed to SetDescription on operation: {0}.", theOp.Name, ex);
      }

      //Operation response:
      sub = field.elementImpl(ServiceDefinitionNames.Response);
      try {
        if (!sub.IsNull) {
          theOp.SetResponseType(schema.getTypeDefinitionImpl(Name.GetName(sub.GetValueAsString())));
        }
      }
      catch (Exception ex) {
        Logger.Warning("Failed to SetResponseType on operation: {0}.", theOp.Name, ex);
      }

      // Operation requestSelection:
      sub = field.elementImpl(ServiceDefinitionNames.RequestSelection);
      // RequestSelection and ResponseSelection are not wrapped in try, so a failure reading them
      // propagates out of the operation.
      if (!sub.IsNull) {
        theOp.SetRequestSelection(sub.GetValueAsString());
      }

      // Operation responseSelections:
      sub = field.elementImpl(ServiceDefinitionNames.ResponseSelection);
      // Copies every response selection string in order. A count of zero leaves the operation's
      // response selection unset.
      int count = sub.NumValues;
      if (count > 0) {
        string[] responseSelections = new string[count];
        for (int n = 0; n < count; ++n) {
          responseSelections[n] = sub.GetValueAsString(n);
        }

        theOp.SetResponseSelection(responseSelections);
      }

      // Operation isAuthorizationRequest:
      sub = field.elementImpl(ServiceDefinitionNames.IsAuthorizationRequest);
      try {
        if (!sub.IsNull) {
          theOp.SetAuthorizationRequest(sub.GetValueAsBool());
        }
      }
      catch (Exception ex) {
        Logger.Warning("Failed to SetAuthorizationRequest on operation: {0}.", theOp.Name, ex);
      }

      // Operation pivotElementName
      sub = field.elementImpl(ServiceDefinitionNames.PivotElementName);
      try {
        if (!sub.IsNull) {
          theOp.SetPivotElementName(sub.GetValueAsString());
        }
      }
      catch (Exception ex) {
        Logger.Warning("Failed to SetPivotElementName on operation: {0}.", theOp.Name, ex);
      }

      // Operation maxPivotElementsPerRequest
      sub = field.elementImpl(ServiceDefinitionNames.MaxPivotElementsPerRequest);
      try {
        if (!sub.IsNull) {
          theOp.SetMaxPivotElementsPerRequest(sub.GetValueAsInt32());
        }
      }
      catch (Exception ex) {
        Logger.Warning("Failed to SetMaxPivotElementsPerRequest on operation: {0}.", theOp.Name, ex);
      }

      // Operation timeout
      sub = field.elementImpl(ServiceDefinitionNames.Timeout);
      try {
        if (!sub.IsNull) {
          theOp.SetTimeout(sub.GetValueAsInt32());
        }
      }
      catch (Exception ex) {
        Logger.Warning("Failed to SetTimeout on operation: {0}.", theOp.Name, ex);
      }

      // Metadata for the operation
      sub = field.elementImpl(ServiceDefinitionNames.Metadata);
      // Each Entry under Metadata becomes a Property from its Name and Value. The list is assigned
      // only after the loop, so a failure on any entry leaves Metadata unset and logs a warning.
      try {
        if (!sub.IsNull) {
          sub = sub.elementImpl(ServiceDefinitionNames.Entry);
          if (!sub.IsNull) {
            var metadata = new List<Property>();
            for (int j = 0; j < sub.NumValues; ++j){
              Element e = sub.GetValueAsElement(j);
              Property prop = new Property {
                Name = e.GetElementAsString(ServiceDefinitionNames.Name),
                Value = e.GetElementAsString(ServiceDefinitionNames.Value)
              };
              metadata.Add(prop);
            }
            theOp.Metadata = metadata;
          }
        }
      }
      catch (Exception ex) {
        Logger.Warning("Failed to SetMetadata on operation: {0}.", theOp.Name, ex);
      }

      return theOp;
    }

    /// <summary>
    /// Adds types in a fixed order, simple, sequence, choice, then enumeration, and calls
    /// refreshTypesOfDefs only after every type has been added. Any exception, including a failed
    /// cast, is logged and rethrown as InvalidOperationException with the original as the inner
    /// exception, so no partial schema is ever returned.
    /// </summary>
    private static SchemaImpl createSchema(ElementImpl schemaData)
    {
      SchemaImpl schema = new SchemaImpl();
      try {
        // The cast requires the decoded field to be an array element. Each category is read the
        // same way.
        ElementImplArray f = (ElementImplArray)schemaData.elementImpl(
          ServiceDefinitionNames.SimpleType);
        int n = f.NumValues;

        for (int i = 0; i < n; ++i) {
          SchemaTypeDefinitionImpl type = simpleFieldTypeFromField(
            (ElementImplComposite)f.valueAsFieldImpl(i));
          schema.addFieldTypeImpl(type);
        }

        f = (ElementImplArray)schemaData.elementImpl(ServiceDefinitionNames.SequenceType);
        n = f.NumValues;
        for (int i = 0; i < n; ++i) {
          SchemaTypeDefinitionImpl type = sequenceFieldTypeFromField(
            (ElementImplComposite)f.valueAsFieldImpl(i));
          schema.addFieldTypeImpl(type);
        }

        f = (ElementImplArray)schemaData.elementImpl(ServiceDefinitionNames.ChoiceType);
        n = f.NumValues;
        for (int i = 0; i < n; ++i) {
          SchemaTypeDefinitionImpl type = choiceFieldTypeFromField(
            (ElementImplComposite)f.valueAsFieldImpl(i));
          schema.addFieldTypeImpl(type);
        }

        f = (ElementImplArray)schemaData.elementImpl(ServiceDefinitionNames.EnumerationType);

        n = f.NumValues;
        for (int i = 0; i < n; ++i) {
          SchemaTypeDefinitionImpl type = enumerationFromField(
            (ElementImplComposite)f.valueAsFieldImpl(i));
          schema.addFieldTypeImpl(type);
        }

        schema.refreshTypesOfDefs();
        return schema;
      }
      catch (Exception ex) {
        Logger.Warning("Failed to refresh types", ex);
        throw new InvalidOperationException(ex.Message, ex);
      }
    }

    /// <summary>
    /// Builds a simple type from its name, optional status and description, required datatype,
    /// optional constraints and properties. Failures on status and description are only logged. Any
    /// other failure is rethrown as InvalidOperationException carrying just the message.
    /// </summary>
    private static SchemaTypeDefinitionImpl simpleFieldTypeFromField(ElementImplComposite field)
    {
      try {
        SchemaTypeDefinitionImpl sdti = new SchemaTypeDefinitionImpl();
        sdti.setName(Name.GetName(field.elementImpl(ServiceDefinitionNames.Name).GetValueAsString()));

        ElementImpl sub = field.elementImpl(ServiceDefinitionNames.Status);
        try
        {
          if (!sub.IsNull) {
            sdti.setStatus((Schema.Status)sub.GetValueAsInt32());
          }
        }
        catch (Exception ex) {
          Logger.Warning("Failed to setStatus on fieldType: {0}.", sdti.Name, ex);
        }

        sub = field.elementImpl(ServiceDefinitionNames.Description);
        try {
          if (!sub.IsNull) {
            sdti.setDescription(sub.GetValueAsString());
          }
        }
        catch (Exception ex) {
          Logger.Warning("Failed to setDescription on fieldType: {0}.", sdti.Name, ex);
        }

        sub = field.elementImpl(ServiceDefinitionNames.Type);
        // Type has no IsNull check, so it is a required part of a simple type, and its integer
        // value is cast directly to Schema.Datatype.
        sdti.setDatatype((Schema.Datatype)sub.GetValueAsInt32());

        sub = field.elementImpl(ServiceDefinitionNames.Constraint);
        if (!sub.IsNull) {
          sdti.setConstraints(constraintsListFromField((ElementImplComposite)sub));
        }

        sub = field.elementImpl(ServiceDefinitionNames.Property);
        int count = sub.NumValues;
        for (int i = 0; i < count; ++i) {
          ElementImpl propertyData = sub.valueAsFieldImpl(i);
          sdti.setProperty(
            propertyData.elementImpl(ServiceDefinitionNames.Name).GetValueAsString(),
            propertyData.elementImpl(ServiceDefinitionNames.Value).GetValueAsString());
        }

        return sdti;
      }
      catch (Exception ex) {
        throw new InvalidOperationException(ex.Message);
      }
    }

    /// <summary>
    /// Builds one constant from its name, optional status and description, and value. Failures in
    /// the required parts are rethrown as InvalidOperationException.
    /// </summary>
    private static ConstantImpl constantFromField(ElementImpl field)
    {
      try {
        ConstantImpl ci = new ConstantImpl();
        ci.setName(Name.GetName(field.elementImpl(ServiceDefinitionNames.Name).GetValueAsString()));

        ElementImpl sub = field.elementImpl(ServiceDefinitionNames.Status);
        try {
          if (!sub.IsNull) {
            ci.setStatus((Schema.Status)sub.GetValueAsInt32());
          }
        }
        catch (Exception ex) {
          Logger.Warning("Failed to setStatus on constant {0}.", ci.Name, ex);
        }

        sub = field.elementImpl(ServiceDefinitionNames.Description);
        try {
          if (!sub.IsNull) {
            ci.setDescription(sub.GetValueAsString());
          }
        }
        catch (Exception ex) {
          Logger.Warning("Failed to setDescription on constant: {0}.", ci.Name, ex);
        }

        // The first sub-element of Value supplies both the object value and the datatype, so the
        // constant's datatype follows whatever was decoded there.
        sub = field.elementImpl(ServiceDefinitionNames.Value).elementImplAt(0);
        ci.SetValue(sub.valueAsObject());
        ci.setDatatype(sub.Datatype);
        return ci;
      }
      catch (Exception ex) {
        throw new InvalidOperationException(ex.Message);
      }
    }

    /// <summary>
    /// Converts each entry in order into an array sized from NumValues. A field with zero values
    /// yields an empty array.
    /// </summary>
    private static ConstantImpl[] constantsFromField(ElementImpl field)
    {
      ConstantImpl[] result = new ConstantImpl[field.NumValues];
      try {
        int n = field.NumValues;
        for (int i = 0; i < n; ++i) {
          result[i] = constantFromField(field.valueAsFieldImpl(i));
        }

        return result;
      }
      catch (Exception ex) {
        throw new InvalidOperationException(ex.Message);
      }
    }

    /// <summary>
    /// Name and datatype are required. A status failure is logged, and IndexOutOfRangeException
    /// while reading the description is swallowed. Other description exceptions fall through to the
    /// outer catch and are rethrown.
    /// </summary>
    private static ConstantsListImpl constantsListFromField(ElementImplComposite field)
    {
      ConstantsListImpl c = new ConstantsListImpl();
      try {
        c.setName(Name.GetName(field.elementImpl(ServiceDefinitionNames.Name).GetValueAsString()));
        c.setDatatype((Schema.Datatype)(field.elementImpl(ServiceDefinitionNames.Type).GetValueAsInt32()));

        ElementImpl sub = field.elementImpl(ServiceDefinitionNames.Status);
        try {
          if (!sub.IsNull) {
            c.setStatus((Schema.Status)sub.GetValueAsInt32());
          }
        }
        catch (Exception ex) {
          Logger.Warning("Failed to setStatus on constant: {0}.", c.Name, ex);
        }

        sub = field.elementImpl(ServiceDefinitionNames.Description);
        try {
          if (!sub.IsNull) {
            c.setDescription(sub.GetValueAsString());
          }
        }
        catch (IndexOutOfRangeException) {
          // Empty descriptions are tolerated silently.
        }

        c.setConstants(constantsFromField(field.elementImpl(ServiceDefinitionNames.Constant)));
        return c;
      }
      catch (Exception ex) {
        throw new InvalidOperationException(ex.Message);
      }
    }

    /// <summary>
    /// A constraint pairs a Name built from the Type string with a constants list decoded from
    /// Value.
    /// </summary>
    private static ConstraintImpl constraintFromField(ElementImplComposite field)
    {
      try {
        ConstraintImpl c = new ConstraintImpl(
          Name.GetName(field.elementImpl(ServiceDefinitionNames.Type).GetValueAsString()),
          constantsListFromField(
            (ElementImplComposite)field.elementImpl(ServiceDefinitionNames.Value)));

        return c;
      }
      catch (Exception ex) {
        throw new InvalidOperationException(ex.Message);
      }
    }

    /// <summary>
    /// The first sub-element of the constraint field holds the array of constraints, and each one
    /// is converted in order.
    /// </summary>
    private static ConstraintsListImpl constraintsListFromField(ElementImplComposite field) {
      try {
        var constraints = field.elementImplAt(0);
        ConstraintImpl[] c = new ConstraintImpl[constraints.NumValues];
        for (int i = 0; i < c.Length; i++) {
          c[i] = constraintFromField((ElementImplComposite)constraints.valueAsFieldImpl(i));
        }
        
        return new ConstraintsListImpl(c);
      }
      catch (Exception ex) {
        throw new InvalidOperationException(ex.Message);
      }
    }

    /// <summary>
    /// A null string means absent and maps to 1, "unbounded" in any letter case maps to -1, and
    /// anything else is parsed with the invariant culture. For example, "0" gives 0, "UNBOUNDED"
    /// gives -1, and "abc" throws FormatException.
    /// </summary>
    public static int OccursStringToInt(string occurs) {
      if (occurs == null) return 1;
      if ("unbounded".EqualsOrdinalIgnoreCase(occurs)) return -1;

      return int.Parse(occurs, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Builds an element definition of a sequence or choice type. index is its position in the
    /// parent and serves as the fallback ID. isChoice changes only the minimum-occurrence default.
    /// </summary>
    public static SchemaElementDefinitionImpl definitionFromField(ElementImplComposite field, int index, bool isChoice) {
      try {
        SchemaElementDefinitionImpl def = new SchemaElementDefinitionImpl();
        def.setName(Name.GetName(field.elementImpl(ServiceDefinitionNames.Name).GetValueAsString()));

        // Without an Id, the definition's position is used, so the third element gets ID 2. An
        // explicit Id replaces it, and nothing here checks that explicit and positional ids
        // differ.
        ElementImpl sub = field.elementImpl(ServiceDefinitionNames.Id);
        if (sub.IsNull) {
          def.setID(index);
        }
        else {
          def.setID(sub.GetValueAsInt32());
        }

        sub = field.elementImpl(ServiceDefinitionNames.Description);
        try {
          if (!sub.IsNull) {
            def.setDescription(sub.GetValueAsString());
          }
        }
        catch (Exception ex) {
          Logger.Warning("Failed to setDescription on fieldDefinition: {0}.", def.Name, ex);
        }

        // The type name is read under the literal name "type" rather than a ServiceDefinitionNames
        // constant, with no IsNull check, so it is required.
        def.setTypeName(field.elementImpl(Name.GetName("type")).GetValueAsString());

        // Starts from the definition's own defaults, which MaxOccurs and MinOccurs may then
        // override.
        int minValues = def.MinValues;
        int maxValues = def.MaxValues;

        sub = field.elementImpl(ServiceDefinitionNames.MaxOccurs);
        if (!sub.IsNull) {
          maxValues = OccursStringToInt(sub.GetValueAsString());
        }

        // maxValues is settled first because the minimum default depends on it. A sequence element
        // with maxOccurs "unbounded" and no minOccurs gets min 0 and max -1, while the same
        // element in a choice keeps the default minimum. An explicit minOccurs always wins.
        sub = field.elementImpl(ServiceDefinitionNames.MinOccurs);
        if (!sub.IsNull) {
          minValues = OccursStringToInt(sub.GetValueAsString());
        }
        else {
          if (!isChoice && maxValues == -1) {
            // Unbounded sequence elements without an explicit minimum are optional.
            minValues = 0;
          }
        }

        def.setMinValues(minValues);
        def.setMaxValues(maxValues);

        sub = field.elementImpl(ServiceDefinitionNames.Status);
        try {
          if (!sub.IsNull) {
            def.setStatus((Schema.Status)sub.GetValueAsInt32());
          }
        }
        catch (Exception ex) {
          Logger.Warning("Failed to setStatus on fieldDefinition: {0}.", def.Name, ex);
        }

        // Values are collected into an ArrayList and then copied into a typed array, which keeps
        // the decoded order. AlternateName below follows the same pattern.
        sub = field.elementImpl(ServiceDefinitionNames.AlternateId);
        if (!sub.IsNull) {
          ArrayList al = new ArrayList();
          int n = sub.NumValues;
          for (int i = 0; i < n; ++i) {
            al.Add(sub.GetValueAsInt32(i));
          }

          int[] altId = new int[al.Count];
          for (int i = 0; i < altId.Length; ++i) {
            altId[i] = (int)al[i];
          }

          def.setAlternateIds(altId);
        }

        sub = field.elementImpl(ServiceDefinitionNames.AlternateName);
        if (!sub.IsNull) {
          ArrayList al = new ArrayList();
          int n = sub.NumValues;
          for (int i = 0; i < n; ++i) {
            al.Add(Name.GetName(sub.GetValueAsString(i)));
          }

          Name[] altName = new Name[al.Count];
          for (int i = 0; i < altName.Length; ++i) {
            altName[i] = (Name)al[i];
          }

          def.setAlternateNames(altName);
        }

        // Nillable is read only when the element exists and is set, so otherwise the definition
        // keeps its default.
        if (field.HasElement(ServiceDefinitionNames.NillableName)) {
          sub = field.elementImpl(ServiceDefinitionNames.NillableName);
          if (!sub.IsNull) {
            def.setNillable(sub.GetValueAsBool());
          }
        }

        return def;
      }
      catch (Exception ex) {
        throw new InvalidOperationException(ex.Message);
      }
    }

    /// <summary>
    /// Converts each element in order and passes its position i as the fallback ID.
    /// </summary>
    private static SchemaElementDefinitionImpl[] definitionsFromField(
     ElementImplArray field, bool isChoice)
    {
      SchemaElementDefinitionImpl[] result = new SchemaElementDefinitionImpl[field.NumValues];

      for (int i = 0; i < result.Length; ++i) {
        var f = (ElementImplComposite)field.valueAsFieldImpl(i);
        result[i] = definitionFromField(f, i, isChoice);
      }

      return result;
    }

    /// <summary>
    /// Sequence and choice types share complexFieldTypeFromField and differ only in the datatype
    /// and the isChoice flag.
    /// </summary>
    private static SchemaTypeDefinitionImpl sequenceFieldTypeFromField(ElementImplComposite field)
    {
      return complexFieldTypeFromField(field, false);
    }

    private static SchemaTypeDefinitionImpl choiceFieldTypeFromField(ElementImplComposite field)
    {
      return complexFieldTypeFromField(field, true);
    }

    /// <summary>
    /// Builds the enumeration as a constants list and wraps it in a type definition. A BOOL
    /// datatype only causes a warning, and the type is still built.
    /// </summary>
    private static SchemaTypeDefinitionImpl enumerationFromField(ElementImplComposite field)
    {
      try {
        ConstantsListImpl e = new ConstantsListImpl();
        e.setName(Name.GetName(field.elementImpl(ServiceDefinitionNames.Name).GetValueAsString()));
        e.setDatatype((Schema.Datatype)(field.elementImpl(ServiceDefinitionNames.Type).GetValueAsInt32()));
        if (e.Datatype == Schema.Datatype.BOOL) {
          Logger.Warning("Boolean type enumeration is not supported: {0}", field);
        }

        ElementImpl sub = field.elementImpl(ServiceDefinitionNames.Status);
        try {
          if (!sub.IsNull) {
            e.setStatus((Schema.Status)sub.GetValueAsInt32());
          }
        }
        catch (Exception ex) {
          Logger.Warning("Failed to setStatus on enumerators: {0}", e.Name, ex);
        }

        sub = field.elementImpl(ServiceDefinitionNames.Description);
        try {
          if (!sub.IsNull) {
            e.setDescription(sub.GetValueAsString());
          }
        }
        catch (Exception ex) {
          Logger.Warning("Failed to setDescription on enumerators: {0}", e.Name, ex);
        }

        // Enumerators are converted by the same routine as constraint constants, so each one takes
        // its datatype from its decoded value.
        e.setConstants(constantsFromField(field.elementImpl(ServiceDefinitionNames.Enumerator)));

        SchemaTypeDefinitionImpl type = new SchemaTypeDefinitionImpl(e);

        return type;
      }
      catch (Exception ex) {
        throw new InvalidOperationException(ex.Message);
      }
    }

    /// <summary>
    /// Sets the datatype from isChoice first, then reads the name, optional status and description,
    /// constraints and properties. The Element array, cast without an IsNull check, supplies the
    /// child definitions and is required. Failures outside the status and description blocks are
    /// rethrown as InvalidOperationException carrying just the message.
    /// </summary>
    private static SchemaTypeDefinitionImpl complexFieldTypeFromField(
      ElementImplComposite field, bool isChoice)
    {
      try {
        SchemaTypeDefinitionImpl l = new SchemaTypeDefinitionImpl();
        if (isChoice) {
          l.setDatatype(Schema.Datatype.CHOICE);
        }
        else {
          l.setDatatype(Schema.Datatype.SEQUENCE);
        }

        l.setName(Name.GetName(field.elementImpl(ServiceDefinitionNames.Name).GetValueAsString()));

        ElementImpl sub = field.elementImpl(ServiceDefinitionNames.Status);
        try {
          if (!sub.IsNull) {
            l.setStatus((Schema.Status)sub.GetValueAsInt32());
          }
        }
        catch (Exception ex) {
          Logger.Warning(String.Format("Failed to setStatus on fieldType {0}.", l.Name), ex);
        }

        sub = field.elementImpl(ServiceDefinitionNames.Description);
        try {
          if (!sub.IsNull) {
            l.setDescription(sub.GetValueAsString());
          }
        }
        catch (Exception ex) {
          Logger.Warning("Failed to setDescription on fieldType: ${0}", l.Name, ex);
        }

        sub = field.elementImpl(ServiceDefinitionNames.Constraint);
        if (!sub.IsNull) {
          l.setConstraints(constraintsListFromField((ElementImplComposite)sub));
        }

        sub = field.elementImpl(ServiceDefinitionNames.Property);
        int n = sub.NumValues;
        for (int i = 0; i < n; ++i) {
          var sub2 = sub.valueAsFieldImpl(i);
          l.setProperty(
            sub2.elementImpl(ServiceDefinitionNames.Name).GetValueAsString(),
            sub2.elementImpl(ServiceDefinitionNames.Value).GetValueAsString());
        }

        sub = field.elementImpl(ServiceDefinitionNames.Element);
        l.setElementDefinitions(definitionsFromField((ElementImplArray)sub, isChoice));

        return l;
      }
      catch (Exception ex) {
        throw new InvalidOperationException(ex.Message);
      }
    }

    /// <summary>
    /// AddService invokes this once for each service that has no DefaultServiceId field, and the
    /// returned value becomes that service's id and its operations' fallback id.
    /// </summary>
    public delegate uint DefaultServiceIdGenerator();
  }
}
