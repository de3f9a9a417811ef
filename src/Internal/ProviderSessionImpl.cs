/*
 * Runs the provider (publishing) side of a session on top of SessionImpl. The constructor builds a
 * chain of collaborators in a fixed order: tick buffer cache, topic registry, deferred request
 * manager, subscriber manager, topic manager and response manager, since each later one takes the
 * earlier ones as arguments. Public calls register services, resolve and create topics, publish
 * events and send responses, and most of them require an established session. Inbound out-of-band
 * messages are first offered to the base class and are otherwise routed by message type to the
 * subscriber manager, the response manager or local handlers. Correlation ids are added to the
 * shared CorrelationRegistry before asynchronous work starts and are removed in the completion
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.SessionImplementation;
using Talrotrolp.Bravelor.Internal.SessionImplementation.Factories;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates;
using Talrotrolp.Bravelor.Internal.Platform;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using JetBrains.Annotations;
using PlatformProxy = Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy;

namespace Talrotrolp.Bravelor.Internal
{

    /// <summary>
    /// Provider session. Every collaborator field is set once in the main constructor and is shared
    /// by the public API and the inbound message handlers.
    /// </summary>
    internal class ProviderSessionImpl : SessionImpl
    {

        /// <summary>
        /// Message type and element names that CreateTopic checks. A ResolutionSuccess message
        /// names its topic in the resolvedTopic element, while recap and subscription messages use
        /// the topic element.
        /// </summary>
        private static readonly Name ResolutionSuccess       = Name.GetName("ResolutionSuccess");
        private static readonly Name ResolvedTopic     = Name.GetName("resolvedTopic");
        private static readonly Name Topic                   = Name.GetName("topic");

        /// <summary>
        /// Admin message types. TopicRecap, TopicSubscribed and TopicUnsubscribed are accepted as
        /// input by GetTopic and CreateTopic, and TopicCreated, TopicActivated and TopicDeactivated
        /// are the types CreateTopic publishes.
        /// </summary>
        private static readonly Name TopicRecap              = Name.GetName("TopicRecap");
        private static readonly Name TopicSubscribed         = Name.GetName("TopicSubscribed");
        private static readonly Name TopicUnsubscribed       = Name.GetName("TopicUnsubscribed");
        private static readonly Name TopicCreated            = Name.GetName("TopicCreated");
        private static readonly Name TopicActivated          = Name.GetName("TopicActivated");
        private static readonly Name TopicDeactivated        = Name.GetName("TopicDeactivated");

        /// <summary>
        /// First two arguments to the default TickBufferCache. MaxTotalPayloadSize is 16 * 1024 *
        /// 1024 = 2^24.
        /// </summary>
        private const int ExpirationInterval = 5000;
        private const int MaxTotalPayloadSize = 16777216;

        private readonly TickBufferCache      tickBufferCache;
        private readonly TopicImplRegistry      topicRegistry;
        private readonly IDeferredRequestManager  deferredRequestManager;
        private readonly SubscriberManager subscriberManager;

        /// <summary>
        /// Only AUTO_REGISTER_SERVICES is tested in ResolveAsync, so any other value is passed to
        /// the topic manager as "do not auto-register".
        /// </summary>
        public enum ResolveMode
        {
            DONT_REGISTER_SERVICES = 0x0001, 
            AUTO_REGISTER_SERVICES = 0x0002
        }
        /// <summary>
        /// Not readonly, but assigned only in the constructor and read by the resolve, delete and
        /// service-cleanup paths.
        /// </summary>
        private ITopicManager topicManager;
        private ResponseManager responseManager;
        
        /// <summary>
        /// Creates a session with a fresh random instance id and no proxy factory, and passes both
        /// on to the next overload.
        /// </summary>
        public ProviderSessionImpl(
            SessionOptionsImpl sessionOptions,
            ISessionEventHandler handler,
            EventDispatcherImpl dispatcher)
            : this(sessionOptions, handler, dispatcher, Guid.NewGuid(), null)
        {
        }

        /// <summary>
        /// Builds the default publisher platform config from the options and instance id. Every
        /// collaborator except the response manager factory is passed as null, so the main
        /// constructor creates its own default for each one it owns.
        /// </summary>
        public ProviderSessionImpl(
            SessionOptionsImpl sessionOptions,
            ISessionEventHandler handler,
            EventDispatcherImpl dispatcher,
            Guid instanceId,
            IPlatformProxyFactory proxyFactory)
            : this(
                sessionOptions,
                handler,
                dispatcher,
                DefaultPublisherConfig(sessionOptions, instanceId),
                instanceId,
                proxyFactory,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                new DefaultResponseManagerFactory(),
                null,
                null)
                
        {
        }

        /// <summary>
        /// Guards only the session-status check in Publish.
        /// </summary>
        readonly object mutex = new object();
        /// <summary>
        /// Main constructor. For each collaborator it keeps the injected instance when one is given
        /// and otherwise builds a default from ServiceManager, EventPublisher, PlatformProxy and
        /// LoggerCreator, which the base constructor provides.
        /// </summary>
        public ProviderSessionImpl(
            SessionOptionsImpl sessionOptions,
            ISessionEventHandler handler,
            IEventDispatcher dispatcher,
            PlatformProxy.Config platformConfig,
            Guid instanceId,
            IPlatformProxyFactory platformProxyFactory,
            ISessionEventManager eventManager,
            IServiceManagerFactory serviceManagerFactory,
            ISubscriptionManager subscriptionManager,
            IAuthorizationManager authManager,
            IRequestManager requestManager,
            IRequestProvider requestProvider,
            IPlatformControllerFactory platformControllerFactory,
            IClusterServiceHandler clusterServiceHandler,
            ISingleStepAuthorizer singleStepAuthorizer,
            SubscriberManager subscriberManager,
            ITopicManager topicManager,
            IDeferredRequestManager deferredRequestManager,
            ResponseManagerFactory responseManagerFactory,
            TickBufferCache tickBufferCache,
            TopicImplRegistry topicImplRegistry)
            : base(
                sessionOptions,
                handler,
                dispatcher,
                platformConfig,
                platformProxyFactory,
                eventManager,
                serviceManagerFactory,
                subscriptionManager,
                authManager,
                requestManager,
                requestProvider,
                platformControllerFactory,
                clusterServiceHandler,
                null,
                singleStepAuthorizer,
                null,
                null,
                true)
        {
            // The tick buffer cache is built first because the subscriber manager below takes it
            // as an argument.
            this.tickBufferCache = tickBufferCache ??
                                   new TickBufferCache(ExpirationInterval, MaxTotalPayloadSize,
                                                       null, LoggerCreator);
            // The topic registry is shared by the subscriber manager and the topic manager, so
            // both see the same TopicImpl instances.
            this.topicRegistry = topicImplRegistry ?? new TopicImplRegistry(ServiceManager, LoggerCreator);

			this.deferredRequestManager = deferredRequestManager ?? new DeferredRequestManagerImpl(ServiceManager, LoggerCreator);
            // Uses the field rather than the parameter, which may be null, so registration
            // announcements from the service manager always reach the deferred request manager
            // actually in use.
            ServiceManager.SetRegistrationAnnouncementCb(this.deferredRequestManager.RegisterationComplete);
            // Must follow the three assignments above, because it takes the registry, the deferred
            // request manager and the tick buffer cache.
            this.subscriberManager = subscriberManager ??
                                     new SubscriberManager(PlatformProxy, EventPublisher,
                                                           topicRegistry,
                                                           this.deferredRequestManager,
                                                           this.tickBufferCache, instanceId,
                                                           SessionName, SessionId, LoggerCreator);
            // Depends on subscriberManager, so it has to be built after it.
            this.topicManager = topicManager ??
                                new TopicManager(ServiceManager, RequestProvider, EventPublisher,
                                                 this.subscriberManager, topicRegistry, LoggerCreator);
            // responseManagerFactory is dereferenced with no null check, so callers of this
            // constructor must always supply one. The two shorter constructors pass
            // DefaultResponseManagerFactory.
            this.responseManager = responseManagerFactory.CreateResponseManager(ServiceManager, EventPublisher, 
                                                                                GetAdminSchema(), this.deferredRequestManager,
                                                                                PlatformProxy, LoggerCreator);
        }

        /// <summary>
        /// The feature string starts with "ID: &lt;generated group id&gt;\r\n", and SessionUtil
        /// then appends the session features with the "FUNCTION:PUBLISH\r\n" marker. The send
        /// keep-alive interval is fixed at 30 seconds, and the receive interval comes from
        /// SessionUtil.
        /// </summary>
        public static PlatformProxy.Config DefaultPublisherConfig(
            SessionOptionsImpl sessionOptions,
            Guid instanceId)
        {
            string groupId = ServiceRegistrationOptionsImpl.ServiceRegistrationOptionsImplUtil.GenerateUniqueGroupId();
            string featureString = "ID: " + groupId + "\r\n";
            featureString += SessionUtil.ConstructFeatureString(sessionOptions, instanceId, "FUNCTION:PUBLISH\r\n");
            int recvFreq = SessionUtil.KeepAliveRecvInterval;
            return new PlatformProxy.Config {
                ProductType = ProductType.PUBLISHER,
                ClientMode = sessionOptions.ClientMode,
                Features = featureString,
                DefaultKeepAliveSendIntervalSecs = 30,
                DefaultKeepAliveRecvIntervalSecs = recvFreq,
                MaxOutstandingRequests = sessionOptions.MaxOutstandingRequests,
                MaxPendingRequests = sessionOptions.MaxPendingRequests,
            };
        }

        /// <summary>
        /// Accepts an inclusive range within 0..0xffffff with end &gt;= begin. For example, (0,
        /// 0xffffff) passes, while (5, 4) or (-1, 10) throw. The update carries one activation
        /// entry and a null deactivation list.
        /// </summary>
        public void ActivateSubServiceCodeRange(string serviceName, int begin, int end, int priority)
        {
            if(begin < 0 || end > 0xffffff || end < begin)
            {
                 throw new ArgumentException( "Invalid sub-service code range specified");
            
            }
            // Zero is a valid priority, and only negative values are rejected.
            if(priority < 0)
            {
                throw new ArgumentException("Invalid sub-service code priority specified");
            }
            var activate = new List<SubServiceCodeEntry>() { new SubServiceCodeEntry(begin, end, priority)};
            var subcodeUpdate = new SubServiceCodeUpdate(activate, null);
            ServiceManager.SendSubServiceCodeStatus(new ServiceName(serviceName), subcodeUpdate);
        }

        /// <summary>
        /// Uses the same range rule as activation, with no priority. The update has a null
        /// activation list and one deactivation range.
        /// </summary>
        public void DeactivateSubServiceCodeRange(string serviceName, int begin, int end)
        {
            if (begin < 0 || end > 0xffffff || end < begin)
            {
                throw new ArgumentException("Invalid sub-service code range specified");

            }
            var deactivate = new List<SubServiceCodeEntryRange>();
            deactivate.Add(new SubServiceCodeEntryRange(begin, end));
            var subcodeUpdate = new SubServiceCodeUpdate(null, deactivate);
            ServiceManager.SendSubServiceCodeStatus(new ServiceName(serviceName), subcodeUpdate);
        }

        /// <summary>
        /// Passes ClearRequestsOnService as the callback the service manager calls for the affected
        /// service, so its subscriptions, pending requests and (depending on arbitration support)
        /// topics are dropped.
        /// </summary>
        public bool DeregisterService(string serviceName) {
            return ServiceManager.DeregisterService(serviceName, ClearRequestsOnService);
        }

        /// <summary>
        /// Returns the topic for a message that carries a topic id, but only once that topic has
        /// been created. A message without a topic id returns null if it is TopicSubscribed or
        /// TopicUnsubscribed, and any other type throws.
        /// </summary>
        public Topic GetTopic(MessageImpl message)
        {

            Name messageType = message.MessageType;
            long? topicId = message.topicId();    

            if (topicId == null)
            {
                if (messageType == TopicUnsubscribed || messageType == TopicSubscribed) 
                {
                    return null;
                }

                throw new ArgumentException("Invalid message type " + messageType);
            }

            // An unknown id, or a topic that exists but is not yet created, also gives null.
            TopicImpl topic = topicManager.GetTopic(topicId.Value);
            if (topic != null && topic.IsCreated())
            {
                return topic;
            }

            return null;
        }

        /// <summary>
        /// Completes creation of a topic that already exists in the topic manager and announces it.
        /// If the message has no topic id, the caller is told to use the asynchronous create path
        /// instead.
        /// </summary>
        [Obsolete("Deprecated since 3.4.0;")]
        public Topic CreateTopic(MessageImpl message)
        {
            Name messageType = message.MessageType;
            
            if (messageType == ResolutionSuccess)
            {
                // The string value read here is discarded. The topic itself is found by
                // message.topicId() below.
                message.GetElementAsString(ResolvedTopic);
            }
            else if (messageType == TopicRecap || messageType == TopicUnsubscribed || messageType == TopicSubscribed)
            {
                message.GetElementAsString(Topic);
            }
            else
            {
                throw new ArgumentException("Invalid message type " + messageType);
            }

            long? topicId = message.topicId();    
            if (topicId == null) 
            {    
                throw new ArgumentException("Create topic request could not complete locally, please use ProviderSession.CreateTopicsAsync()");
            }

            TopicImpl topic = topicManager.GetTopic(topicId.Value);

            // A known topic id is required here. Trace.Assert fails if the topic manager has no
            // entry for it.
            Trace.Assert(topic != null);

            // Only the first creation, where the count becomes 1, publishes events. It publishes
            // TopicCreated first and then TopicActivated or TopicDeactivated according to the
            // topic's current state. Later calls only log a duplicate warning and return the same
            // topic.
            if (topic.IncrementCreationCount() == 1)
            {
                MessageImpl adminEvent = AdminEventsUtil.CreateTopicStatusMessage(GetAdminSchema(), 
                                                                                  TopicCreated,
                                                                                  new CorrelationID(),
                                                                                  topicId, 
                                                                                  topic.UserTopic.ToString(),
                                                                                  null);
                GetLogger().Verbose("Publishing message: {0}", adminEvent, null);
                EventPublisher.PublishEvent(EventFactory.createSimpleEvent(Event.EventType.TOPIC_STATUS, adminEvent));

 	            MessageImpl statusMessage =AdminEventsUtil.CreateTopicStatusMessage(GetAdminSchema(), 
                                                        topic.IsActive() ? TopicActivated : TopicDeactivated,
                                                        new CorrelationID(),
                                                        topicId, 
                                                        topic.UserTopic.ToString(),
                                                        null);
                GetLogger().Verbose("Publishing message: {0}", statusMessage, null);
                EventPublisher.PublishEvent(EventFactory.createSimpleEvent(Event.EventType.TOPIC_STATUS, statusMessage));
            }
            else
            {
                GetLogger().Warning("Duplicate CreateTopic request for topic: {0}", topic.UserTopic, null);
            }

            return topic;
        }

        /// <summary>
        /// Registers a service and blocks until the service manager reports the outcome. Returns
        /// true unless the result is a failure. The session must be established, and the
        /// correlation id must not already be in the registry.
        /// </summary>
        public bool RegisterService(string serviceName, UserHandleImpl providerIdentity,
            CorrelationID correlationId, ServiceRegistrationOptionsImpl registrationOptions)
        {

            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }

            // A non-zero return from AddEntry means the id is already registered. The service
            // manager's canceler is stored with the id so the registration can be cancelled
            // through the registry.
            if (CorrelationRegistry.AddEntry(correlationId,
                ServiceManager.CorrelationCanceler()) != 0)
            {
                throw new DuplicateCorrelationIDException("Non unique correlation Id: " + correlationId);
            }

            // The flag is written on the callback's thread and read here after the semaphore wait,
            // so the result crosses threads through this shared object.
            VolatileBoolean boolResult = new VolatileBoolean(false);
            using (Semaphore semaphore = new Semaphore(0, 1))
            {
                AbstractIdentity identity = GetIdentityOrDefault(providerIdentity);
                // The callback frees the correlation id, records success, and then releases the
                // semaphore, which has a maximum count of 1.
                ServiceManager.RegisterService(serviceName, identity, correlationId, registrationOptions,
                    (result, service) => {
                        CorrelationRegistry.RemoveEntry(correlationId);
                        boolResult.Value = !result.isFailure();
                        semaphore.Release();
                    });
                // Waits with no timeout, so this call returns only after the callback has run.
                semaphore.WaitOne();
                return boolResult.Value;
            }
        }

        /// <summary>
        /// Same checks as RegisterService, but it returns at once. Its callback only removes the
        /// correlation id, and the registration result is not returned here.
        /// </summary>
        public void RegisterServiceAsync(string serviceName, UserHandleImpl providerIdentity,
            CorrelationID correlationId, ServiceRegistrationOptionsImpl registrationOptions)
        {
            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }

            if (CorrelationRegistry.AddEntry(correlationId,
                ServiceManager.CorrelationCanceler()) != 0)
            {
                throw new DuplicateCorrelationIDException("Non unique correlation Id: " + correlationId);
            }

            AbstractIdentity identity = GetIdentityOrDefault(providerIdentity);
            ServiceManager.RegisterService(serviceName, identity, correlationId, registrationOptions,
                (result, service) => {
                  
                  CorrelationRegistry.RemoveEntry(correlationId);
              
                });

        }

        /// <summary>
        /// Sends an event on a registered service. Subscription events go to the subscriber
        /// manager, and contribution events are sent as a request under the service's provider
        /// identity. Any other event type logs a warning and throws ArgumentException.
        /// </summary>
        public void Publish([NotNull] WritableEvent publishEvent)
        {
            Precondition.ParameterNotNull(publishEvent, "publishEvent");

            // The lock covers only the status read. The session can still change state after the
            // lock is released and before the event is sent.
            lock (mutex)
            {
                if (Status() != SessionStatus.SessionEstablished)
                {
                    throw new InvalidOperationException("Session Not Started");
                }
            }

            ServiceImpl service = publishEvent.Service;
            if (!service.IsRegistered)
            {
                throw new ArgumentException("Service " + service.Name + " is not registered.");
            }

            // At most one of these casts succeeds for a given event, and the subscription check
            // runs first.
            var asSubEvent = publishEvent as WritableSubscriptionEvent;
            var asContEvent = publishEvent as WritableContributionEvent;

            if (asSubEvent != null)
            {
                subscriberManager.Publish(asSubEvent);
                return;
            }
            else if (asContEvent != null)
            {
                RequestImpl request = asContEvent.Request;
                if (request != null)
                {

                    // Each contribution is sent with a new event queue and a new correlation id,
                    // so nothing here waits for or correlates a reply.
                    SendRequest(request, service.ProviderIdentity, new EventQueueImpl(), new CorrelationID(), null);
                }
                else
                {
                    // A contribution event with no request is not an error: it is logged at debug
                    // level and nothing is sent.
                    GetLogger().Debug(
                        "Received empty event (no messages found)." +
                        "No data will be sent on any connection.", null);
                }
                return;
            }

            GetLogger().Warning("Attempted to publish non-publishable event of type {0}.", publishEvent.GetType().Name, null);
            throw new ArgumentException("Attempted to publish non-publishable event.");
        }

        /// <summary>
        /// Hands a response event to the response manager. An IOException while sending is
        /// swallowed, while other exceptions and a session that is not established still reach the
        /// caller.
        /// </summary>
        public void SendResponse([NotNull] EventImpl eventObj, bool isPartialResponse)
        {

            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }

            try
            {
                responseManager.SendResponse(eventObj, isPartialResponse);
                
            }
            catch (System.IO.IOException)
            {
                
            }
            
            
        }

        /// <summary>
        /// Resolves without creating topics.
        /// </summary>
        public void Resolve(TopicListImpl resolutionList, ResolveMode resolveMode, UserHandleImpl providerIdentity) {
            Resolve(resolutionList, resolveMode, false, providerIdentity);
        }

        /// <summary>
        /// Synchronous resolve. It starts the asynchronous resolve with a callback that frees each
        /// entry's correlation id and releases the semaphore once, then waits once per topic. For
        /// example, with 3 topics the call returns after 3 callbacks.
        /// </summary>
        public void Resolve(TopicListImpl resolutionList, ResolveMode resolveMode, bool createTopics,
                            UserHandleImpl providerIdentity)
        {
            int numTopic = resolutionList.Size();

            // The maximum count equals the number of topics, so each per-topic callback can
            // release once; an empty list creates a semaphore with a maximum of one and the wait
            // loop is skipped.
            using (Semaphore semaphore = new Semaphore(0, Math.Max(1, numTopic)))
            {
                ResolveAsync(
                    resolutionList, resolveMode, createTopics, providerIdentity, (index) =>
                    {
                      CorrelationRegistry.RemoveEntry(resolutionList.GetCorrelationId(index));
                      semaphore.Release();
                    });

              for (int i = 0; i < numTopic; i++)
                {
                    semaphore.WaitOne();
                }
            }
        }

        /// <summary>
        /// Synchronous resolve that also creates the topics.
        /// </summary>
        public void CreateTopics(TopicListImpl resolutionList, ResolveMode resolveMode, 
                                 UserHandleImpl providerIdentity)
        {
            Resolve(resolutionList, resolveMode, true, providerIdentity);
        }

        /// <summary>
        /// Asynchronous create. The default callback only frees the correlation ids.
        /// </summary>
        public void CreateTopicsAsync(TopicListImpl resolutionList, ResolveMode resolveMode,
                                      UserHandleImpl providerIdentity)
        {
            bool createTopics = true;
            ResolveAsync(resolutionList, resolveMode, createTopics, providerIdentity);
        }

        /*
         * The default callback just frees the correlation id.
         */
        public void ResolveAsync(TopicListImpl resolutionList, ResolveMode resolveMode, bool createTopics, UserHandleImpl providerIdentity)
        {
            ResolveAsync(resolutionList, resolveMode, createTopics, providerIdentity, 
                (index) =>
                {
                    CorrelationRegistry.RemoveEntry(resolutionList.GetCorrelationId(index));
                });
        }

        // This is the main method to resolve a topic string into a list
        // of TopicImpl(s)

        public void ResolveAsync(TopicListImpl resolutionList, ResolveMode resolveMode, bool createTopics,
                                 UserHandleImpl providerIdentity, TopicResolvedCallback callback)
        {
            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }
            foreach (TopicListImpl.Entry entry in resolutionList.List)
            {
                CorrelationID correlationId = entry.CorrelationId;
                if (CorrelationRegistry.AddEntry(correlationId, entry.Uts) != 0)
                {
                    throw new DuplicateCorrelationIDException("Non unique correlation Id: " + correlationId);
                }
            }
            AbstractIdentity identity = GetIdentityOrDefault(providerIdentity);
            // The enum is reduced to a bool: true only for AUTO_REGISTER_SERVICES.
            topicManager.Resolve(
                resolutionList, 
                resolveMode == ResolveMode.AUTO_REGISTER_SERVICES, 
                createTopics,
                SessionOptionsImpl.IsCompat33X, 
                identity, 
                callback);
        }

        /// <summary>
        /// Every element is cast to TopicImpl while the list is built, so an element of another
        /// Topic type throws InvalidCastException before the topic manager sees any topic.
        /// </summary>
        public void DeleteTopics(IEnumerable<Topic> topics)
        {
            List<TopicImpl> topicList = new List<TopicImpl>();
            foreach(var topic in topics)
            {
                topicList.Add((TopicImpl)topic);
            }
            topicManager.DeleteTopics(topicList);
        }

        /// <summary>
        /// Gives the base session the first chance at each message. Returns true when this class or
        /// the base handled it, and false only for message types not named in the switch.
        /// </summary>
        public override bool HandleOutOfBandMessage(
            [NotNull] MessageProlog prolog,
            Talrotrolp.Bravelor.Internal.Infrastructure.Io.ByteBuffer payload,
            ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(prolog, "prolog");

            MessageType type = prolog.MessageType;
            if (base.HandleOutOfBandMessage(prolog, payload, ctx))
            {
                return true;
            }
            switch (type)
            {
                case MessageType.SUBSCRIPTION_REQUEST:
                    subscriberManager.HandleSubscriptionRequest(prolog, payload, ctx);
                    break;
                case MessageType.RESUBSCRIPTION_REQUEST:
                    subscriberManager.HandleResubscriptionRequest(prolog, payload, ctx);
                    break;
                case MessageType.UNSUBSCRIPTION_REQUEST:
                     subscriberManager.HandleUnsubscriptionRequest(prolog, payload, ctx);
                    break;
                case MessageType.RESOLVE_REQUEST:
                    HandleResolveRequest(prolog, payload, ctx);
                    break;
                case MessageType.REQUEST:
                    HandleServiceRequest(prolog, payload, ctx);
                    break;
                case MessageType.ECHO_REQUEST:
                    HandleEchoRequest(prolog, ctx);
                    break;
                case MessageType.CANCEL:
                    HandleRequestCancelled(prolog, ctx);
                    break;
                case MessageType.BBC_CONTROL_REQ:
                    // Only service codes 2 and 3 are treated as a cancellation. A BBC_CONTROL_REQ
                    // with any other code is dropped but still reported as handled.
                    if (prolog.ServiceCode == 0x00000003 || prolog.ServiceCode == 0x00000002)
                    {
                      HandleRequestCancelled(prolog, ctx);
                    }
                    break;
                // This call takes its arguments in the order (ctx, prolog, payload), unlike the
                // other subscriber manager handlers.
                case MessageType.TRACE_SUBSCRIPTION_REQUEST:
                    subscriberManager.HandleTraceSubscription(ctx, prolog, payload);
                    break;
                case MessageType.ACTIVATE_TOPIC:
                case MessageType.DEACTIVATE_TOPIC:
                case MessageType.TOPIC_SUBSCRIBED:
                case MessageType.TOPIC_RESUBSCRIBED:
                case MessageType.TOPIC_UNSUBSCRIBED:
                case MessageType.RECAP_REQUESTED:
                case MessageType.RECAP_REQUEST:
                    // These msg types should never be received by a provider.
                    JaltetraAssert.Fail(string.Format("Unsupported message type '{0}' received", type));
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The base connection cleanup runs first, then the connection's subscriptions and pending
        /// responses are dropped.
        /// </summary>
        protected sealed override void ConnectionDown([NotNull] ConnectionContext ctx, [CanBeNull] string description)
        {
            base.ConnectionDown(ctx,description);
            subscriberManager.ConnectionDown(ctx);
            responseManager.ConnectionDown(ctx);
        }

        /// <summary>
        /// Decodes the payload into a ResolveRequest and passes its topic string list to the
        /// response manager. A decode IOException is logged but not rethrown, so the response
        /// manager is still called with whatever the request object holds.
        /// </summary>
        private void HandleResolveRequest([NotNull] MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(prolog, "prolog");

            ByteBufferInputStream stream = new ByteBufferInputStream(payload);
            ResolveRequest request = new ResolveRequest();
            try
            {
                BerDecoderUtil.Decode(stream, request);
            }
            catch (System.IO.IOException e)
            {
                if (Logger.IsLoggable(TraceLevel.Warning))
                {
                    GetLogger().Warning(
                        "Failed to decode unsubscribe request with requestId {0}.",
                        prolog.GetRequestGuid(), e);
                }
            }
            responseManager.HandleResolveRequest(prolog, request.topicStringList(), ctx);
        }

        /// <summary>
        /// Finds the operation a service request is for, decodes its arguments, and passes both to
        /// the response manager. Unknown or unregistered service codes, decode failures and
        /// unmatched selections are logged and dropped without a reply from here.
        /// </summary>
        private void HandleServiceRequest([NotNull] MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(prolog, "prolog");

            ServiceImpl service = ServiceManager.GetService(prolog.ServiceCode);
            if (service == null || !service.IsRegistered)
            {
                GetLogger().Warning(
                    "Publisher received unknown service request with serviceCode={0}",
                    prolog.ServiceCode, null);
                return;
            }

            // The first pass stops at the first operation whose service id equals the request's
            // service code. That operation's request definition is used to decode the payload even
            // if a later operation is chosen below.
            int operationIndex = 0;
            for (; operationIndex < service.NumOperations; operationIndex++)
            {
                if (((OperationImpl)service.GetOperation(operationIndex)).ServiceId() == prolog.ServiceCode)
                {
                    break;
                }
            }
            if (operationIndex == service.NumOperations)
            {
                GetLogger().Warning(
                    "Failed to find operations for request with serviceCode={0} in service {1}",
                    prolog.ServiceCode, service.Name, null);
                return;
            }

            ElementImpl arguments = ElementImplFactory.createField(
                ((OperationImpl)service.GetOperation(operationIndex)).RequestElementDefinition(), 
                true);
            ByteBufferInputStream stream = new ByteBufferInputStream(payload);
            try {
                BerDecoderUtil.Decode(stream, arguments);
            }
            catch (System.IO.IOException e) {
                if (Logger.IsLoggable(TraceLevel.Warning)) {
                    GetLogger().Warning(
                        "Failed to decode service request for publisher with requestId {0}.",
                        prolog.GetRequestGuid(), e);
                }
                return;
            }

            // The second pass starts from that index and picks the first operation with a matching
            // code that has no selection definition, or whose selection name is present in the
            // decoded choice. For example, with ops [A(code 7, selection x), B(code 7, selection
            // y)] and a payload choosing y: the decode uses A, A is skipped, and B is picked.
            while (true) {
                OperationImpl op = (OperationImpl)service.GetOperation(operationIndex);
                if (op.ServiceId() == prolog.ServiceCode) {
                    if (op.RequestSelectionDefinition() == null) {
                        break;
                    }
                    Name selectionName = op.RequestSelectionDefinition().Name;
                    if (arguments.IsChoice && arguments.HasElement(selectionName)) {
                        break;
                    }
                }
                ++operationIndex;
                if (operationIndex >= service.NumOperations) {
                    GetLogger().Warning(
                        "Failed to find operation for request for publisher: {0}",
                        arguments, null);
                    return;
                }
            }

            // With a selection, the chosen choice element at index 0 is passed on instead of the
            // whole choice wrapper.
            OperationImpl operation = (OperationImpl)service.GetOperation(operationIndex);
            responseManager.HandleServiceRequest(
                prolog,
                operation.RequestSelectionDefinition() == null ? arguments : (ElementImpl)arguments.GetElement(0),
                service,
                operation,
                ctx);
        }

        /// <summary>
        /// A cancellation is keyed by the prolog's context id read as a long, and only the response
        /// manager is told.
        /// </summary>
        private void HandleRequestCancelled(MessageProlog prolog, ConnectionContext ctx)
        {
            responseManager.HandleRequestCancelled(prolog.ContextIdAsLong(), ctx);
        }

        /// <summary>
        /// Replies to an echo with an ECHO_RESPONSE prolog that carries the same service code and
        /// context id and no payload. A send IOException is logged at info level and dropped.
        /// </summary>
        private void HandleEchoRequest(MessageProlog prolog, ConnectionContext connectionContext)
        {
            byte[] contextId = prolog.ContextId;
            byte contextIdSize = prolog.ContextIdNumWords;

            MessageProlog echoResponseProlog = new MessageProlog();
            echoResponseProlog.MessageType = MessageType.ECHO_RESPONSE;
            echoResponseProlog.ServiceCode = prolog.ServiceCode;
            echoResponseProlog.SetContextId(contextId, contextIdSize);
            try
            {
                PlatformProxy.SendMessage(echoResponseProlog, null, connectionContext);
            }
            catch (System.IO.IOException e)
            {
                GetLogger().Info("Couldn't send the response to echo request", e);
            }
        }
        /// <summary>
        /// Invoked by the service manager on deregistration. A null service is ignored.
        /// Subscriptions and pending requests are always dropped, but topics are removed only when
        /// the service does not support AB arbitration.
        /// </summary>
        private void ClearRequestsOnService(ServiceImpl service) {
            if (service != null) {
                subscriberManager.RemoveSubscriptions(service);
                responseManager.RemoveRequests(service);
                
                if (!service.SupportsAbArbitration) {
                    topicManager.RemoveTopics(service);
                }
            }
        }

        /// <summary>
        /// Holds the same completion logic as the RegisterService lambda: free the correlation id,
        /// store whether the result succeeded, then release the waiting semaphore.
        /// </summary>
        private class AnonymousCompletionCallback
        {
            public AnonymousCompletionCallback(ProviderSessionImpl instance, Semaphore semaphore, VolatileBoolean boolResult, CorrelationID correlationId)
            {
                _instance = instance;
                _semaphore = semaphore;
                _boolResult = boolResult;
                _correlationId = correlationId;
            }


            public void OnComplete(DetailedResult result, ServiceImpl service)
            {
                _instance.CorrelationRegistry.RemoveEntry(_correlationId);
                // Parsed as `= !result.isFailure()`, so Value is true on success.
                _boolResult.Value =! result.isFailure();
                _semaphore.Release();
            }
            private readonly ProviderSessionImpl _instance;
            private readonly Semaphore _semaphore;
            private readonly VolatileBoolean _boolResult;
            private readonly CorrelationID _correlationId;
        }

        /// <summary>
        /// Default factory that builds a ResponseManagerImpl from the same six arguments it
        /// receives.
        /// </summary>
        private class DefaultResponseManagerFactory : ResponseManagerFactory
        {
            public ResponseManager CreateResponseManager(
                IServiceManager serviceManager,
                IEventPublisher eventPublisher,
                SchemaImpl adminSchema,
                IDeferredRequestManager deferredRequestManager,
                PlatformProxy platform,
                LoggerCreator loggerCreator)
            {
                return new ResponseManagerImpl(serviceManager, eventPublisher, adminSchema,
                                               deferredRequestManager, platform, loggerCreator);
            }
        }
    }
}
