using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Threading;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Aik;
using Talrotrolp.Bravelor.Internal.Aik.Implementation;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Bundling;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PrologAppender;
using static Talrotrolp.Bravelor.Internal.Infrastructure.Messages.RouteMessage;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.RdpAuthorization;
using Talrotrolp.Bravelor.Internal.RdpAuthorization.Implementation;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Requests.Implementation;
using Talrotrolp.Bravelor.Internal.Routing;
using Talrotrolp.Bravelor.Internal.Routing.Implementation;
using Talrotrolp.Bravelor.Internal.RoutingDomainManagement;
using Talrotrolp.Bravelor.Internal.RoutingDomainManagement.Implementation;
using Talrotrolp.Bravelor.Internal.ServiceConnections.Implementation;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates;
using Talrotrolp.Bravelor.Internal.SessionImplementation;
using Talrotrolp.Bravelor.Internal.SessionImplementation.Factories;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Handlers;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Besides the session interface it implements IOutOfBandMessageHandler, and the constructor
    /// passes the instance itself as the third argument to CreatePlatformProxy.
    /// </summary>
    internal class SessionImpl : ISessionImpl, IOutOfBandMessageHandler
    {
        /// <summary>
        /// Event and element names. SessionStartupFailure is used by every FailToStart overload,
        /// SessionTerminated by ConnectionTerminated when no failure was recorded, and
        /// AuthorizationFailure to find the failure definition in the auth service schema.
        /// </summary>
        public static readonly Name SessionStarted = Name.GetName("SessionStarted");
        public static readonly Name SessionStartupFailure = Name.GetName("SessionStartupFailure");
        public static readonly Name SessionTerminated = Name.GetName("SessionTerminated");
        public static readonly Name ServiceUp = Name.GetName("ServiceUp");
        public static readonly Name ServiceDown = Name.GetName("ServiceDown");
        public static readonly Name AuthorizationFailure = Name.GetName("AuthorizationFailure");

        /// <summary>
        /// ErrIllegalArg equals ErrInvalidArgClass plus 2 (0x20000 + 2). GetSingleStepAuthError
        /// uses it for argument-type failures and ErrInternalError for the rest, while
        /// ErrConnecting is the code FailToStart reports when a failed connection came with no
        /// ErrorInfo.
        /// </summary>
        public const int ErrIllegalArg = 0x20002;
        internal const String ErrorInfoSource = "Session";
        protected const int ErrInternalError = 1000;
        internal const int ErrConnecting = 1001;
        private const int ErrInvalidArgClass = 0x20000;

        /// <summary>
        /// Shared by every session in the process, and each constructor takes the next value with
        /// incrementAndGet, so the first session gets id 1.
        /// </summary>
        private static readonly JaltetraAtomicInteger sessionIdGenerator = new JaltetraAtomicInteger(0);

        /// <summary>
        /// Guards sessionStatus, numEventHandlerCallsInProgress, sessionStartAuthSuccessCountDown
        /// and sessionFailureInfo, and is the monitor that Start and Stop wait on and that
        /// OnLastEvent, OnConnectionEvent and ProxyEventHandler pulse.
        /// </summary>
        private readonly Object mutex = new();
        /// <summary>
        /// Started in Start and stopped at the end of Stop; the default platform controller factory
        /// and the default single-step authorizer both receive it.
        /// </summary>
        private readonly IEventDispatcher singleThreadDispatcher = new EventDispatcherImpl(1);

        private readonly IPlatformController platformController;

        private readonly ServiceConnectionController serviceConnectionController;
        private readonly IServiceConnectionView serviceConnectionView;
        /// <summary>
        /// Shared between the subscription manager and the platform controller, which both receive
        /// this same instance.
        /// </summary>
        private readonly PointOfPresenceIdMap activePopIdCtxMap;

        private readonly Logger logger;
        private readonly CorrelationRegistry correlationRegistry;
        private readonly SessionOptionsImpl sessionOptions;
        private readonly PlatformProxy platformProxy;
        private readonly IRequestProvider requestProvider;
        private readonly IRequestManager requestManager;
        private readonly IServiceManager serviceManager;
        private readonly IEventPublisher eventPublisher;
        private readonly LoggerCreator loggerCreator;
        private readonly ISessionEventHandler eventHandler;
        private readonly UserHandleRegistry identityRegistry;
        private readonly ISessionEventManager eventManager;
        private readonly IAuthorizationManager authorizationManager;
        /// <summary>
        /// Per-thread flag that ProxyEventHandler sets to true while the user's handler runs on the
        /// current thread, so Stop can tell whether it was called from inside a handler.
        /// </summary>
        private readonly LocalDataStoreSlot eventHandlerInProgress;
        private readonly ISubscriptionManager subscriptionManager;
        private readonly IClusterServiceHandler clusterServiceHandler;
        private readonly IRoutingDomainManager routingDomainManager;
        private readonly IRdpAuthManager rdpAuthManager;
        private readonly BackOffRetryFactory backOffRetryFactory;
        private readonly Bundler bundler;
        private readonly Bundler clusterServiceBundler;
        private readonly IRequestContentEncoder requestContentEncoder;
        private readonly IResponseContentDecoder responseContentDecoder;
        private readonly IEncodableCodec encodableCodec;
        private readonly IAsyncDispatcher asyncDispatcher;
        private readonly IEndpointSelector endpointSelector;
        private readonly TokenGenerator tokenGenerator;
        private readonly ISingleStepAuthorizer singleStepAuthorizer;
        private readonly IAikAuthManager aikAuthManager;
        private readonly ConnectionAuthorizerFactory authorizerFactory;
        /// <summary>
        /// Serializes StopManagers, which can run both from Stop and from asyncDispatcher after
        /// ConnectionTerminated.
        /// </summary>
        private readonly Object stopMutex = new();

        /// <summary>
        /// Number of user handler calls currently running through ProxyEventHandler; a SYNC Stop
        /// waits on mutex until it drops to zero.
        /// </summary>
        private int numEventHandlerCallsInProgress;
        /// <summary>
        /// Startup authorizations still pending. It stays -1 until OnStartContinuation sets it to 0
        /// and adds one for AIK and one for the session identity; each success decrements it. With
        /// both enabled it becomes 2, the first success leaves 1, and the second reaches 0 and
        /// establishes the session.
        /// </summary>
        private int sessionStartAuthSuccessCountDown = -1;

        /// <summary>
        /// StartAsyncImpl only proceeds from SessionClosed, and nothing in this class sets the
        /// status back to it, so a session can be started only once.
        /// </summary>
        private SessionStatus sessionStatus = SessionStatus.SessionClosed;
        /// <summary>
        /// First recorded startup or identity failure. FailToStart keeps the first one, and its
        /// Guid and ErrorInfo go into the later startup-failure and SessionTerminated events.
        /// </summary>
        private SessionFailureInfo sessionFailureInfo;

        /// <summary>
        /// Each collaborator parameter may be null, in which case a default is built from the
        /// objects created above it, so the order of construction below follows the dependencies.
        /// isProvider only chooses the connection selector and its service-manager hookup.
        /// </summary>
        public SessionImpl(SessionOptionsImpl sessionOptions, ISessionEventHandler handler,
                           IEventDispatcher dispatcher, PlatformProxy.Config platformConfig,
                           IPlatformProxyFactory platformProxyFactory, ISessionEventManager eventManager,
                           IServiceManagerFactory serviceManagerFactory, ISubscriptionManager subscriptionManager,
                           IAuthorizationManager authManager, IRequestManager requestManager, IRequestProvider requestProvider,
                           IPlatformControllerFactory platformControllerFactory, IClusterServiceHandler clusterServiceHandler,
                           IAsyncDispatcher asyncDispatcher, ISingleStepAuthorizer singleStepAuthorizer, IAikAuthManager aikAuthManager,
                           IRdpAuthManager rdpAuthManager, bool isProvider = false)
        {
            // With no config given, a consumer config is derived from the options through
            // DefaultSubscriberConfig.
            platformConfig ??= DefaultSubscriberConfig(sessionOptions);

            this.sessionOptions = new SessionOptionsImpl(sessionOptions);
            this.eventHandler = handler;
            this.correlationRegistry = new CorrelationRegistry();
            this.identityRegistry = new UserHandleRegistry();
            // Drawn before the logger creator is built because the creator is keyed by this id.
            this.SessionId = sessionIdGenerator.incrementAndGet();
            // AllocateDataSlot gives an unnamed slot with a separate value on each thread,
            // initially null, which is why Stop checks for null before reading it as a bool.
            this.eventHandlerInProgress = Thread.AllocateDataSlot();
            this.numEventHandlerCallsInProgress = 0;
            this.sessionStatus = SessionStatus.SessionClosed;
            // Derived from the config's product type and used only to pick the provider or plain
            // session logger, separately from the isProvider parameter.
            var isProvider2 = platformConfig.ProductType == Infrastructure.Messages.ProductType.PUBLISHER;
            loggerCreator = isProvider2
                                ? LoggerCreator.NewForProviderSession(SessionId, sessionOptions.SessionName)
                                : LoggerCreator.NewForSession(SessionId, sessionOptions.SessionName);
            this.logger = loggerCreator.Create();
            logger.Info("{0}", UserAgentInfo.GetUserAgentInfo());
            logger.Info("{0}", this.sessionOptions);

            var connectionConfigList = new List<ConnectionConfig>();

            // Each configured address is wrapped once; DAPI mode keeps only the first one, for
            // example three addresses become one connection config for the first host.
            var serverAddressList = this.sessionOptions.ServerAddresses.Select(x => new ServerAddressImpl(x)).ToList();
            var serverCount = serverAddressList.Count;
            if (this.sessionOptions.ClientMode == SessionOptions.ClientModeType.DAPI && serverCount > 1)
            {
                logger.Warning(
                    "Multiple hosts are not supported for DAPI mode. Using host {0}",
                    serverAddressList[0]);
                serverCount = 1;
            }

            // Keep-alive values from the options, tightened below by the receive interval.
            bool keepAliveEnabled = this.sessionOptions.KeepAliveEnabled;
            int kaInactivityTime = this.sessionOptions.KeepAliveInactivityTime;
            int kaAliveResponseTimeout = this.sessionOptions.KeepAliveResponseTimeout;
            // A non-zero receive interval, scaled by 1000 against the options' timeouts, caps the
            // inactivity time at interval*1000 and the response timeout at a quarter of that. With
            // interval 20, inactivity 60000 becomes 20000 and a response timeout of 10000 becomes
            // 5000 (20*1000/4).
            int recvInterval = SessionUtil.KeepAliveRecvInterval;
            if (recvInterval != 0)
            {
                if (recvInterval * 1000 < kaInactivityTime)
                {
                    kaInactivityTime = recvInterval * 1000;
                }
                if ((recvInterval * 1000 / 4) < kaAliveResponseTimeout)
                {
                    kaAliveResponseTimeout = recvInterval * 1000 / 4;
                }
            }

            // One connection config per kept server, all sharing the same keep-alive values, with
            // the inactivity retry count fixed at 1.
            for (int index = 0; index < serverCount; ++index)
            {
                ConnectionConfig connectionConfig = new ConnectionConfig();
                connectionConfig.ServerAddress = serverAddressList[index];
                connectionConfig.KeepAliveEnabled = keepAliveEnabled;
                connectionConfig.KeepAliveInactivityTime = kaInactivityTime;
                connectionConfig.KeepAliveResponseTimeout = kaAliveResponseTimeout;
                connectionConfig.KeepAliveInactivityRetries = 1;
                connectionConfig.KeepAliveSendIntervalSecs = platformConfig.DefaultKeepAliveSendIntervalSecs;
                connectionConfig.KeepAliveRecvIntervalSecs = platformConfig.DefaultKeepAliveRecvIntervalSecs;
                connectionConfig.WriteHighWatermark = this.sessionOptions.WriteHighWatermark;

                connectionConfigList.Add(connectionConfig);
            }
            // The same keep-alive values, repeated for the platform controller, which receives
            // them in Create below.
            PluginCbSessionFactory.KeepAliveInfo keepaliveInfo =
                new PluginCbSessionFactory.KeepAliveInfo();
            keepaliveInfo.d_keepAliveEnabled = keepAliveEnabled;
            keepaliveInfo.d_kaSendIntervalSecs = platformConfig.DefaultKeepAliveSendIntervalSecs;
            keepaliveInfo.d_kaRecvIntervalSecs = platformConfig.DefaultKeepAliveRecvIntervalSecs;
            keepaliveInfo.d_kaInactivityTime = kaInactivityTime;
            keepaliveInfo.d_kaAliveResponseTimeout = kaAliveResponseTimeout;
            keepaliveInfo.d_kaInactivityRetries = 1;

            activePopIdCtxMap = new PointOfPresenceIdMap();
            TimerEventManagerFactory timerEventManagerFactory = new TimerEventManagerFactory();

            // A TLS handshaker exists only when the options carry TlsOptions; otherwise the
            // default proxy factory receives null.
            ITlsInitialHandshaker tlsInitialHandshaker = null;
            if (sessionOptions.TlsOptions != null)
            {
                // Parses the SslProtocols member named Tls12 by its name.
                var tlsProtocol = (SslProtocols)Enum.Parse(typeof(SslProtocols), "Tls12");
                tlsInitialHandshaker = new TlsInitialHandshaker(sessionOptions.TlsOptions,
                                                                new DefaultSslStreamFactory(),
                                                                timerEventManagerFactory,
                                                                tlsProtocol,
                                                                loggerCreator);
            }

            // The injected dispatcher or a thread-pool one, shared by the proxy factory, request
            // provider, bundlers, RDP auth manager, cluster handler and ConnectionTerminated.
            this.asyncDispatcher = asyncDispatcher ?? new ThreadPoolDispatcher(loggerCreator);
            var appender = new PrologAppenderRegistry();

            if (platformProxyFactory == null)
            {
                platformProxyFactory = new DefaultPlatformProxyFactory(tlsInitialHandshaker, this.asyncDispatcher, timerEventManagerFactory, appender, loggerCreator);
            }

            // The proxy gets the config, the per-server connection list and this session.
            this.platformProxy = platformProxyFactory.CreatePlatformProxy(platformConfig, connectionConfigList, this);

            // Loads the admin schema before the many GetAdminSchema calls below.
            AdminSchemaLoader.Preload();
            // ProxyEventHandler wraps the user handler only when one was given; without it the
            // caller pulls events through NextEvent and TryNextEvent, which refuse to run when a
            // handler exists.
            this.eventManager = eventManager ?? new SessionEventManager(
                    eventHandler == null
                            ? null
                            : new ProxyEventHandler(this),
                    dispatcher, this.sessionOptions, GetAdminSchema(), loggerCreator, null);
            this.eventPublisher = this.eventManager.GenericEventPublisherForced();

            serviceConnectionView = new ServiceConnectionView(loggerCreator);
            encodableCodec = new EncodableCodec();

            routingDomainManager = new RoutingDomainManager(loggerCreator);

            // Routing domains feed the authorization layer, which feeds the availability map; that
            // map is shared with the endpoint selector, subscription manager, failover, service
            // connection controller and cluster handler.
            IAuthorizationLayer authorizationLayer = new AuthorizationLayer(routingDomainManager, loggerCreator);

            ServiceAvailabilityMap serviceAvailabilityMap = new ServiceAvailabilityMap(authorizationLayer, loggerCreator);
            endpointSelector = new EndpointSelector(serviceAvailabilityMap);

            IConnectionSelector connectionSelector = null;

            // A connection selector is built only with the default request provider: round robin
            // for consumers, a wrapper for providers.
            if (requestProvider == null)
            {
                IConnectionSelector cs = !isProvider ? new RoundRobinConnectionSelector(serviceAvailabilityMap) : new ConnectionSelectorWrapper(serviceAvailabilityMap);

                connectionSelector = cs;
                this.requestProvider = new RequestProvider(this.platformProxy, connectionSelector, encodableCodec, this.asyncDispatcher, loggerCreator);
            }

            else
            {
                this.requestProvider = requestProvider;
            }

            // Uses the request provider settled above, injected or default.
            this.requestManager = requestManager ?? new RequestManager(this.requestProvider, GetAdminSchema(), this.eventPublisher, loggerCreator);

            // Service check and download timeouts are copied from the session options.
            ServiceManagerConfig serviceManagerConfig = new ServiceManagerConfig();
            serviceManagerConfig.ServiceCheckTimeout = this.sessionOptions.ServiceCheckTimeout;
            serviceManagerConfig.ServiceDownloadTimeout = this.sessionOptions.ServiceDownloadTimeout;

            if (serviceManagerFactory == null)
            {
                serviceManagerFactory = new DefaultServiceManagerFactory(this.platformProxy, this.requestProvider, this.eventPublisher, loggerCreator);
            }

            // The service manager reports each service through UpdateServiceCodes, which forwards
            // it to serviceConnectionController.
            serviceManager = serviceManagerFactory.CreateServiceManager(UpdateServiceCodes, serviceManagerConfig);

            // The wrapper needs the service manager, which needs the request provider, which needs
            // the selector, so the manager is attached here after both exist; with an injected
            // request provider the selector is null and this is skipped.
            if (connectionSelector != null && isProvider)
            {
                ((ConnectionSelectorWrapper) connectionSelector).SetServiceManager(serviceManager);
            }

            if (platformControllerFactory == null)
            {
                platformControllerFactory = new DefaultPlatformControllerFactory(platformProxy, timerEventManagerFactory, singleThreadDispatcher, loggerCreator);
            }

            // The controller receives the shared point-of-presence map, the address count, connect
            // timeout, auto-restart flag, keep-alive info and number of start attempts.
            platformController = platformControllerFactory.Create(activePopIdCtxMap, serverAddressList.Count, this.sessionOptions.ConnectTimeout, this.sessionOptions.AutoRestartOnDisconnection, keepaliveInfo, this.sessionOptions.NumStartAttempts);

            this.requestContentEncoder = new RequestContentEncoder(encodableCodec);
            this.responseContentDecoder = new ResponseContentDecoder(encodableCodec, loggerCreator);

            // Two separate bundlers over the same request provider: one goes to the subscription
            // manager and one to the cluster service handler, and Stop disposes both.
            this.bundler = new Bundler(this.requestProvider, new ContentManagerGroupFactory(requestContentEncoder, responseContentDecoder, this.asyncDispatcher, loggerCreator));
            this.clusterServiceBundler = new Bundler(this.requestProvider, new ContentManagerGroupFactory(requestContentEncoder, responseContentDecoder, this.asyncDispatcher, loggerCreator));

            // The forced subscription publisher is passed twice to the subscription manager,
            // alongside the non-forced one.
            var subscriptionEventPublisher = this.eventManager.SubscriptionEventPublisherForced();
            // The callback it receives removes a correlation id from the shared registry, so the
            // manager can free ids it finishes.
            this.subscriptionManager = subscriptionManager ?? new SubscriptionManager(this.sessionOptions, correlationRegistry, GetAdminSchema(), subscriptionEventPublisher, subscriptionEventPublisher, this.eventManager.SubscriptionEventPublisher(), cid => correlationRegistry.RemoveEntry(cid), this.serviceManager, this.requestProvider, this.platformProxy, this.serviceConnectionView, activePopIdCtxMap, bundler, endpointSelector, new DataSetRegistry(), serviceAvailabilityMap, loggerCreator);

            // Failover is built on the subscription and service managers and then handed to the
            // service connection controller.
            SubscriptionFailover subscriptionFailover = new SubscriptionFailover(this.subscriptionManager, this.serviceManager, serviceConnectionView, serviceAvailabilityMap, eventPublisher, GetAdminSchema(), loggerCreator);
            this.serviceConnectionController = new ServiceConnectionController(serviceConnectionView, this.requestProvider, this.subscriptionManager, this.serviceManager, eventPublisher, GetAdminSchema(), serviceAvailabilityMap, subscriptionFailover, loggerCreator);

            // The connection count passed is the proxy's, taken after the proxy was built from the
            // connection configs.
            this.clusterServiceHandler = clusterServiceHandler ?? new ClusterServiceHandler(GetAdminSchema(), this.requestProvider, this.platformProxy, this.serviceConnectionView, this.serviceManager, this.platformController, loggerCreator, this.platformProxy.GetConnectionCount(), routingDomainManager,
                                                                                                                                           clusterServiceBundler, endpointSelector, new DataSetRegistry(), serviceAvailabilityMap, new AsyncSequentialDispatcher(this.asyncDispatcher, loggerCreator));

            this.tokenGenerator = new TokenGenerator(this.requestProvider, this.eventPublisher, loggerCreator);

            // The authorization manager shares the correlation registry, identity registry and
            // token generator with the session.
            var authConfig = new AuthManagerConfig(this.correlationRegistry,
                                                   this.platformProxy,
                                                   this.identityRegistry,
                                                   this.requestProvider,
                                                   this.tokenGenerator,
                                                   this.eventPublisher,
                                                   timerEventManagerFactory,
                                                   this.sessionOptions.IsCompat33X);
            this.authorizationManager = authManager ?? new AuthorizationManager(authConfig, loggerCreator);

            // Single-step authorization chains token generation, the service manager and the
            // authorization manager on the single-thread dispatcher.
            this.singleStepAuthorizer = singleStepAuthorizer ?? new SingleStepAuthorizer(tokenGenerator, serviceManager, authorizationManager, singleThreadDispatcher, loggerCreator);

            var aikRequestCodec = new AuthorizationMessageCodec(encodableCodec);
            // The AIK codec is shared by the connection authorizer factory and the RDP auth
            // manager.
            this.authorizerFactory = new ConnectionAuthorizerFactory(this.requestProvider, aikRequestCodec, loggerCreator);
            this.backOffRetryFactory = new BackOffRetryFactory(timerEventManagerFactory, 8);
            // The RDP auth manager builds on the platform controller, dispatcher, retry factory
            // and connection authorizer factory; Stop disposes the last two.
            this.rdpAuthManager = rdpAuthManager ?? new RdpAuthManager(platformController, this.asyncDispatcher, backOffRetryFactory, authorizerFactory, platformProxy, aikRequestCodec, loggerCreator);

            this.aikAuthManager = aikAuthManager ?? new AikAuthManager(this.rdpAuthManager, appender, loggerCreator);

            // Reserving the session identity's correlation id here makes any later caller reuse of
            // it fail with DuplicateCorrelationIDException, and a Cancel on it goes to the
            // authorization manager.
            if (this.sessionOptions.IsSessionIdentityEnabled)
            {
                RegisterCorrelationId(this.sessionOptions.SessionIdentityCorrelationId, new AnonymousCorrelationCancelerAuth(this, null));
            }
        }

        /// <summary>
        /// Canceler made per SendRequest: it removes its own correlation id from the event queue,
        /// then forwards the whole batch to the request provider's canceler.
        /// </summary>
        private class AnonymousCorrelationCanceler : CorrelationCanceler
        {
            private readonly SessionImpl instance;
            private readonly EventQueueImpl eventQueue;
            private readonly CorrelationID cid;

            public AnonymousCorrelationCanceler(SessionImpl instance, EventQueueImpl eventQueue, CorrelationID correlationId)
            {
                this.instance = instance;
                this.eventQueue = eventQueue;
                this.cid = correlationId;
            }

            public void Cancel(IList<CorrelationID> correlators, IList<MessageOption> userOptionsList)
            {
                // The queue is optional, since SendRequest accepts a null event queue.
                if (eventQueue != null)
                {
                    eventQueue.DeregisterRequest(cid);
                }

                instance.requestProvider.CorrelationCanceler().Cancel(correlators, userOptionsList);
            }
        }

        /// <summary>
        /// Lets an event queue cancel a request by routing back to SessionImpl.Cancel with no user
        /// options, which throws unless the session is established.
        /// </summary>
        private class AnonymousQueueRequestCanceller : RequestCanceller
        {
            private readonly SessionImpl instance;

            public AnonymousQueueRequestCanceller(SessionImpl instance)
            {
                this.instance = instance;
            }

            public void cancel(CorrelationID cid)
            {
                instance.Cancel(cid, null);
            }
        }

        /// <summary>
        /// Same routing as the queue canceller, for request templates built by
        /// CreateSnapshotRequestTemplate.
        /// </summary>
        private class AnonymousSessionRequestCanceller : IRequestCanceller
        {
            private readonly SessionImpl instance;

            public AnonymousSessionRequestCanceller(SessionImpl instance)
            {
                this.instance = instance;
            }

            public void cancel(CorrelationID cid)
            {
                instance.Cancel(cid, null);
            }
        }

        /// <summary>
        /// Completion handler for SendRequest: drops the id from the queue and the registry, so the
        /// id can be registered again afterwards.
        /// </summary>
        private class AnonymousRequestCompletionCallback : RequestCompletionCallback
        {
            private readonly SessionImpl instance;
            private readonly EventQueueImpl eventQueue;

            public AnonymousRequestCompletionCallback(SessionImpl instance, EventQueueImpl eventQueue)
            {
                this.instance = instance;
                this.eventQueue = eventQueue;
            }

            public void onCompletion(CorrelationID cid)
            {
                if (eventQueue != null)
                {
                    eventQueue.DeregisterRequest(cid);
                }

                instance.correlationRegistry.RemoveEntry(cid);
            }
        }

        /// <summary>
        /// Cancels authorization requests one id at a time, deregistering each from the queue
        /// first; the user options are not used.
        /// </summary>
        private class AnonymousCorrelationCancelerAuth : CorrelationCanceler
        {
            private readonly SessionImpl instance;
            private readonly EventQueueImpl eventQueue;

            public AnonymousCorrelationCancelerAuth(SessionImpl instance,
                                                    EventQueueImpl eventQueue)
            {
                this.instance = instance;
                this.eventQueue = eventQueue;
            }

            public void Cancel(IList<CorrelationID> correlators,
                               IList<MessageOption> userOptionsList)
            {
                foreach (var correlator in correlators)
                {
                    if (eventQueue != null)
                    {
                        eventQueue.DeregisterRequest(correlator);
                    }

                    instance.authorizationManager.CancelAuthorizationRequest(correlator);
                }
            }
        }

        /// <summary>
        /// Adapts an Action to CompletionCallback; ConnectionUp hands one instance to two managers,
        /// so the action runs once per manager.
        /// </summary>
        private class ConnectionUpCompleteCallback : CompletionCallback
        {
            private readonly Action action;

            public ConnectionUpCompleteCallback(Action action)
            {
                this.action = action;
            }

            public void onCompletion()
            {
                action();
            }
        }

        /// <summary>
        /// Pairs the request guid of a failure with its error; only errorInfo is checked for null.
        /// </summary>
        private class SessionFailureInfo
        {
            public SessionFailureInfo(RequestGuid guid, [NotNull] ErrorInfo errorInfo)
            {
                Precondition.ParameterNotNull(errorInfo, "errorInfo");
                Guid = guid;
                ErrorInfo = errorInfo;
            }

            public RequestGuid Guid { get; }

            public ErrorInfo ErrorInfo { get; }
        }

        /// <summary>
        /// Read from the session's own options instance.
        /// </summary>
        public String SessionName => SessionOptionsImpl.SessionName;

        protected LoggerCreator LoggerCreator => loggerCreator;

        protected IServiceManager ServiceManager => serviceManager;

        protected PlatformProxy PlatformProxy => platformProxy;

        protected IEventPublisher EventPublisher => eventPublisher;

        protected IRequestProvider RequestProvider => requestProvider;

        protected CorrelationRegistry CorrelationRegistry => correlationRegistry;

        protected SessionOptionsImpl SessionOptionsImpl => sessionOptions;

        /// <summary>
        /// Set once in the constructor from sessionIdGenerator.
        /// </summary>
        protected int SessionId { get; private set; }

        /// <summary>
        /// Wraps the user's handler so Stop can wait for handler calls to finish: each call is
        /// counted and the thread is flagged for its duration.
        /// </summary>
        private sealed class ProxyEventHandler : ISessionEventHandler
        {
            private readonly SessionImpl instance;

            public ProxyEventHandler(SessionImpl instance)
            {
                this.instance = instance;
            }

            public void ProcessEvent(Event eventObj)
            {
                // The count is raised under mutex before the handler runs, so a SYNC Stop that
                // checks it waits for this call.
                lock (instance.mutex)
                {
                    ++instance.numEventHandlerCallsInProgress;
                    Thread.SetData(instance.eventHandlerInProgress, true);
                }

                try
                {
                    instance.eventHandler.ProcessEvent(eventObj);
                }

                catch (Exception e)
                {
                    // Exceptions from the user's handler are logged and not rethrown, so the
                    // counter and flag below are still reset.
                    instance.logger.Warning("Exception in {0}", "ProcessEvent", e);
                }

                finally
                {
                    // The flag is cleared before the count drops so this thread no longer counts
                    // as inside a handler.
                    Thread.SetData(instance.eventHandlerInProgress, false);
                    lock (instance.mutex)
                    {
                        // Only the call that brings the count to zero wakes the threads waiting in
                        // Stop.
                        if (--instance.numEventHandlerCallsInProgress == 0)
                        {
                            Monitor.PulseAll(instance.mutex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a consumer config: the feature string combines the options, a fresh Guid and a
        /// consume function line; send interval is 0 and receive interval comes from SessionUtil.
        /// </summary>
        public static PlatformProxy.Config DefaultSubscriberConfig(SessionOptionsImpl sessionOptions)
        {
            int recvInterval = SessionUtil.KeepAliveRecvInterval;
            string features = SessionUtil.ConstructFeatureString(sessionOptions,
                                                                 Guid.NewGuid(),
                                                                 "FUNCTION:CONSUME\r\n");

            return new PlatformProxy.Config
                       {
                           ProductType = ProductType.CONSUMER,
                           ClientMode = sessionOptions.ClientMode,
                           Features = features,
                           DefaultKeepAliveSendIntervalSecs = 0,
                           DefaultKeepAliveRecvIntervalSecs = recvInterval,
                           MaxOutstandingRequests = sessionOptions.MaxOutstandingRequests,
                           MaxPendingRequests = sessionOptions.MaxPendingRequests,
                       };
        }

        /// <summary>
        /// Synchronous start: returns false at once if the async start could not begin, otherwise
        /// waits until the status leaves SessionInProgress and reports whether it became
        /// SessionEstablished.
        /// </summary>
        public bool Start()
        {
            // Only this synchronous path starts the single-thread dispatcher before starting.
            singleThreadDispatcher.start();

            if (!StartAsyncImpl())
            {
                return false;
            }

            lock (mutex)
            {
                // Monitor.Wait releases mutex so the startup callbacks can change the status;
                // OnLastEvent and OnConnectionEvent pulse it. A failed connection ends as
                // SessionStopped and a concurrent Stop as SessionCanceled, and both return false
                // below.
                while (sessionStatus == SessionStatus.SessionInProgress)
                {
                    Monitor.Wait(mutex);
                }

                logger.Info("Start returning with SessionStatus {0}", sessionStatus);

                if (sessionStatus != SessionStatus.SessionEstablished)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Throws rather than returning false when the session was already started or could not
        /// begin starting.
        /// </summary>
        public virtual void StartAsync()
        {
            if (!StartAsyncImpl())
            {
                throw new InvalidOperationException("Failed to start Session.");
            }
        }

        /// <summary>
        /// Moves a starting session to SessionCanceled or an established one to SessionStopping
        /// (other statuses stay as they are), then stops managers, the subclass hook, the event
        /// manager and the dispatcher, and disposes the owned helpers. OnStartContinuation later
        /// turns SessionCanceled into SessionStopped.
        /// </summary>
        public void Stop(AbstractSession.StopOption stopOption = AbstractSession.StopOption.SYNC)
        {
            logger.Info("Stopping Session with stopOptions = {0}. Session Status = {1}", stopOption, sessionStatus);

            if (!this.TestAndSetSessionStatus(SessionStatus.SessionInProgress,
                                              SessionStatus.SessionCanceled))
            {
                this.TestAndSetSessionStatus(SessionStatus.SessionEstablished,
                                             SessionStatus.SessionStopping);
            }

            // An outstanding session identity authorization is cancelled before the managers stop.
            if (sessionOptions.IsSessionIdentityEnabled)
            {
                authorizationManager.CancelAuthorizationRequest(sessionOptions.SessionIdentityCorrelationId);
            }

            StopManagers();
            StopImpl(stopOption);

            // Null when this thread never ran a handler, true while ProxyEventHandler is running
            // the user's handler here.
            var isInHandler = Thread.GetData(eventHandlerInProgress);

            if (stopOption == AbstractSession.StopOption.SYNC)
            {
                // A handler that calls Stop with SYNC would otherwise wait for its own call to
                // finish; in that case no handler calls are waited for.
                if (isInHandler == null || !(bool)isInHandler)
                {
                    lock (mutex)
                    {
                        while (numEventHandlerCallsInProgress > 0)
                        {
                            Monitor.Wait(mutex);
                        }
                    }
                }
            }

            // The event manager and dispatcher stop with the caller's option mapped onto the
            // dispatcher's own option type.
            eventManager.Stop(stopOption);
            this.singleThreadDispatcher.stop(
                                       stopOption == AbstractSession.StopOption.ASYNC
                                           ? IEventDispatcher.StopOption.ASYNC
                                           : IEventDispatcher.StopOption.SYNC);

            // Disposed last, after every manager that used them has been stopped.
            bundler.Dispose();
            clusterServiceBundler.Dispose();
            authorizationManager.Dispose();
            backOffRetryFactory.Dispose();
            authorizerFactory.Dispose();
        }

        /// <summary>
        /// Read under mutex so callers see the status last written by any thread.
        /// </summary>
        public virtual SessionStatus Status()
        {
            lock (mutex)
            {
                return sessionStatus;
            }
        }

        /// <summary>
        /// Delegates with a timeout of 0; what 0 means is decided by eventManager.NextEvent.
        /// </summary>
        public Event NextEvent()
        {
            return NextEvent(0);
        }

        /// <summary>
        /// Pulling events is only allowed when no event handler was supplied at construction.
        /// </summary>
        public Event NextEvent(long timeoutMillis)
        {
            if (this.eventHandler != null)
            {
                throw new InvalidOperationException("nextEvent cannot be used in conjunction with a event handler.");
            }

            return this.eventManager.NextEvent(timeoutMillis);
        }

        /// <summary>
        /// Same rule as NextEvent, but returns at once with whatever the event manager has.
        /// </summary>
        public Event TryNextEvent()
        {
            if (this.eventHandler != null)
            {
                throw new InvalidOperationException("tryNextEvent cannot be used in conjunction with a event handler");
            }

            return this.eventManager.TryNextEvent();
        }

        /// <summary>
        /// Registers the id with the service manager's canceler (a duplicate throws before anything
        /// is sent) and frees it when the open completes, whatever the result.
        /// </summary>
        public void OpenServiceAsync(String serviceName, CorrelationID correlationId)
        {
            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }

            RegisterCorrelationId(correlationId, serviceManager.CorrelationCanceler());

            serviceManager.OpenService(
                serviceName, correlationId, delegate
                                                {
                                                    correlationRegistry.RemoveEntry(correlationId);
                                                });
        }

        /// <summary>
        /// The id is registered with a token canceler and, if a queue is given, on the queue; the
        /// completion callback frees both, and the same id is returned to the caller.
        /// </summary>
        public CorrelationID GenerateToken(String userId, String ipAddress,
                                           CorrelationID correlationId, EventQueueImpl eventQueue)
        {
            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }

            logger.Verbose("Requested to generate token for: {0}", correlationId);

            RegisterCorrelationId(correlationId, eventQueue);

            // Auth options combine the session's authentication options with the given user and IP
            // address, and the local address serves as a hint.
            var authOptions = TokenUtil.CreateAuthOptions(sessionOptions.AuthenticationOptions, userId, ipAddress);
            IPAddress ipAddressHint = GetIpAddressHint();

            TokenCompletionCallback tokenCompletionCallback =
                delegate
                    {
                        correlationRegistry.RemoveEntry(correlationId);
                        eventQueue?.DeregisterRequest(correlationId);
                    };

            this.tokenGenerator.GenerateToken(correlationId, eventQueue, authOptions, ipAddressHint, tokenCompletionCallback);

            return correlationId;
        }

        /// <summary>
        /// Blocking open: waits without a timeout on a semaphore that starts at 0 with maximum 1
        /// until the open callback releases it, then returns the opened service or null on failure.
        /// </summary>
        public ServiceImpl OpenService(String serviceName, CorrelationID correlationId)
        {
            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }

            RegisterCorrelationId(correlationId, serviceManager.CorrelationCanceler());

            // The callback may run on another thread, so the result goes through a volatile field.
            VolatileBoolean boolResult = new VolatileBoolean(false);
            using (Semaphore semaphore = new Semaphore(0, 1))
            {
                serviceManager.OpenService(
                    serviceName, correlationId, (result, service) =>
                                                    {
                                                        boolResult.Value = !result.isFailure();
                                                        correlationRegistry.RemoveEntry(correlationId);
                                                        semaphore.Release();
                                                    });

                // If the callback already ran, Release left the count at 1 and WaitOne returns at
                // once.
                semaphore.WaitOne();
                return boolResult.Value
                                    ? GetService(serviceName)
                                    : null;
            }
        }

        /// <summary>
        /// Boolean holder whose field is volatile, so a write in a callback thread is seen by the
        /// thread waiting for it.
        /// </summary>
        public class VolatileBoolean
        {
            private volatile bool value;

            public VolatileBoolean(bool v)
            {
                Value = v;
            }

            public bool Value
            {
                get
                {
                    return value;
                }

                set
                {
                    this.value = value;
                }
            }
        }

        public ServiceImpl GetService(String serviceName)
        {
            return serviceManager.GetService(serviceName);
        }

        /// <summary>
        /// Registers the id with the template's snapshot canceler, then asks the snapshot context
        /// to add it as a waiting request; the return code decides what follows.
        /// </summary>
        public void SendRequestTemplate(RequestTemplateImpl requestTemplateImpl, CorrelationID correlationId)
        {
            logger.Verbose("Send snapshot service request template. Request correlation id: {0}", correlationId);

            Precondition.ParameterNotNull(requestTemplateImpl, "requestTemplateImpl");
            Precondition.ParameterNotNull(correlationId, "correlationId");

            ISnapshotContext snapshotContext = requestTemplateImpl.GetSnapshotContext();
            RegisterCorrelationId(correlationId, snapshotContext.RequestCanceler());

            SnapshotContextReturnCode returnCode = snapshotContext.AddWaitingRequest(correlationId);
            logger.Verbose("{0} has returned: {1}", "AddWaitingRequest", returnCode);

            switch (returnCode)
            {
                // The first request against a cached snapshot triggers a recap on the template's
                // status correlation id.
                case SnapshotContextReturnCode.AddedFirstRequestToCached:
                    subscriptionManager.RequestRecap(snapshotContext.StatusCid());
                    break;

                // The id was registered above, so it is removed before throwing to leave it free
                // for reuse.
                case SnapshotContextReturnCode.SnapshotIsTerminated:
                    correlationRegistry.RemoveEntry(correlationId);
                    throw new InvalidOperationException(
                        "Request template is in 'Terminated' state");
            }
        }

        /// <summary>
        /// The subscription string is checked before the status, so an empty string fails with
        /// ArgumentException even on an unstarted session.
        /// </summary>
        public RequestTemplateImpl
            CreateSnapshotRequestTemplate(String subscriptionString, CorrelationID statusCid,
                                          UserHandleImpl identity)
        {
            logger.Verbose("Create snapshot service request template for subscription string: '{0}' with status correlation id: {1}", subscriptionString, statusCid);

            if (string.IsNullOrEmpty(subscriptionString))
            {
                logger.Warning("No subscription string provided to the {0} call.", "CreateSnapshotRequestTemplate");
                throw new ArgumentException("No subscription string specified");
            }

            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }

            // The status id is owned by the subscription manager's canceler, and the snapshot
            // context shares the session's correlation registry.
            CorrelationCanceler correlationCanceler = subscriptionManager.CorrelationCanceler();
            RegisterCorrelationId(statusCid, correlationCanceler);

            ISnapshotContext snapshotContext = new SnapshotContext(statusCid, correlationRegistry);
            subscriptionManager.StartSnapshotSubscription(
                subscriptionString, statusCid, GetIdentityOrDefault(identity), snapshotContext);

            // Cancelling through the returned template routes back to SessionImpl.Cancel.
            IRequestCanceller requestCanceller = new AnonymousSessionRequestCanceller(this);

            return new RequestTemplateImpl(snapshotContext, requestCanceller);
        }

        /// <summary>
        /// Without an identity the session identity is used, and with none of either, no identity;
        /// the services returned through the out parameter are discarded.
        /// </summary>
        public IList<SubscriptionPreprocessError> Subscribe(IList<Subscription> subscriptionList,
                                                  UserHandleImpl identity, String userOptions,
                                                  SubscriptionPreprocessMode mode)
        {
            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }

            // A null list and an empty list both throw.
            if (subscriptionList.IsNullOrEmpty())
            {
                throw new ArgumentException("Null subscription list.");
            }

            var idImpl = GetIdentityOrDefault(identity);

            return subscriptionManager.Subscribe(subscriptionList, idImpl, userOptions, null, mode, out IEnumerable<ServiceImpl>_);
        }

        public UserHandleImpl CreateIdentity()
        {
            return identityRegistry.createIdentity();
        }

        /// <summary>
        /// Authorizes a freshly created identity in one step under the given id; the outcome
        /// arrives in HandleSingleStepAuthorization, and the identity can later be looked up with
        /// GetIdentity(cid).
        /// </summary>
        public void GenerateAuthorizedIdentity(AuthOptions authOptions, CorrelationID cid)
        {
            Precondition.ParameterNotNull(authOptions, "authOptions");

            logger.Debug("Generating authorized identity, AuthOptions: {0}, CorrelationId: {1}", authOptions, cid);

            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session not started.");
            }

            // Identities made here report progress as authorization status events.
            var identityForSingleStep = CreateIdentity();
            identityForSingleStep.UseAuthStatusEvents = true;
            var canceler = new AnonymousCorrelationCancelerAuth(this, null);
            // A duplicate id throws here, before any authorization starts.
            RegisterCorrelationId(cid, canceler);
            singleStepAuthorizer.Authorize(identityForSingleStep,
                                           cid,
                                           authOptions,
                                           GetIpAddressHint(),
                                           HandleSingleStepAuthorization);
        }

        /// <summary>
        /// Same checks as Subscribe but with no identity, since resubscription works on existing
        /// subscriptions.
        /// </summary>
        public IList<SubscriptionPreprocessError> Resubscribe(IList<Subscription> subscriptionList,
                                                    int? resubId,
                                                    String userOptions,
                                                    SubscriptionPreprocessMode mode)
        {
            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }

            if (subscriptionList.IsNullOrEmpty())
            {
                throw new ArgumentException("Null subscription list.");
            }

            return subscriptionManager.Resubscribe(subscriptionList,
                                                  resubId,
                                                  userOptions,
                                                  mode,
                                                  out IEnumerable<ServiceImpl> _);
        }

        /// <summary>
        /// Returns the subscription status as an int and throws NotFoundException for an unknown
        /// id.
        /// </summary>
        public int SubscriptionStatus(CorrelationID correlationId)
        {
            SubscriptionInfo rec = subscriptionManager.FindSubscription(correlationId);
            if (rec != null)
            {
                return (int)rec.SubscriptionStatus();
            }
            else
            {
                throw new NotFoundException();
            }
        }

        /// <summary>
        /// Throws NotFoundException for an unknown id, as SubscriptionStatus does.
        /// </summary>
        public String SubscriptionString(CorrelationID correlationId)
        {
            SubscriptionInfo rec = subscriptionManager.FindSubscription(correlationId);
            if (rec != null)
            {
                return rec.TopicString;
            }
            else
            {
                throw new NotFoundException();
            }
        }

        /// <summary>
        /// Non-authorization requests only; the id is registered with a per-request canceler before
        /// the queue sees it, so a duplicate id throws before the queue or request manager is
        /// touched.
        /// </summary>
        public void SendRequest(RequestImpl request,
                                AbstractIdentity identity,
                                EventQueueImpl eventQueue,
                                CorrelationID correlationId,
                                String userOptions)
        {
            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }

            if (request.OperationImpl.IsAuthorizationRequest())
            {
                throw new InvalidRequestException("Invalid request Use sendAuthorizationRequest for: " + request.OperationImpl.Name);
            }

            var canceler = new AnonymousCorrelationCanceler(this, eventQueue, correlationId);

            RegisterCorrelationId(correlationId, canceler);

            if (eventQueue != null)
            {
                // Lets cancelling through the queue reach SessionImpl.Cancel.
                eventQueue.RegisterRequest(correlationId, new AnonymousQueueRequestCanceller(this));
            }

            AbstractIdentity identityToUse = GetIdentityOrDefault(identity);

            // On completion the id leaves both the queue and the registry.
            RequestCompletionCallback requestCompletionCallback
                = new AnonymousRequestCompletionCallback(this, eventQueue);

            this.requestManager.SendRequest(request, identityToUse, eventQueue, correlationId, userOptions,
                                                   requestCompletionCallback);
        }

        /// <summary>
        /// Authorization requests only, and never for the session identity, which the session
        /// authorizes itself.
        /// </summary>
        public void SendAuthorizationRequest(RequestImpl request,
                                             UserHandleImpl identity,
                                             EventQueueImpl eventQueue,
                                             CorrelationID correlationId,
                                             String userOptions)
        {
            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }

            if (!request.OperationImpl.IsAuthorizationRequest())
            {
                throw new InvalidRequestException("Invalid authorization request." +
                                                  "Use sendRequest for: " + request.OperationImpl.Name);
            }

            // Compared by reference; when GetIdentity() yields null, a null identity also matches
            // and throws.
            if (identity == this.GetIdentity())
            {
                throw new ArgumentException("Attempted to manually authorize the session identity.");
            }

            CorrelationCanceler correlationCanceller = new AnonymousCorrelationCancelerAuth(this, eventQueue);

            RegisterCorrelationId(correlationId, correlationCanceller);
            if (eventQueue != null)
            {
                eventQueue.RegisterRequest(
                    correlationId, new AnonymousQueueRequestCanceller(this));
            }

            // Outcomes go to HandleAuthorizationSuccess and HandleAuthorizationFailure, the same
            // handlers single-step authorization uses.
            authorizationManager.SendAuthorizationRequest(request, identity, correlationId,
                                                        HandleAuthorizationSuccess,
                                                        HandleAuthorizationFailure,
                                                        eventQueue);
        }

        /// <summary>
        /// Wraps the single id in a list and uses the batch form.
        /// </summary>
        public void Cancel(CorrelationID correlationId, String userOptions)
        {
            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }

            IList<CorrelationID> correlationIdIdList = new List<CorrelationID>();
            correlationIdIdList.Add(correlationId);

            Cancel(correlationIdIdList, userOptions);
        }

        /// <summary>
        /// Removes each id from the registry, skipping unknown ids and entries whose user data is
        /// not a canceler, and groups the ids by canceler object so each one is called once. With A
        /// and B under the subscription canceler and C under an auth canceler, the first gets [A,
        /// B] and the second [C].
        /// </summary>
        public void Cancel(IList<CorrelationID> correlators, String userOptions)
        {
            if (Status() != SessionStatus.SessionEstablished)
            {
                throw new InvalidOperationException("Session Not Started");
            }

            // User options are parsed once and shared by every canceler call.
            var userOptionsList = OptionsHelper.getOptions(userOptions);

            var canceler = new Dictionary<CorrelationCanceler, List<CorrelationID>>();
            foreach (var cid in correlators)
            {
                logger.Verbose("Cancel request: {0}", (object)cid);

                // Removing the entry frees the id even when its canceler is later found to have
                // nothing to do.
                var entry = CorrelationRegistry.RemoveEntry(cid);

                if (entry == null)
                {
                    continue;
                }

                var userData = entry.UserData;
                if (!(userData is CorrelationCanceler))
                {
                    continue;
                }

                var cancelr = (CorrelationCanceler) userData;
                List<CorrelationID> cidList;
                if (!canceler.TryGetValue(cancelr, out cidList))
                {
                    cidList = new List<CorrelationID>();
                    canceler[cancelr] = cidList;
                }

                cidList.Add(cid);
            }

            foreach (var kvPair in canceler)
            {
                kvPair.Key.Cancel(kvPair.Value, userOptionsList);
            }
        }

        /// <summary>
        /// Sends straight through the request provider with a timeout, with no status check and no
        /// registry entry.
        /// </summary>
        public void SendForceRequest(IResponseHandler responseHandler,
                                     MessageProlog prolog,
                                     ByteBufferOutputStream payload,
                                     CorrelationID cid,
                                     long timeoutMs)
        {
            requestProvider.SendRequestWithTimeout(responseHandler, prolog, payload, cid,
                                                   timeoutMs);
        }

        /// <summary>
        /// Routes an unsolicited message by type and returns whether it was handled; unknown types
        /// and error messages that are not route changes return false.
        /// </summary>
        public virtual bool HandleOutOfBandMessage(MessageProlog prolog,
                                                   ByteBuffer payload,
                                                   ConnectionContext ctx)
        {
            var processed = true;
            switch (prolog.MessageType)
            {
                // Subscription data, stream updates and lost subscriptions go first to the
                // subscription manager and then to the cluster service handler.
                case MessageType.SUBSCRIPTION_DATA:
                    subscriptionManager.ProcessSubscriptionDataMessage(prolog, payload, ctx);
                    clusterServiceHandler.ProcessSubscriptionDataMessage(prolog, payload, ctx);
                    break;

                case MessageType.UPDATE_STREAMS:
                    subscriptionManager.ProcessUpdateStreams(prolog, payload, ctx);
                    clusterServiceHandler.ProcessUpdateStream(prolog, payload, ctx);
                    break;

                case MessageType.AUTHORIZATION_UPDATE:
                    authorizationManager.HandleStatelessAuthorizationUpdate(prolog, payload, ctx);
                    break;

                case MessageType.SUBSCRIPTION_LOST:
                    subscriptionManager.HandleSubscriptionLost(prolog, payload, ctx);
                    clusterServiceHandler.HandleSubscriptionLost(prolog, payload, ctx);
                    break;

                case MessageType.ADMIN_DATA:
                    subscriptionManager.HandleAdminData(prolog, payload, ctx);
                    break;

                // Keep-alive messages are only logged, yet count as handled.
                case MessageType.ALIVE:
                    logger.Verbose("Received ALIVE");
                    break;

                case MessageType.ERRORCOMM:
                    processed = ProcessRouteChangeErrorComm(prolog, payload, ctx);
                    break;

                case MessageType.RDPAUTH_NOTIFICATION:
                    rdpAuthManager.HandleOutOfBandEvent(prolog, payload, ctx);
                    break;

                default:
                    processed = false;
                    break;
            }
            return processed;
        }

        public void GetAllSubscriptions(List<SubscriptionInfo> subInfos)
        {
            this.subscriptionManager.GetAllSubscriptions(subInfos);
        }

        /// <summary>
        /// Defaults to the session identity's id; returns null when neither id is present,
        /// otherwise whatever the authorization manager holds for that id.
        /// </summary>
        public UserHandleImpl GetIdentity(CorrelationID cid = null)
        {
            var id = cid ?? sessionOptions.SessionIdentityCorrelationId;
            if (id == null)
            {
                return null;
            }

            return authorizationManager.GetIdentity(id);
        }

        /// <summary>
        /// True while the id is registered, that is between registration and its removal on
        /// completion or cancel.
        /// </summary>
        internal bool IsCorrelationIdInRegistry(CorrelationID cid)
        {
            return correlationRegistry.FindEntry(cid) != null;
        }

        protected static SchemaImpl GetAdminSchema()
        {
            return AdminEventsUtil.AdminServiceDefinition().Schema();
        }

        /// <summary>
        /// Precedence is the caller's identity, then the session identity, then null.
        /// </summary>
        protected AbstractIdentity GetIdentityOrDefault(AbstractIdentity userProvidedIdentity)
        {
            if (userProvidedIdentity != null)
            {
                logger.Debug("Using the provided identity");
                return userProvidedIdentity;
            }

            logger.Debug("Identity is not provided");
            UserHandleImpl identity = GetIdentity();
            if (identity != null)
            {
                logger.Debug("Using session identity.");
                return identity;
            }

            logger.Debug("Using no identity");
            return null;
        }

        /// <summary>
        /// Hook for subclasses, called by Stop after the managers stop and before waiting for
        /// handlers.
        /// </summary>
        protected virtual void StopImpl(AbstractSession.StopOption stopOption)
        {
        }

        /// <summary>
        /// Returns the previous status whether or not it swapped, so callers compare the result
        /// with compare. With SessionEstablished current, (SessionInProgress, SessionStopped)
        /// returns SessionEstablished and changes nothing.
        /// </summary>
        protected SessionStatus TestAndSwapSessionStatus(SessionStatus compare, SessionStatus value)
        {
            lock (mutex)
            {
                SessionStatus tmp = sessionStatus;
                if (sessionStatus == compare)
                {
                    sessionStatus = value;
                }

                return tmp;
            }
        }

        /// <summary>
        /// Like TestAndSwapSessionStatus but reports only whether the swap happened.
        /// </summary>
        protected bool TestAndSetSessionStatus(SessionStatus compare, SessionStatus value)
        {
            lock (mutex)
            {
                if (sessionStatus == compare)
                {
                    sessionStatus = value;
                    return true;
                }

                return false;
            }
        }

        protected Logger GetLogger()
        {
            return logger;
        }

        protected SessionOptionsImpl GetSessionOptions()
        {
            return sessionOptions;
        }

        /// <summary>
        /// Publishes a connection-up event, then starts RDP and session authorization on the new
        /// connection with one shared callback; a counter starting at 2 makes the second completion
        /// activate the connection.
        /// </summary>
        protected virtual void ConnectionUp(ConnectionContext ctx)
        {
            EventImpl eventObj =
                AdminEventsUtil.CreateSessionConnectionStatusEvent(
                    GetAdminSchema(), Names.SessionConnectionUp,
                    platformProxy.GetServerAddress(ctx),
                    platformProxy.GetConnectionSessionInfo(ctx));
            eventPublisher.PublishEvent(eventObj);

            // A fresh counter per connection, so authorizations on different connections do not
            // interfere.
            JaltetraAtomicInteger numPendingAuthorizations = new JaltetraAtomicInteger(2);
            ConnectionUpCompleteCallback connectionUpCompleteCallback =
                new ConnectionUpCompleteCallback(
                    () => { ConnectionUpAuthorizationDone(ctx, numPendingAuthorizations); });

            rdpAuthManager.ConnectionUp(ctx, connectionUpCompleteCallback);
            authorizationManager.ConnectionUp(ctx, connectionUpCompleteCallback);
        }

        /// <summary>
        /// The connection-down event is published even while stopping; after that, a stopping or
        /// stopped session skips the per-component teardown.
        /// </summary>
        protected virtual void ConnectionDown(ConnectionContext ctx, string description)
        {
            EventImpl eventObj = AdminEventsUtil.CreateSessionConnectionStatusEvent(
                GetAdminSchema(), Names.SessionConnectionDown,
                platformProxy.GetServerAddress(ctx),
                platformProxy.GetConnectionSessionInfo(ctx), description);
            eventPublisher.PublishEvent(eventObj);

            if (Status() == SessionStatus.SessionStopping || Status() == SessionStatus.SessionStopped)
            {
                return;
            }

            if (clusterServiceHandler != null)
            {
                clusterServiceHandler.OnConnectionDown(ctx);
            }

            // Teardown order: cluster handler, service connection controller, RDP auth,
            // subscriptions, requests, authorization.
            serviceConnectionController.RemoveConnection(ctx);
            rdpAuthManager.ConnectionDown(ctx);
            subscriptionManager.ConnectionDown(ctx);
            requestProvider.ConnectionDown(ctx);
            authorizationManager.ConnectionDown(ctx);
        }

        /// <summary>
        /// Maps a failed single-step status to code and message; statuses not listed, such as
        /// AuthSuccess, keep code 0 and an empty message. Category, source and subcategory are
        /// fixed.
        /// </summary>
        private static ErrorInfo GetSingleStepAuthError(SingleStepAuthStatus status)
        {
            int code = 0;
            string message = string.Empty;

            switch (status)
            {
                case SingleStepAuthStatus.AlreadyAuthorized:
                    code = ErrIllegalArg;
                    message = "Identity already authorized";
                    break;
                
                case SingleStepAuthStatus.InvalidAuthOptions:
                    code = ErrIllegalArg;
                    message = "Invalid authorization options";
                    break;
                
                case SingleStepAuthStatus.TokenGenerationFailure:
                    code = ErrInternalError;
                    message = "Failed to generate token";
                    break;
                
                case SingleStepAuthStatus.AuthServiceOpenFailure:
                    code = ErrInternalError;
                    message = "Failed to open authorization service";
                    break;
                
                case SingleStepAuthStatus.AuthRequestCreationFailure:
                    code = ErrInternalError;
                    message = "Failed to create authorization request";
                    break;
                
                case SingleStepAuthStatus.AuthFailure:
                    code = ErrInternalError;
                    message = "Failed to authorize or has been revoked or cancelled";
                    break;
            }

            ErrorInfo errorInfo = new ErrorInfo();
            errorInfo.setMessage(message);
            errorInfo.setCode(code);
            errorInfo.setCategory("NO_AUTH");
            errorInfo.setSource(ErrorInfoSource);
            errorInfo.setSubcategory("N/A");
            return errorInfo;
        }

        /// <summary>
        /// Callback given to the service manager at construction.
        /// </summary>
        private void UpdateServiceCodes(ServiceImpl service)
        {
            this.serviceConnectionController.AddServiceCodes(service);
        }

        /// <summary>
        /// Under mutex, only from SessionClosed: marks the session in progress, starts the event
        /// manager, then starts the platform controller with the startup and connection callbacks,
        /// succeeding only when the controller returns 0.
        /// </summary>
        private bool StartAsyncImpl()
        {
            logger.Info("Starting Session. {0}", sessionStatus);

            lock (mutex)
            {
                if (sessionStatus != SessionStatus.SessionClosed)
                {
                    logger.Info("Session is starting or started {0}", sessionStatus);
                    return false;
                }

                sessionStatus = SessionStatus.SessionInProgress;
                if (!this.eventManager.Start())
                {
                    return false;
                }

                return platformController.Start(OnStartContinuation, ConnectionStatusChanged) == 0;
            }
        }

        /// <summary>
        /// Stops the managers in a fixed order, RDP auth first and the request provider last, under
        /// stopMutex.
        /// </summary>
        private void StopManagers()
        {
            lock (stopMutex)
            {
                rdpAuthManager.Stop();
                clusterServiceHandler.Stop();
                subscriptionManager.Stop();
                platformController.Stop();
                serviceManager.Stop();
                requestProvider.Stop();
            }
        }

        /// <summary>
        /// Unconditional status write, used once startup has no pending authorizations.
        /// </summary>
        private void SetSessionStatus(SessionStatus status)
        {
            lock (mutex)
            {
                sessionStatus = status;
            }
        }

        /// <summary>
        /// Token-request form of registration: the canceler targets the token generator, and a
        /// given queue also registers the id for cancellation through Cancel.
        /// </summary>
        private void RegisterCorrelationId(CorrelationID correlationId, EventQueueImpl eventQueue)
        {
            CorrelationCanceler correlationCanceller
                = new TokenRequestCorrelationCanceler(tokenGenerator,
                                                      eventQueue, correlationId);
            RegisterCorrelationId(correlationId, correlationCanceller);

            if (eventQueue != null)
            {
                eventQueue.RegisterRequest(
                    correlationId, new AnonymousQueueRequestCanceller(this));
            }
        }

        /// <summary>
        /// Once the session is stopping or stopped, failures are only logged; otherwise all
        /// subscriptions and requests using the identity are cancelled and the id is freed.
        /// </summary>
        private void HandleAuthorizationFailure(CorrelationID correlationId,
                                                UserHandleImpl identity, RequestGuid guid)
        {
            Precondition.ParameterNotNull(correlationId, "correlationId");
            Precondition.ParameterNotNull(identity, "identity");

            lock (mutex)
            {
                SessionStatus ss = sessionStatus;
                if (ss == SessionStatus.SessionStopping ||
                    ss == SessionStatus.SessionStopped)
                {
                    logger.Info(
                        "Ignore auth failure after session stopped, CID {0}, RequestId: {1}.",
                        correlationId, guid);
                    return;
                }
            }

            subscriptionManager.CancelSubscriptionsByIdentity(identity);
            requestProvider.CancelRequestsByIdentity(identity);
            correlationRegistry.RemoveEntry(correlationId);

            // Losing the session identity ends the session; Stop runs with ASYNC here.
            if (correlationId.Equals(sessionOptions.SessionIdentityCorrelationId))
            {
                logger.Info("Session identity revoked or failed to be authorized." +
                            "Proceeding to terminate the session, RequestId: {0}", guid);
                Stop(AbstractSession.StopOption.ASYNC);
            }
        }

        /// <summary>
        /// Only the session identity's success counts toward establishing the session; other ids
        /// are just logged.
        /// </summary>
        private void HandleAuthorizationSuccess(CorrelationID correlationId,
                                                UserHandleImpl identity)
        {
            logger.Info("Authorization succeeded for correlation ID '{0}'.", correlationId);
            if (correlationId.Equals(sessionOptions.SessionIdentityCorrelationId))
            {
                TryTransitionToSessionEstablished();
            }
        }

        /// <summary>
        /// The event lists the proxy's active endpoints and goes through OnConnectionEvent, which
        /// also wakes a thread blocked in Start.
        /// </summary>
        private void PublishSessionStartedEvent()
        {
            IList<string> activeEndpoints = platformProxy.GetActiveEndpoints();

            EventImpl eventObj =
                AdminEventsUtil.CreateSessionStartedEvent(GetAdminSchema(), activeEndpoints);
            OnConnectionEvent(eventObj);
        }

        /// <summary>
        /// Fails startup in two cases: a failed connection while in progress, or a Stop during
        /// startup (SessionCanceled); both end as SessionStopped. Because of short-circuit
        /// evaluation, a successful result only checks for SessionCanceled.
        /// </summary>
        private void OnStartContinuation(PlatformProxy.ConnectionResult result, ErrorInfo errorInfo)
        {
            var exchangedInProgress = false;
            if ((result != PlatformProxy.ConnectionResult.SUCCESS &&
                 (exchangedInProgress = this.TestAndSetSessionStatus(
                      SessionStatus.SessionInProgress,
                      SessionStatus.SessionStopped))) ||
                this.TestAndSetSessionStatus(
                    SessionStatus.SessionCanceled,
                    SessionStatus.SessionStopped))
            {
                // exchangedInProgress is true only for the failed-connection case, which selects
                // the detailed startup-failure event over the bare one.
                this.FailToStart(exchangedInProgress, result.ToString(), errorInfo);
                return;
            }

            // A session that is still in progress after a successful connection now runs its
            // startup authorizations.
            if (Status() == SessionStatus.SessionInProgress)
            {
                lock (mutex)
                {
                    // Reset to 0, then raised once for each authorization that is started.
                    sessionStartAuthSuccessCountDown = 0;

                    string aik = sessionOptions.ApplicationIdentityKey;
                    if (!string.IsNullOrEmpty(aik))
                    {
                        ++sessionStartAuthSuccessCountDown;
                        aikAuthManager.Start(aik, HandleAikAuthorization);
                    }

                    if (sessionOptions.IsSessionIdentityEnabled)
                    {
                        ++sessionStartAuthSuccessCountDown;
                        var identityForSingleStep = CreateIdentity();
                        identityForSingleStep.UseAuthStatusEvents = true;
                        singleStepAuthorizer.Authorize(identityForSingleStep,
                                                       sessionOptions
                                                           .SessionIdentityCorrelationId,
                                                       sessionOptions.SessionIdentityAuthOptions,
                                                       GetIpAddressHint(),
                                                       HandleSingleStepAuthorization);
                    }

                    // With pending authorizations their callbacks finish the transition through
                    // TryTransitionToSessionEstablished; with none the session is established
                    // right away.
                    if (sessionStartAuthSuccessCountDown > 0) return;
                }

                SetSessionStatus(SessionStatus.SessionEstablished);
                PublishSessionStartedEvent();
            }
        }

        /// <summary>
        /// Success counts down toward establishment; failure records the error, fails startup and
        /// stops the session asynchronously.
        /// </summary>
        private void HandleAikAuthorization(RdpAuthStatus status, RequestGuid guid,
                                            ErrorInfo errorInfo)
        {
            if (status == RdpAuthStatus.Success)
            {
                logger.Debug("AIK authorization succeeded.");
                TryTransitionToSessionEstablished();
            }
            else
            {
                var failureInfo = new SessionFailureInfo(guid, errorInfo);
                FailToStart(failureInfo);
                logger.Warning("AIK authorization failed. " +
                               "Proceeding to terminate session.{0}", errorInfo);
                Stop(AbstractSession.StopOption.ASYNC);
            }
        }

        /// <summary>
        /// Decrements under mutex and waits while authorizations remain; at zero it moves from in
        /// progress to established and publishes the started event once, doing nothing if startup
        /// already failed or was cancelled.
        /// </summary>
        private void TryTransitionToSessionEstablished()
        {
            lock (mutex)
            {
                --sessionStartAuthSuccessCountDown;
                if (sessionStartAuthSuccessCountDown > 0) return;
            }

            if (
                !this.TestAndSetSessionStatus(SessionStatus.SessionInProgress,
                                              SessionStatus.SessionEstablished))
            {
                return;
            }

            PublishSessionStartedEvent();
        }

        /// <summary>
        /// Publishes SessionStartupFailure as the last event. A connection failure carries
        /// errorInfo's fields, or ErrConnecting, UNCLASSIFIED and the result text when errorInfo is
        /// null; a cancelled start gets a bare event. The guid comes from any recorded failure.
        /// </summary>
        private void FailToStart(bool wasInProgress, string error,
                                 ErrorInfo errorInfo = null)
        {
            logger.Info("Failed to start session {0}", error);

            EventImpl eventObj;
            if (wasInProgress)
            {
                if (errorInfo == null)
                {
                    eventObj = AdminEventsUtil.CreateSessionStatusEvent(
                        GetAdminSchema(), SessionStartupFailure,
                        ErrorInfoSource,
                        ErrConnecting,
                        "UNCLASSIFIED",
                        error,
                        null,
                        sessionFailureInfo?.Guid);
                }
                else
                {
                    eventObj = AdminEventsUtil.CreateSessionStatusEvent(
                        GetAdminSchema(), SessionStartupFailure,
                        errorInfo.source(),
                        errorInfo.code(),
                        errorInfo.category(),
                        errorInfo.message(),
                        errorInfo.subcategory(),
                        sessionFailureInfo?.Guid);
                }
            }
            else
            {
                    eventObj = AdminEventsUtil.CreateSessionStatusEvent(
                                                        GetAdminSchema(), SessionStartupFailure, sessionFailureInfo?.Guid);   
            }
            OnLastEvent(eventObj);
        }

        /// <summary>
        /// Publishes SessionStartupFailure as the last event, with the given error fields and guid.
        /// </summary>
        private void
            FailToStart(ErrorInfo errorInfo, RequestGuid guid)
        {
            logger.Error("Failed to start session. RequestId: {0}. {1}", guid, errorInfo);
            EventImpl eventObj;
            eventObj = AdminEventsUtil.CreateSessionStatusEvent(
                GetAdminSchema(), SessionStartupFailure,
                errorInfo.source(),
                errorInfo.code(),
                errorInfo.category(),
                errorInfo.message(),
                errorInfo.subcategory(),
                guid);
            OnLastEvent(eventObj);
        }

        /// <summary>
        /// Moves an in-progress session to stopped and keeps the first failure. An established
        /// session only records the failure, which ConnectionTerminated later reports; the
        /// startup-failure event goes out only when the session was in progress.
        /// </summary>
        private void FailToStart(SessionFailureInfo failureInfo)
        {
            var status = TestAndSwapSessionStatus(SessionStatus.SessionInProgress,
                                                  SessionStatus.SessionStopped);
            if (status != SessionStatus.SessionInProgress &&
                status != SessionStatus.SessionEstablished)
            {
                return;
            }

            lock (mutex)
            {
                if (sessionFailureInfo != null)
                {
                    return;
                }
                sessionFailureInfo = failureInfo;
            }

            // Reached for an established session too, which stops here after the failure was
            // recorded.
            if (status != SessionStatus.SessionInProgress) return;
            FailToStart(failureInfo.ErrorInfo, failureInfo.Guid);
        }

        /// <summary>
        /// On any failure other than AuthServiceOpenFailure or AuthFailure, an authorization-status
        /// event is published here. Those two are skipped, which implies the authorizer reports
        /// them itself. A session-identity failure also fails startup, and then the session is
        /// stopped.
        /// </summary>
        private void HandleSingleStepAuthorization(SingleStepAuthStatus status,
                                                   CorrelationID correlationId,
                                                   UserHandleImpl identity,
                                                   RequestGuid guid)
        {
            // Success goes down the same path as a separate authorization request.
            if (status == SingleStepAuthStatus.AuthSuccess)
            {
                HandleAuthorizationSuccess(correlationId, identity);
                return;
            }

            var errorInfo = GetSingleStepAuthError(status);

            switch (status)
            {
                case SingleStepAuthStatus.AuthServiceOpenFailure:
                case SingleStepAuthStatus.AuthFailure:
                    break;

                default:
                    var eventObj = CreateAuthFailureEvent(correlationId, errorInfo, guid);
                    if (eventObj != null)
                    {
                        eventPublisher.PublishEvent(eventObj);
                    }

                    break;
            }

            // The status is read before FailToStart, which may move SessionInProgress to
            // SessionStopped; Stop runs only when this call made that move. The suffix is added
            // after any auth-status event was built, so only the startup failure carries it.
            if (correlationId.Equals(sessionOptions.SessionIdentityCorrelationId))
            {
                errorInfo.setMessage(errorInfo.message() + " (Session Identity)");
                var wasInProgress = Status() == SessionStatus.SessionInProgress;
                FailToStart(new SessionFailureInfo(guid, errorInfo));
                if (wasInProgress && Status() == SessionStatus.SessionStopped)
                {
                    Stop(AbstractSession.StopOption.ASYNC);
                }
            }

            // Runs for every failed status. For the session identity on an already established
            // session this cancels its work and stops; a session just moved to SessionStopped
            // returns there early.
            HandleAuthorizationFailure(correlationId, identity, guid);
        }

        /// <summary>
        /// Publishes the event and stops the event manager in one step, then wakes threads waiting
        /// on mutex; null is ignored.
        /// </summary>
        private void OnLastEvent(EventImpl eventObj)
        {
            lock (mutex)
            {
                if (eventObj != null)
                {
                    eventManager.PublishAndStop(eventObj);
                    Monitor.PulseAll(mutex);
                }
            }
        }

        /// <summary>
        /// Publishes without stopping the event manager and wakes any thread blocked in Start.
        /// </summary>
        private void OnConnectionEvent(EventImpl eventObj)
        {
            lock (mutex)
            {
                if (eventObj != null)
                {
                    logger.Verbose("Publishing event: {0}", eventObj);
                    eventPublisher.PublishEvent(eventObj);
                    Monitor.PulseAll(mutex);
                }
            }
        }

        /// <summary>
        /// Down and up notify the cluster handler, the service connection controller and the RDP
        /// auth manager, in that order.
        /// </summary>
        private void HandleRouteChange(uint serviceCode, bool isDown, ConnectionContext connectionCtx)
        {
            logger.Info("Received ErrorComm Service Code {0} {1} {2}", serviceCode, isDown ? "Down" : "Up", connectionCtx);
            if (isDown)
            {
                clusterServiceHandler.RouteDown(connectionCtx, serviceCode);
                this.serviceConnectionController.RemoveServiceCodeOnConnection(connectionCtx, serviceCode);
                rdpAuthManager.RouteDown(connectionCtx, serviceCode);
            }
            else
            {
                clusterServiceHandler.RouteUp(connectionCtx, serviceCode);
                this.serviceConnectionController.AddServiceCodeOnConnection(connectionCtx, serviceCode);
                rdpAuthManager.RouteUp(connectionCtx, serviceCode);
            }
        }

        /// <summary>
        /// Recognized only for one service code and one option type and misc value, all compared
        /// with fixed constants; a match decodes the payload as route entries, where route status 0
        /// marks the service down.
        /// </summary>
        private bool ProcessRouteChangeErrorComm(MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx)
        {
            if (prolog.ServiceCode != 9)
            {
                return false;
            }

            var itr = prolog.OptionsIterator();
            while (itr.MoveNext())
            {
                try
                {
                    // A non-raw option throws InvalidCastException, which is logged, and the scan
                    // moves on to the next option.
                    var rawOption = (RawOption)itr.Current;
                    if (rawOption.type() != 2049)
                    {
                        continue;
                    }
                    try
                    {
                        var miscValue = new MessageOptionMiscValue(rawOption);
                        if (miscValue.miscValue() == -2189)
                        {
                            RouteMessageIterator ritr = new RouteMessageIterator(new ByteBufferInputStream(payload));

                            while (ritr.next())
                            {
                                this.HandleRouteChange(ritr.serviceCode(), ritr.routeStatus() == 0, ctx);
                            }
                            // Returns after the first matching option; a decoding IOException is
                            // logged and the scan continues, and routes already handled before the
                            // error stay applied.
                            return true;
                        }
                    }
                    catch (IOException e)
                    {
                        logger.Verbose("Service Status Message Could not be decoded", e);
                    }
                }
                catch (InvalidCastException e)
                {
                    logger.Warning("Bad options in message", e);
                }
            }
            // No matching option, so HandleOutOfBandMessage reports the message as unhandled.
            return false;
        }

        /// <summary>
        /// Called once per authorization on a new connection; the counter goes 2 to 1, then 0, and
        /// only the last call activates the connection, and only if it is still up.
        /// </summary>
        private void ConnectionUpAuthorizationDone(ConnectionContext ctx,
                                                   JaltetraAtomicInteger numPendingAuthorizations)
        {
            if (numPendingAuthorizations.decrementAndGet() > 0)
            {
                // An authorization is still in progress
                return;
            }
            if (platformProxy.IsConnectionUp(ctx))
            {
                // Activation order: service manager, cluster handler, service connection
                // controller, then subscriptions.
                serviceManager.ConnectionActive(ctx);

                if (clusterServiceHandler != null)
                {
                    clusterServiceHandler.OnConnectionUp(ctx);
                }

                this.serviceConnectionController.AddConnection(ctx);
                this.subscriptionManager.ConnectionUp(ctx);
            }
        }

        /// <summary>
        /// An established session is stopped here, and its managers are stopped on the async
        /// dispatcher since Stop never ran; a stopping session only moves to stopped. Other
        /// statuses publish nothing.
        /// </summary>
        private void ConnectionTerminated()
        {
            bool sessionStopped = this.TestAndSetSessionStatus(SessionStatus.SessionEstablished, SessionStatus.SessionStopped);
            bool managersStopping = this.TestAndSetSessionStatus(SessionStatus.SessionStopping,
                                                                 SessionStatus.SessionStopped);
            if (sessionStopped || managersStopping)
            {
                if (sessionStopped)
                {
                    asyncDispatcher.Dispatch(StopManagers);
                }

                EventImpl eventObj;
                // A recorded failure turns the terminated event into one carrying that error and
                // guid.
                if (sessionFailureInfo != null)
                {
                    ErrorInfo errorInfo = sessionFailureInfo.ErrorInfo;
                    eventObj = AdminEventsUtil.CreateSessionStatusEvent(
                        GetAdminSchema(), Names.SessionTerminated,
                        errorInfo.source(), errorInfo.code(), errorInfo.category(),
                        errorInfo.message(), errorInfo.subcategory(),
                        sessionFailureInfo.Guid);
                }
                else
                {
                    eventObj = AdminEventsUtil.CreateSessionStatusEvent(
                        GetAdminSchema(), SessionTerminated);
                }

                logger.Info("Session terminated, last connection dropped.");
                OnLastEvent(eventObj);
            }
        }

        /// <summary>
        /// Platform controller callback: up, down and terminated go to their handlers, and other
        /// statuses are only logged.
        /// </summary>
        private void ConnectionStatusChanged(ConnectionContext ctx,
                                             PlatformControllerStatus status,
                                             string description)
        {
            switch (status)
            {
                case PlatformControllerStatus.CONNECTION_UP:
                    ConnectionUp(ctx);
                    break;

                case PlatformControllerStatus.CONNECTION_DOWN:
                    ConnectionDown(ctx, description);
                    break;

                case PlatformControllerStatus.CONNECTION_TERMINATED:
                    ConnectionTerminated();
                    break;

                default:
                    logger.Verbose("ConnectionStatusChanged unhandled Status: {0} for connection {1} with description {2}", status, ctx, description);
                    break;
            }
        }

        /// <summary>
        /// The registry returns -1 for an id already present; every request path calls this before
        /// sending, so a duplicate fails before any work starts.
        /// </summary>
        private void RegisterCorrelationId(CorrelationID correlationId, CorrelationCanceler userData)
        {
            if (correlationRegistry.AddEntry(correlationId, userData) == -1)
            {
                String errorMessage = String.Format("Duplicate correlation Id: {0}", correlationId);
                logger.Warning(errorMessage);
                throw new DuplicateCorrelationIDException(errorMessage);
            }
        }

        /// <summary>
        /// The local address of any connection, used as the IP hint for token and authorization
        /// requests.
        /// </summary>
        private IPAddress GetIpAddressHint()
        {
            return platformProxy.GetLocalAddress(ConnectionContext.Any).Address;
        }

        /// <summary>
        /// Builds an AuthorizationFailure message shaped by the //jaltetra/apiauth schema, with the
        /// error under "reason". Returns null if the schema lacks either definition, and the caller
        /// then publishes nothing.
        /// </summary>
        private EventImpl CreateAuthFailureEvent(CorrelationID correlationId,
            ErrorInfo errorInfo,
            RequestGuid guid)
        {
            // Names of the reason element's fields, filled below from errorInfo.
            const String Reason = "reason";
            Name reasonAttrName = Name.GetName(Reason);
            const String Source = "source";
            Name sourceAttrName = Name.GetName(Source);
            const String Category = "category";
            Name categoryAttrName = Name.GetName(Category);
            const String SubCategory = "subcategory";
            Name subCategoryAttrName = Name.GetName(SubCategory);
            const String Code = "code";
            Name codeAttrName = Name.GetName(Code);
            const String Message = "message";
            Name messageAttrName = Name.GetName(Message);

            // Looks up the failure definition in the response type of the auth service's
            // authorization operation.
            SchemaElementDefinitionImpl definition = this.GetService("//jaltetra/apiauth")
                .AuthOperationImpl.ResponseElementDefinition().typeImpl().findDefinitionByNameImpl(AuthorizationFailure);

            if (definition == null)
            {
                logger.Error("{0} not found in auth service", AuthorizationFailure);
                return null;
            }

            var messageTemplate = ElementImplFactory.createField(definition, false);
            ElementImpl msgReason = null;
            try
            {
                // A template without the reason element leaves no event to build, so null is
                // returned.
                msgReason = messageTemplate.elementImpl(reasonAttrName);
            }
            catch (NotFoundException ex)
            {
                logger.Error(string.Empty, ex);
                return null;
            }
            msgReason.SetElement(sourceAttrName, errorInfo.source());
            msgReason.SetElement(categoryAttrName, errorInfo.category());
            msgReason.SetElement(subCategoryAttrName, errorInfo.subcategory());
            msgReason.SetElement(codeAttrName, errorInfo.code());
            msgReason.SetElement(messageAttrName, errorInfo.message());

            // The guid goes in as a string or null, and the last argument is an empty string.
            MessageImpl authFailureMessage = new MessageImpl(messageTemplate,
                                                             correlationId,
                                                             guid != null
                                                                 ? guid.ToString()
                                                                 : null, "");
            // One message wrapped as an authorization status event.
            return new SimpleEventImpl(Event.EventType.AUTHORIZATION_STATUS,
                                       new List<MessageImpl> {authFailureMessage});
        }
    }
}
