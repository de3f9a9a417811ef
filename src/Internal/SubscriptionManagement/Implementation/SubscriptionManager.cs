/*
 * Coordinates the subscription lifecycle for a session: subscribing, resubscribing, cancelling,
 * failover and routing when connections or services go down, and turning incoming admin and tick
 * payloads into published events. Nearly every entry point takes the single `@lock` object and
 * returns early once `IsStopped` is set. Requests made here go out through the bundler, and its
 * result callbacks are wired to handlers in the constructor. Status notifications are collected in
 * a `StatusEventHolder` and published once the work is done, while data and admin events go to
 * their own publishers. Subscriptions are indexed by correlation ID in `subscriptionCorrelation`,
 * and the same IDs are claimed in the session-wide correlation registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Bundling;
using Talrotrolp.Bravelor.Internal.Bundling.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Routing;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Handlers;
using Talrotrolp.Bravelor.Internal.TickDelivery;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal partial class SubscriptionManager : ISubscriptionManager
    {
        #region Constants
        /// <summary>
        /// Reason texts that go with subscription status notifications; `ServiceDown` uses
        /// `ReasonFailover` when it deactivates the affected subscriptions.
        /// </summary>
        public const string ReasonSubscription = "Subscriber made a subscription";
        public const string ReasonResubscription = "Subscriber made a resubscription";
        public const string ReasonReroute = "Backend requested reroute";
        public const string ReasonReresolution = "Backend requested reresolution";
        public const string ReasonFailover = "Subscription failover";
        public const string ReasonTerminated = "Subscription terminated";

        public const string ClusterServiceName = "//jaltetra/apiclstr";
        #endregion


#region Private Constants
        private const string Source = "SubscriptionManager";
        private const string PreconditionMustBeLocked = "The mutex must already be held when this method is called.";
        private const string DefaultSourceId = "SubscriptionManager";
        private const string DefaultCategory = "UNCLASSIFIED";
        /// <summary>
        /// Admin event type used for request template status events.
        /// </summary>
        private const Event.EventType requestTemplateStatusEventType = Event.EventType.ADMIN;
#endregion

#region Private Variables
        private readonly SessionOptionsImpl sessionOptions;
        private readonly SchemaImpl adminSchema;
        /// <summary>
        /// The internal registry is passed straight to the event factories, while the user registry
        /// only supplies a tick-delivery snapshot through a delegate that the factory calls.
        /// </summary>
        private readonly SubscriptionRegistry subscriptionRegistry;
        private readonly SubscriptionRegistry userSubscriptionRegistry;
        /// <summary>
        /// Outstanding bundler requests, keyed by a long result ID and mapped to the context needed
        /// to finish each one; unsubscriptions only need their IDs recorded.
        /// </summary>
        private readonly Dictionary<long, SubscriptionResultContext> legacySubscriptionResultIdMap = new Dictionary<long, SubscriptionResultContext>();
        private readonly Dictionary<long, OpenResultContext> openResultIdMap = new Dictionary<long, OpenResultContext>();
        private readonly Dictionary<long, RouteResultContext> routeResultIdMap = new Dictionary<long, RouteResultContext>();
        private readonly Dictionary<long, ResubscriptionResultContext> resubscriptionResultIdMap = new Dictionary<long, ResubscriptionResultContext>();
        private readonly HashSet<long> unsubscriptionResultIds = new HashSet<long>();
        private readonly Dictionary<long, ResolveAndRouteResultContext> resolveAndRouteResultIdMap = new Dictionary<long, ResolveAndRouteResultContext>();
        /// <summary>
        /// Every live subscription, keyed by correlation ID; entries are added in `Subscribe` and
        /// removed on cancellation.
        /// </summary>
        private readonly Dictionary<CorrelationID, SubscriptionInfo> subscriptionCorrelation;
        private readonly IEndpointSelector endpointSelector;
        private readonly IEventPublisher adminPublisher;
        private readonly IEventPublisher responsePublisher;
        private readonly IEventPublisher dataPublisher;
        private readonly SubscriptionFailureCallback subscriptionFailureCb;
        private readonly IServiceManager serviceManager;
        private readonly IRequestProvider requestProvider;
        private readonly PlatformProxy platformProxy;
        private readonly IServiceConnectionView serviceConnectionView;
        private readonly CorrelationCanceler correlationCanceler;
        private readonly IServiceAvailabilityMap serviceAvailabilityMap;
        /// <summary>
        /// Guards all the mutable state of this class; public methods take it and the *Impl helpers
        /// run inside it.
        /// </summary>
        private readonly object @lock;
        private readonly Logger logger;
        /// <summary>
        /// Requests waiting to be sent, grouped per connection and then by request ID;
        /// `ConnectionUp` flushes those held under `ConnectionContext.NullConnection`.
        /// </summary>
        private readonly Dictionary<ConnectionContext, Dictionary<RequestId, PendingRequest>> pendingRequests;
        private readonly PointOfPresenceIdMap activePointOfPresenceCtxMap;
        private readonly DataSetRegistry dataSetRegistry;
        private readonly IBundler bundler;
        /// <summary>
        /// Snapshot contexts grouped by service name; the inner dictionaries only serve as sets of
        /// contexts.
        /// </summary>
        private readonly Dictionary<string, Dictionary<ISnapshotContext, bool>> snapshotsPerService;
        private readonly Dictionary<ISnapshotContext, bool> startingSnapshots;
        private readonly CorrelationRegistry globalCorrelationRegistry;

        #endregion

        /// <summary>
        /// Only `subscriptionFailureCb` is null-checked; every other dependency is stored as given
        /// and used without checks.
        /// </summary>
        public SubscriptionManager(
            SessionOptionsImpl sessionOptions,
            CorrelationRegistry globalCorrelationRegistry,
            SchemaImpl adminSchema,
            IEventPublisher adminPublisher,
            IEventPublisher responsePublisher,
            IEventPublisher dataPublisher,
            SubscriptionFailureCallback subscriptionFailureCb,
            IServiceManager serviceManager,
            IRequestProvider requestProvider,
            PlatformProxy platformProxy,
            IServiceConnectionView serviceConnectionView,
            PointOfPresenceIdMap activePopIdCtxMap,
            IBundler bundler,
            IEndpointSelector endpointSelector,
            DataSetRegistry dataSetRegistry,
            IServiceAvailabilityMap serviceAvailabilityMap,
            LoggerCreator loggerCreator)
        {
            // Checked before anything is assigned, so a null callback throws before the handlers
            // are attached to the bundler.
            Precondition.ParameterNotNull(subscriptionFailureCb, nameof(subscriptionFailureCb));
            this.logger = loggerCreator.Create(Source);
            this.sessionOptions = sessionOptions;
            this.globalCorrelationRegistry = globalCorrelationRegistry;
            this.adminSchema = adminSchema;
            subscriptionRegistry = new SubscriptionRegistry();
            userSubscriptionRegistry = new SubscriptionRegistry();
            subscriptionCorrelation = new Dictionary<CorrelationID, SubscriptionInfo>();
            this.adminPublisher = adminPublisher;
            this.responsePublisher = responsePublisher;
            this.dataPublisher = dataPublisher;
            this.subscriptionFailureCb = subscriptionFailureCb;
            this.serviceManager = serviceManager;
            this.requestProvider = requestProvider;
            this.platformProxy = platformProxy;
            this.serviceConnectionView = serviceConnectionView;
            this.serviceAvailabilityMap = serviceAvailabilityMap;
            // The canceler is handed to `globalCorrelationRegistry` for each subscription's
            // correlation ID, so cancellation through that registry comes back here by way of
            // either the locking or the already-locked variant.
            correlationCanceler = new AnonymousClassCorrelationCanceler(
                CancelSubscriptions, CancelSubscriptionsWhileLocked);
            @lock = new object();
            pendingRequests = new Dictionary<ConnectionContext, Dictionary<RequestId, PendingRequest>>();
            this.activePointOfPresenceCtxMap = activePopIdCtxMap;
            this.bundler = bundler;
            this.endpointSelector = endpointSelector;
            this.dataSetRegistry = dataSetRegistry;
            this.snapshotsPerService = new Dictionary<string, Dictionary<ISnapshotContext, bool>>();
            this.startingSnapshots = new Dictionary<ISnapshotContext, bool>();
            // Attaching these handlers lets `bundler` call back into this instance as soon as the
            // constructor finishes, and nothing here detaches them.
            this.bundler.OnSubscriptionResult += OnSubscriptionResult;
            this.bundler.OnUnsubscriptionResult += OnUnsubscriptionResult;
            this.bundler.OnOpenResult += OnOpenResult;
            this.bundler.OnRouteResult += OnRouteResult;
            this.bundler.OnResubscriptionResult += OnResubscriptionResult;
            this.bundler.OnResolveAndRouteResult += OnResolveAndRouteResult;

        }

        /// <summary>
        /// Once true, public entry points log the call and return without changing any state.
        /// </summary>
        private bool IsStopped { get; set; }

        /// <summary>
        /// Works without the lock and with no instance state, so the caller controls ordering; a
        /// null event is ignored.
        /// </summary>
        public static void PublishEvent(IEventPublisher publisher, SimpleEventImpl eventImpl)
        {
            if (eventImpl == null)
            {
                return;
            }
            // A non-empty event is published as it is.
            if (!eventImpl.IsEmpty)
            {
                publisher.PublishEvent(eventImpl);
                return;
            }
            // An empty event is published only as an internal event that carries its callbacks; an
            // empty event with no callbacks is dropped.
            if (eventImpl.HasCallbacks)
            {
                EventImpl eventWithCallbacks = eventImpl.CreateInternalEventWithCallbacks();
                publisher.PublishEvent(eventWithCallbacks);
            }
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, copying the current values under the
        /// lock.
        /// </summary>
        public void GetAllSubscriptions(List<SubscriptionInfo> handles)
        {
            lock (@lock)
            {
                handles.AddRange(subscriptionCorrelation.Values);
            }
        }

        public SubscriptionInfo FindSubscription(CorrelationID cid)
        {
            lock (@lock)
            {
                // If the ID is unknown, `si` keeps its default value, which is returned.
                subscriptionCorrelation.TryGetValue(cid, out SubscriptionInfo si);
                return si;
            }
        }

        public CorrelationCanceler CorrelationCanceler()
        {
            return correlationCanceler;
        }

        /// <summary>
        /// Uses fail-on-first-error mode, so a bad subscription throws instead of being reported,
        /// and the list of opened services is thrown away.
        /// </summary>
        public void Subscribe(IList<Subscription> subscriptionList, UserHandleImpl identity, string userOptions, ConnectionContext ctx)
        {
            Subscribe(subscriptionList, identity, userOptions, ctx, SubscriptionPreprocessMode.FailOnFirstError, out _);
        }

        /// <summary>
        /// Returns null if stopped, with `openedServices` also null. In fail-on-first-error mode
        /// the return value is null and the first error is rethrown; in any other mode,
        /// per-subscription errors come back in the list while valid subscriptions still go ahead.
        /// </summary>
        public IList<SubscriptionPreprocessError> Subscribe(
            IList<Subscription> subscriptionList,
            AbstractIdentity identity,
            string userOptions,
            ConnectionContext ctx,
            SubscriptionPreprocessMode mode,
            out IEnumerable<ServiceImpl> openedServices)
        {
            lock (@lock)
            {
                if (IsStopped)
                {
                    logger.Info("{0} for connection '{1}' called after {2}.", ctx, "Subscribe", "Stop");
                    openedServices = null;
                    return null;
                }
                if (Logger.IsLoggable(TraceLevel.Info))
                {
                    logger.Info("Subscribe [{0}]", string.Join(",", subscriptionList));
                }
                List<SubscriptionInfo> subscriptions =
                    new List<SubscriptionInfo>(subscriptionList.Count);
                openedServices = new List<ServiceImpl>();
                // The error list exists only when errors are collected rather than thrown.
                List<SubscriptionPreprocessError> preprocessErrors = mode == SubscriptionPreprocessMode.FailOnFirstError ? null : new List<SubscriptionPreprocessError>();
                for (int i = 0; i < subscriptionList.Count; ++i)
                {
                    Subscription subscription = subscriptionList[i];
                    try
                    {
                        // A result of -1 means the ID is already registered, so the subscription
                        // is rejected without taking the ID.
                        if (globalCorrelationRegistry.AddEntry(subscription.CorrelationID, correlationCanceler) == -1)
                        {
                            throw new DuplicateCorrelationIDException(string.Format("Duplicate CorrelationId: {0}", subscription.CorrelationID));
                        }
                        SubscriptionInfo si = CreateSubscriptionInfo(subscription, identity, userOptions);
                        subscriptions.Add(si);
                    }
                    catch (Exception e)
                    {
                        logger.Warning("Failed to preprocess subscription", e);
                        SubscriptionPreprocessError.ErrorCode error = e is DuplicateCorrelationIDException
                            ? SubscriptionPreprocessError.ErrorCode.CorrelationIdError
                            : SubscriptionPreprocessError.ErrorCode.InvalidSubscriptionString;
                        // Only an ID that this call registered is released; on a duplicate the
                        // entry belongs to an earlier subscription and has to stay.
                        if (error == SubscriptionPreprocessError.ErrorCode.InvalidSubscriptionString)
                        {
                            globalCorrelationRegistry.RemoveEntry(subscription.CorrelationID);
                        }
                        // Every earlier entry succeeded, because an earlier failure would already
                        // have thrown. For example, if item 2 of 0..2 has an invalid string, its
                        // own ID is released above and the loop then releases the IDs of items 0
                        // and 1.
                        if (mode == SubscriptionPreprocessMode.FailOnFirstError)
                        {
                            // unwind all the previously added id
                            for (int j = 0; j < i; ++j)
                            {
                                globalCorrelationRegistry.RemoveEntry(subscriptionList[j].CorrelationID);
                            }
                            // Rethrowing leaves `subscriptionCorrelation` and the backend
                            // untouched, since nothing is added to them until the loop has
                            // finished.
                            throw;
                        }
                        SubscriptionPreprocessError spe = new SubscriptionPreprocessError(subscription.CorrelationID, subscription.SubscriptionString, error, e.Message);
                        preprocessErrors.Add(spe);
                    }
                }
                // If every item failed, `openedServices` stays an empty list and only the errors
                // are returned.
                if (subscriptions.Count == 0)
                {
                    return preprocessErrors;
                }
                foreach (SubscriptionInfo si in subscriptions)
                {
                    // Subscriptions are indexed before `SubscribeImpl` runs, so lookups and
                    // cancellations can find them while the requests are in flight.
                    subscriptionCorrelation.Add(si.CorrelationID, si);
                }
                // The `true` argument and a possibly null `ctx` are passed on unchanged.
                openedServices = SubscribeImpl(subscriptions, true, identity, userOptions, ctx);
                return preprocessErrors;
            }
        }

        public void Resubscribe(IList<Subscription> subscriptionList, int? resubId, string userOptions)
        {
            Resubscribe(subscriptionList, resubId, userOptions, SubscriptionPreprocessMode.FailOnFirstError, out _);
        }

        /// <summary>
        /// Same stop and error-mode rules as `Subscribe`; the work itself is done by
        /// `ResubscribeImpl` under the lock.
        /// </summary>
        public IList<SubscriptionPreprocessError> Resubscribe(IList<Subscription> subscriptionList, int? resubId, string userOptions, SubscriptionPreprocessMode mode, out IEnumerable<ServiceImpl> openedServices)
        {
            // Checked before taking the lock, so a null list throws even after stop.
            Precondition.ParameterNotNull(subscriptionList, nameof(subscriptionList));
            lock (@lock)
            {
                if (IsStopped)
                {
                    logger.Info("{0} called after {1}.", "Resubscribe", "Stop");
                    openedServices = null;
                    return null;
                }
                if (Logger.IsLoggable(TraceLevel.Info))
                {
                    logger.Info("Resubscribe [{0}]", string.Join(",", subscriptionList));
                }
                return ResubscribeImpl(subscriptionList, resubId, userOptions, mode, out openedServices);
            }
        }

        /// <summary>
        /// Cancels every subscription whose identity compares equal with `==` to the given handle.
        /// </summary>
        public void CancelSubscriptionsByIdentity(UserHandleImpl identity)
        {
            IList<SubscriptionInfo> subsciptions = new List<SubscriptionInfo>();
            IList<CorrelationID> subsciptionsIds = new List<CorrelationID>();
            lock (@lock)
            {
                if (IsStopped)
                {
                    logger.Info("{0} called after {1}", "CancelSubscriptionsByIdentity", "Stop");
                    return;
                }

                // Matches are collected first because removing entries from a Dictionary while
                // enumerating it throws.
                foreach (SubscriptionInfo info in subscriptionCorrelation.Values)
                {
                    if (info.Identity == identity)
                    {
                        subsciptions.Add(info);
                        subsciptionsIds.Add(info.CorrelationID);
                    }
                }

                // Entries leave the index before the cancel runs, so `FindSubscription` no longer
                // returns them.
                foreach (CorrelationID key in subsciptionsIds)
                {
                    subscriptionCorrelation.Remove(key);
                }
                logger.Info("Cancel subscriptions due to authorization failure");
                // A null second argument is passed on to the cancel implementation.
                CancelSubscriptionsImpl(subsciptions, null);
            }
        }

        /// <summary>
        /// Splits the service's subscriptions into two groups: those to subscribe again from
        /// scratch, grouped by identity and user options, and those whose datasets can just be
        /// rerouted.
        /// </summary>
        public virtual void Failover(uint serviceCode)
        {
            lock (@lock)
            {
                if (IsStopped)
                {
                    logger.Verbose("{0} called after {1}", "Failover", "Stop");
                    return;
                }

                logger.Info("Performing failover for service '{0}'.", serviceCode);

                Dictionary<IdentityUserOptionPair, List<SubscriptionInfo>> unusable;
                Dictionary<SubscriptionInfo, List<DataSetInfo>> rerouted;

                // Fills both out dictionaries, which are always non-null here because they are
                // read right away.
                PreprocessFailoverSubscriptions(out unusable, out rerouted, serviceCode);

                if (unusable.Count > 0)
                {
                    logger.Debug("Subscribing '{0}' legacy subscriptions for failover for '{1}'.", unusable.Count, serviceCode);
                    foreach (KeyValuePair<IdentityUserOptionPair, List<SubscriptionInfo>> pair in unusable)
                    {
                        List<SubscriptionInfo> infos = pair.Value;
                        // Every subscription in a group shares its identity and options, so the
                        // first one stands for the group; `RequestLabel` is passed as the user
                        // options and there is no connection context.
                        SubscriptionInfo firstInfo = infos.First();
                        SubscribeImpl(infos, true, firstInfo.Identity, firstInfo.RequestLabel, null);
                    }
                }

                if (rerouted.Count > 0)
                {
                    logger.Debug(
                        "Rerouting datasets for '{0}' subscriptions for failover for service code '{1}'.",
                        rerouted.Count,
                        serviceCode);

                    // Status messages from the reroute are gathered and published in one go once
                    // the reroute has finished.
                    StatusEventHolder seh = new StatusEventHolder();
                    Reroute(seh, rerouted, OpType.Failover, false);
                    seh.Publish(adminPublisher);
                }
            }
        }

        /// <summary>
        /// Decoding happens outside the lock and only `ProcessSubscriptionLostMessage` locks, so
        /// the BER parse does not hold up other callers.
        /// </summary>
        public virtual void HandleSubscriptionLost(MessageProlog prolog,
                                                   ByteBuffer payload,
                                                   ConnectionContext ctx)
        {
            SubscriptionLost subscriptionLost = new SubscriptionLost();
            ByteBufferInputStream @in = new ByteBufferInputStream(payload);
            try
            {
                // The plain-text dump is built only when Info logging is enabled, since encoding
                // the message has a cost.
                BerDecoderUtil.Decode(@in, subscriptionLost);

                if (Logger.IsLoggable(TraceLevel.Info))
                {
                    logger.Info(" --> {0} = {1}", "SubscriptionLost", PlainTextEncoderUtil.encodeToString(subscriptionLost));
                }
            }
            catch (IOException e)
            {
                logger.Verbose("Failed to decode subscription lost message", e);
            }
            // Runs after the try/catch, so an `IOException` during decoding does not stop this
            // call.
            ProcessSubscriptionLostMessage(subscriptionLost, ctx);
        }

        public void ProcessSubscriptionLostMessage(SubscriptionLost subscriptionLost, ConnectionContext ctx)
        {
            lock (@lock)
            {
                ProcessSubscriptionLostMessageImpl(subscriptionLost, ctx);
            }
        }

        /// <summary>
        /// Splits an admin payload into its messages and publishes each one as its own event, with
        /// its type taken from its event definition.
        /// </summary>
        public virtual void HandleAdminData(
            MessageProlog prolog,
            ByteBuffer payload,
            ConnectionContext ctx)
        {
            // Built before the lock is taken; the user registry snapshot is fetched only when the
            // factory calls the delegate.
            EventImpl eventImpl = EventFactory.createAdminEvent(
                subscriptionRegistry,
                () => userSubscriptionRegistry.GetTickDeliveryInfoRegistrySnapshot(),
                sessionOptions.AllowMultipleCorrelatorsPerMsg,
                payload,
                ctx);
            lock (@lock)
            {
                foreach (MessageImpl it in eventImpl)
                {
                    // Stays ADMIN unless the definition has a category property that
                    // `EventTypeMaker` maps to another type.
                    Event.EventType eventType = Event.EventType.ADMIN;
                    try
                    {
                        // A definition or category that can't be resolved raises
                        // `NotFoundException` or `ArgumentException`; both are logged and the
                        // message goes out as ADMIN.
                        String category = it.serviceImpl().GetEventDefinitionImpl(it.rootElement().Name).getProperty(CategoryMapping);
                        if (category != null)
                        {
                            eventType = EventTypeMaker.From(category);
                        }
                    }
                    catch (NotFoundException e)
                    {
                        logger.Warning(string.Empty, e);
                    }
                    catch (ArgumentException e)
                    {
                        logger.Warning(string.Empty, e);
                    }

                    // Publishing happens inside the lock, so admin messages keep their order
                    // relative to other locked operations.
                    EventImpl admin = EventFactory.createSimpleEvent(eventType, it);
                    adminPublisher.PublishEvent(admin);
                }
            }
        }

        /// <summary>
        /// Scans the ticks first so that recaps for snapshot subscriptions are handled here, then
        /// publishes one data event unless nothing but those recaps was received.
        /// </summary>
        public void ProcessSubscriptionDataMessage(MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx)
        {
            EventImpl eventData;
            lock (@lock)
            {
                if (IsStopped)
                {
                    logger.Info("{0} called after {1}", "ProcessSubscriptionDataMessage", "Stop");
                    return;
                }
                // With receive-time recording off, the stamp is a DateTime of zero ticks rather
                // than the current time.
                DateTime subscriptionDataReceiveTime = sessionOptions.RecordSubscriptionDataReceiveTimes ? DateTime.UtcNow : new DateTime(0);

                // The iterator reads a duplicate of the buffer, so its reads leave `payload`
                // unchanged for `createSubscriptionDataEvent` below.
                SubscriptionDataMsgIterator iter = new SubscriptionDataMsgIterator(
                    new ByteBufferInputStream(payload.Duplicate()),
                    true);
                logger.Verbose("SubscriptionManager is processing subscription data message with numEvents: {0}", iter.numTicks());

                bool shouldPublish = false;
                ReceivedData receivedData = new ReceivedData
                {
                    ConnectionContext = ctx,
                    Payload = payload,
                    Timestamp = subscriptionDataReceiveTime
                };
                while (iter.isValid())
                {
                    // A recap stream can feed several datasets; each one is checked against its
                    // owning subscription.
                    if (IsRecap(iter))
                    {
                        long streamId = iter.tickHeader().streamId();
                        foreach (Pair<DataSetInfo, SubscriptionInfo> p in dataSetRegistry.GetDataSets(ctx, streamId))
                        {
                            SubscriptionInfo info = p.Second;
                            // Snapshot subscriptions consume recaps here and do not cause the
                            // event to be published.
                            if (info.IsSnapshotSubscription())
                            {
                                ProcessRecapTickForSnapshotSubscription(receivedData,
                                                                        iter.tickHeader().RecapSubType,
                                                                        iter.currentEventOffset(),
                                                                        info);
                            }
                            else
                            {
                                // A recap for a streaming subscription has to reach the user, so
                                // the whole event is published.
                                shouldPublish = true;
                            }
                        }
                    }
                    else
                    {
                        shouldPublish = true;
                    }
                    iter.next();
                } 
                // For example, a payload holding two recaps whose only datasets belong to snapshot
                // subscriptions publishes nothing; a recap on a stream with no datasets does not
                // cause publishing either.
                if (!shouldPublish)
                {
                    // If we have received only recaps then suppress the event
                    return;
                }
                // The event is built from the whole original payload, so every tick in it, recaps
                // included, goes into the published event.
                eventData = EventFactory.createSubscriptionDataEvent(
                subscriptionRegistry,
                () => userSubscriptionRegistry.GetTickDeliveryInfoRegistrySnapshot(),
                sessionOptions.AllowMultipleCorrelatorsPerMsg,
                payload, subscriptionDataReceiveTime, ctx);
                logger.Verbose("Received ticks {0} = {1}{2}", eventData.Type, Environment.NewLine, eventData);
            }
            // Published outside the lock so that slow consumers don't hold up other subscription
            // work.
            dataPublisher.PublishEvent(eventData);
        }

        /// <summary>
        /// Notifies the endpoint selector each time; queued requests are sent only when this
        /// connection is the active subscription management connection.
        /// </summary>
        public void ConnectionUp(ConnectionContext ctx)
        {
            lock (@lock)
            {
                if (IsStopped)
                {
                    logger.Info("{0} called after {1} for connection: {2}", "ConnectionUp", "Stop", ctx);
                    return;
                }
                logger.Debug("Connection '{0}' is up.", ctx);
                endpointSelector.ConnectionUp();
                if (IsActiveSubscriptionManagementConnection(ctx))
                {
                    // Requests queued before any connection was chosen are held under the null
                    // connection key.
                    SendPendingRequestsOnConnection(ConnectionContext.NullConnection);
                }
            }
        }

        /// <summary>
        /// Reroutes every dataset that was carried by a subscription management connection that has
        /// gone down.
        /// </summary>
        public void ConnectionDown(ConnectionContext ctx)
        {
            lock (@lock)
            {
                if (IsStopped)
                {
                    logger.Info("{0} called after {1} for connection: {2}", "ConnectionDown", "Stop", ctx);
                    return;
                }

                logger.Debug("Connection '{0}' is down.", ctx);

                // The selector hears about every connection going down, including ones that don't
                // carry subscription management.
                endpointSelector.ConnectionDown(ctx);

                if (!IsSubscriptionManagementEndpoint(ctx))
                {
                    return;
                }

                StatusEventHolder seh = new StatusEventHolder();
                // Datasets are collected before the registry forgets the connection; the other way
                // round, there would be nothing left to reroute.
                Dictionary<SubscriptionInfo, List<DataSetInfo>> datasets = GetDataSets(ctx);

                dataSetRegistry.RemoveDataSets(ctx);

                // Uses the failover operation type, and the trailing flag differs from the one
                // `Failover` passes.
                Reroute(seh, datasets, OpType.Failover, true);

                seh.Publish(adminPublisher);
            }
        }

        /// <summary>
        /// Marks the service unavailable on the connection, fails over resolve-and-route work, and
        /// deactivates each affected subscription with the failover reason.
        /// </summary>
        public void ServiceDown(ConnectionContext connectionContext, uint serviceCode)
        {
            Precondition.ParameterNotNull(connectionContext, nameof(connectionContext));

            // Created outside the lock so the notifications can be published after the lock is
            // released.
            StatusEventHolder seh = new StatusEventHolder();

            lock (@lock)
            {
                if (IsStopped)
                {
                    logger.Info("{0} called after {1} for service code: {2} and connection: {3}", "ServiceDown", "Stop", serviceCode, connectionContext);
                    return;
                }
                logger.Debug("Updating service availability to '{0}' for service '{1}' on connection '{2}'.", false, serviceCode, connectionContext);

                endpointSelector.ServiceAvailabilityUpdate(connectionContext, serviceCode, false);
                ResolveAndRouteServiceFailover(connectionContext, serviceCode, seh);

                // Only datasets on this connection whose service ID equals `serviceCode` are
                // affected.
                foreach (KeyValuePair<SubscriptionInfo, List<DataSetInfo>> pair in GetFilteredDataSets(connectionContext, sk => sk.Service.GetServiceId() == serviceCode))
                {
                    SubscriptionInfo info = pair.Key;
                    List<DataSetInfo> datasetsList = pair.Value;

                    MessageImpl subDownNotification = TransitionToDeactivatedState(info, datasetsList, ReasonFailover, null);

                    // A null result means no notification is needed for that subscription.
                    if (subDownNotification != null)
                    {
                        seh.AppendMessage(subDownNotification, info.IsSnapshotSubscription());
                    }
                }
            }

            // Also runs when the method returned early after stop; the holder is then empty.
            seh.Publish(adminPublisher);
        }

        /// <summary>
        /// Handles a backend update that reroutes and reresolves streams, given the set of points
        /// of presence it reports as reachable.
        /// </summary>
        public void ProcessUpdateStreams(MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx)
        {
            lock (@lock)
            {
                if (IsStopped)
                {
                    logger.Info("{0} called after {1}", "ProcessUpdateStreams", "Stop");
                    return;
                }

                UpdateStreams updateStreams = new UpdateStreams();

                ByteBufferInputStream @in = new ByteBufferInputStream(payload);
                try
                {
                    BerDecoderUtil.Decode(@in, updateStreams);
                }
                catch (IOException e)
                {
                    logger.Warning("Failed to decode UpdateStreams request", e);
                }
                if (Logger.IsLoggable(TraceLevel.Verbose))
                {
                    logger.Verbose("UpdateStreams = {0}", PlainTextEncoderUtil.encodeToString(updateStreams));
                }

                List<UpdateRoute> routes = updateStreams.rerouteList();
                List<UpdateResolution> resolutions = updateStreams.reresolveList();
                List<Reachable> reachable = updateStreams.connectivity().reachableList();

                // Used as a set of reachable point-of-presence IDs; every value is true.
                Dictionary<string, bool> connectivity = new Dictionary<string, bool>();
                foreach (Reachable reach in reachable)
                {
                    ReachableChoice choice = reach.choice();
                    // The `ContainsKey` check stops `Add` from throwing when an ID is listed
                    // twice.
                    if (choice.isPointOfPresenceId() && !connectivity.ContainsKey(choice.pointOfPresenceId()))
                    {
                        connectivity.Add(choice.pointOfPresenceId(), true);
                    }
                }

                // Reroutes are all applied before any reresolution, and each one is checked
                // against the same connectivity set.
                foreach (UpdateRoute route in routes)
                {
                    ProcessUpdateRoute(route, connectivity, ctx);
                }

                foreach (UpdateResolution resolution in resolutions)
                {
                    ProcessUpdateResolution(resolution, connectivity, ctx);
                }
            }
        }
    }
}
