/*
 * Creates admin events and messages from the admin schema. Public factories pick a top-level type
 * definition, such as the session, subscription, service, token, request, topic or resolution
 * status events, and look up an event name inside it. They then create an element, fill in its
 * fields and wrap it in a MessageImpl through NewMessage, often inside an event from
 * EventFactory.createSimpleEvent. The schema is parsed once from a resource under a lock and
 * registered with the shared ServiceDefinitionManager, where later lookups find it. Most
 * field-setting failures are caught and logged at Verbose, so a message is still produced with
 * whatever fields could be written.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.AdminEvents
{
    using ErrorInfo = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ErrorInfo;
    using ResultCode = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ResultCode;
    using SubscriptionException = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionException;
    using Error = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.Error;

    /// <summary>
    /// Builds the admin messages and events that the session publishes on its own, against the
    /// admin service definition (jaltetra.admin). Each message carries the request id of the
    /// request it reports on, when there is one.
    /// </summary>
    internal static class AdminEventsUtil
    {
      // Admin Event code
      public const string ADMIN_CAT_IO_ERROR = "IO_ERROR";
      /// <summary>
      /// Category strings for error infos; within this class only ADMIN_CAT_IO_ERROR is read, by
      /// CreateIoErrorInfo. Being public constants, their values are compiled into any caller that
      /// reads them.
      /// </summary>
      public const string ADMIN_CAT_TIMEOUT = "TIMEOUT";
      public const string ADMIN_CAT_CANCELED = "CANCELED";
      public const string ADMIN_CAT_BAD_SEC = "BAD_SEC";
      public const string ADMIN_CAT_NO_AUTH = "NO_AUTH";
      public const string ADMIN_CAT_UNKNOWN = "UNCLASSIFIED";

      /// <summary>
      /// Top-level type definitions of the admin schema. Each factory passes one of these to
      /// getTypeDefinitionImpl and then looks up its event name inside the result, so an event name
      /// resolves only under the type that defines it; SessionStarted, for example, is looked up
      /// under SessionStatusEvents.
      /// </summary>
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
      private static readonly Name TOKEN_STATUS_EVENTS =
          Name.GetName("TokenStatusEvents");
      private static readonly Name TOPIC_STATUS_EVENTS =
          Name.GetName("TopicStatusEvents");
      private static readonly Name RESOLUTION_STATUS_EVENTS =
          Name.GetName("ResolutionStatusEvents");

      /// <summary>
      /// The only public Name here; CreatePermissionRequestMessage uses it as the type definition
      /// under which PermissionRequest is looked up, the way the status-event names above are used.
      /// </summary>
      public static readonly Name PermissionRequestOperation =
          Name.GetName("PermissionRequestOperation");
      /// <summary>
      /// Event names, each looked up inside one of the type definitions above by
      /// findDefinitionByName; a name the loaded schema lacks gives a null element or message
      /// rather than an exception.
      /// </summary>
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
      private static readonly Name SESSION_STARTED =
          Name.GetName("SessionStarted");
      private static readonly Name SERVICE_UP =
          Name.GetName("ServiceUp");
      private static readonly Name SERVICE_DOWN =
          Name.GetName("ServiceDown");
      private static readonly Name REQUEST_TEMPLATE_AVAILABLE =
          Name.GetName("RequestTemplateAvailable");
      private static readonly Name REQUEST_TEMPLATE_PENDING =
          Name.GetName("RequestTemplatePending");
      private static readonly Name REQUEST_TEMPLATE_TERMINATED =
          Name.GetName("RequestTemplateTerminated");

      /// <summary>
      /// Element names written inside an event's top-level element or inside array entries, through
      /// setElementImpl, elementImpl and appendValueImpl.
      /// </summary>
      private static readonly Name RESOLVED_TOPIC =
          Name.GetName("resolvedTopic");
      /// <summary>
      /// SERVICENAME further down uses the same string; the service status and availability
      /// messages use this one and CreatePermissionRequestMessage uses the other.
      /// </summary>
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
      private static readonly Name ACTIVE_ENDPOINTS =
          Name.GetName("activeEndpoints");
      private static readonly Name SERVER_ID =
          Name.GetName("serverId");
      private static readonly Name SERVER_ADDRESS =
          Name.GetName("serverAddress");
      private static readonly Name RESUBSCRIPTION_ID =
          Name.GetName("resubscriptionId");
      private static readonly Name STREAM_IDS =
          Name.GetName("streamIds");
      private static readonly Name STREAMS =
          Name.GetName("streams");
      /// <summary>
      /// Set on each entry appended to the streams array by CreateSubscriptionStreamMsg, not on the
      /// event's top-level element; SERVER_ID is set on those entries too.
      /// </summary>
      private static readonly Name STREAM_ID = Name.GetName("id");
      private static readonly Name STREAM_ENDPOINT =
          Name.GetName("endpoint");

      /// <summary>
      /// Holds the parsed admin definition once LoadAdminDataDictionary has added it;
      /// AdminServiceDefinition reads from it on every call.
      /// </summary>
      private static readonly ServiceDefinitionManager s_svcDefinitionManager =
        ServiceDefinitionManager.getInstance();
      // No version, so the resource loader looks up the resource "jaltetra.admin" itself.
      private static readonly ServiceDefinitionId s_adminSvcDefinitionId =
        new ServiceDefinitionId("jaltetra.admin");
      /// <summary>
      /// Guards the check, parse and add sequence in LoadAdminDataDictionary; the lookups in
      /// AdminServiceDefinition run without it.
      /// </summary>
      private static readonly object s_loadLock = new object();

      /// <summary>
      /// Returns the admin service definition, loading it from the embedded resource on first use.
      /// Returns null only when it cannot be loaded.
      /// </summary>
      public static ServiceDefinition AdminServiceDefinition() {
        // The common path: once the schema is registered, it is found here without taking the lock
        // or parsing again.
        ServiceDefinition svcDef = s_svcDefinitionManager.getServiceDefinition(
            s_adminSvcDefinitionId);
        // The load is attempted only when the first lookup misses; if it fails, svcDef stays null
        // and the method returns null.
        if (svcDef == null && LoadAdminDataDictionary()) {
          // Looks up again, so the result is whatever was registered, whether by this call's load
          // or by another thread that loaded first.
          svcDef = s_svcDefinitionManager.getServiceDefinition(
              s_adminSvcDefinitionId);
        }
        return svcDef;
      }

      /// <summary>
      /// Returns true when the definition is present afterwards, whether it was already registered
      /// or was just parsed and added, and false only when parsing yields null. Calling it again
      /// after a success only repeats the lookup.
      /// </summary>
      public static bool LoadAdminDataDictionary() {
        lock (s_loadLock) {
          // Checked again under the lock: another thread may have registered the definition
          // between a caller's unlocked lookup and this point, and without this check the resource
          // would be parsed and added a second time.
          ServiceDefinition svcDef = s_svcDefinitionManager.getServiceDefinition(
              s_adminSvcDefinitionId);
          if (svcDef == null) {
            svcDef =
              ServiceDefinitionResourceLoader.parseSvcDefinitionFromResource(
                  s_adminSvcDefinitionId);
            if (svcDef == null) {
              // Nothing is registered on failure, so the next call tries to parse the resource
              // again.
              s_logger.Warning("Failed to load admin schema");
              return false;
            }
            // Registers the parsed schema so that AdminServiceDefinition and every overload that
            // calls it can find it later.
            s_svcDefinitionManager.addServiceDefinition(
                s_adminSvcDefinitionId, svcDef);
          }
          return true;
        }
      }

      /// <summary>
      /// Create AdminEvent with no kind-specific fields.
      /// </summary>
      public static EventImpl CreateAdminEvent(Name eventName) {
        // Fetches the admin definition on every call; the overload that takes a schema skips that
        // lookup. The event is of type ADMIN, with no correlation id, topic or request id.
        SchemaImpl schema = AdminServiceDefinition().Schema();
        return CreateAdminEvent(schema, eventName);
      }

      /// <summary>
      /// Create AdminEvent with no kind-specific fields.
      /// </summary>
      public static EventImpl CreateAdminEvent(SchemaImpl adminSchema, Name eventName) {
        // Goes through the private CreateAdminEvent, which builds a read-only message with no
        // reason fields and wraps it in a single-message event.
        return CreateAdminEvent(eventName, Event.EventType.ADMIN,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.ADMIN_EVENTS),
            default(CorrelationID), default(string), default(RequestGuid));
      }

      /// <summary>
      /// Create SessionStatus Event with no kind-specific fields
      /// determined by the \p eventName.
      /// </summary>
      public static EventImpl CreateSessionStatusEvent(
          SchemaImpl adminSchema, Name eventName) {
        // NewMessage turns this null guid into a null request id string.
        return CreateSessionStatusEvent(adminSchema, eventName, default(RequestGuid));
      }

      public static EventImpl CreateSessionStatusEvent(
          SchemaImpl adminSchema, Name eventName, RequestGuid guid) {
        // Same path as the ADMIN overload, but typed SESSION_STATUS and looked up under
        // SessionStatusEvents.
        return CreateAdminEvent(eventName, Event.EventType.SESSION_STATUS,
            adminSchema.getTypeDefinitionImpl(
                AdminEventsUtil.SESSION_STATUS_EVENTS),
            default(CorrelationID), default(string)/* topicName */, guid);
      }

      /// <summary>
      ///  Create SessionStatus Event with specified 'resultCode'
      /// and no fields determined by the 'eventName'.
      /// </summary>
      public static EventImpl CreateSessionStatusEvent(
          SchemaImpl adminSchema, Name eventName, string source,
          int errorCode, string category,
          string errorDescription, string subcategory, RequestGuid guid)
      {
        // Uses the error overload of the private CreateAdminEvent, so setAdminFieldValues writes
        // the error details into the event's reason sub-element.
        return CreateAdminEvent(eventName, Event.EventType.SESSION_STATUS,
                 adminSchema.getTypeDefinitionImpl(
                    AdminEventsUtil.SESSION_STATUS_EVENTS),
                 source, errorCode, category, errorDescription, subcategory,
                 default(CorrelationID)/* correlationId */,
                 default(string)/* topicName */, guid);
      }

      /// <summary>
      /// SessionStarted lists the endpoints the session is connected to.
      /// </summary>
      public static EventImpl CreateSessionStartedEvent(
          SchemaImpl adminSchema, IList<string> activeEndpoints) {
        ElementImpl adminField = CreateAdminField(AdminEventsUtil.SESSION_STARTED,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.SESSION_STATUS_EVENTS));
        // Null when the schema has no SessionStarted definition; the caller then receives null,
        // not an event.
        if (adminField == null) {
          return null;
        }
        try {
          // If the schema lacks activeEndpoints, the catch below logs at Verbose and the event is
          // still built without endpoints. Endpoints are appended in list order, and an empty list
          // leaves the array empty.
          ElementImpl endpoints = adminField.elementImpl(AdminEventsUtil.ACTIVE_ENDPOINTS);
          foreach (string endpoint in activeEndpoints) {
            endpoints.appendValueImpl(endpoint);
          }
        } catch (NotFoundException e) {
          s_logger.Verbose("Failed to set active endpoints", e);
        }
        // SessionStarted carries no correlation id, topic or request id.
        return EventFactory.createSimpleEvent(Event.EventType.SESSION_STATUS,
            NewMessage(adminField, default(CorrelationID), default(string), default(RequestGuid)));
      }

      /// <summary>
      /// SessionConnectionUp and SessionConnectionDown name the server of the connection and, when
      /// the connection reports one, its server id; a connection down may carry a description.
      /// </summary>
      public static EventImpl CreateSessionConnectionStatusEvent(
          SchemaImpl adminSchema, Name eventName, ServerAddressImpl server,
          SessionInfo sessionInfo, string description = null) {
        // The caller's event name is looked up under SessionStatusEvents; a name not found there
        // gives null.
        ElementImpl adminField = CreateAdminField(eventName,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.SESSION_STATUS_EVENTS));
        if (adminField == null) {
          return null;
        }
        // server must not be null, since ToEndpointString is called on it here. This overload of
        // setAdminFieldValues catches its own failures, so the server id and description below are
        // still attempted.
        setAdminFieldValues(adminField, server.ToEndpointString());
        try {
          // A null sessionInfo gives a null serverId through ?., and the server id is then left
          // unset.
          string serverId = sessionInfo?.GetSingleFeature(
              SessionInfo.ConnectionProperty.e_POINT_OF_PRESENCE_ID);
          if (serverId != null) {
            adminField.setElementImpl(AdminEventsUtil.SERVER_ID, serverId);
          }
          if (description != null) {
            // Shares a try with the server id: if setting the server id throws NotFoundException,
            // the description is not set either.
            adminField.setElementImpl(AdminEventsUtil.DESCRIPTION, description);
          }
        } catch (NotFoundException e) {
          s_logger.Verbose("Failed to set connection info", e);
        }
        return EventFactory.createSimpleEvent(Event.EventType.SESSION_STATUS,
            NewMessage(adminField, default(CorrelationID), default(string), default(RequestGuid)));
      }

      /// <summary>
      /// Read-only subscription status message whose reason sub-element carries the error details.
      /// It is null when the event name is not under SubscriptionStatusEvents, and a null guid
      /// gives no request id.
      /// </summary>
      public static MessageImpl CreateSubscriptionStatusMsg(
          SchemaImpl adminSchema, Name eventName,
          string source, int errorCode, string category,
          string errorDescription, string subcategory,
          CorrelationID correlationId, string topicName, RequestGuid guid = null)
      {
        return CreateAdminMsg(eventName,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.SUBSCRIPTION_STATUS_EVENTS),
            source, errorCode, category, errorDescription, subcategory,
            correlationId, topicName, guid);
      }

      /// <summary>
      /// Uses the writable path because the topic id and topic are set after creation. The message
      /// itself gets no topic name; the topic string goes only into the topic element.
      /// </summary>
      public static MessageImpl CreateTopicStatusMessage(
            SchemaImpl adminSchema, Name name, CorrelationID correlationId,
            Nullable<long> topicId, string topic, RequestGuid guid = null) {
          MessageImpl msg = CreateWritableAdminMsg(name,
                  adminSchema.getTypeDefinitionImpl(
                      AdminEventsUtil.TOPIC_STATUS_EVENTS), correlationId,
                  default(string)/* topicName */, guid);
          if (topicId != null) msg.setTopicId(topicId);
          // Set outside any try, so a schema without a topic element makes this throw to the
          // caller.
          msg.rootElement().setElementImpl(AdminEventsUtil.TOPIC, topic);
          return msg;
      }

      /// <summary>
      /// Writable because resolvedTopic is set afterwards; a failure setting it is not caught here.
      /// </summary>
      public static MessageImpl CreateResolutionSuccessMessage(
              SchemaImpl adminSchema, CorrelationID correlationId, string topic,
              RequestGuid guid) {
          MessageImpl msg = CreateWritableAdminMsg(
                  AdminEventsUtil.RESOLUTION_SUCCESS,
                  adminSchema.getTypeDefinitionImpl(
                      AdminEventsUtil.RESOLUTION_STATUS_EVENTS),
                  correlationId, default(string)/* topicName */, guid);
          msg.rootElement().setElementImpl(AdminEventsUtil.RESOLVED_TOPIC, topic);
          return msg;
      }

      /// <summary>
      /// The error details come from the DetailedResult and go into the reason sub-element; result
      /// must not be null once the message exists.
      /// </summary>
      public static MessageImpl CreateResolutionFailureMessage(
              SchemaImpl adminSchema, CorrelationID correlationId,
              DetailedResult result, RequestGuid guid) {
          MessageImpl msg = CreateWritableAdminMsg(
                  AdminEventsUtil.RESOLUTION_FAILURE,
                  adminSchema.getTypeDefinitionImpl(
                    AdminEventsUtil.RESOLUTION_STATUS_EVENTS),
                  correlationId, default(string)/* topicName */, guid);
          // msg is null when ResolutionFailure is not found under ResolutionStatusEvents; null is
          // then returned without reading result.
          if (msg != null) {
              setAdminFieldValues(msg.rootElement(),
                  result.source(), result.resultCode(),
                  result.category(),
                  result.resultText(), result.subcategory());
          }
          return msg;
      }

      public static MessageImpl CreateTopicCreationFailureMessage(
              SchemaImpl adminSchema,
              CorrelationID correlationId,
              string topic,
              DetailedResult result,
              RequestGuid guid) {
    	  // Uses the default TopicCreateFailure event name; the overload below accepts another
    	  // name looked up under the same TopicStatusEvents type.
    	  return CreateTopicCreationFailureMessage(adminSchema,
                  AdminEventsUtil.TOPIC_CREATION_FAILURE, correlationId,
                  topic, result, guid);
      }

      public static MessageImpl CreateTopicCreationFailureMessage(
              SchemaImpl adminSchema,
              Name name,
              CorrelationID correlationId,
              string topic,
              DetailedResult result,
              RequestGuid guid) {
          MessageImpl msg = CreateWritableAdminMsg(name,
                  adminSchema.getTypeDefinitionImpl(
                      AdminEventsUtil.TOPIC_STATUS_EVENTS),
                  correlationId, default(string)/* topicName */, guid);
          if (msg != null)
          {
              setAdminFieldValues(msg.rootElement(),
                  result.source(),
                  result.resultCode(),
                  result.category(),
                  result.resultText(),
                  result.subcategory());
              // Set after the reason fields and outside setAdminFieldValues's catches, so a
              // missing topic element throws to the caller, while a missing reason field is only
              // logged.
              msg.rootElement().setElementImpl(AdminEventsUtil.TOPIC, topic);
          }
          return msg;
      }

      /// <summary>
      /// Flattens the ResultCode for the general overload. The code is the explicit result code
      /// when present, otherwise result().toInt(), and a null category becomes an empty string.
      /// Source, text, subcategory and the exception list pass through unchanged.
      /// </summary>
      public static MessageImpl CreateSubscriptionFailureMsg(
          SchemaImpl adminSchema, ResultCode result,
          CorrelationID correlationId, string topicName, RequestGuid guid,
          int? resubscriptionId = null)
      {
        // The general overload takes resubscriptionId before guid, the reverse of this method's
        // parameter order.
        return CreateSubscriptionFailureMsg(adminSchema,
            result.sourceId(),
            result.resultCode() != null
                ? result.resultCode().Value : result.result().toInt(),
            result.category() != null ? result.category() : "",
            result.resultText(), result.subcategory(),
            result.exceptions(), correlationId, topicName, resubscriptionId, guid);
      }

      /// <summary>
      /// Derives code and category from the ResultCode as CreateSubscriptionFailureMsg does. It
      /// builds a read-only SubscriptionTerminated through CreateSubscriptionStatusMsg, so the
      /// exception list is not copied and no resubscription id is set.
      /// </summary>
      public static MessageImpl CreateSubscriptionTerminatedMsg(
          SchemaImpl adminSchema, ResultCode result,
          CorrelationID correlationId, string topicName, RequestGuid guid)
      {
        return CreateSubscriptionStatusMsg(adminSchema,
            AdminEventsUtil.ADM_MSG_SUBSCRIPTION_TERMINATED,
            result.sourceId(),
            result.resultCode() != null
                ? result.resultCode().Value : result.result().toInt(),
            result.category() != null ? result.category() : "",
            result.resultText(), result.subcategory(),
            correlationId, topicName, guid);
      }

      /// <summary>
      /// Builds a writable PermissionRequest message. Every topic is appended in list order, and
      /// each optional identity field is set only when it is non-null. Fields that the loaded
      /// schema does not define are logged at Info level and skipped instead of failing the
      /// message.
      /// </summary>
      public static MessageImpl CreatePermissionRequestMessage(
          SchemaImpl adminSchema, IEnumerable<TopicString> topicStringList,
          Nullable<int> uuid, Nullable<int> applicationId,
          Nullable<int> seatType, string userName, string appName,
          string serviceName, string deviceAddress, CorrelationID correlationId,
          RequestGuid guid)
      {
          // Writable because topics and the identity fields are filled in after creation. The
          // event name is looked up under PermissionRequestOperation, not under a status-event
          // type.
          var msg = CreateWritableAdminMsg(
                  AdminEventsUtil.PERMISSION_REQUEST,
                  adminSchema.getTypeDefinitionImpl(
                      AdminEventsUtil.PermissionRequestOperation),
                  correlationId,
                  default(string)/* topicName */, guid);
          var root = msg.rootElement();
          // topics and uuid are set outside any try, so a schema lacking either makes the method
          // throw. The other identity fields differ: their NotFoundException is caught and logged.
          var topicArrayVal = root.elementImpl(AdminEventsUtil.TOPICS);
          foreach (var topic in topicStringList) {
              // Each topic is stored as the string its ToString returns, in enumeration order; an
              // empty sequence leaves topics empty.
              topicArrayVal.appendValueImpl(topic.ToString());
          }
          if (uuid != null) {
              root.setElementImpl(AdminEventsUtil.UUID, uuid.Value);
          }
          if (applicationId != null) {
            // Each optional field has its own try, so a field the schema lacks is skipped alone
            // and the following fields are still attempted.
            try {
              root.setElementImpl(AdminEventsUtil.APPLICATIONID,
                      applicationId.Value);
            } catch (NotFoundException) {
              s_logger.Info("Cannot set applicationId " + applicationId +
                           " in ResolveRequest.");
            }
          }
          if (seatType != null) {
            try {
              root.setElementImpl(AdminEventsUtil.SEATTYPE, seatType.Value);
            } catch (NotFoundException) {
              s_logger.Info("Cannot set seatType " + seatType +
                           " in ResolveRequest.");
            }
          }
          if (userName != null) {
            try {
              root.setElementImpl(AdminEventsUtil.USERNAME, userName);
            } catch (NotFoundException) {
              s_logger.Info("Cannot set userName " + userName +
                           " in ResolveRequest.");
            }
          }
          if (appName != null) {
            try {
              root.setElementImpl(AdminEventsUtil.APPNAME, appName);
            } catch (NotFoundException) {
              s_logger.Info("Cannot set appName " + appName + " in ResolveRequest.");
            }
          }
          if (serviceName != null) {
            try {
              root.setElementImpl(AdminEventsUtil.SERVICENAME,
                    serviceName);
            } catch (NotFoundException) {
              s_logger.Info("Cannot set serviceName " + serviceName +
                           " in ResolveRequest.");
            }
          }
          if (deviceAddress != null) {
            try {
              root.setElementImpl(AdminEventsUtil.DEVICEADDRESS,
                                           deviceAddress);
            } catch (NotFoundException) {
              s_logger.Info("Cannot set deviceAddress " + deviceAddress +
                           " in ResolveRequest.");
            }
          }
          return msg;
      }

      /// <summary>
      /// General SubscriptionFailure builder. The three steps below have separate catches, so a
      /// failure writing the reason fields does not stop the resubscription id or the failure
      /// details from being set. It returns null when SubscriptionFailure is not defined under
      /// SubscriptionStatusEvents.
      /// </summary>
      public static MessageImpl CreateSubscriptionFailureMsg(
          SchemaImpl adminSchema, string source, int errorCode, string category,
          string errorMsg, string subcategory,
          List<SubscriptionException> failureDetails,
          CorrelationID correlationId, string topicName,
          int? resubscriptionId, RequestGuid guid)
      {
        ElementImpl adminField =
            CreateAdminField(AdminEventsUtil.ADM_MSG_SUBSCRIPTION_FAILURE,
                adminSchema.getTypeDefinitionImpl(
                    AdminEventsUtil.SUBSCRIPTION_STATUS_EVENTS));
        if (adminField != null) {
          setAdminFieldValues(adminField, source, errorCode, category,
                              errorMsg, subcategory);
          setResubscriptionId(adminField, resubscriptionId);
          if (failureDetails != null) {
            // Failure details go under failureDetails; the SubscriptionStarted builders write
            // their per-field exceptions under exceptions instead, with the same entry layout.
            setExceptions(adminField, AdminEventsUtil.FAILUREDETAILS, failureDetails);
          }
          // The message is returned even if some of the fields above could not be set.
          return NewMessage(adminField, correlationId, topicName, guid);
        }
        return null;
      }

      /// <summary>
      /// SubscriptionStarted for a subscription answered by one reply: the reply's field
      /// exceptions, the data sets it opened and where they come from.
      /// </summary>
      public static MessageImpl CreateSubscriptionStartedMsg(
          SchemaImpl adminSchema, ResultCode result,
          CorrelationID correlationId, string topicName,
          IList<DataSetInfo> dataSets, string serverAddress, string reason,
          RequestGuid guid, int? resubscriptionId = null)
      {
        ElementImpl adminField =
          CreateAdminField(AdminEventsUtil.ADM_MSG_SUBSCRIPTION_STARTED,
                  adminSchema.getTypeDefinitionImpl(
                      AdminEventsUtil.SUBSCRIPTION_STATUS_EVENTS));
        if (adminField != null) {
          // A null list of exceptions throws NullReferenceException, which setExceptions does
          // not handle.
          setExceptions(adminField, AdminEventsUtil.EXCEPTIONS, result.exceptions());
          // Sets the resubscription id, stream ids, server address and reason. It runs after the
          // exceptions are written, whether or not that step logged a failure.
          setSubscriptionStartedValues(adminField, resubscriptionId, dataSets,
              serverAddress, reason);
          return NewMessage(adminField, correlationId, topicName, guid);
        }
        return null;
      }

      /// <summary>
      /// SubscriptionStarted after a resolve-and-route: the field exceptions come from the
      /// resolution notes.
      /// </summary>
      public static MessageImpl CreateSubscriptionStartedMsg(
          SchemaImpl adminSchema, List<ResolutionNote> resolutionNotes,
          CorrelationID correlationId, string topicName, int? resubscriptionId,
          IList<DataSetInfo> dataSets, string serverAddress, string reason,
          RequestGuid guid)
      {
        ElementImpl adminField =
          CreateAdminField(AdminEventsUtil.ADM_MSG_SUBSCRIPTION_STARTED,
                  adminSchema.getTypeDefinitionImpl(
                      AdminEventsUtil.SUBSCRIPTION_STATUS_EVENTS));
        if (adminField != null) {
          if (resolutionNotes != null) {
            // One try covers the whole loop: a failure stops it at that point, entries appended
            // before it stay, later notes are skipped, and setSubscriptionStartedValues below
            // still runs.
            try {
              ElementImpl exceptions = adminField.elementImpl(AdminEventsUtil.EXCEPTIONS);
              foreach (ResolutionNote note in resolutionNotes) {
                // Only field-exception notes contribute entries; other notes add nothing.
                if (!note.isFieldException()) {
                  continue;
                }
                ResolutionFieldException fieldException = note.fieldException();
                Error error = fieldException.error();
                // One entry per field the note names, each with the note's error.
                foreach (string field in fieldException.fieldList()) {
                  // A note naming fields A and B with error code 5 appends two entries, one with
                  // fieldId A and one with fieldId B, and both get code 5 in their reason.
                  ElementImpl exception = exceptions.appendElementImpl();
                  exception.setElementImpl(AdminEventsUtil.FIELDID, field);
                  // setAdminFieldValues catches its own failures, so a reason field that cannot be
                  // written does not stop the loop; only failures while appending the entry or
                  // setting fieldId do.
                  setAdminFieldValues(exception, error.sourceId(), (int)error.code(),
                    error.category(), error.message(), error.subcategory());
                }
              }
            } catch (NotFoundException e) {
              s_logger.Verbose("Failed to set exceptions", e);
            } catch (System.IndexOutOfRangeException e) {
              s_logger.Verbose("Failed to set exceptions", e);
            } catch (InvalidConversionException e) {
              s_logger.Verbose("Failed to set exceptions", e);
            }
          }
          setSubscriptionStartedValues(adminField, resubscriptionId, dataSets,
              serverAddress, reason);
          return NewMessage(adminField, correlationId, topicName, guid);
        }
        return null;
      }

      /// <summary>
      /// SubscriptionStreamsActivated or SubscriptionStreamsDeactivated, listing each stream with
      /// its endpoint and, when known, its server id.
      /// </summary>
      public static MessageImpl CreateSubscriptionStreamMsg(
          Name eventName, SchemaImpl adminSchema, CorrelationID correlationId,
          IEnumerable<StreamInfo> streamInfos, RequestGuid guid, string topicName,
          string reason)
      {
        // The caller's event name is looked up under SubscriptionStatusEvents; a name not found
        // there gives null.
        ElementImpl adminField = CreateAdminField(eventName,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.SUBSCRIPTION_STATUS_EVENTS));
        if (adminField == null) {
          return null;
        }
        try {
          // Entries are appended in the order streamInfos enumerates them. If an entry fails, the
          // entries before it stay and reason is not set.
          ElementImpl streams = adminField.elementImpl(AdminEventsUtil.STREAMS);
          foreach (StreamInfo streamInfo in streamInfos) {
            ElementImpl stream = streams.appendElementImpl();
            stream.setElementImpl(AdminEventsUtil.STREAM_ID, streamInfo.Id);
            stream.setElementImpl(AdminEventsUtil.STREAM_ENDPOINT, streamInfo.Endpoint);
            if (streamInfo.ServerId != null) {
              stream.setElementImpl(AdminEventsUtil.SERVER_ID, streamInfo.ServerId);
            }
          }
          if (reason != null) {
            // Here reason is a single string element on the top-level element, set only when
            // non-null.
            adminField.setElementImpl(AdminEventsUtil.REASON, reason);
          }
        } catch (NotFoundException e) {
          s_logger.Verbose("Failed to set streams", e);
        } catch (InvalidConversionException e) {
          s_logger.Verbose("Failed to set streams", e);
        }
        // Returned even when setting the streams or reason failed part-way, so a message may list
        // fewer streams than were passed.
        return NewMessage(adminField, correlationId, topicName, guid);
      }

      public static MessageImpl
          CreateServiceAvailabilityInfoMessage(
                  SchemaImpl adminSchema, string serviceName,
                  string[] serverAddresses,
                  CorrelationID correlationId) {
        // Writable because the service name and server list are added after creation; no request
        // id is attached.
        MessageImpl msg = CreateWritableAdminMsg(
                AdminEventsUtil.SERVICE_AVAILABILITY_INFO,
                adminSchema.getTypeDefinitionImpl(
                                    AdminEventsUtil.SERVICE_STATUS_EVENTS),
                                correlationId,
                                default(string)/* topicName */, default(RequestGuid));
        // The catch takes any exception, so a null msg, a null serverAddresses or a missing
        // element is logged at Verbose. The method still returns msg, which is null in the first
        // case.
        try {
            msg.rootElement().setElementImpl(AdminEventsUtil.SERVICE_NAME, serviceName);
            // Server addresses are appended in array order.
            var elmt = msg.rootElement().elementImpl(AdminEventsUtil.SERVERS_NAME);
            foreach (var srv in serverAddresses) {
                elmt.appendValueImpl(srv);
            }
        }
        catch(Exception e) {
            s_logger.Verbose(
                    "Failed to set serviceName=" + serviceName + " in " +
                    AdminEventsUtil.SERVICE_AVAILABILITY_INFO.ToString(), e);
        }
        return msg;
      }

      /// <summary>
      /// A writable ServiceUp or ServiceDown message naming the service; the caller fills in the
      /// service parts.
      /// </summary>
      public static MessageImpl CreateServiceStateChangeMessage(
          SchemaImpl adminSchema, bool isServiceDown, CorrelationID correlationId,
          string serviceName)
      {
        // isServiceDown selects ServiceDown, otherwise ServiceUp; both live under
        // ServiceStatusEvents. No request id is attached.
        MessageImpl msg = CreateWritableAdminMsg(
            isServiceDown ? AdminEventsUtil.SERVICE_DOWN : AdminEventsUtil.SERVICE_UP,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.SERVICE_STATUS_EVENTS),
            correlationId, default(string)/* topicName */, default(RequestGuid));
        // Not inside a try, so a missing serviceName element throws to the caller.
        msg.rootElement().setElementImpl(AdminEventsUtil.SERVICE_NAME, serviceName);
        return msg;
      }

      /// <summary>
      /// Unlike most builders here, returns an event even when the event name is not found: the
      /// message stays null and is passed to createSimpleEvent unchanged.
      /// </summary>
      public static EventImpl CreateServiceStatusEvent(
          SchemaImpl adminSchema, Name eventName, CorrelationID correlationId,
          string serviceName, RequestGuid guid)
      {
        MessageImpl adminMessage = default(MessageImpl);
        ElementImpl adminField = CreateAdminField(eventName,
                                    adminSchema.getTypeDefinitionImpl(
                                      AdminEventsUtil.SERVICE_STATUS_EVENTS));
        if (adminField != null) {
          try {
            // A failure here is logged at Info, not Verbose, and the message is still built
            // without the service name.
            adminField.setElementImpl(AdminEventsUtil.SERVICE_NAME,
                                          serviceName);
          } catch (Exception e) {
            s_logger.Info("Failed to set serviceName=" + serviceName + " in "
                         + eventName, e);
          }
          adminMessage = NewMessage(adminField,
                                    correlationId, default(string)/* topicName */, guid);
        }
        return EventFactory.createSimpleEvent(
                  Event.EventType.SERVICE_STATUS, adminMessage);
      }

      /// <summary>
      /// Same as the overload above, but the error details go into the reason sub-element before
      /// the service name is set; the two steps fail independently.
      /// </summary>
      public static EventImpl CreateServiceStatusEvent(
          SchemaImpl adminSchema, Name eventName, string source,
          int errorCode, string category, string errorDescription,
          string subcategory, CorrelationID correlationId, string serviceName,
          RequestGuid guid)
      {
        MessageImpl adminMessage = default(MessageImpl);
        ElementImpl adminField = CreateAdminField(eventName,
                                    adminSchema.getTypeDefinitionImpl(
                                      AdminEventsUtil.SERVICE_STATUS_EVENTS));
        if (adminField != null) {
          setAdminFieldValues(
              adminField, source, errorCode, category, errorDescription, subcategory);
          try {
            adminField.setElementImpl(AdminEventsUtil.SERVICE_NAME,
                                          serviceName);
          } catch (Exception e) {
            s_logger.Info("Failed to set serviceName=" + serviceName + " in "
                         + eventName, e);
          }
          adminMessage = NewMessage(adminField,
                                    correlationId, default(string)/* topicName */, guid);
        }
        return EventFactory.createSimpleEvent(
                    Event.EventType.SERVICE_STATUS, adminMessage);
      }

      /// <summary>
      /// Token status event holding the token string. When the event name is not found, the event
      /// is still created around a null message.
      /// </summary>
      public static EventImpl CreateTokenStatusEvent(
          SchemaImpl adminSchema, Name eventName, string token,
          CorrelationID correlationId, RequestGuid guid)
      {
        MessageImpl adminMessage = default(MessageImpl);
        ElementImpl adminField = CreateAdminField(eventName,
                                    adminSchema.getTypeDefinitionImpl(
                                      AdminEventsUtil.TOKEN_STATUS_EVENTS));
        if (adminField != null) {
            // Not inside a try, so a schema without a token element makes this throw to the
            // caller.
            adminField.setElementImpl(AdminEventsUtil.TOKEN, token);
            adminMessage = NewMessage(adminField, correlationId, default(string), guid);
        } else {
          adminMessage = null;
        }
        return EventFactory.createSimpleEvent(
            Event.EventType.TOKEN_STATUS, adminMessage);
      }

      /// <summary>
      /// Error variant of the token status event: it has reason fields instead of a token, and it
      /// still wraps a null message in an event when the name is not found.
      /// </summary>
      public static EventImpl CreateTokenStatusEvent(
          SchemaImpl adminSchema, Name eventName, string source,
          int errorCode, string category, string errorMsg,
          string subcategory, CorrelationID correlationId, RequestGuid guid)
      {
        MessageImpl adminMessage = default(MessageImpl);
        ElementImpl adminField = CreateAdminField(eventName,
                                    adminSchema.getTypeDefinitionImpl(
                                      AdminEventsUtil.TOKEN_STATUS_EVENTS));
        if (adminField != null) {
            setAdminFieldValues(adminField, source, errorCode,
                              category, errorMsg, subcategory);
            adminMessage = NewMessage(adminField, correlationId, default(string), guid);
        } else {
            adminMessage = null;
        }

        return EventFactory.createSimpleEvent(
                        Event.EventType.TOKEN_STATUS, adminMessage);

      }

      /// <summary>
      /// One message per correlation id, each with the request id at the same position, all in one
      /// event of the given type.
      /// </summary>
      public static EventImpl CreateRequestStatusEvent(
          SchemaImpl adminSchema, Name eventName, Event.EventType eventType,
          string source, int errorCode,
          string category, string errorDescription,
          string subcategory, IList<CorrelationID> correlationIds,
          IList<RequestGuid> guids) {
        // The type definition is looked up once and reused for every message.
        SchemaTypeDefinitionImpl adminEventTopFieldType =
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.REQUEST_STATUS_EVENTS);
        var messages = new List<MessageImpl>(correlationIds.Count);
        // guids is indexed by the same position, so it needs at least as many entries as
        // correlationIds, or guids[i] throws. For ids [c1, c2] and guids [g1, g2], message 0 pairs
        // c1 with g1 and message 1 pairs c2 with g2.
        for (int i = 0; i < correlationIds.Count; ++i) {
          MessageImpl msg = CreateAdminMsg(eventName, adminEventTopFieldType,
              source, errorCode, category, errorDescription, subcategory,
              correlationIds[i], default(string)/* topicName */, guids[i]);
          // Any null message makes the whole call return null and drops the messages already
          // built; no partial event is returned.
          if (msg == null) {
            return null;
          }
          messages.Add(msg);
        }
        // An empty correlationIds list gives an event built from an empty message list.
        return EventFactory.createSimpleEvent(eventType, messages);
      }

      public static MessageImpl CreateRequestTemplateAvailableMessage(
          SchemaImpl adminSchema, CorrelationID correlationId, string serverAddress,
          RequestGuid guid) {
        // The server address is set after creation. A missing serverAddress element is only
        // logged, and the message is still returned.
        ElementImpl adminField = CreateAdminField(AdminEventsUtil.REQUEST_TEMPLATE_AVAILABLE,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.REQUEST_STATUS_EVENTS));
        if (adminField == null) {
          return null;
        }
        try {
          adminField.setElementImpl(AdminEventsUtil.SERVER_ADDRESS, serverAddress);
        } catch (NotFoundException e) {
          s_logger.Verbose("Failed to set server address", e);
        }
        return NewMessage(adminField, correlationId, default(string), guid);
      }

      public static MessageImpl CreateRequestTemplatePendingMessage(
          SchemaImpl adminSchema, CorrelationID correlationId, RequestGuid guid) {
        // The overload that takes a readOnly flag, passed as true here, gives a read-only pending
        // message with no reason fields.
        return CreateAdminMsg(AdminEventsUtil.REQUEST_TEMPLATE_PENDING,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.REQUEST_STATUS_EVENTS),
            correlationId, default(string), true, guid);
      }

      public static MessageImpl CreateRequestTemplateTerminatedMessage(
          SchemaImpl adminSchema, CorrelationID correlationId, ErrorInfo errorInfo,
          RequestGuid guid) {
        // The error details are copied from errorInfo into the reason sub-element; errorInfo must
        // not be null.
        return CreateAdminMsg(AdminEventsUtil.REQUEST_TEMPLATE_TERMINATED,
            adminSchema.getTypeDefinitionImpl(AdminEventsUtil.REQUEST_STATUS_EVENTS),
            errorInfo.source(), errorInfo.code(), errorInfo.category(),
            errorInfo.message(), errorInfo.subcategory(),
            correlationId, default(string), guid);
      }

      /// <summary>
      /// An IO_ERROR error info, as a failed connection reports it.
      /// </summary>
      public static ErrorInfo CreateIoErrorInfo(string description,
          int errorCode = SessionUtil.ERR_IO_ERROR) {
        // Every field is set: source is IO_ERROR_SOURCE, category is IO_ERROR, and subcategory is
        // an empty string rather than null. errorCode defaults to SessionUtil.ERR_IO_ERROR when
        // the caller gives none.
        var errorInfo = new ErrorInfo();
        errorInfo.setSource(AdminEventsUtil.IO_ERROR_SOURCE);
        errorInfo.setCode(errorCode);
        errorInfo.setCategory(AdminEventsUtil.ADMIN_CAT_IO_ERROR);
        errorInfo.setMessage(description);
        errorInfo.setSubcategory(string.Empty);
        return errorInfo;
      }

      // Private methods

      private static MessageImpl NewMessage(ElementImpl adminField,
          CorrelationID correlationId, string topicName, RequestGuid guid) {
        // Every message this class returns is made here. It attaches no time received and no
        // service, and a null guid gives a null request id.
        return new MessageImpl(adminField, correlationId, MessageImpl.NONE_TIME_RECEIVED,
            guid != null ? guid.ToString() : null, topicName, default(ServiceImpl));
      }

      // Common function to create AdminEvents with correlationId and topicName.
      private static EventImpl CreateAdminEvent(
          Name eventName,
          Event.EventType eventId,
          SchemaTypeDefinitionImpl adminEventTopFieldType,
          CorrelationID correlationId,
          string topicName,
          RequestGuid guid)
      {
        // Read-only message with no reason fields; if it is null, the event is still created
        // around it.
        MessageImpl msg = CreateAdminMsg(eventName,
            adminEventTopFieldType, correlationId, topicName, true, guid);
        return EventFactory.createSimpleEvent(eventId, msg);
      }

      /// <summary>
      /// readOnly is passed through to the element factory. Callers that set more elements after
      /// creation must use CreateWritableAdminMsg. A missing top-level type or event name yields
      /// null instead of an exception.
      /// </summary>
      private static MessageImpl CreateAdminMsg(
          Name fieldName,
          SchemaTypeDefinitionImpl adminEventTopFieldType,
          CorrelationID correlationId,
          string topicName,
          bool readOnly,
          RequestGuid guid)
      {
          // A missing type definition gives null before any lookup.
          if (adminEventTopFieldType == null) return null;

          SchemaElementDefinitionImpl eventSchema;
          try {
              // A missing event name returns null without logging, while a NotFoundException from
              // createField below is logged.
              eventSchema = adminEventTopFieldType.findDefinitionByName(fieldName);
          } catch (NotFoundException) {
              return null;
          }

          ElementImpl adminField;
          try {
            adminField = ElementImplFactory.createField(eventSchema, readOnly);
            return NewMessage(adminField, correlationId, topicName, guid);
          } catch (NotFoundException e) {
            s_logger.Verbose("Failed to get subscription failed message", e);
          }
          return null;
      }

      private static MessageImpl CreateWritableAdminMsg(
          Name fieldName,
          SchemaTypeDefinitionImpl adminEventTopFieldType,
          CorrelationID correlationId,
          string topicName,
          RequestGuid guid)
      {
          // Same lookup and wrapping as the read-only path; only the flag passed to the element
          // factory differs.
          return CreateAdminMsg(fieldName, adminEventTopFieldType, correlationId, topicName, false, guid);
      }

      /// <summary>
      /// Like the other private CreateAdminEvent, but the message carries the error details in its
      /// reason sub-element.
      /// </summary>
      private static EventImpl CreateAdminEvent(
                                  Name eventName,
                                  Event.EventType eventId,
                                  SchemaTypeDefinitionImpl adminEventTopFieldType,
                                  string source,
                                  int errorCode,
                                  string category,
                                  string errorDescription,
                                  string subcategory,
                                  CorrelationID correlationId,
                                  string topicName,
                                  RequestGuid guid)
      {
        MessageImpl msg = CreateAdminMsg(eventName, adminEventTopFieldType,
                                           source, errorCode, category,
                                           errorDescription, subcategory,
                                           correlationId, topicName, guid);
        return EventFactory.createSimpleEvent(eventId, msg);
      }

      // Common function to create AdminEvents.
      private static MessageImpl CreateAdminMsg(
          Name eventName,
          SchemaTypeDefinitionImpl adminEventTopFieldType,
          string source,
          int errorCode,
          string category,
          string errorDescription,
          string subcategory,
          CorrelationID correlationId,
          string topicName,
          RequestGuid guid)
      {
        // A null type definition gives null at once. A missing event name or a NotFoundException
        // from createField is logged at Verbose and also gives null.
        if (adminEventTopFieldType == null) return null;
        try {
          ElementImpl adminField = ElementImplFactory.createField(
            adminEventTopFieldType.findDefinitionByName(eventName), true);

          if (adminField != null) {
            setAdminFieldValues(adminField, source, errorCode, category,
                                        errorDescription, subcategory);
            return NewMessage(adminField, correlationId, topicName, guid);
          }
        } catch (NotFoundException e) {
          s_logger.Verbose("Failed to create admin event", e);
        }
        return null;
      }

      /// <summary>
      /// Shared by the builders that add fields of their own. It returns the bare element, or null
      /// when the event name is not found, and leaves the message wrapping to the caller.
      /// </summary>
      private static ElementImpl CreateAdminField(
                                  Name eventName,
                                  SchemaTypeDefinitionImpl adminEventTopFieldType)
      {
        // There is no null check on the type definition here, unlike in CreateAdminMsg, so a null
        // type throws NullReferenceException.
        try {
          ElementImpl adminField = ElementImplFactory.createField(
                adminEventTopFieldType.findDefinitionByName(eventName), true);

          return adminField;
        } catch (NotFoundException e) {
          s_logger.Verbose("Failed to create admin event", e);
        }
        return null;
      }

      /// <summary>
      /// Writes the server element used by the connection status events; a missing element or a
      /// failed conversion is logged, not thrown.
      /// </summary>
      private static void setAdminFieldValues(ElementImpl adminField,
                                    string server)
      {
        try {
            adminField.setElementImpl(AdminEventsUtil.SERVER, server);
        } catch (NotFoundException e) {
          s_logger.Verbose("Failed to set error info", e);
        } catch (InvalidConversionException e) {
          s_logger.Verbose("Failed to set error info", e);
        }
      }

      /// <summary>
      /// Writes the error details into the element's reason sub-element, not onto the element
      /// itself. One try covers the fields in a fixed order, so a failure stops the rest: if
      /// category fails, source and errorCode remain while description and subcategory stay unset.
      /// </summary>
      private static void setAdminFieldValues(
          ElementImpl adminField,
          string source, int errorCode,
          string category, string description,
          string subcategory)
      {
        try {
          ElementImpl reason = adminField.elementImpl(AdminEventsUtil.REASON);
          reason.setElementImpl(AdminEventsUtil.SOURCE, source);
          reason.setElementImpl(AdminEventsUtil.ERRORCODE, errorCode);
          reason.setElementImpl(AdminEventsUtil.CATEGORY, category);
          reason.setElementImpl(AdminEventsUtil.DESCRIPTION, description);
          reason.setElementImpl(AdminEventsUtil.SUBCATEGORY, subcategory);
        } catch (NotFoundException e) {
          s_logger.Verbose("Failed to set error info", e);
        } catch (System.IndexOutOfRangeException e) {
          s_logger.Verbose("Failed to set error info", e);
        } catch (InvalidConversionException e) {
          s_logger.Verbose("Failed to set error info", e);
        }
      }

      /// <summary>
      /// Appends one entry per subscription exception under the named array: the field id when
      /// there is one, and the error info as its reason. One lookup failure stops the remaining
      /// entries; entries appended before it stay.
      /// </summary>
      private static void setExceptions(ElementImpl adminField, Name arrayName,
          List<SubscriptionException> failureDetails)
      {
        try {
          // A missing array element ends the method before any entry is added.
          ElementImpl exceptions = adminField.elementImpl(arrayName);
          // The count is read once, before the loop.
          int size = failureDetails.Count;
          for (int j = 0; j < size; ++j) {
            ElementImpl exception = exceptions.appendElementImpl();
            SubscriptionException failure = failureDetails[j];
            // fieldId is optional; an exception with no field gets an entry holding only its
            // reason.
            if (failure.field() != null) {
              exception.setElementImpl(AdminEventsUtil.FIELDID, failure.field());
            }
            ErrorInfo info = failure.errorInfo();
            // setAdminFieldValues catches its own failures, so an error info that cannot be
            // written leaves that entry's reason incomplete without stopping the loop.
            setAdminFieldValues(exception, info.source(),
                info.code(), info.category(), info.message(),
                info.subcategory());
          }
        } catch (NotFoundException e) {
          s_logger.Verbose("Failed to set exceptions", e);
        } catch (System.IndexOutOfRangeException e) {
          s_logger.Verbose("Failed to set exceptions", e);
        } catch (InvalidConversionException e) {
          s_logger.Verbose("Failed to set exceptions", e);
        }
      }

      private static void setResubscriptionId(ElementImpl adminField, int? resubscriptionId)
      {
        // A null resubscription id means nothing is written.
        if (resubscriptionId == null) {
          return;
        }
        try {
          // Only NotFoundException is caught here.
          adminField.setElementImpl(AdminEventsUtil.RESUBSCRIPTION_ID, resubscriptionId.Value);
        } catch (NotFoundException e) {
          s_logger.Verbose("Failed to set resubscription id", e);
        }
      }

      private static void setSubscriptionStartedValues(ElementImpl adminField,
          int? resubscriptionId, IList<DataSetInfo> dataSets, string serverAddress,
          string reason)
      {
        // Runs before and outside the try below, so a failure here does not stop the stream ids,
        // server address or reason.
        setResubscriptionId(adminField, resubscriptionId);
        try {
          if (dataSets != null) {
            // One try covers the three steps, so if the stream ids fail, the server address and
            // reason are not set. Stream ids are appended in list order.
            ElementImpl streamIds = adminField.elementImpl(AdminEventsUtil.STREAM_IDS);
            foreach (DataSetInfo dataSet in dataSets) {
              streamIds.appendValueImpl(dataSet.Id);
            }
          }
          if (serverAddress != null) {
            adminField.setElementImpl(AdminEventsUtil.SERVER_ADDRESS, serverAddress);
          }
          if (reason != null) {
            // Here REASON is set as a string on the top-level element; setAdminFieldValues instead
            // opens REASON as a sub-element of whatever element it is given.
            adminField.setElementImpl(AdminEventsUtil.REASON, reason);
          }
        } catch (NotFoundException e) {
          s_logger.Verbose("Failed to set subscription info", e);
        } catch (InvalidConversionException e) {
          s_logger.Verbose("Failed to set subscription info", e);
        }
      }

      /// <summary>
      /// Declared after the methods, but as static initializers these are set when the type is
      /// initialized, before any method here can read them.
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
      private static readonly Name ADM_MSG_SUBSCRIPTION_TERMINATED =
        Name.GetName("SubscriptionTerminated");
      private static readonly Name EXCEPTIONS = Name.GetName("exceptions");
      private static readonly Name FAILUREDETAILS = Name.GetName("failureDetails");
      private static readonly Name FIELDID = Name.GetName("fieldId");
      /// <summary>
      /// The source that CreateIoErrorInfo writes.
      /// </summary>
      private const string IO_ERROR_SOURCE = "Session";

      /// <summary>
      /// Declared last, but only methods read it and no static initializer above logs, so its place
      /// in the initializer order does not matter.
      /// </summary>
      private static readonly Logger s_logger =
        LoggerCreator.CreateUnscoped("AdminEventsUtil");
    }
}
