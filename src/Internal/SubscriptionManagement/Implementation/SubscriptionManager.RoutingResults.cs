/*
 * Processes the asynchronous results of ResolveAndRoute and Route requests made for subscriptions,
 * always while holding the shared lock. Each handler first sorts the returned results into
 * buckets: subscriptions to fail, data sets or subscriptions to retry with some endpoint or
 * routing domain eliminated, and data sets to open. It then sends each bucket to a method that
 * clones the endpoint selector handles, narrows the clone, and sends the request again, or opens
 * the data sets through OpenImpl. Reference decrements queued on the routing context during
 * sorting are released only after every retry that reads that context has been issued. Status
 * events gathered in a StatusEventHolder are published to adminPublisher at the end.
 */
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Bundling.Components;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Routing;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Components;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Utilities;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
// ReSharper disable ParameterTypeCanBeEnumerable.Local - shows example of element type for readability

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
  // These methods ensure that subscriptions are coalesced. All
  // multi-threaded interaction with this class are to be properly
  // synchronized using the lock object.
  internal partial class SubscriptionManager : ISubscriptionManager
  {
    /// <summary>
    /// Maps a failed ResolveAndRoute status to a bucket. FINAL_RESPONSE, PARTIAL_RESPONSE,
    /// AUTH_FAILURE and SEND_FAILURE always fail the subscription. IO_ERROR and ERROR_COMM, and
    /// separately TIMEOUT, fail it only when TerminateOnFailover is set, and otherwise queue it for
    /// a different kind of re-resolve. Any other status matches no case, so the subscription is
    /// added to no bucket.
    /// </summary>
    private void ProcessErrorResolveAndRouteResult(
      SubscriptionInfo subInfo,
      PlatformProxy.RequestResult status,
      string error,
      CategorizedResolveAndRouteResults buckets,
      [CanBeNull] RequestGuid guid)
    {
      // guid may be null and is used only in log output.
      Precondition.ParameterNotNull(subInfo, nameof(subInfo));
      Precondition.ParameterNotNull(buckets, nameof(buckets));
      switch (status)
      {
        case PlatformProxy.RequestResult.FINAL_RESPONSE:
        case PlatformProxy.RequestResult.PARTIAL_RESPONSE:
        case PlatformProxy.RequestResult.AUTH_FAILURE:
        case PlatformProxy.RequestResult.SEND_FAILURE:
          // The same text goes into the warning log and into the ResultCode the subscription is
          // failed with.
          string description =
            $"Unrecoverable error '{status}' encountered for " + "ResolveAndRouteRequest '" + error + "'.";
          logger.Warning("{0} RequestId: '{1}'", description, guid);
          ResultCode code = CreateResultCode(description);
          buckets.SubscriptionsToFail.Add(subInfo, code);
          break;

        case PlatformProxy.RequestResult.IO_ERROR:
        case PlatformProxy.RequestResult.ERROR_COMM:
          string description2 =
            $"Recoverable error '{status}' encountered for " + "ResolveAndRouteRequest '" + error + "'.";
          logger.Verbose("{0} RequestId: '{1}'", description2, guid);
          // Subscriptions marked TerminateOnFailover are never retried on a different endpoint, so
          // a recoverable error still fails them.
          if (subInfo.TerminateOnFailover)
          {
            ResultCode code2 = CreateResultCode(description2);
            buckets.SubscriptionsToFail.Add(subInfo, code2);
          }
          else
          {
            buckets.SubscriptionsToReresolveWithElimination.Add(subInfo);
          }
          break;

        case PlatformProxy.RequestResult.TIMEOUT:
          string description3 =
            $"'{status}' encountered for " + "ResolveAndRouteRequest '" + error + "'.";
          logger.Verbose("{0} RequestId: '{1}'", description3, guid);
          if (subInfo.TerminateOnFailover)
          {
            ResultCode code3 = CreateResultCode(description3);
            buckets.SubscriptionsToFail.Add(subInfo, code3);
          }
          else
          {
            // A timeout goes to a different retry than an IO error: in
            // ReresolveWithSendElimination only the resolve handle drops the endpoint, and the
            // connectivity handle is cloned unchanged.
            buckets.SubscriptionsToReresolveWithSendElimination.Add(subInfo);
          }
          break;
      }
    }

    /// <summary>
    /// Writes one multi-line error entry holding the result description and the full exception.
    /// When Error level is not loggable it returns early, so the message string is never built.
    /// </summary>
    private void LogResultException<TResult>(
      ResultEventArgs<TResult> eventArgs,
      Exception exception,
      string resultNoun)
      where TResult : class
    {
      if (!Logger.IsLoggable(System.Diagnostics.TraceLevel.Error))
        return;

      // eventArgs may be null here, because this method is only reached from the catch blocks.
      string resultInfoString = eventArgs?.ToString() ?? "The results are null so there is no information to log.";

      string message =
        $"An unexpected exception was caught while processing {resultNoun} results. " +
        $"Here is identifying information about the results that were being handled followed by the full exception:{Environment.NewLine}" +
        $"=== {resultNoun} result info ==={Environment.NewLine}" +
        $"{resultInfoString}{Environment.NewLine}" +
        $"=== Exception info ==={Environment.NewLine}" +
        $"{exception}";
      logger.Error(message);
    }

    /// <summary>
    /// ResolveAndRoute — Получить результаты (успех/ошибки)
    /// </summary>
    private void OnResolveAndRouteResult(
      object sender,
      ResultEventArgs<ResolveAndRouteResult> eventArgs)
    {
      RequestGuid guid = eventArgs.RequestGuid;
      try
      {
        lock (@lock) // синхронизация
        {
          // Results that arrive after Stop are dropped, and no events are published for them.
          if (IsStopped)
          {
            logger.Info("{0} called after {1}", "OnResolveAndRouteResult", "Stop");
            return;
          }

          // Collects status events raised while failures are processed; they are published only
          // after every bucket has been handled.
          StatusEventHolder eventHolder = new StatusEventHolder();
          CategorizedResolveAndRouteResults buckets =
            CategorizeResolveAndRouteResults(eventArgs.Results, eventArgs.Status, eventHolder, guid);
          // A null routing context means categorization matched nothing to act on, so nothing is
          // sent or published.
          if (buckets.RoutingContext == null)
            return;

          ResolveAndRouteRoutingContext routingContext = buckets.RoutingContext;
          ConnectionContext connection = buckets.RoutingContext.Connection;
          OpType opType = routingContext.OpType;
          // The pending request is removed from the connection only after its context has no
          // pending items left.
          if (routingContext.PendingItems.Count == 0)
            RemovePendingRequestOnConnection(routingContext.PendingRequestId, connection);

          // Failures are processed before any retry so that their resubscription maps are filled
          // before ResubscribePending reads them.
          foreach (
            KeyValuePair<SubscriptionInfo, ResultCode> entry in
            buckets.SubscriptionsToFail)
          {
            // объявим переменные и...
            SubscriptionInfo subInfo = entry.Key;
            ResultCode resultCode = entry.Value;
            ProcessResolveAndRouteFailure( // ... обработаем
              buckets.ResubscriptionMap,
              buckets.ResubscriptionNoServiceMap,
              eventHolder,
              subInfo,
              resultCode,
              opType,
              guid);
          }

          // The four retry buckets are only sent out when the context carries endpoint selector
          // handles, because each retry method clones those handles and checks them with
          // Precondition.
          if (routingContext.Handles != null)
          {
            RerouteWithDomainElimination(
              buckets.DataSetsToRerouteWithDomainElimination,
              routingContext);
            RerouteWithoutDomainElimination(
              buckets.DataSetsToRerouteWithoutElimination,
              routingContext);
            ReresolveWithElimination(
              buckets.SubscriptionsToReresolveWithElimination,
              routingContext);
            ReresolveWithSendElimination(
              buckets.SubscriptionsToReresolveWithSendElimination,
              routingContext);
          }

          // Opening does not depend on Handles; without handles each service gets a null selector
          // handle.
          OpenDataSetsAfterResolveAndRouteResponse( // если все прошло разрешили имя...
            buckets.DataSetsToOpen,
            routingContext);
          ResubscribePending(buckets.ResubscriptionMap, buckets.ResubscriptionNoServiceMap);

          // Released last because every call above still reads routingContext.
          routingContext.DecrementReferenceCountByQueuedAmount();
          // Publishing happens inside the lock in this handler, so subscribers run while the lock
          // is held.
          eventHolder.Publish(adminPublisher);
        }
      }
      catch (Exception ex)
      {
        // The exception is logged and not rethrown. Events collected before the throw are not
        // published, because Publish sits inside the try.
        LogResultException(eventArgs, ex, "ResolveAndRoute");
      }
    }

    /// <summary>
    /// Sends Route requests again, not ResolveAndRoute, for data sets whose routing domain should
    /// be avoided. The whole routing domain of the context's connection is eliminated from a clone
    /// of the connectivity handle.
    /// </summary>
    private void RerouteWithDomainElimination(
      [NotNull] IList<DataSetContext> dataSets,
      [NotNull] ResolveAndRouteRoutingContext routingContext)
    {
      Precondition.ParameterNotNull(dataSets, nameof(dataSets));
      Precondition.ParameterNotNull(routingContext, nameof(routingContext));
      Precondition.ParameterNotNull(routingContext.Handles, nameof(routingContext.Handles));
      // An empty list returns before anything is logged, cloned or sent.
      if (dataSets.Count == 0)
      {
        return;
      }

      logger.Verbose("Re-routing datasets after eliminating domain.");

      AbstractIdentity identity = routingContext.Identity;
      IList<MessageOption> userOptions = routingContext.UserOptionsList;
      OpType opType = routingContext.OpType;
      ServiceImpl serviceImpl = routingContext.ServiceImpl;
      ConnectionContext connectionContext = routingContext.Connection;
      {
        // The handle is cloned so that elimination does not change the handle shared through
        // routingContext.
        IEndpointSelectorHandle connectivityHandle = routingContext.Handles.ConnectivityHandle.Clone();
        connectivityHandle.EliminateRoutingDomain(connectionContext);
        EndpointSelectorHandles handles = new EndpointSelectorHandles(connectivityHandle);
        // The cast works because the runtime list also implements IReadOnlyList, as List<T> does;
        // a list type that does not would throw InvalidCastException.
        SendRouteRequestIfPossible((IReadOnlyList<DataSetContext>)dataSets, identity, userOptions, opType, serviceImpl, handles);
      }
    }

    /// <summary>
    /// Same as RerouteWithDomainElimination but with nothing eliminated, so the selector may choose
    /// the same domain or endpoint again.
    /// </summary>
    private void RerouteWithoutDomainElimination(
      [NotNull] IList<DataSetContext> dataSets,
      [NotNull] ResolveAndRouteRoutingContext routingContext)
    {
      Precondition.ParameterNotNull(dataSets, nameof(dataSets));
      Precondition.ParameterNotNull(routingContext, nameof(routingContext));
      Precondition.ParameterNotNull(routingContext.Handles, nameof(routingContext.Handles));
      if (dataSets.Count == 0)
      {
        return;
      }

      logger.Verbose("RerouteWithoutDomainElimination");

      AbstractIdentity identity = routingContext.Identity;
      IList<MessageOption> userOptions = routingContext.UserOptionsList;
      OpType opType = routingContext.OpType;
      ServiceImpl serviceImpl = routingContext.ServiceImpl;
      EndpointSelectorHandles handles =
        new EndpointSelectorHandles(routingContext.Handles.ConnectivityHandle.Clone());
      SendRouteRequestIfPossible((IReadOnlyList<DataSetContext>)dataSets, identity, userOptions, opType, serviceImpl, handles);
    }

    /// <summary>
    /// Retries the full ResolveAndRoute for subscriptions. Both the resolve handle and the
    /// connectivity handle are cloned, and the context's connection is eliminated as an endpoint
    /// from each clone.
    /// </summary>
    private void ReresolveWithElimination(
      [NotNull] IList<SubscriptionInfo> subscriptions,
      [NotNull] ResolveAndRouteRoutingContext routingContext)
    {
      Precondition.ParameterNotNull(subscriptions, nameof(subscriptions));
      Precondition.ParameterNotNull(routingContext, nameof(routingContext));
      Precondition.ParameterNotNull(routingContext.Handles, nameof(routingContext.Handles));

      if (subscriptions.Count == 0)
      {
        return;
      }

      logger.Verbose("ReresolveWithElimination");

      AbstractIdentity identity = routingContext.Identity;
      IList<MessageOption> list = routingContext.UserOptionsList;
      OpType opType = routingContext.OpType;
      ServiceImpl serviceImpl = routingContext.ServiceImpl;
      ConnectionContext connection = routingContext.Connection;
      // Kept uncloned only long enough to be cloned at the next step; the shared handle itself is
      // never changed.
      IEndpointSelectorHandle connectivityHandle = routingContext.Handles.ConnectivityHandle;
      IEndpointSelectorHandle endpointSelectorHandle = routingContext.Handles.ResolveHandle.Clone();
      endpointSelectorHandle.EliminateEndpoint(connection);
      IEndpointSelectorHandle endpointSelectorHandle2 = connectivityHandle.Clone();
      endpointSelectorHandle2.EliminateEndpoint(connection);
      EndpointSelectorHandles endpointSelectorHandles =
        new EndpointSelectorHandles(endpointSelectorHandle, endpointSelectorHandle2);
      SendResolveAndRouteRequestIfPossible(subscriptions, identity, list, opType, serviceImpl,
        endpointSelectorHandles);
    }

    /// <summary>
    /// Like ReresolveWithElimination, except that only the resolve handle clone has the
    /// connection's endpoint eliminated; the connectivity handle is cloned unchanged, so routing
    /// may still pick that endpoint.
    /// </summary>
    private void ReresolveWithSendElimination(
      [NotNull] IList<SubscriptionInfo> subscriptions,
      [NotNull] ResolveAndRouteRoutingContext routingContext)
    {
      Precondition.ParameterNotNull(subscriptions, nameof(subscriptions));
      Precondition.ParameterNotNull(routingContext, nameof(routingContext));
      Precondition.ParameterNotNull(routingContext.Handles, nameof(routingContext.Handles));
      if (subscriptions.Count == 0)
      {
        return;
      }

      logger.Verbose("Retrying ResolveAndRoute request with only send handle elimination");
      AbstractIdentity identity = routingContext.Identity;
      IList<MessageOption> list = routingContext.UserOptionsList;
      OpType opType = routingContext.OpType;
      ServiceImpl serviceImpl = routingContext.ServiceImpl;
      ConnectionContext connection = routingContext.Connection;
      IEndpointSelectorHandle connectivityHandle = routingContext.Handles.ConnectivityHandle;
      IEndpointSelectorHandle endpointSelectorHandle = routingContext.Handles.ResolveHandle.Clone();
      endpointSelectorHandle.EliminateEndpoint(connection);
      IEndpointSelectorHandle endpointSelectorHandle2 = connectivityHandle.Clone();
      EndpointSelectorHandles endpointSelectorHandles =
        new EndpointSelectorHandles(endpointSelectorHandle, endpointSelectorHandle2);
      SendResolveAndRouteRequestIfPossible(subscriptions, identity, list, opType, serviceImpl,
        endpointSelectorHandles);
    }

    /// <summary>
    /// Opens the data sets gathered per service after a ResolveAndRoute response, with one OpenImpl
    /// call and one SharedOpenContext per service entry.
    /// </summary>
    private void OpenDataSetsAfterResolveAndRouteResponse(
      [NotNull] DataSetsToOpenPerService dataSets,
      [NotNull] ResolveAndRouteRoutingContext routingContext)
    {
      Precondition.ParameterNotNull(dataSets, nameof(dataSets));
      Precondition.ParameterNotNull(routingContext, nameof(routingContext));
      if (dataSets.Count == 0)
      {
        return;
      }

      AbstractIdentity identity = routingContext.Identity;
      IList<MessageOption> userOptionsList = routingContext.UserOptionsList;
      OpType opType = routingContext.OpType;
      {
        foreach (var variable in dataSets)
        {
          ServiceImpl serviceImpl = variable.Key;
          IEndpointSelectorHandle endpointSelectorHandle = null;
          // Without handles, endpointSelectorHandle stays null and is passed to SharedOpenContext
          // as null.
          if (routingContext.Handles != null)
          {
            // Example: if the context's service id is 7, an entry for service 7 reuses a clone of
            // the connectivity handle, while an entry for service 9 gets a new handle from
            // endpointSelector for the same identity.
            if (serviceImpl.GetServiceId() == routingContext.ServiceImpl.GetServiceId())
            {
              endpointSelectorHandle = routingContext.Handles.ConnectivityHandle.Clone();
            }
            else
            {
              endpointSelectorHandle = endpointSelector.CreateHandle(identity, serviceImpl.GetServiceId());
            }
          }

          SharedOpenContext sharedContext = new SharedOpenContext(endpointSelectorHandle, opType, serviceImpl);
          OpenImpl(variable.Value, identity, userOptionsList, sharedContext);
        }
      }
    }

    /// <summary>
    /// Records the effects of one successfully opened data set in three caller-owned accumulators:
    /// sets to close, sets to deactivate, and sets to activate, the last two keyed by subscription.
    /// A set counts as replaced only if the subscription still holds it and its ongoing update
    /// contains the new set.
    /// </summary>
    private void ProcessOpenSuccess(
      IList<DataSetInfo> dataSetsToClose, // Кандидаты на закрытие
      IDictionary<SubscriptionInfo, List<DataSetInfo>> dataSetsToActivate, // Кандидаты на активацию
      IDictionary<SubscriptionInfo, List<DataSetInfo>> dataSetsToDeactivate, // Кандидаты на деактивацию
      DataSetContext openContext) // контекст открытия
    {
      DataSetInfo newdataSet = openContext.DataSet; // описатель открытого набора данных

      SubscriptionInfo subInfo = openContext.SubscriptionInfo;
      // ToList runs the filter now, against the subscription as it stands before MergeDataSets
      // below changes it.
      List<DataSetInfo> dataSetsToReplace
        = openContext.DataSetsToReplace.Where(dataSetToReplace =>
          (subInfo.HasDataSetInfo(dataSetToReplace) &&
           dataSetToReplace.OngoingUpdateContainsDataSet(newdataSet))).ToList();

      if (dataSetsToReplace.Count != 0)
      {
        // When several sets qualify, only the first one's ongoing update supplies the data sets
        // merged in.
        IList<DataSetInfo> firstOngoingUpdate = dataSetsToReplace.First().DataSetsFromOngoingUpdate();
        subInfo.MergeDataSets(dataSetsToReplace, firstOngoingUpdate); // заменяем в подписке старые на обновленные.
      }

      // Each replaced set is both deactivated for this subscription and closed.
      foreach (DataSetInfo oldDataSet in dataSetsToReplace) // перебираем замененные наборы
      {
        dataSetsToDeactivate.AddToList(subInfo, oldDataSet);
        dataSetsToClose.Add(oldDataSet);
      }

      if (subInfo.HasDataSetInfo(newdataSet))
      {
        // На этот момент new dataset может не являться частью подписки.
        dataSetsToActivate.AddToList(subInfo, newdataSet);
      }
    }

    /// <summary>
    /// Получение результата маршрутизации.
    /// Затем производится подписка на данные
    /// </summary>
    private void OnRouteResult(
      object sender,
      ResultEventArgs<RouteResult> eventArgs)
    {
      // The event holder is created outside the try so that events gathered before an exception
      // are still published at the end.
      StatusEventHolder eventHolder = new StatusEventHolder();
      PlatformProxy.RequestResult status = eventArgs.Status;
      Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<RouteResult>> results = eventArgs.Results;
      RequestGuid guid = eventArgs.RequestGuid;
      try
      {
        lock (@lock) // синхронизация
        {
          if (IsStopped)
          {
            logger.Verbose("{0} called after {1}", "OnRouteResult", "Stop");
            return;
          }

          // sharedContext comes back null when no result id was known; categorizedRouteResults is
          // always non-null.
          CategorizeRouteResults(status, results, guid, eventHolder, out RoutingContext<Dictionary<int, DataSetContext>> sharedContext, out CategorizedRouteResults categorizedRouteResults);
          if (sharedContext == null)
            return;

          // Unlike the ResolveAndRoute path, Route results require handles; a missing one throws
          // here and reaches the catch below.
          Precondition.ParameterNotNull(sharedContext.Handles, nameof(sharedContext.Handles));
          // Domain elimination retries run first, then endpoint-elimination retries, then opening
          // successful sets; each method clones its own handle, so each runs on its own handle
          // clone.
          if (categorizedRouteResults.DataSetsToRerouteAfterDomainElimination.Count != 0)
          {
            RerouteUnsuccessfulDataSetsAfterDomainElimination(categorizedRouteResults.DataSetsToRerouteAfterDomainElimination, sharedContext);
          }
          if (categorizedRouteResults.DataSetsToRerouteWithOptionalConnectionElimination.Count != 0) // ещё что нить переподписать
          {
            RerouteUnsuccessfulDataSets(categorizedRouteResults.DataSetsToRerouteWithOptionalConnectionElimination, sharedContext, categorizedRouteResults.ConnectionToEliminate);
          }
          OpenSuccessfulDataSets(categorizedRouteResults.DataSetsToOpenPerSubInfo, sharedContext, categorizedRouteResults.DataSetsToReplacePerDataSets); // обработали success датасеты.
          {
            // Releases one queued reference per result id matched during categorization, including
            // results that were later skipped. Example: three results of which two ids are known
            // queue two decrements.
            sharedContext.DecrementReferenceCountByQueuedAmount();
          }
        }
      }
      catch (Exception ex)
      {
        LogResultException(eventArgs, ex, "Route");
      }

      // Runs outside the lock and after the catch, but it is skipped by the early returns after
      // Stop or when sharedContext is null.
      eventHolder.Publish(adminPublisher);
    }

    /// <summary>
    /// Retries Route for failed data sets. An endpoint is eliminated only when a connection to
    /// eliminate was supplied; with null the retry uses an unchanged clone of the connectivity
    /// handle.
    /// </summary>
    private void RerouteUnsuccessfulDataSets(
      [NotNull] [ItemNotNull] IReadOnlyList<DataSetContext> reroutableDataSets,
      [NotNull] RoutingContext<Dictionary<int, DataSetContext>> sharedContext,
      ConnectionContext eliminatedConnectionContext)
    {
      Precondition.ParameterNotNull(sharedContext, nameof(sharedContext));
      Precondition.ParameterNotNull(sharedContext.Handles, nameof(sharedContext.Handles));
      // The interpolated message is built even when Verbose logging is off.
      logger.Verbose($"Re-routing data sets after eliminating end point. Service code: {sharedContext.ServiceImpl.GetServiceId()} Ctx: {sharedContext.Connection}.");
      IEndpointSelectorHandle connectivityHandle = sharedContext.Handles.ConnectivityHandle.Clone();

      if (eliminatedConnectionContext != null)
        connectivityHandle.EliminateEndpoint(eliminatedConnectionContext);

      EndpointSelectorHandles handles =
        new EndpointSelectorHandles(connectivityHandle);
      SendRouteRequestIfPossible(reroutableDataSets, sharedContext.Identity, sharedContext.UserOptionsList, sharedContext.OpType, sharedContext.ServiceImpl, handles);
    }

    /// <summary>
    /// Eliminates the routing domain of the shared context's own connection from a clone and
    /// resends Route for the given data sets.
    /// </summary>
    private void RerouteUnsuccessfulDataSetsAfterDomainElimination(
      [NotNull] [ItemNotNull] IReadOnlyList<DataSetContext> reroutableDataSetsAfterDomainElimination,
      [NotNull] RoutingContext<Dictionary<int, DataSetContext>> sharedContext)
    {
      Precondition.ParameterNotNull(sharedContext, nameof(sharedContext));
      Precondition.ParameterNotNull(sharedContext.Handles, nameof(sharedContext.Handles));
      IEndpointSelectorHandle clonedConnectivityHandle = sharedContext.Handles.ConnectivityHandle.Clone();
      clonedConnectivityHandle.EliminateRoutingDomain(sharedContext.Connection);
      logger.Verbose($"Re-routing data sets after eliminating domain. Service code: {sharedContext.ServiceImpl.GetServiceId()} Ctx: {sharedContext.Connection}.");
      EndpointSelectorHandles handles = new EndpointSelectorHandles(clonedConnectivityHandle);
      SendRouteRequestIfPossible(reroutableDataSetsAfterDomainElimination, sharedContext.Identity, sharedContext.UserOptionsList, sharedContext.OpType, sharedContext.ServiceImpl, handles);
    }

    /// <summary>
    /// Regroups successful data sets by their connection, then opens all of them through one
    /// OpenImpl call that shares a single clone of the connectivity handle.
    /// </summary>
    private void OpenSuccessfulDataSets(
      [NotNull] IReadOnlyDictionary<SubscriptionInfo, List<DataSetInfo>> dataSetsToOpenPerSubscriptionInfos,
      [NotNull] RoutingContext<Dictionary<int, DataSetContext>> sharedContext,
      [NotNull] IReadOnlyDictionary<DataSetInfo, List<DataSetInfo>> dataSetMap)
    {
      DataSetsToOpenPerConnection dataSetsToOpenPerConnection = new DataSetsToOpenPerConnection();
      foreach (var subInfoDataSetPair in dataSetsToOpenPerSubscriptionInfos)
      {
        SubscriptionInfo subscriptionInfo = subInfoDataSetPair.Key;
        foreach (DataSetInfo dataSet in subInfoDataSetPair.Value)
        {
          // dataSetMap must contain every data set being opened; a missing key makes the indexer
          // throw KeyNotFoundException.
          DataSetContext context = new DataSetContext(dataSet, subscriptionInfo, dataSetMap[dataSet]);
          // Example: subscription A with s1 on c1 and s2 on c2, and B with s3 on c1, gives
          // c1:[s1,s3] and c2:[s2].
          List<DataSetContext> dataSetList =
            dataSetsToOpenPerConnection.GetValueOrStoreNew(dataSet.Connection);
          dataSetList.Add(context);
        }
      }

      // With nothing to open, no handle is cloned and OpenImpl is not called.
      if (dataSetsToOpenPerConnection.Count == 0)
      {
        return;
      }
      else
      {
        SharedOpenContext sharedOpenContext =
          new SharedOpenContext(
            sharedContext.Handles.ConnectivityHandle.Clone(),
            sharedContext.OpType,
            sharedContext.ServiceImpl);

        OpenImpl(dataSetsToOpenPerConnection, sharedContext.Identity, sharedContext.UserOptionsList,
          sharedOpenContext); // open на множестве соединений.
      }
    }

    /// <summary>
    /// Sorts the results of one Route response. Each known result id is removed from
    /// routeResultIdMap, and a reference decrement is queued before any filter. The result is then
    /// dropped for TerminateOnFailover, cancelled or no-longer-relevant subscriptions, and
    /// otherwise passed to the error or success handler.
    /// </summary>
    private void CategorizeRouteResults(
      PlatformProxy.RequestResult status,
      [NotNull] Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<RouteResult>> results,
      [CanBeNull] RequestGuid guid,
      [NotNull] StatusEventHolder eventHolder,
      out RoutingContext<Dictionary<int, DataSetContext>> sharedContext,
      [NotNull] out CategorizedRouteResults categorizedRouteResults)
    {
      Precondition.ParameterNotNull(results, nameof(results));
      // Outputs are initialised first so that a response with no known ids yields a null context
      // and empty categories.
      sharedContext = null;
      categorizedRouteResults = new CategorizedRouteResults();
      foreach (ResultIdAndResult<RouteResult> item in results)
      {
        long resultId = item.ResultId;
        if (!routeResultIdMap.TryGetValue(
          resultId,
          out RouteResultContext resultContext))
        {
          logger.Verbose("Received route response for unknown result ID: {0} RequestId: {1}", resultId, guid);
          continue;
        }

        // Later results use this first context's Connection and OpType as well, whichever context
        // their own entry refers to.
        if (sharedContext == null) // контекст только при 1 обращении запоминаем
        {
          sharedContext = resultContext.SharedContext; // ссылка на описатель
        }

        DataSetContext dataSetContext = resultContext.DataSetContext;
        DataSetInfo currentDataSet = dataSetContext.DataSet;
        SubscriptionInfo subInfo = dataSetContext.SubscriptionInfo;
        ConnectionContext connection = sharedContext.Connection;
        // Removal comes before the filters, so a repeated result id is logged as unknown the
        // second time.
        routeResultIdMap.Remove(resultId);
        sharedContext.QueueReferenceDecrement();

        // A Route response is not expected for TerminateOnFailover subscriptions; it is logged at
        // Info and ignored.
        if (subInfo.TerminateOnFailover)
        {
          logger.Info(
            "Unexpected Route response. Topic: {0} DataSet Uts: {1}Connection: {2} RequestId: {3}",
            subInfo.TopicString,
            currentDataSet.Uts,
            connection,
            guid);
          continue;
        }

        if (subInfo.IsSubscriptionCancelled)
        {
          logger.Verbose("Ignoring {0} for cancelled subscription with requestId {1}.", "RouteResponse", guid);
          continue;
        }

        // Нам больше не нужны данные набора
        if (!ShouldProcessDataSet(currentDataSet, subInfo, dataSetContext.DataSetsToReplace))
        {
          logger.Debug(
            "Ignoring {0} as it's no longer relevant to subscription '{1}'. RequestId: {2}",
            "RouteResponse",
            subInfo,
            guid);
          continue;
        }

        // Item2 holds the error; otherwise Item1 holds the successful RouteResult.
        if (item.Result.HasItem2)
        {
          ProcessErrorRouteResult(
            item.Result.Item2,
            status,
            dataSetContext,
            sharedContext.OpType,
            categorizedRouteResults.DataSetsToRerouteWithOptionalConnectionElimination,
            eventHolder,
            guid,
            out bool connectionShouldBeEliminated
          );

          // If any error in the batch asks for it, the shared connection is eliminated for every
          // data set rerouted in this response.
          if (connectionShouldBeEliminated)
          {
            categorizedRouteResults.ConnectionToEliminate = sharedContext.Connection;
          }
        }
        else
        {
          ProcessSuccessRouteResult(
            item.Result.Item1,
            categorizedRouteResults,
            dataSetContext,
            subInfo,
            sharedContext,
            guid);
        }
      }
    }
  }
}
