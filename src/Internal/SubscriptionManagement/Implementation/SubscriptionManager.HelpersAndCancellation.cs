/*
 * Implements part of the subscription manager: starting snapshot subscriptions, recap requests,
 * shutdown, reacting to a service coming up, and cancelling subscriptions, plus static helpers
 * used by the rest of the class. The public entry points take the shared @lock, and
 * StartSnapshotSubscription, RequestRecap, ServiceUp and CancelSubscriptions return early once
 * Stop has set IsStopped. Cancellation flows from CancelSubscriptions to
 * CancelSubscriptionsWhileLocked, which resolves and removes correlators, and then to
 * CancelSubscriptionsImpl, which updates registries and pending requests and sends close or
 * unsubscription requests per connection. Status events are gathered in a StatusEventHolder and
 * published to adminPublisher once the work is done.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Bundling;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Routing;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Components;
using Talrotrolp.Bravelor.Internal.TickDelivery;
using static Talrotrolp.Bravelor.Internal.TopicString;
using Error = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.Error;
using ErrorInfoImpl = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ErrorInfo;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
  /// <summary>
  ///   Class to implement the management of subscriptions with tick deliveries topics (exactly the
  ///   topics on which can be subscribed).
  ///   This class transparently maintains failover and reconnections to tick deliveries. User
  ///   application doesn't need to re-subscribe in case of failover or connection lost, the
  ///   DataGramDelivery update and status event are sent when the event in case of state transition
  ///   and in case of a response from the tick deliveries sources.
  /// </summary>
  /// <threadsafety>This class is thread safe</threadsafety>
  internal partial class SubscriptionManager : ISubscriptionManager
  {
    /// <summary>
    /// Registers one snapshot subscription under statusCid and hands it to SubscribeImpl, whose
    /// services are returned. The steps run in a fixed order: the endpoint check, then the
    /// duplicate check, then the subscriptionCorrelation and startingSnapshots entries, and
    /// SubscribeImpl last.
    /// </summary>
    public IEnumerable<ServiceImpl> StartSnapshotSubscription(string subscriptionString, CorrelationID statusCid, AbstractIdentity identity, ISnapshotContext snapshotContext)
    {
      lock (@lock)
      {
        // After Stop the caller gets an empty sequence instead of an exception.
        if (IsStopped)
        {
          logger.Info("{0} called after {1}", nameof(StartSnapshotSubscription), nameof(Stop));
          return Enumerable.Empty<ServiceImpl>();
        }

        // The failure callback fires for statusCid before the exception is thrown, so that
        // correlator is reported as failed although nothing was registered.
        if (!SubscriptionManagementEndpointsAvailable())
        {
          subscriptionFailureCb(statusCid);
          const string error = "Subscription management endpoints are required for snapshot request template but none are available";
          logger.Warning(error);
          throw new InvalidOperationException("No subscription management endpoints for snapshot request template");
        }

        IList<SubscriptionInfo> subscriptionInfos = new List<SubscriptionInfo>();

        // A duplicate id throws DuplicateCorrelationIDException and leaves the subscription
        // already stored under that id untouched.
        if (subscriptionCorrelation.ContainsKey(statusCid))
        {
          string error = string.Format("Non unique correlation Id: {0}", statusCid);
          logger.Warning(error);
          throw new DuplicateCorrelationIDException(error);
        }

        // AppendFilterIfAbsent adds the snapshot filter only when it is missing, so a string that
        // already carries it is not doubled. When the session disables bandwidth save mode, the
        // NOBWSV filter is appended in the same way.
        var subscriptionStringWithSnapshotFilter = TopicString.Util.AppendFilterIfAbsent(subscriptionString, "API::SNAPSHOT");
        if (sessionOptions.BandwidthSaveModeDisabled)
        {
          subscriptionStringWithSnapshotFilter = TopicString.Util.AppendFilterIfAbsent(subscriptionStringWithSnapshotFilter, "API::NOBWSV");
        }
        // The topic and the qualified form both come from the filtered string, so the filters are
        // part of what is subscribed. Qualification fills in the session's default service and
        // topic prefix.
        var topicName = TopicString.Util.getTopic(subscriptionStringWithSnapshotFilter);
        var fromUser = TopicString.Util.qualifySubscriptionString(subscriptionStringWithSnapshotFilter, sessionOptions.DefaultSubscriptionService,
                                               sessionOptions.DefaultTopicPrefix);
        var subscriptionInfo = SubscriptionInfo.CreateSnapshotSubscriptionInfo(topicName, subscriptionStringWithSnapshotFilter,
                                                                               fromUser, statusCid, identity, snapshotContext);
        subscriptionInfos.Add(subscriptionInfo);
        subscriptionCorrelation.Add(statusCid, subscriptionInfo);

        // Stop terminates contexts recorded here as well as those in snapshotsPerService, so a
        // snapshot that is still starting is also shut down.
        startingSnapshots.Add(snapshotContext, true);

        return SubscribeImpl(subscriptionInfos, true, identity, null, null);
      }
    }

    /// <summary>
    /// Takes the lock and delegates to RequestRecapWhileLocked. After Stop the request is logged
    /// and dropped.
    /// </summary>
    public void RequestRecap(CorrelationID correlationId)
    {
      lock (@lock)
      {
        if (IsStopped)
        {
          logger.Info("{0} called after {1}", nameof(RequestRecap), nameof(Stop));
          return;
        }

        RequestRecapWhileLocked(correlationId);
      }
    }

    /// <summary>
    /// Terminates every snapshot context, both those grouped per service and those still starting,
    /// and then sets IsStopped. After that flag is set, the other entry points become logged no-ops
    /// or return empty results.
    /// </summary>
    public void Stop()
    {
      lock (@lock)
      {
        foreach (var perServicePerSnapshotContext in snapshotsPerService.Values)
        {
          foreach (ISnapshotContext snapshotContext in perServicePerSnapshotContext.Keys)
          {
            ((SnapshotContext) snapshotContext).Terminate();
          }
        }
        snapshotsPerService.Clear();

        foreach (ISnapshotContext snapshotContext in startingSnapshots.Keys)
        {
          ((SnapshotContext) snapshotContext).Terminate();
        }

        IsStopped = true;
      }
    }

    /// <summary>
    /// Marks serviceCode as available on the connection, flushes the requests queued for that
    /// service, and moves data sets left Deactivated by a legacy failover back to Activated. The
    /// resulting status messages are collected under the lock.
    /// </summary>
    public void ServiceUp(ConnectionContext connectionContext, uint serviceCode)
    {
      Precondition.ParameterNotNull(connectionContext, nameof(connectionContext));
      // The holder is created outside the lock so that it can still be published after the lock is
      // released.
      var publisher = new StatusEventHolder();

      lock (@lock)
      {
        if (IsStopped)
        {
          logger.Info("{0} called after {1} for service code: {2} and connection: {3}",
                      nameof(ServiceUp), nameof(Stop), serviceCode, connectionContext);
          return;
        }

        logger.Debug("Updating service availability to '{0}' for service '{1}' on connection '{2}'.",
            true, serviceCode, connectionContext);
        endpointSelector.ServiceAvailabilityUpdate(connectionContext, serviceCode, true);
        SendPendingRequests(serviceCode);

        // Only data sets that a legacy failover left Deactivated are moved to Activated here;
        // the others are driven by their own responses.
        var activationPredicate = new Predicate<DataSetInfo>(ds => ds.UpdateState == UpdateStateType.LegacyFailoverInProgress &&
                                                                   ds.LastStreamStatus == StreamStatus.Deactivated);

        // GetFilteredDataSets groups the matching data sets by their SubscriptionInfo. Each group
        // is transitioned together, with the failover reason.
        foreach (var subscriptionInfoDataSets in GetFilteredDataSets(connectionContext, activationPredicate))
        {
          var subInfo = subscriptionInfoDataSets.Key;
          var infos = subscriptionInfoDataSets.Value;

          MessageImpl message = TransitionToActivatedState(subInfo, infos, ReasonFailover, null);
          // A null message means no event is produced for that subscription. The flag records
          // whether the message belongs to a snapshot subscription.
          if (message != null)
          {
            publisher.AppendMessage(message, subInfo.IsSnapshotSubscription());
          }
        }
      }

      // Publishing happens after the lock is released, so admin event handlers run without holding
      // @lock.
      publisher.Publish(adminPublisher);
    }

    /// <summary>
    /// Returns the shared registry itself, not a copy, so changes made through it affect this
    /// manager's state. The lock is not taken here.
    /// </summary>
    internal SubscriptionRegistry SubscriptionRegistry()
    {
      return subscriptionRegistry;
    }

    /// <summary>
    /// Returns the live correlation map; the lock is not taken here.
    /// </summary>
    internal Dictionary<CorrelationID, SubscriptionInfo> SubscriptionCorrelation()
    {
      return subscriptionCorrelation;
    }

    /// <summary>
    /// Return pending requests which should be sent to the specified service and remove them from the passed in <param name="requests"/>
    /// </summary>
    private static List<PendingRequest> GetRequestToSend(Dictionary<RequestId, PendingRequest> requests, ServiceImpl service)
    {
      // Example: with requests {A for service X, B for service Y} and service X, the method
      // returns [A] and leaves only B in the dictionary.
      var toSend = new List<PendingRequest>();

      if (service == null)
      {
        // Requests without a service are ignored (and removed). They can appeare in legacy mode for example when
        // ProbeAndSubscribe fails & subscription is created nevertheless. In legacy mode we do not care about
        // probe & subs requests.
        //
        // Other case is when UpdateState is not yet changed from <Initial>.
        requests.Clear();
        return toSend;
      }

      // Keys are collected first and removed after the loop because removing entries from a
      // Dictionary while enumerating it throws InvalidOperationException.
      var handled = new List<RequestId>();
      foreach (var kv in requests)
      {
        PendingRequest pendingRequest = kv.Value;
        
        if (pendingRequest.Service.Equals(service))
        {
          toSend.Add(pendingRequest);
          handled.Add(kv.Key);
        }
      }

      foreach (var id in handled)
      {
        requests.Remove(id);
      }

      return toSend;
    }

    /// <summary>
    /// Creates an error with an error message and a default error code
    /// </summary>
    /// <param name="message">The message of the error</param>
    /// <returns>An instance of <see cref="Error" /></returns>
    private static Error CreateError(string message)
    {
      var error = new Error();
      error.setMessage(message);
      // -1 is the same default code that CreateResultCode(string) uses for locally made results.
      error.setCode(-1);
      return error;
    }

    /// <summary>
    /// Maps an operation to the reason text used for stream status changes; unmapped values give
    /// null. OpTypeToOngoingOperationType asserts on unknown values instead.
    /// </summary>
    private static string GetStreamStatusChangeReason(OpType opType)
    {
      switch (opType)
      {
      case OpType.Subscribe:
        return ReasonSubscription;
      case OpType.Resubscribe:
        return ReasonResubscription;
      case OpType.Reroute:
        return ReasonReroute;
      case OpType.Failover:
        return ReasonFailover;
      case OpType.Reresolve:
        return ReasonReresolution;
      default:
        return null;
      }
    }

    private static void SeparatePreresolved(IList<SubscriptionInfo> subscriptionList,
            out List<SubscriptionInfo> preresolved,
            out List<SubscriptionInfo> unresolved)
    {
      // Two passes over the same list, so every entry lands in exactly one output and keeps its
      // relative order.
      preresolved = subscriptionList.Where(s => s.IsResolved).ToList();
      unresolved = subscriptionList.Where(s => !s.IsResolved).ToList();
    }

    /// <summary>
    /// Appends to the caller's dictionary rather than replacing it, so repeated calls accumulate.
    /// The grouping key is the service name parsed from each qualified subscription string.
    /// </summary>
    private static void PartitionSubscriptionListByService(IList<SubscriptionInfo> subscriptions,
        Dictionary<string, List<SubscriptionInfo>> subscriptionsByService)
    {
      foreach (var info in subscriptions)
      {
        var serviceName = TopicString.Util.getServiceName(info.QualifiedSubscriptionString);
        subscriptionsByService.AddToList(serviceName, info);
      }
    }

    /// <summary>
    /// A two-level get-or-create: missing outer and inner entries are created and stored, so the
    /// returned list always lives inside the map and adding to it updates the map.
    /// </summary>
    private static IList<SubscriptionInfo>
    GetPerAuthTokenResubInfoList<TKey, TValue>(
      Dictionary<TKey, Dictionary<TValue, List<SubscriptionInfo>>> perAuthTokenResubInfoListMap,
      TKey key, TValue value)
    {
      Dictionary<TValue, List<SubscriptionInfo>> perTKey;
      if (!perAuthTokenResubInfoListMap.TryGetValue(key, out perTKey))
      {
        perTKey = new Dictionary<TValue, List<SubscriptionInfo>>();
        perAuthTokenResubInfoListMap[key] = perTKey;
      }

      List<SubscriptionInfo> perTValue;
      if (!perTKey.TryGetValue(value, out perTValue))
      {
        perTValue = new List<SubscriptionInfo>();
        perTKey[value] = perTValue;
      }

      return perTValue;
    }

    /// <summary>
    /// This set and the one in IsRecoverableError do not overlap; a status in neither set makes
    /// both methods return false.
    /// </summary>
    private static bool IsUnrecoverableError(PlatformProxy.RequestResult status)
    {
      return status == PlatformProxy.RequestResult.AUTH_FAILURE ||
             status == PlatformProxy.RequestResult.CANCELLED ||
             status == PlatformProxy.RequestResult.PARTIAL_RESPONSE ||
             status == PlatformProxy.RequestResult.SEND_FAILURE;
    }

    private static bool IsRecoverableError(PlatformProxy.RequestResult status)
    {
      return status == PlatformProxy.RequestResult.IO_ERROR ||
             status == PlatformProxy.RequestResult.TIMEOUT ||
             status == PlatformProxy.RequestResult.ERROR_COMM;
    }

    /// <summary>
    /// A data set qualifies when it still belongs to subInfo and has no update operation in
    /// progress. Failing that, it qualifies when one of dataSetsToReplace already tracks it in its
    /// ongoing update. Example: a data set under an ongoing reroute fails the first test but passes
    /// when a replacement's OngoingUpdateContainsDataSet reports it.
    /// </summary>
    private static bool ShouldProcessDataSet(DataSetInfo dataSet, SubscriptionInfo subInfo, IList<DataSetInfo> dataSetsToReplace)
    {
      Precondition.ParameterNotNull(dataSet, nameof(dataSet));
      Precondition.ParameterNotNull(subInfo, nameof(subInfo));
      Precondition.ParameterNotNull(dataSetsToReplace, nameof(dataSetsToReplace));

      bool isValid = false;
      if (subInfo.HasDataSetInfo(dataSet))
      {
        isValid = dataSet.OngoingUpdateOperation == OperationType.None;
      }

      // If we already do a reroute for the same dataset we do not need to make another reroute first.
      // Just remember those datesets in the ongoing operation that needed reroute in the initial
      // operation and create dataset in their correspodning <state> once the ongoing one is finished.
      if (!isValid)
      {
        foreach (var dataSetInfo in dataSetsToReplace)
        {
          if (dataSetInfo.OngoingUpdateContainsDataSet(dataSet))
          {
            isValid = true;
            break;
          }
        }
      } 

      return isValid;
    }

    /// <summary>
    /// Returns true only when the selector answers TryThis and at least one returned host is absent
    /// from the old list. Example: old [a,b] and new [b,c] give true; new [b] gives false.
    /// </summary>
    private static bool ConnectivityHasNewHosts(
        IReadOnlyList<string> oldConnectivity, EndpointSelectorHandles handles)
    {
      Precondition.ParameterNotNull(oldConnectivity, nameof(oldConnectivity));

      if (handles == null)
      {
        // This may happen if Reroute was executing Unsubscription going to the new backup while connection was down
        return false;
      }

      IReadOnlySetList<string> newConnectivity;
      // Any selector status other than TryThis counts as having no new hosts.
      if (handles.ConnectivityHandle.GetConnectivity(out newConnectivity) != EndpointSelectorStatus.TryThis)
      {
        return false;
      }

      return newConnectivity.Any(x => !oldConnectivity.Contains(x));
    }

    /// <summary>
    /// Lazily builds one StreamInfo per data set, holding its id, the server endpoint string and
    /// the point-of-presence feature. When no session info exists, the point-of-presence value is
    /// null. Because the sequence is lazy, the proxy is queried during enumeration, and again each
    /// time the result is enumerated.
    /// </summary>
    private IEnumerable<StreamInfo> GetStreamInfos(IEnumerable<DataSetInfo> infos)
    {
      return infos.Select(info => new { info, serverAddress = platformProxy.GetServerAddress(info.Connection)})
                  .Select(a => new { a, sessionInfo = platformProxy.GetConnectionSessionInfo(a.info.Connection) })
                  .Select(a => new StreamInfo(a.a.info.Id,
                                              a.a.serverAddress.ToEndpointString(),
                                              a.sessionInfo?.GetSingleFeature(SessionInfo.ConnectionProperty.e_POINT_OF_PRESENCE_ID)));
    }

    private static TopicString.FromUser GetTopicFromSubscriptionInfo(SubscriptionInfo subscriptionInfo, OpType operation)
    {
      TopicString.FromUser subscriptionTopic = null;
      // For a resubscribe the topic comes from the subscription's FrontResubscription. Every other
      // operation uses the subscription's own qualified string.
      if (operation == OpType.Resubscribe)
      {
        subscriptionTopic = subscriptionInfo.FrontResubscription.QualifiedSubscriptionString;
      }
      else
      {
        subscriptionTopic = subscriptionInfo.QualifiedSubscriptionString;
      }

      return subscriptionTopic;
    }

    /// <summary>
    /// Data set contexts are grouped under an identity and request-label key, and the list is
    /// created on first use. Each context carries the same dataSetsToReplace list.
    /// </summary>
    private static void AddDataSetToRouteCandidatesMap(SubscriptionInfo subInfo, IDictionary<IdentityUserOptionPair, IList<DataSetContext>> dataSets, DataSetInfo dataSet, List<DataSetInfo> dataSetsToReplace)
    {
      var key = new IdentityUserOptionPair(subInfo.Identity, subInfo.RequestLabel);
      dataSets.GetValueOrStoreDefault(key, () => new List<DataSetContext>())
              .Add(new DataSetContext(dataSet, subInfo, dataSetsToReplace));
    }

    /// <summary>
    /// A recap counts as complete when no recap type is set or the tick marks the recap end. Any
    /// other recap subtype returns false.
    /// </summary>
    private static bool IsRecapCompleted(RecapSubType tickSubType)
    {
      return tickSubType == RecapSubType.RecapTypeNotSet ||
             tickSubType == RecapSubType.RecapEnd;
    }

    private static bool IsRecap(SubscriptionDataMsgIterator tickIterator)
    {
      SubscriptionDataTickHeader tickHeader = tickIterator.tickHeader();
      // A tick counts as recap data when it is an initial paint or carries the recap or forced
      // recap tick id.
      return tickHeader.isInitPaint() ||
             tickHeader.tickId() == TickTypes.RECAP_TICK_TYPE ||
             tickHeader.tickId() == TickTypes.FORCED_RECAP_TICK_TYPE;
    }

    private static bool IsResolveRequired(ServiceImpl service)
    {
      return service.SubscriberResolutionServiceId.HasValue ||
          service.HasResolutionService() || service.ResolutionServiceName == null;
    }

    /// <summary>
    /// Only the first entry is read, so the list must be non-empty (an empty one throws), and its
    /// SubscriptionLost value stands for the whole reroute.
    /// </summary>
    private static bool ReRouteIsSubscriptionLost(IList<DataSetInfo> dataSetsToReplace)
    {
      return dataSetsToReplace[0].SubscriptionLost;
    }

    /// <summary>
    /// Copies the source, code, category, subcategory and message from an Error. Unlike the string
    /// overload, no Result value is set here.
    /// </summary>
    private static ResultCode CreateResultCode(Error error)
    {
      ResultCode resultCode = new ResultCode();
      resultCode.setSourceId(error.sourceId());
      resultCode.setResultCode((int) error.code());
      resultCode.setCategory(error.category());
      resultCode.setSubcategory(error.subcategory());
      resultCode.setResultText(error.message());
      return resultCode;
    }

    /// <summary>
    /// Builds a locally generated result with a fixed source id, code -1, UNKNOWN_ERROR and the
    /// default category.
    /// </summary>
    private static ResultCode CreateResultCode(string message)
    {
      ResultCode resultCode = new ResultCode();
      resultCode.setSourceId("SubscriptionManager");
      resultCode.setResultCode(-1);
      resultCode.setResult(Result.UNKNOWN_ERROR);
      resultCode.setCategory(DefaultCategory);
      resultCode.setResultText(message);
      return resultCode;
    }

    /// <summary>
    /// Subscribe maps to None. An unknown value fails the assert and, if execution continues, also
    /// yields None.
    /// </summary>
    private static OperationType OpTypeToOngoingOperationType(OpType opType)
    {
      switch (opType)
      {
      case OpType.Subscribe:
        return OperationType.None;
      case OpType.Resubscribe:
        return OperationType.Resubscribe;
      case OpType.Reroute:
        return OperationType.Reroute;
      case OpType.Failover:
        return OperationType.Failover;
      case OpType.Reresolve:
        return OperationType.Reresolve;
      default:
        JaltetraAssert.Fail(string.Format("Unknown OpType: {0}", opType));
        return OperationType.None;
      }
    }

    /// <summary>
    /// Measures a request by BER-encoding it into a scratch buffer and reading the buffer size; the
    /// encoded bytes are then discarded. Any encoding exception is logged and replaced by
    /// EncodingErrorException, and the original exception is not attached to it.
    /// </summary>
    private int CalculatePayloadBytes(IEncodable request)
    {
      var byteBufferStream = new ByteBufferOutputStream();
      try
      {
        BerEncoderUtil.Encode(byteBufferStream, request);
      }
      catch (Exception)
      {
        var error = "Internal error: failed to encode probe request";
        logger.Error(error);
        throw new Infrastructure.Exceptions.EncodingErrorException(error);
      }

      return byteBufferStream.Size;
    }

    /// <summary>
    /// Cancellation entry point: it takes the lock, checks the stopped flag, logs the correlators
    /// and delegates.
    /// </summary>
    private void CancelSubscriptions(IList<CorrelationID> correlators, IList<MessageOption> userOptionsList)
    {
      lock (@lock)
      {
        if (IsStopped)
        {
          logger.Info("{0} called after {1}", nameof(CancelSubscriptions), nameof(Stop));
          return;
        }

        // The string.Join is built only when Info logging is enabled.
        if (Logger.IsLoggable(TraceLevel.Info))
        {
          logger.Info("Unsubscribe [{0}]", string.Join(" ", correlators));
        }

        CancelSubscriptionsWhileLocked(correlators, userOptionsList);
      }
    }

    /// <summary>
    /// Clear all pending requests which contain <param name="subInfo"/>
    /// When this method is called, there will not be any more requests containing the given SubscriptionInfo in the
    /// pendingRequests container (for any of the connection contexts).
    /// </summary>
    /// <param name="subInfo">SubscriptionInfo - all occurences of which to remove from pending requests</param>
    private void ClearSubscriptionPendingRequests(SubscriptionInfo subInfo)
    {
      Precondition.ParameterNotNull(subInfo, nameof(subInfo));

      var emptyPerConnectionRequests = new HashSet<ConnectionContext>();
      foreach (var perConnectionRequests in pendingRequests)
      {
        var emptyRequests = new HashSet<RequestId>();
        var requests = perConnectionRequests.Value;
        foreach (var kv in requests)
        {
          var reqId = kv.Key;
          var pendingRequest = kv.Value;
          pendingRequest.RemoveSubscription(subInfo);
          if (pendingRequest.IsEmpty())
          {
            emptyRequests.Add(reqId);
          }
        }

        foreach (var empty in emptyRequests)
        {
          requests.Remove(empty);
        }

        if (requests.Count == 0)
        {
          emptyPerConnectionRequests.Add(perConnectionRequests.Key);
        }
      }

      foreach (var empty in emptyPerConnectionRequests)
      {
        pendingRequests.Remove(empty);
      }
    }

    /// <summary>
    /// For each subscription it reports the failure, marks the subscription Cancelled, drops its
    /// pending requests, removes its data sets and queues a status event. Stream handles are
    /// gathered per connection, so each live connection gets one batch of close or unsubscription
    /// requests at the end.
    /// </summary>
    private void CancelSubscriptionsImpl(IList<SubscriptionInfo> subInfos, IList<MessageOption> userOptionsList)
    {
      var publisher = new StatusEventHolder();

      // This dictionary is used together with batch un-subscriptions of IOCtlType::CLOSE_MPS_STREAM
      var unsubsPerConnection = new Dictionary<ConnectionContext, List<long>>();

      foreach (SubscriptionInfo subInfo in subInfos)
      {
        // The failure callback runs before the duplicate check, so it fires even for a repeated
        // cancel.
        subscriptionFailureCb(subInfo.CorrelationID);

        var oldStatus = subInfo.SetSubscriptionStatus(SubscriptionStatus.Cancelled);
        if (oldStatus == SubscriptionStatus.Cancelled)
        {
          // This is simply duplicated unsubscribe request with the same correlator
          continue;
        }

        ClearSubscriptionPendingRequests(subInfo); // clear pending subscriptions

        // When the previous status was Subscribing, no unsubscriptions are queued, and the event
        // uses SubscriptionFailure instead of SubscriptionTerminated.
        bool isActivation = oldStatus == SubscriptionStatus.Subscribing;
        var dataSetInfos = subInfo.GetDataSetInfos();

        // If we have no pending subscription, then unsubscribe all
        if (!isActivation)
        {
          foreach (var dataSetInfo in dataSetInfos)
          {
            DataSetInfo info = dataSetInfo;
            // Snapshot streams are always queued for unsubscription. Regular streams are queued
            // only when subscriptionRegistry.Remove returns true, and removal from the user
            // registry is deferred to the publisher as an access callback.
            if (subInfo.IsSnapshotSubscription())
            {
              unsubsPerConnection.AddToList(info.Connection, info.StreamHandle);
            }
            else if (subscriptionRegistry.Remove(info.TickDeliveryInfo))
            {
              publisher.AppendAccessCallback(() => userSubscriptionRegistry.Remove(info.TickDeliveryInfo));

              unsubsPerConnection.AddToList(info.Connection, info.StreamHandle);
            }

           dataSetRegistry.RemoveDataSet(dataSetInfo, subInfo);
          }
        }

        // Data sets are cleared on both branches, so a cancelled subscription keeps no data sets,
        // whatever its previous status.
        subInfo.ClearDataSetInfos();
        // A snapshot subscription is ended through OnSnapshotSubscriptionTerminated with a
        // CANCELLED error info, not through a published status message.
        if (subInfo.IsSnapshotSubscription())
        {
          var errorInfo = new ErrorInfoImpl();
          errorInfo.setSource("SubscriptionManager");
          errorInfo.setCode(0);
          errorInfo.setCategory("CANCELLED");
          errorInfo.setMessage("Request template cancelled");
          errorInfo.setSubcategory(string.Empty);
          OnSnapshotSubscriptionTerminated(subInfo, errorInfo, null);
        }
        else
        {
          var message = AdminEventsUtil.CreateSubscriptionStatusMsg(adminSchema,
                                                                    isActivation ? Names.SubscriptionFailure : Names.SubscriptionTerminated,
                                                                    "SubscriptionManager", 0,
                                                                    "CANCELLED", "Subscription cancelled", string.Empty,
                                                                    subInfo.CorrelationID, subInfo.TopicString, null);
          if (message != null)
          {
            publisher.AppendMessage(message, false);
            logger.Info("{0}", message);
          }
          else
          {
            logger.Warning("Failed to create SubscriptionStatus message");
          }
        }

        logger.Debug("Canceling subscription {0}", subInfo);
      }

      // Send unsubscription status requests to the server
      foreach (var kv in unsubsPerConnection)
      {
        var connKey = kv.Key;
        var handles = kv.Value;

        if (platformProxy.IsConnectionUp(connKey))
        {
          if (IsActiveSubscriptionManagementConnection(connKey))
          {
            SendCloseRequests(kv.Value, kv.Key);
          }
          else
          {
            // user options only for the new style subscription
            SendUnsubscriptionRequest(handles, connKey, userOptionsList);
          }
        }
      }

      publisher.Publish(adminPublisher);
    }

    /// <summary>
    /// Unknown correlators are skipped without error. Found ones are removed from
    /// subscriptionCorrelation before cancelling, so a repeated cancel with the same id finds
    /// nothing. Example: given [a,b] where only a is known, only a is cancelled.
    /// </summary>
    private void CancelSubscriptionsWhileLocked(IList<CorrelationID> correlators,
                                          IList<MessageOption> userOptionsList)
    {
      IList<SubscriptionInfo> subInfos = new List<SubscriptionInfo>();
      foreach (var cid in correlators)
      {
        SubscriptionInfo subInfo;
        if (subscriptionCorrelation.TryGetValue(cid, out subInfo))
        {
          subInfos.Add(subInfo);
          subscriptionCorrelation.Remove(cid);
        }
      }

      CancelSubscriptionsImpl(subInfos, userOptionsList);
    }

    /// <summary>
    /// Each handle becomes one bundled request, and its sequence number is recorded in
    /// unsubscriptionResultIds. A single Send after the loop flushes the batch; it is called even
    /// when there are no handles.
    /// </summary>
    private void SendUnsubscriptionRequest(IEnumerable<long> streamHandles,
                                           ConnectionContext ctx,
                                           IList<MessageOption> userOptions = null)
    {
      foreach (long handle in streamHandles)
      {
        var content = new UnsubscriptionRequestContent(handle);

        long sequenceNumber = bundler.Include(content, null, ctx, userOptions);
        unsubscriptionResultIds.Add(sequenceNumber);
      }

      bundler.Send();
    }

    /// <summary>
    /// Prepares one subscription for a legacy failover to primary; a subscription already on
    /// primary is left alone. A Subscribed subscription has its single data set queued for
    /// unsubscription on its current connection, removed from the registries and marked
    /// LegacyFailoverInProgress, the state ServiceUp later looks for. In every other case that does
    /// not return early, the subscription is queued for resubscription under its identity and
    /// label.
    /// </summary>
    private void PreProcessFailoverLegacy(IDictionary<IdentityUserOptionPair, List<SubscriptionInfo>> toSubscribe,
                                          IDictionary<ConnectionContext, List<long>> toUnsubscribe,
                                          IList<TickDeliveryInfo> ticksDeliveryInfosToRemove,
                                          SubscriptionInfo subscriptionInfo,
                                          ConnectionContext primary)
    {
      Precondition.ParameterNotNull(toSubscribe, nameof(toSubscribe));
      Precondition.ParameterNotNull(toUnsubscribe, nameof(toUnsubscribe));
      Precondition.ParameterNotNull(ticksDeliveryInfosToRemove, nameof(ticksDeliveryInfosToRemove));
      Precondition.ParameterNotNull(subscriptionInfo, nameof(subscriptionInfo));

      if (ObjectEx.Equals(subscriptionInfo.Connection, primary))
      {
        return;
      }

      if (subscriptionInfo.SubscriptionStatus() == SubscriptionStatus.Subscribed)
      {
        var dataSetInfos = subscriptionInfo.GetDataSetInfos();

        int size = dataSetInfos.Count;
        // More than one data set is logged and processing continues, and Single() below requires
        // exactly one. With zero data sets the method returns before the subscription is queued
        // for resubscription.
        if (size != 1)
        {
          logger.Warning("Unexpected number of datasets '{0}' in legacy subscription to: {1}.", size,
                         subscriptionInfo.QualifiedSubscriptionString);
          if (size == 0)
          {
            return;
          }
        }

        var dataSetInfo = dataSetInfos.Single();
        toUnsubscribe.AddToList(dataSetInfo.Connection, dataSetInfo.StreamHandle);

        if (subscriptionRegistry.Remove(dataSetInfo.TickDeliveryInfo))
        {
          ticksDeliveryInfosToRemove.Add(dataSetInfo.TickDeliveryInfo);
        }

        dataSetRegistry.RemoveDataSet(dataSetInfo, subscriptionInfo);
        dataSetInfo.UpdateState = UpdateStateType.LegacyFailoverInProgress;
      }

      // A null request label becomes an empty string, so null and empty labels share one key.
      var key = new IdentityUserOptionPair(subscriptionInfo.Identity, subscriptionInfo.RequestLabel ?? string.Empty);
      toSubscribe.AddToList(key, subscriptionInfo);
    }
  }
}
