using System;
using System.Collections.Generic;
using System.Diagnostics;

using Talrotrolp.Bravelor;

namespace Talrotrolp.Bravelor.impl
{
    using EventType = Talrotrolp.Bravelor.Event.EventType;
    using Logger = Talrotrolp.Bravelor.impl.infr.util.Logger;

    /// <exclude/>
    class AdminEventsUtil
    {
      // Admin Event code
      public const string ADMIN_CAT_IO_ERROR = "IO_ERROR";
      public const string ADMIN_CAT_TIMEOUT = "TIMEOUT";
      public const string ADMIN_CAT_CANCELED = "CANCELED";
      public const string ADMIN_CAT_BAD_SEC = "BAD_SEC";
      public const string ADMIN_CAT_NO_AUTH = "NO_AUTH";
      public const string ADMIN_CAT_UNKNOWN = "UNCLASSIFIED";

      private static readonly Name ADMIN_EVENTS =
        Name.GetName("AdminEvents");
      private static readonly Name SUBSCRIPTION_STATUS_EVENTS =
        Name.GetName("SubscriptionStatusEvents");
      private static readonly Name SESSION_STATUS_EVENTS =
        Name.GetName("SessionStatusEvents");
      private static readonly Name SERVICE_STATUS_EVENTS =
        Name.GetName("ServiceStatusEvents");
      private static readonly Name REQUEST_STATUS_EVENTS =
          Name.GetName("RequestStatusEvents");
      private static readonly Name AUTHORIZATION_EVENTS =
          Name.GetName("AuthorizationEvents");
      private static readonly Name TOKEN_STATUS_EVENTS =
          Name.GetName("TokenStatusEvents");
      private static readonly Name TOPIC_STATUS_EVENTS =
          Name.GetName("TopicStatusEvents");
      private static readonly Name RESOLUTION_STATUS_EVENTS =
          Name.GetName("ResolutionStatusEvents");

      private static readonly Name PERMISSION_REQUEST_OPERATION =
          Name.GetName("PermissionRequestOperation");
      private static readonly Name RESOLUTION_SUCCESS =
          Name.GetName("ResolutionSuccess");
      private static readonly Name RESOLUTION_FAILURE =
          Name.GetName("ResolutionFailure");
      private static readonly Name SERVICE_AVAILABILITY_INFO =
          Name.GetName("ServiceAvailabilityInfo");
      private static readonly Name TOPIC_CREATION_FAILURE =
          Name.GetName("TopicCreateFailure");
      private static readonly Name PERMISSION_REQUEST =
          Name.GetName("PermissionRequest");

      private static readonly Name RESOLVED_TOPIC =
          Name.GetName("resolvedTopic");
      private static readonly Name SERVICE_NAME =
          Name.GetName("serviceName");
      private static readonly Name SERVERS_NAME =
          Name.GetName("servers");
      private static readonly Name TOPIC = Name.GetName("topic");
      private static readonly Name TOPICS =
          Name.GetName("topics");
      private static readonly Name UUID = Name.GetName("uuid");
      private static readonly Name APPLICATIONID =
          Name.GetName("applicationId");
      private static readonly Name SEATTYPE =
          Name.GetName("seatType");
      private static readonly Name USERNAME =
          Name.GetName("userName");
      private static readonly Name APPNAME =
          Name.GetName("appName");
      private static readonly Name SERVICENAME =
          Name.GetName("serviceName");
      private static readonly Name DEVICEADDRESS =
          Name.GetName("deviceAddress");

      private static ServiceDefinitionManager s_svcDefinitionManager =
        ServiceDefinitionManager.getInstance();
      private static readonly ServiceDefinitionId s_adminSvcDefinitionId =
        new ServiceDefinitionId("jaltetra.admin", "*");

      /// <summary>
      /// Looks up the admin schema in the shared manager on every call. It returns null until
      /// loadAdminDataDictionary has registered it, so calling Schema() on the result before that
      /// throws.
      /// </summary>
      public static ServiceDefinition adminServiceDefinition() {
        return s_svcDefinitionManager.getServiceDefinition(
            s_adminSvcDefinitionId);
      }

      /// <summary>
      /// Loads the admin schema from the embedded resource only when the manager does not already
      /// hold one, so repeated calls register it at most once. Returns false and logs a warning
      /// only when both the lookup and the resource parse fail.
      /// </summary>
      public static bool loadAdminDataDictionary() {
        ServiceDefinition svcDef = adminServiceDefinition();
        if (svcDef == null) {
          svcDef =
            ServiceDefinitionResourceLoader.parseSvcDefinitionFromResource(
                s_adminSvcDefinitionId);
          if (svcDef == null) {
            s_logger.warning("Failed to load admin schema");
            return false;
          }
          // Registers the parsed schema so that adminServiceDefinition and every overload that
          // calls it can find it later.
          s_svcDefinitionManager.addServiceDefinition(
              s_adminSvcDefinitionId, svcDef);
        }
        return true;
      }


      /// <summary>
      /// Create AdminEvent with no kind-specific fields.
      /// </summary>
      public static Talrotrolp.Bravelor.impl.intf.EventImpl createAdminEvent(
          Name eventName) {
        // Depends on loadAdminDataDictionary having succeeded first; otherwise the null definition
        // throws here.
        SchemaImpl schema = adminServiceDefinition().Schema();
        return createAdminEvent(schema, eventName);
      }

      /// <summary>
      /// Create AdminEvent with no kind-specific fields.
      /// </summary>
      public static Talrotrolp.Bravelor.impl.intf.EventImpl createAdminEvent(
          SchemaImpl adminSchema, Name eventName) {
        // Uses a default correlation id and no topic name, so the message is not tied to any
        // request or subscription.
        return createAdminEvent(eventName, Event.EventType.ADMIN,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.ADMIN_EVENTS),
            default(CorrelationID), default(string));
      }

      /// <summary>
      /// Create SessionStatus Event with specified server and no
      /// kind-specific fields determined by the \p eventName.
      /// </summary>
      public static Talrotrolp.Bravelor.impl.intf.EventImpl createSessionStatusEvent(
          SchemaImpl adminSchema, Name eventName, System.Net.IPEndPoint server) {
        return createAdminEvent(eventName, Event.EventType.SESSION_STATUS,
            adminSchema.getTypeDefinitionImpl(
                AdminEventsUtil.SESSION_STATUS_EVENTS), server);
      }

      /// <summary>
      /// Create SessionStatus Event with no kind-specific fields
      /// determined by the \p eventName.
      /// </summary>
      public static Talrotrolp.Bravelor.impl.intf.EventImpl createSessionStatusEvent(
          SchemaImpl adminSchema, Name eventName) {
        return createAdminEvent(eventName, Event.EventType.SESSION_STATUS,
            adminSchema.getTypeDefinitionImpl(
                AdminEventsUtil.SESSION_STATUS_EVENTS),
            default(CorrelationID), default(string)/* topicName */);
      }

      /// <summary>
      ///  Create SessionStatus Event with specified 'resultCode'
      /// and no fields determined by the 'eventName'.
      /// </summary>
      public static Talrotrolp.Bravelor.impl.intf.EventImpl createSessionStatusEvent(
          SchemaImpl adminSchema, Name eventName, string source,
          int errorCode, string category,
          string errorDescription, string subcategory)
      {
        return createAdminEvent(eventName, Event.EventType.SESSION_STATUS,
                 adminSchema.getTypeDefinitionImpl(
                    AdminEventsUtil.SESSION_STATUS_EVENTS),
                 source, errorCode, category, errorDescription, subcategory,
                 default(CorrelationID)/* correlationId */,
                 default(string)/* topicName */);
      }

      /// <summary>
      /// Builds a read-only message whose reason element is filled from the given codes, and ties
      /// it to a correlation id and topic. Returns null if the event name is not defined under
      /// SubscriptionStatusEvents.
      /// </summary>
      public static MessageImpl createSubscriptionStatusMsg(
          SchemaImpl adminSchema, Name eventName,
          string source, int errorCode, string category,
          string errorDescription, string subcategory,
          CorrelationID correlationId, string topicName)
      {
        return createAdminMsg(eventName,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.SUBSCRIPTION_STATUS_EVENTS),
            source, errorCode, category, errorDescription, subcategory,
            correlationId, topicName);
      }

      public static MessageImpl createAuthorizationStatusMessage(
          SchemaImpl adminSchema, Name name, CorrelationID correlationId) {
        return createAdminMsg(name,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.AUTHORIZATION_EVENTS),
            correlationId, default(string)/* topicName */);
      }

      public static MessageImpl createSessionStatusMsg(
          SchemaImpl adminSchema, Name eventName,
          string source, int errorCode, string category,
          string errorDescription, string subcategory)
      {
        return createAdminMsg(eventName,
            adminSchema.getTypeDefinitionImpl(
              AdminEventsUtil.SESSION_STATUS_EVENTS),
            source, errorCode, category, errorDescription, subcategory,
            default(CorrelationID)/* correlationId */,
            default(string)/* topicName */);
      }

      public static MessageImpl createSessionStatusMsg(
          SchemaImpl adminSchema, Name eventName, System.Net.IPEndPoint server) {
        return createAdminMsg(eventName,
            adminSchema.getTypeDefinitionImpl(
              AdminEventsUtil.SESSION_STATUS_EVENTS), server);
      }

      public static MessageImpl createSessionStatusMsg(
          SchemaImpl adminSchema, Name eventName) {
        return createAdminMsg(eventName,
            adminSchema.getTypeDefinitionImpl(
              AdminEventsUtil.SESSION_STATUS_EVENTS),
            default(CorrelationID)/* correlationId */,
            default(string)/* topicName */);
      }

      /// <summary>
      /// Uses the writable variant because the topic element and the topic id are set after
      /// creation. A null topicId leaves the message's topic id unset.
      /// </summary>
      public static MessageImpl createTopicStatusMessage(
            SchemaImpl adminSchema, Name name, CorrelationID correlationId,
            Nullable<long> topicId, string topic) {
          MessageImpl msg = createWritableAdminMsg(name,
                  adminSchema.getTypeDefinitionImpl(
                      AdminEventsUtil.TOPIC_STATUS_EVENTS), correlationId,
                  default(string)/* topicName */);
          if (topicId != null) msg.setTopicId(topicId);
          // A missing "topic" element in the schema lets this throw to the caller, unlike the
          // reason fields, whose lookup failures are only logged.
          msg.GetElement(AdminEventsUtil.TOPIC).SetValue(topic);
          return msg;
      }

      public static MessageImpl createResolutionSuccessMessage(
              SchemaImpl adminSchema, CorrelationID correlationId, string topic) {
          MessageImpl msg = createWritableAdminMsg(
                  AdminEventsUtil.RESOLUTION_SUCCESS,
                  adminSchema.getTypeDefinitionImpl(
                      AdminEventsUtil.RESOLUTION_STATUS_EVENTS),
                  correlationId, default(string)/* topicName */);
          msg.GetElement(AdminEventsUtil.RESOLVED_TOPIC).SetValue(topic);
          return msg;
      }

      public static MessageImpl createResolutionFailureMessage(
              SchemaImpl adminSchema, CorrelationID correlationId,
              DetailedResult result) {
          MessageImpl msg = createWritableAdminMsg(
                  AdminEventsUtil.RESOLUTION_FAILURE,
                  adminSchema.getTypeDefinitionImpl(
                    AdminEventsUtil.RESOLUTION_STATUS_EVENTS),
                  correlationId, default(string)/* topicName */);
          // Null means the event name was not found in the schema. The null is passed back to the
          // caller instead of throwing.
          if (msg != null) {
              setAdminFieldValues(msg.rootElement(),
                  result.source(), result.resultCode(),
                  result.category(),
                  result.resultText(), result.subcategory());
          }
          return msg;
      }

      public static MessageImpl createTopicCreationFailureMessage(
              SchemaImpl adminSchema,
              CorrelationID correlationId,
              string topic,
              DetailedResult result) {
    	  // Same as the overload below, with the event name fixed to TopicCreateFailure.
    	  return createTopicCreationFailureMessage(adminSchema,
                  AdminEventsUtil.TOPIC_CREATION_FAILURE, correlationId,
                  topic, result);
      }

      public static MessageImpl createTopicCreationFailureMessage(
              SchemaImpl adminSchema,
              Name name,
              CorrelationID correlationId,
              string topic,
              DetailedResult result) {
          MessageImpl msg = createWritableAdminMsg(name,
                  adminSchema.getTypeDefinitionImpl(
                      AdminEventsUtil.TOPIC_STATUS_EVENTS),
                  correlationId, default(string)/* topicName */);
          if (msg != null)
          {
              setAdminFieldValues(msg.rootElement(),
                  result.source(),
                  result.resultCode(),
                  result.category(),
                  result.resultText(),
                  result.subcategory());
              msg.GetElement(AdminEventsUtil.TOPIC).SetValue(topic);
          }
          return msg;
      }

      public static MessageImpl createSubscriptionFailureMsg(
          SchemaImpl adminSchema, Talrotrolp.Bravelor.impl.infr.msg.ResultCode result,
          CorrelationID correlationId, string topicName)
      {
        // The numeric result code wins when present; otherwise the generic result is converted to
        // an int. A null category becomes an empty string so the reason element always gets a
        // value.
        return createSubscriptionFailureMsg(adminSchema,
            result.sourceId(),
            result.resultCode() != null
                ? result.resultCode().Value : result.result().toInt(),
            result.category() != null ? result.category() : "",
            result.resultText(), result.subcategory(),
            result.exceptions(), correlationId, topicName);
      }

      /// <summary>
      /// Builds a writable PermissionRequest message. Every topic is appended in list order, and
      /// each optional identity field is set only when it is non-null. Fields that the loaded
      /// schema does not define are logged at Info level and skipped instead of failing the
      /// request.
      /// </summary>
      public static MessageImpl createPermissionRequestMessage(
          SchemaImpl adminSchema, List<string> topicStringList,
          Nullable<int> uuid, Nullable<int> applicationId,
          Nullable<int> seatType, string userName, string appName,
          string serviceName, string deviceAddress, CorrelationID correlationId)
      {
          var msg = createWritableAdminMsg(
                  AdminEventsUtil.PERMISSION_REQUEST,
                  adminSchema.getTypeDefinitionImpl(
                      AdminEventsUtil.PERMISSION_REQUEST_OPERATION),
                  correlationId,
                  default(string)/* topicName */);
          // A null topicStringList throws in the loop below. An empty list leaves the topics array
          // empty.
          var topicArrayVal = (ElementImpl)msg.AsElement.GetElement(
                          AdminEventsUtil.TOPICS);
          for (int i = 0; i < topicStringList.Count; ++i) {
              topicArrayVal.AppendValue(topicStringList[i]);
          }
          if (uuid != null) {
              // Unlike the fields below, uuid is set outside a try block, so a schema without uuid
              // throws here.
              msg.AsElement.SetElement(AdminEventsUtil.UUID, uuid.Value);
          }
          if (applicationId != null) {
            try {
              msg.AsElement.SetElement(AdminEventsUtil.APPLICATIONID,
                      applicationId.Value);
            } catch (NotFoundException) {
              s_logger.log(TraceLevel.Info,
                           "Cannot set applicationId " + applicationId +
                           " in ResolveRequest.");
            }
          }
          if (seatType != null) {
            try {
              msg.AsElement.SetElement(AdminEventsUtil.SEATTYPE, seatType.Value);
            } catch (NotFoundException) {
              s_logger.log(TraceLevel.Info,
                           "Cannot set seatType " + seatType +
                           " in ResolveRequest.");
            }
          }
          if (userName != null) {
            try {
              msg.AsElement.SetElement(AdminEventsUtil.USERNAME, userName);
            } catch (NotFoundException) {
              s_logger.log(TraceLevel.Info,
                           "Cannot set userName " + userName +
                           " in ResolveRequest.");
            }
          }
          if (appName != null) {
            try {
              msg.AsElement.SetElement(AdminEventsUtil.APPNAME, appName);
            } catch (NotFoundException) {
              s_logger.log(TraceLevel.Info,
                       "Cannot set appName " + appName + " in ResolveRequest.");
            }
          }
          if (serviceName != null) {
            try {
              msg.AsElement.SetElement(AdminEventsUtil.SERVICENAME,
                    serviceName);
            } catch (NotFoundException) {
              s_logger.log(TraceLevel.Info,
                           "Cannot set serviceName " + serviceName +
                           " in ResolveRequest.");
            }
          }
          if (deviceAddress != null) {
            try {
              msg.AsElement.SetElement(AdminEventsUtil.DEVICEADDRESS,
                                           deviceAddress);
            } catch (NotFoundException) {
              s_logger.log(TraceLevel.Info,
                           "Cannot set deviceAddress " + deviceAddress +
                           " in ResolveRequest.");
            }
          }
          return msg;
      }

      public static MessageImpl createSubscriptionFailureMsg(
          SchemaImpl adminSchema, string source, int errorCode, string category,
          string errorMsg, string subcategory,
          List<Talrotrolp.Bravelor.impl.infr.msg.SubscriptionException> failureDetails,
          CorrelationID correlationId, string topicName)
      {
        // Built directly as a read-only field so that failure details can be appended before the
        // message wraps it. Returns null when SubscriptionFailure is not in the schema.
        ElementImpl adminField =
            createAdminField(AdminEventsUtil.ADM_MSG_SUBSCRIPTION_FAILURE,
                adminSchema.getTypeDefinitionImpl(
                    AdminEventsUtil.SUBSCRIPTION_STATUS_EVENTS));
        if (adminField != null) {
          setAdminFieldValues(adminField, source, errorCode, category,
                              errorMsg, subcategory);
          // A null list skips the details but still returns the message with its reason filled in.
          if (failureDetails != null) {
            try {
              // One lookup failure stops all the remaining entries. Entries appended before it
              // stay in the message, and the message is still returned.
              ElementImpl exceptions = adminField.elementImpl(
                  AdminEventsUtil.FAILUREDETAILS);
              int size = failureDetails.Count;
              for (int j = 0; j < size; ++j) {
                ElementImpl exception =
                  exceptions.appendElementImpl();
                Talrotrolp.Bravelor.impl.infr.msg.SubscriptionException failure =
                  failureDetails[j];
                // The field id is optional per entry. The error info is always copied, so a null
                // errorInfo throws a NullReferenceException, which none of the catches below
                // handle.
                if (failure.field() != null) {
                  exception.setElementImpl(AdminEventsUtil.FIELDID,
                            failure.field());
                }
                Talrotrolp.Bravelor.impl.infr.msg.ErrorInfo info =
                  failure.errorInfo();
                setAdminFieldValues(exception, info.source(),
                    info.code(), info.category(), info.message(),
                    info.subcategory());
              }
            } catch (NotFoundException e) {
              s_logger.log(TraceLevel.Verbose,
                          "Failed to set exceptions", e);
            } catch (System.IndexOutOfRangeException e) {
              s_logger.log(TraceLevel.Verbose,
                          "Failed to set exceptions", e);
            } catch (InvalidConversionException e) {
              s_logger.log(TraceLevel.Verbose,
                          "Failed to set exceptions", e);
            }
          }
          return new MessageImpl(adminField, correlationId, topicName,
            default(ServiceImpl));
        }
        return null;
      }

      public static MessageImpl createSubscriptionStartedMsg(
          SchemaImpl adminSchema, Talrotrolp.Bravelor.impl.infr.msg.ResultCode result,
          CorrelationID correlationId, string topicName)
      {
        ElementImpl adminField =
          createAdminField(AdminEventsUtil.ADM_MSG_SUBSCRIPTION_STARTED,
                  adminSchema.getTypeDefinitionImpl(
                      AdminEventsUtil.SUBSCRIPTION_STATUS_EVENTS));
        if (adminField != null) {
          try {
            // Unlike the failure message, the started message carries no reason block, only
            // per-field exceptions taken from result.exceptions(). A null list there throws
            // NullReferenceException, which none of the catches below handle.
            ElementImpl exceptions = adminField.elementImpl(AdminEventsUtil.EXCEPTIONS);
            List<Talrotrolp.Bravelor.impl.infr.msg.SubscriptionException> failureDetails = result.exceptions();
            int size = failureDetails.Count;
            for (int j = 0; j < size; ++j) {
              ElementImpl exception =
                exceptions.appendElementImpl();
              Talrotrolp.Bravelor.impl.infr.msg.SubscriptionException failure = failureDetails[j];
              {
                  if (failure.field() != null) {
                      exception.setElementImpl(AdminEventsUtil.FIELDID, failure.field());
                  }
                  Talrotrolp.Bravelor.impl.infr.msg.ErrorInfo info = failure.errorInfo();
                  setAdminFieldValues(exception, info.source(), info.code(),
                    info.category(), info.message(), info.subcategory());
              }
            }
          } catch (NotFoundException e) {
            s_logger.log(TraceLevel.Verbose,
                         "Failed to set exceptions", e);
          } catch (System.IndexOutOfRangeException e) {
            s_logger.log(TraceLevel.Verbose,
                         "Failed to set exceptions", e);
          } catch (InvalidConversionException e) {
            s_logger.log(TraceLevel.Verbose,
                         "Failed to set exceptions", e);
          }
          return new MessageImpl(adminField, correlationId, topicName,
            default(ServiceImpl));
        }
        return null;
      }

      public static MessageImpl
          createServiceAvailabilityInfoMessage(
                  SchemaImpl adminSchema, string serviceName,
                  string[] serverAddresses,
                  CorrelationID correlationId) {
        MessageImpl msg = createWritableAdminMsg(
                AdminEventsUtil.SERVICE_AVAILABILITY_INFO,
                adminSchema.getTypeDefinitionImpl(
                                    AdminEventsUtil.SERVICE_STATUS_EVENTS),
                                correlationId,
                                default(string)/* topicName */);
        // If any step here fails, the error is logged and the message is still returned. It may
        // hold the service name but only some of the servers, or neither.
        try {
            msg.GetElement(AdminEventsUtil.SERVICE_NAME).SetValue(serviceName);
            var elmt = (ElementImpl)msg.GetElement(AdminEventsUtil.SERVERS_NAME);
            foreach (var srv in serverAddresses) {
                elmt.AppendValue(srv);
            }
        }
        catch(Exception e) {
            s_logger.log(TraceLevel.Verbose,
                    "Failed to set serviceName=" + serviceName + " in " +
                    AdminEventsUtil.SERVICE_AVAILABILITY_INFO.ToString(), e);
        }
        return msg;
      }

      public static Talrotrolp.Bravelor.impl.intf.EventImpl createServiceStatusEvent(
          SchemaImpl adminSchema, Name eventName, CorrelationID correlationId,
          string serviceName)
      {
        // Stays null when the event name is not in the schema. The event is then created around a
        // null message.
        MessageImpl adminMessage = default(MessageImpl);
        ElementImpl adminField = createAdminField(eventName,
                                    adminSchema.getTypeDefinitionImpl(
                                      AdminEventsUtil.SERVICE_STATUS_EVENTS));
        if (adminField != null) {
          try {
            adminField.setElementImpl(AdminEventsUtil.SERVICE_NAME,
                                          serviceName);
          } catch (Exception e) {
            s_logger.log(TraceLevel.Info,
                         "Failed to set serviceName=" + serviceName + " in "
                         + eventName, e);
          }
          adminMessage = new MessageImpl(adminField,
                                         correlationId, default(string)/* topicName */,
                                         default(ServiceImpl));
        }
        // Always returns an event, even when the message is null, so callers cannot use a null
        // return to detect a schema mismatch.
        return EventFactory.createSimpleEvent(
                  Event.EventType.SERVICE_STATUS, adminMessage);
      }

      public static Talrotrolp.Bravelor.impl.intf.EventImpl createServiceStatusEvent(
          SchemaImpl adminSchema, Name eventName, string source,
          int errorCode, string category, string errorDescription,
          string subcategory, CorrelationID correlationId, string serviceName)
      {
        MessageImpl adminMessage = default(MessageImpl);
        ElementImpl adminField = createAdminField(eventName,
                                    adminSchema.getTypeDefinitionImpl(
                                      AdminEventsUtil.SERVICE_STATUS_EVENTS));
        if (adminField != null) {
          // The reason is set before the service name, so a failure to set the name, which is only
          // logged, still leaves the reason filled in.
          setAdminFieldValues(
              adminField, source, errorCode, category, errorDescription, subcategory);
          try {
            adminField.setElementImpl(AdminEventsUtil.SERVICE_NAME,
                                          serviceName);
          } catch (Exception e) {
            s_logger.log(TraceLevel.Info,
                         "Failed to set serviceName=" + serviceName + " in "
                         + eventName, e);
          }
          adminMessage = new MessageImpl(adminField,
                                         correlationId, default(string)/* topicName */,
                                         default(ServiceImpl));
        }
        return EventFactory.createSimpleEvent(
                    Event.EventType.SERVICE_STATUS, adminMessage);
      }

      public static Talrotrolp.Bravelor.impl.intf.EventImpl createTokenStatusEvent(
          SchemaImpl adminSchema, Name eventName, string token,
          CorrelationID correlationId)
      {
        MessageImpl adminMessage = default(MessageImpl);
        ElementImpl adminField = createAdminField(eventName,
                                    adminSchema.getTypeDefinitionImpl(
                                      AdminEventsUtil.TOKEN_STATUS_EVENTS));
        if (adminField != null) {
            // Not guarded: a schema without a "token" element makes this throw to the caller.
            adminField.setElementImpl(AdminEventsUtil.TOKEN, token);
            adminMessage = new MessageImpl(adminField, correlationId,
                                           default(string), default(ServiceImpl));
        } else {
          adminMessage = null;
        }
        return EventFactory.createSimpleEvent(
            Event.EventType.TOKEN_STATUS, adminMessage);
      }

      public static Talrotrolp.Bravelor.impl.intf.EventImpl createTokenStatusEvent(
          SchemaImpl adminSchema, Name eventName, string source,
          int errorCode, string category, string errorMsg,
          string subcategory, CorrelationID correlationId)
      {
        MessageImpl adminMessage = default(MessageImpl);
        ElementImpl adminField = createAdminField(eventName,
                                    adminSchema.getTypeDefinitionImpl(
                                      AdminEventsUtil.TOKEN_STATUS_EVENTS));
        if (adminField != null) {
            setAdminFieldValues(adminField, source, errorCode,
                              category, errorMsg, subcategory);
            adminMessage = new MessageImpl(adminField, correlationId,
                                           default(string), default(ServiceImpl));
        } else {
            adminMessage = null;
        }

        return EventFactory.createSimpleEvent(
                        Event.EventType.TOKEN_STATUS, adminMessage);

      }

      public static Talrotrolp.Bravelor.impl.intf.EventImpl createRequestStatusEvent(
          Name eventName, CorrelationID correlationId, string topicName)
      {
        // Uses the globally registered admin schema, which must already have been loaded.
        SchemaImpl adminSchema = adminServiceDefinition().Schema();
        return createAdminEvent(eventName, Event.EventType.REQUEST_STATUS,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.REQUEST_STATUS_EVENTS),
            correlationId, topicName);
      }

      public static Talrotrolp.Bravelor.impl.intf.EventImpl createRequestStatusEvent(
          SchemaImpl adminSchema, Name eventName, string source, int errorCode,
          string category, string errorDescription,
          string subcategory, CorrelationID correlationId, string topicName) {
        return createAdminEvent(eventName, Event.EventType.REQUEST_STATUS,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.REQUEST_STATUS_EVENTS),
            source, errorCode, category, errorDescription, subcategory,
            correlationId, topicName);
      }

      // Private methods

      // Common function to create AdminEvents.
      private static Talrotrolp.Bravelor.impl.intf.EventImpl createAdminEvent(
          Name eventName,
          Event.EventType eventId,
          SchemaTypeDefinitionImpl adminEventTopFieldType,
          System.Net.IPEndPoint server)
      {
        MessageImpl msg =
          createAdminMsg(eventName, adminEventTopFieldType, server);
        return EventFactory.createSimpleEvent(eventId, msg);
      }

      // Common function to create AdminEvents with correlationId and topicName.
      private static Talrotrolp.Bravelor.impl.intf.EventImpl createAdminEvent(
          Name eventName,
          Event.EventType eventId,
          SchemaTypeDefinitionImpl adminEventTopFieldType,
          CorrelationID correlationId,
          string topicName)
      {
        MessageImpl msg = createAdminMsg(eventName,
            adminEventTopFieldType, correlationId, topicName);
        return EventFactory.createSimpleEvent(eventId, msg);
      }

      /// <summary>
      /// readOnly is passed through to the element factory. Callers that set more elements after
      /// creation must use createWritableAdminMsg. A missing top-level type or event name yields
      /// null instead of an exception.
      /// </summary>
      private static MessageImpl createAdminMsg(
          Name fieldName,
          SchemaTypeDefinitionImpl adminEventTopFieldType,
          CorrelationID correlationId,
          string topicName,
          bool readOnly)
      {
          if (adminEventTopFieldType == null) return null;

          SchemaElementDefinitionImpl eventSchema;
          try {
              // A name missing from the schema is an expected case and returns null without
              // logging.
              eventSchema = adminEventTopFieldType.findDefinitionByName(fieldName);
          } catch (NotFoundException) {
              return null;
          }

          ElementImpl adminField;
          try {
            adminField = ElementImplFactory.createField(eventSchema, readOnly);
            return new MessageImpl(adminField, correlationId, topicName,
                default(ServiceImpl));
          } catch (NotFoundException e) {
            s_logger.log(TraceLevel.Verbose,
                         "Failed to get subscription failed message", e);
          }
          return null;
      }

      private static MessageImpl createAdminMsg(
          Name fieldName,
          SchemaTypeDefinitionImpl adminEventTopFieldType,
          CorrelationID correlationId,
          string topicName)
      {
          return createAdminMsg(fieldName, adminEventTopFieldType, correlationId,
                  topicName, true);
      }

      private static MessageImpl createWritableAdminMsg(
          Name fieldName,
          SchemaTypeDefinitionImpl adminEventTopFieldType,
          CorrelationID correlationId,
          string topicName)
      {
          return createAdminMsg(fieldName, adminEventTopFieldType, correlationId, topicName, false);
      }

      // Common function to create AdminEvents.
      private static MessageImpl createAdminMsg(
          Name eventName,
          SchemaTypeDefinitionImpl adminEventTopFieldType,
          System.Net.IPEndPoint server)
      {
        // Session messages for a server carry only the endpoint text, with no correlation id.
        if (adminEventTopFieldType == null) return null;
        try {
          ElementImpl adminField = ElementImplFactory.createField(
              adminEventTopFieldType.findDefinitionByName(eventName), true);

          if (adminField != null) {
            setAdminFieldValues(adminField, server);
            return new MessageImpl(adminField, default(CorrelationID));
          }
        } catch (NotFoundException e) {
          s_logger.log(TraceLevel.Verbose,
                        "Failed to create admin event", e);
        }
        return null;
      }

      private static Talrotrolp.Bravelor.impl.intf.EventImpl createAdminEvent(
                                  Name eventName,
                                  Event.EventType eventId,
                                  SchemaTypeDefinitionImpl adminEventTopFieldType,
                                  string source,
                                  int errorCode,
                                  string category,
                                  string errorDescription,
                                  string subcategory,
                                  CorrelationID correlationId,
                                  string topicName)
      {
        MessageImpl msg = createAdminMsg(eventName, adminEventTopFieldType,
                                           source, errorCode, category,
                                           errorDescription, subcategory,
                                           correlationId, topicName);
        return EventFactory.createSimpleEvent(eventId, msg);
      }

      // Common function to create AdminEvents.
      private static MessageImpl createAdminMsg(
          Name eventName,
          SchemaTypeDefinitionImpl adminEventTopFieldType,
          string source,
          int errorCode,
          string category,
          string errorDescription,
          string subcategory,
          CorrelationID correlationId,
          string topicName)
      {
        // Both the read-only creation and the reason filling run in one try block. Only a failed
        // definition lookup leads to a null return; a failure while setting the reason is logged
        // inside setAdminFieldValues.
        if (adminEventTopFieldType == null) return null;
        try {
          ElementImpl adminField = ElementImplFactory.createField(
            adminEventTopFieldType.findDefinitionByName(eventName), true);

          if (adminField != null) {
            setAdminFieldValues(adminField, source, errorCode, category,
                                        errorDescription, subcategory);
            return new MessageImpl(adminField, correlationId, topicName,
                default(ServiceImpl));
          }
        } catch (NotFoundException e) {
          s_logger.log(TraceLevel.Verbose,
                        "Failed to create admin event", e);
        }
        return null;
      }

      /// <summary>
      /// Returns a read-only field, or null when the name is not defined. Callers must check for
      /// null and must treat the result as read-only.
      /// </summary>
      private static ElementImpl createAdminField(
                                  Name eventName,
                                  SchemaTypeDefinitionImpl adminEventTopFieldType)
      {
        // There is no null check on the type definition here, unlike in createAdminMsg, so a null
        // type throws NullReferenceException.
        try {
          ElementImpl adminField = ElementImplFactory.createField(
                adminEventTopFieldType.findDefinitionByName(eventName), true);

          return adminField;
        } catch (NotFoundException e) {
          s_logger.log(TraceLevel.Verbose,
                      "Failed to create admin event", e);
        }
        return null;
      }

      private static void setAdminFieldValues(ElementImpl adminField,
                                    System.Net.IPEndPoint server)
      {
        try {
            // A null server throws NullReferenceException, which is not caught here.
            adminField.setElementImpl(AdminEventsUtil.SERVER, server.ToString());
        } catch (NotFoundException e) {
          s_logger.log(TraceLevel.Verbose,
                       "Failed to set error info", e);
        } catch (InvalidConversionException e) {
          s_logger.log(TraceLevel.Verbose,
                       "Failed to set error info", e);
        }
      }

      private static void setAdminFieldValues(
          ElementImpl adminField,
          string source, int errorCode,
          string category, string description,
          string subcategory)
      {
        try {
          // The fields are set in order. The first failure stops the rest, so a reason element can
          // end up only partly filled. The failure is logged at Verbose level and never reaches
          // the caller.
          ElementImpl reason = adminField.elementImpl(AdminEventsUtil.REASON);
          reason.setElementImpl(AdminEventsUtil.SOURCE, source);
          reason.setElementImpl(AdminEventsUtil.ERRORCODE, errorCode);
          reason.setElementImpl(AdminEventsUtil.CATEGORY, category);
          reason.setElementImpl(AdminEventsUtil.DESCRIPTION, description);
          reason.setElementImpl(AdminEventsUtil.SUBCATEGORY, subcategory);
        } catch (NotFoundException e) {
          s_logger.log(TraceLevel.Verbose,
                      "Failed to set error info", e);
        } catch (System.IndexOutOfRangeException e) {
          s_logger.log(TraceLevel.Verbose,
                        "Failed to set error info", e);
        } catch (InvalidConversionException e) {
          s_logger.log(TraceLevel.Verbose,
                        "Failed to set error info", e);
        }
      }

      // Decode an EventType from a given string value.
      public sealed class EventTypeMaker
      {
        /// <summary>
        /// Each event type is keyed by both its numeric code as text and its schema type name. For
        /// example, "9" and "ServiceStatusEvents" both map to SERVICE_STATUS.
        /// </summary>
        static Dictionary<string, EventType> d_nameToEventTypeMap;

        static EventTypeMaker()
        {
          d_nameToEventTypeMap = new Dictionary<string, EventType>();
          d_nameToEventTypeMap["1"] = EventType.ADMIN;
          d_nameToEventTypeMap["AdminEvents"] = EventType.ADMIN;
          d_nameToEventTypeMap["2"] = EventType.SESSION_STATUS;
          d_nameToEventTypeMap["SessionStatusEvents"] =
            EventType.SESSION_STATUS;
          d_nameToEventTypeMap["3"] = EventType.SUBSCRIPTION_STATUS;
          d_nameToEventTypeMap["SubscriptionStatusEvents"] =
            EventType.SUBSCRIPTION_STATUS;
          d_nameToEventTypeMap["4"] = EventType.REQUEST_STATUS;
          d_nameToEventTypeMap["RequestStatusEvents"] =
            EventType.REQUEST_STATUS;
          d_nameToEventTypeMap["9"] = EventType.SERVICE_STATUS;
          d_nameToEventTypeMap["ServiceStatusEvents"] =
            EventType.SERVICE_STATUS;
          d_nameToEventTypeMap["11"] = EventType.AUTHORIZATION_STATUS;
          d_nameToEventTypeMap["AuthorizationEvents"] =
            EventType.AUTHORIZATION_STATUS;
          d_nameToEventTypeMap["12"] = EventType.RESOLUTION_STATUS;
          d_nameToEventTypeMap["ResolutionStatusEvents"] =
            EventType.RESOLUTION_STATUS;
          d_nameToEventTypeMap["13"] = EventType.TOPIC_STATUS;
          d_nameToEventTypeMap["TopicStatusEvents"] = EventType.TOPIC_STATUS;
          d_nameToEventTypeMap["14"] = EventType.TOKEN_STATUS;
          d_nameToEventTypeMap["TokenStatusEvents"] = EventType.TOKEN_STATUS;
        }

        /// <summary>
        /// The lookup is exact and case-sensitive. An unknown key throws ArgumentException, and a
        /// null key throws from the dictionary.
        /// </summary>
        public static EventType from(string value)
        {
            EventType tmpEventType;
            if (d_nameToEventTypeMap.TryGetValue(value, out tmpEventType)) {
                return tmpEventType;
            } else {
                throw new System.ArgumentException(
                        "argument must be a valid EventType");
            }
        }
      }

      /// <summary>
      /// These are static readonly fields declared after the methods that use them. C# initializes
      /// them in textual order during static construction, before any static method can run.
      /// </summary>
      private static readonly Name SERVER = Name.GetName("server");
      private static readonly Name REASON = Name.GetName("reason");
      private static readonly Name SOURCE = Name.GetName("source");
      private static readonly Name ERRORCODE = Name.GetName("errorCode");
      private static readonly Name DESCRIPTION = Name.GetName("description");
      private static readonly Name CATEGORY = Name.GetName("category");
      private static readonly Name SUBCATEGORY = Name.GetName("subcategory");
      private static readonly Name TOKEN = Name.GetName("token");
      private static readonly Name ADM_MSG_SUBSCRIPTION_STARTED =
        Name.GetName("SubscriptionStarted");
      private static readonly Name ADM_MSG_SUBSCRIPTION_FAILURE =
        Name.GetName("SubscriptionFailure");
      private static readonly Name EXCEPTIONS = Name.GetName("exceptions");
      private static readonly Name FAILUREDETAILS = Name.GetName("failureDetails");
      private static readonly Name FIELDID = Name.GetName("fieldId");

      /// <summary>
      /// Declared last. Field initializers that run earlier, such as getInstance above, must not
      /// log through this class.
      /// </summary>
      private static readonly Logger s_logger =
        Logger.getLogger("bravelor.AdminEventsUtil");
    }
}
