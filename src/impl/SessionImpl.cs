using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using Talrotrolp.Bravelor.impl;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.intf;
using Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    ///   Session - This class is the primary class used to interact with the
    ///   API. It contains an Event queue to which it delivers
    ///   events.
    /// </summary>
    internal class SessionImpl
    {
        private const string s_source = "Session";
        protected const int ERR_INTERNAL_ERROR = 1000;
        protected const int ERR_CONNECTING = 1001;
        private const int ERR_INVALIDARG_CLASS = 131072;
        public const int ERR_ILLEGAL_ARG = 131074;
        public const int ERR_ILLEGAL_STATE = 131081;
        private const int DEFAULT_BUFFER_SIZE = 4096;

        public SessionImpl(SessionOptionsImpl sessionOptions)
        :this(sessionOptions, null, null) //$NON-NLS-1$
        {
        }

        public SessionImpl(SessionOptionsImpl sessionOptions, SessionEventHandler handler)
            :this(sessionOptions, handler, null) //$NON-NLS-1$
        {
        }

        public SessionImpl(SessionOptionsImpl sessionOptions, SessionEventHandler handler, IEventDispatcher dispatcher)
            :this(sessionOptions, handler, dispatcher, new DefaultPlatformProxyFactory()) //$NON-NLS-1$
        {
        }

        public SessionImpl(SessionOptionsImpl sessionOptions, SessionEventHandler handler, IEventDispatcher dispatcher, PlatformProxyFactory factory)
            :this(sessionOptions, handler, dispatcher, defaultSubscriberConfig(sessionOptions), factory, new DefaultServiceManagerFactory()) //$NON-NLS-1$
        {
        }


        public SessionImpl(SessionOptionsImpl                sessionOptions,
                           SessionEventHandler               handler,
                           IEventDispatcher                  dispatcher,
                           PlatformProxy.Config              platformConfig,
                           PlatformProxyFactory              platformProxyFactory,
                           ServiceManagerFactory             serviceManagerFactory)
            : this( sessionOptions
                  , handler
                  , dispatcher
                  , platformConfig
                  , platformProxyFactory
                  , new DefaultSessionEventManagerFactory()
                  , serviceManagerFactory
                  , new DefaultSubscriptionManagerFactory())
        {
        }

        public SessionImpl(SessionOptionsImpl sessionOptions,
                           SessionEventHandler handler,
                           IEventDispatcher dispatcher,
                           PlatformProxy.Config platformConfig,
                           PlatformProxyFactory platformProxyFactory,
                           SessionEventManagerFactory eventManagerFactory,
                           ServiceManagerFactory serviceManagerFactory,
                           SubscriptionManagerFactory subscriptionManagerFactory)
        {	
            d_sessionOptions = sessionOptions;
            d_eventHandler = handler;
            d_correlationRegistry = new CorrelationRegistry();
            d_identityRegistry = new UserHandleRegistry();
            d_sessionId = s_sessionIdGenerator.incrementAndGet();
            d_eventHandlerInProgress = Thread.AllocateDataSlot();
            d_numEventHandlerCallsInProgress = 0;
            d_sessionStatus = SessionStatus.SESSION_CLOSED;
            bool isProvider = platformConfig.productType() == ProductType.PUBLISHER;
            d_logger = (isProvider
                ? Logger.getLogger("bravelor.ProvoderSession." + d_sessionId)
                : Logger.getLogger("bravelor.Session." + d_sessionId));
            d_logger.info(UserAgentInfo.getUserAgentInfo());
            d_logger.info(d_sessionOptions.ToString());
            List<ConnectionConfig> connectionConfigList = new List<ConnectionConfig>();
            SessionOptions.ServerAddress[] servers = d_sessionOptions.serverAddresses();
            int nServers = servers.Length;
            // DAPI mode supports only one host, so only the first address is used and the rest are
            // ignored after the warning. If the address list is empty, nServers is zero and no
            // connection config is built.
            if (d_sessionOptions.clientMode()
                    == SessionOptions.ClientModeType.DAPI
                && nServers > 1) {
                d_logger.warning(
                        string.Format(
                                "Multiple hosts are not supported for DAPI mode. Using host {0}",
                                servers[0]));
                nServers = 1;
            }

            int inactivityTime = d_sessionOptions.keepAliveInactivityTime();
            int responseTimeout = d_sessionOptions.keepAliveResponseTimeout();
            int ivl = SessionUtil.s_keepAliveRecvInterval;
            // A receive interval of zero leaves both option values as configured.
            if (ivl != 0) {
                // Clamp keep-alive to the receive interval: with an interval of 10 seconds, an
                // inactivity time of 20000 ms becomes 10000 ms. The interval is in seconds and the
                // options are in milliseconds, so a larger configured value is capped and a
                // smaller one is kept.
                if (ivl * 1000 < inactivityTime) { 
                    inactivityTime = ivl * 1000;
                }
                // The response timeout is capped at a quarter of the receive interval in
                // milliseconds: an interval of 10 seconds caps it at 2500 ms. Integer division
                // truncates, so intervals of 1 second give 250 ms.
                if (ivl * 1000 / 4 < responseTimeout) {
                    responseTimeout = ivl * 1000 / 4;
                }
            }

            // One connection config per server address, all sharing the same keep-alive timing and
            // write watermark, so failover between servers behaves the same on each.
            for (int i = 0; i < nServers; ++i) {
                ConnectionConfig cfg = new ConnectionConfig();
                cfg.ServerAddress = servers[i];
                cfg.KeepAliveInactivityTime = inactivityTime;
                cfg.KeepAliveResponseTimeout = responseTimeout;
                cfg.KeepAliveInactivityRetries = 1;
                cfg.KeepAliveSendIntervalSecs = platformConfig.defaultKeepAliveSendIntervalSecs();
                cfg.KeepAliveRecvIntervalSecs = platformConfig.defaultKeepAliveRecvIntervalSecs();
                cfg.WriteHighWatermark = d_sessionOptions.writeHighWatermark();
                connectionConfigList.Add(cfg);
            }
            
            d_platformProxy = platformProxyFactory.createPlatformProxy(platformConfig
                                                               , connectionConfigList
                                                               , new PlatformProxy.OutOfBandMsgCallback(onConsumerConnectionOutofBandMessage)
                                                               , d_sessionId);

            // The admin schema must be loaded before the event manager, request manager and
            // subscription manager are built, since each of them is handed getAdminSchema(). On
            // failure the constructor throws, leaving no usable session.
            if(!AdminEventsUtil.loadAdminDataDictionary())
            {
                getLogger().error("Failed to load admin schema");
                throw new System.SystemException("Failed to load admin schema");
            }
            // A ProxyEventHandler wraps the user handler only when one was given. With no handler,
            // events are read through nextEvent or tryNextEvent instead.
            d_eventManager = eventManagerFactory.createSessionEventManager(
                    d_eventHandler != null
                        ? new ProxyEventHandler(this)
                        : null,
                    dispatcher,
                    d_sessionOptions,
                    getAdminSchema(),
                    d_sessionId);
            // The forced generic publisher is taken here, once, and shared by the request,
            // service, token and authorization managers, so all of them publish through the same
            // instance.
            d_eventPublisher = d_eventManager.genericEventPublisherForced();
            d_requestProvider = new RequestProviderImpl(d_platformProxy, d_sessionId);
            d_requestManager = new RequestManager(d_requestProvider,
                                                  getAdminSchema(),
                                                  d_eventPublisher,
                                                  d_sessionId);
            d_serviceManager = serviceManagerFactory.createServiceManager(d_platformProxy,
                                                          d_requestProvider,
                                                          d_eventPublisher,
                                                          d_sessionId);

            d_subscriptionManager = subscriptionManagerFactory.createSubscriptionManager(
                d_sessionOptions,
                getAdminSchema(),
                d_eventManager.subscriptionEventPublisherForced(),
                d_eventManager.subscriptionEventPublisher(),
                d_serviceManager,
                d_requestProvider,
                d_sessionId);
            d_tokenGenerator = new TokenGenerator(d_requestProvider,
                                                  d_eventPublisher,
                                                  d_sessionId);
            d_authorizationManager = new AuthorizationManager(d_platformProxy,
                                                              d_identityRegistry,
                                                              d_requestProvider,
                                                              d_tokenGenerator,
                                                              d_eventPublisher,
                                                              d_sessionOptions.isCompat33x(),
                                                              d_sessionId);
            d_platformController = new PlatformController(d_platformProxy,
                    d_sessionOptions.connectTimeout(),
                    d_sessionOptions.reconnectionInterval(),
                    d_sessionOptions.AutoRestartOnDisconnection(),
                    d_sessionOptions.numStartAttempts(), 
                    d_sessionId);
            // The listener is added last, after every manager it calls into has been created, so a
            // status callback never sees a half-built session.
            d_platformController.addListner(new PlatformController.ConnectionStatusCallback(
                                                        connectionStatusChanged));
            // Both counters start at zero: no failover is pending and no primary connection has
            // been seen yet.
            d_pendingFailover = new JaltetraAtomicInteger(0);
            d_primaryExists = new JaltetraAtomicInteger(0);
        }
        
        /// <summary>
        ///  Start the SessionImpl and establish the connection to the
        ///  API Services.
        /// </summary>
        /// <returns> True if Started successfully. False if failed to connect</returns>
        public bool start()
        {
            // A false result means the session was not closed, or the event manager or platform
            // controller failed to start. In that case no wait is attempted.
            if(!startAsyncImpl())
            {
                return false;
            }
            lock(this)
            {
                // Block until the start continuation or the admin-service callback moves the
                // status out of SESSION_INPROGRESS. Both paths end in onLastEvent or
                // onConnectionEvent, which call PulseAll to wake this wait.
                while (d_sessionStatus == SessionStatus.SESSION_INPROGRESS)
                {
                    System.Threading.Monitor.Wait(this);
                }

                d_logger.log(TraceLevel.Info,"Start returning with SessionStatus " + d_sessionStatus);
                // Only SESSION_ESTABLISHED counts as success; SESSION_STOPPED after a startup
                // failure returns false.
                return d_sessionStatus == SessionStatus.SESSION_ESTABLISHED;
            }

        }

        /// <summary>
        ///  Start the SessionImpl and establish the connection to the
        ///  API Services asynchronously. Host resolution, connection and
        ///  authorization will be done in the background.
        /// </summary>
        public virtual void startAsync() 
        {
            if(!startAsyncImpl()) {
                throw new InvalidOperationException("Failed to start Session.");
            }
        }

        private bool startAsyncImpl()
        {
            d_logger.log(TraceLevel.Info, "Starting Session." + d_sessionStatus);
            lock(this)
            {
                // Only a closed session can start. A session that is starting, running or stopped
                // is refused, so a stopped session cannot be restarted.
                if(SessionStatus.SESSION_CLOSED != d_sessionStatus)
                {
                    d_logger.log(TraceLevel.Info, "Session is starting or started" + d_sessionStatus);
                    return false;
                }

                // The status is set before the event manager and controller start, so a second
                // concurrent start sees SESSION_INPROGRESS and returns false. If either start then
                // fails, the status stays SESSION_INPROGRESS.
                d_sessionStatus = SessionStatus.SESSION_INPROGRESS;

                if(!d_eventManager.start())
                {
                    return false;
                }
                return d_platformController.start(new PlatformController.StartContinuationCallback(
                                        onStartContinuation))
                                            == PlatformController.StartRet.START_SUCCESS;

            }

        }



        /// <summary>
        ///   Stop this Session
        /// </summary>
        /// <remarks>
        ///  This method will cause a SESSION_TERMINATED
        ///  to be delivered. The Session cannot be restarted once it
        ///  has been stopped
        /// </remarks>
        public void stop()
        {
            // Plain stop waits for event handler calls to finish before stopping the event
            // manager.
            stop(AbstractSession.StopOption.SYNC);
        }

        public void stop(AbstractSession.StopOption stopOption)
        {
            d_logger.log(TraceLevel.Info, "Stopping Session." + d_sessionStatus);

            // serviceManager has to be stopped before stopImpl is called
            // to avoid the processing of requests sent from the e-inited session.
            lock (this) {
                // The platform controller and service manager are stopped under the session lock
                // before stopImpl runs.
                d_platformController.stop();
                d_serviceManager.stop();
            }
            stopImpl(stopOption);

            // The slot is true only on a thread that is currently inside the user event handler.
            Object isCurHandlerThread = Thread.GetData(d_eventHandlerInProgress);
            // The wait is skipped when stop is called from inside the event handler. Otherwise
            // that handler call would wait for its own count to reach zero and never return.
            if ( stopOption == AbstractSession.StopOption.SYNC
              && (isCurHandlerThread == null || !(Boolean)isCurHandlerThread)) {
                lock(this) {
                    // ProxyEventHandler decrements this count and calls PulseAll when it reaches
                    // zero.
                    while (d_numEventHandlerCallsInProgress > 0) {
                        System.Threading.Monitor.Wait(this);
                    }
                }
            }
            d_eventManager.stop(stopOption);        }

        /// <summary>
        /// Hook for subclasses, called after the controller and service manager are stopped and
        /// before waiting for handlers. The base version does nothing.
        /// </summary>
        protected virtual void stopImpl(AbstractSession.StopOption stopOption)
        {
        }

        /// <summary>
        ///   Change the d_sessionStatus efficiently
        /// </summary>
        private void setSessionStatus(SessionStatus status)
        {
            lock(this)
            {
                d_sessionStatus = status;
            }
        }

        /// <summary>
        ///   Test the current session status with the specified value and
        ///   change if they are the same
        /// </summary>
        /// <param name="compare">
        /// </param>
        /// <param name="value">
        /// </param>
        protected bool testAndSetSessionStatus(SessionStatus compare,
                                                SessionStatus value)
        {
            lock(this)
            {
                if (d_sessionStatus == compare)
                {
                    d_sessionStatus = value;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        ///   Return the current status of this session
        /// </summary>
        public virtual SessionStatus status()
        {
            lock(this)
            {
                return d_sessionStatus;
            }
        }

        /// <summary>
        ///   Read the next event for this SessionImpl.
        /// </summary>
        /// <returns>
        ///  The next event. This method will block if there are no events.
        /// </returns>
        /// <remarks>
        ///   Empty events will never be returned.
        /// </remarks>
        /// <exception cref="System.InvalidOperationException"> </exception>

        public Event nextEvent()
        {
            return nextEvent(0);
        }

        /// <summary>
        ///  Wait for the next event from this Session for up to the
        ///  specified timeout.
        /// </summary>
        /// <param name="timeout"> The timeout in milliseconds to wait for a message.
        /// </param>
        /// <returns>
        ///   Th next Event or null when timeout occurs
        /// </returns>
        /// <exception cref="System.InvalidOperationException">
        /// </exception>
        public Event nextEvent(long timeoutMillis)
        {
            // Pulling events is refused when a handler was given, because events are then
            // delivered to the handler.
            if (d_eventHandler != null)
            {
                throw new System.InvalidOperationException(
                        "nextEvent cannot be used in conjunction with a event handler.");
            }
            return d_eventManager.nextEvent(timeoutMillis);
        }

        /// <summary>
        ///   Attempt to read the next event for this Session.
        /// </summary>
        /// <returns> The next event. Returns null if there is no event available</returns>
        /// <remarks> Empty event will never be returned.
        /// </remarks>
        /// <exception cref="System.InvalidOperationException">
        /// </exception>
        public Event tryNextEvent()
        {
            if (d_eventHandler != null)
            {
                throw new System.InvalidOperationException(
                        "tryNextEvent cannot be used in conjunction with a event handler");
            }
            return d_eventManager.tryNextEvent();
        }

        /// <summary>
        ///   Convenience method for openService(name, result) without waiting
        ///   for the SERVICE_OPENED message
        /// </summary>
        /// <remarks>
        ///  This method does not wait till the Service if open to return.
        /// </remarks>
        public void openServiceAsync(String serviceName, CorrelationID correlationId)
        {
            // The correlation id is registered before the open is issued, so a duplicate id fails
            // before any request goes out. The completion callback removes the entry whatever the
            // result.
            if(status() != SessionStatus.SESSION_ESTABLISHED)
            {
                throw new System.InvalidOperationException("Session Not Started");
            }
            if (0 != d_correlationRegistry.addEntry(correlationId, d_serviceManager.correlationCanceler())) {
                throw new DuplicateCorrelationIDException("Non unique correlation Id: " + correlationId);
            }

            d_serviceManager.openService(serviceName,correlationId, new AnonymousOpenServiceCompletionCbAsync(this,correlationId));
        }

         /// <summary>
         /// Completion for openServiceAsync: it only releases the correlation id; the outcome
         /// reaches the user through events.
         /// </summary>
         private class AnonymousOpenServiceCompletionCbAsync : ServiceManager_Types.CompletionCallback
         {
             private SessionImpl d_instance;
             private CorrelationID d_cid;

             public AnonymousOpenServiceCompletionCbAsync(SessionImpl instance, CorrelationID correlationID)
             {
                 d_instance = instance;
                 d_cid = correlationID;
             }
             public void  onComplete(DetailedResult result, ServiceImpl service)
             {
                 d_instance.d_correlationRegistry.removeEntry(d_cid);
             }
         }

        /// <summary>
        ///   Generate a token for the given correlation id.
        /// </summary>
        /// <param name="correlationId"> The unique numeric identifier of the token request.
        /// </param>
        /// <returns>
        ///   CorrelationID
        /// </returns>
        public CorrelationID generateToken(CorrelationID correlationId,
                                            EventQueueImpl eventQueue) {
            if(status() != SessionStatus.SESSION_ESTABLISHED)
            {
                throw new System.InvalidOperationException("Session Not Started");
            }
            if (Logger.isLoggable(TraceLevel.Verbose)) {
                getLogger().verbose("Requested to generate token for : " + correlationId);
            }
            // Under protocol V3 the token generator expects one token per configured server
            // address.
            if (d_platformProxy.protocolMode()
                    == PlatformProxy.ProtocolMode.PROTOCOL_V3) {
                d_tokenGenerator.setNumTokens(
                        d_sessionOptions.serverAddresses().Length);
            }
            // Cancelling this id deregisters it from the request's own event queue and forwards
            // the cancel to the token generator.
            CorrelationCanceler customCanceller = new TokenRequestCorrelationCanceler(d_tokenGenerator, eventQueue, correlationId);
            if (0 != d_correlationRegistry.addEntry(correlationId,customCanceller)) {
                throw new DuplicateCorrelationIDException(correlationId.ToString());
            }
            if (null != eventQueue) {
                // The event queue can cancel the request through the session. It is deregistered
                // again on completion or cancel.
                eventQueue.RegisterRequest(correlationId, new AnonymousQueueRequetCanceller(this));
            }
            d_tokenGenerator.generateToken(correlationId, eventQueue, d_sessionOptions.authenticationOptions(),
                    d_platformProxy.getLocalAddress(ConnectionContext.primaryConnection()).Address, new TokenGenerationRequestCompletionCallback(this,eventQueue,correlationId));

            return correlationId;
        }

        /// <summary>
        /// Canceler for token requests, holding one correlation id and the optional event queue
        /// that receives the result.
        /// </summary>
        private class TokenRequestCorrelationCanceler : CorrelationCanceler
        {
            private TokenGenerator d_tokenGenerator;
            private EventQueueImpl d_eventQueue;
            private CorrelationID d_cid;
            public TokenRequestCorrelationCanceler(TokenGenerator tokenGenerator, EventQueueImpl eventQueue, CorrelationID cid)
            {
                d_tokenGenerator = tokenGenerator;
                d_eventQueue = eventQueue;
                d_cid = cid;
            }
            public void cancel(IList<CorrelationID> correlators, IList<MessageOption> userOptionsList)
            {
                if (null != d_eventQueue) {
                    d_eventQueue.DeregisterRequest(d_cid);
                }
                d_tokenGenerator.cancel(correlators, userOptionsList);
            }
        }

       /// <summary>
       /// Canceler for ordinary requests. It deregisters the id from the request's event queue when
       /// there is one, then hands the cancel to the request provider.
       /// </summary>
       private class AnonymousCorrelationCanceler : CorrelationCanceler
       {
           private SessionImpl d_instance;
           private EventQueueImpl d_eventQueue;
           private CorrelationID d_cid;

           public AnonymousCorrelationCanceler(SessionImpl instance, EventQueueImpl eventQueue, CorrelationID correlationId)
           {
               d_instance = instance;
               d_eventQueue = eventQueue;
               d_cid = correlationId;
           }
           public void cancel(IList<CorrelationID> correlators, IList<MessageOption> userOptionsList)
           {

               if(d_eventQueue != null) {
                   d_eventQueue.DeregisterRequest(d_cid);
               }
               d_instance.d_requestProvider.correlationCanceler().cancel(correlators, userOptionsList);
           }
        }

        /// <summary>
        /// Lets an event queue cancel a request it holds by calling the session's single-id cancel,
        /// which throws if the session is not established.
        /// </summary>
        private class AnonymousQueueRequetCanceller : RequestCanceller
       {
           private SessionImpl d_instance;

           public AnonymousQueueRequetCanceller(SessionImpl instance)
           {
               d_instance = instance;
           }
           public void cancel(CorrelationID cid)
           {
               d_instance.cancel(cid, null);
           }
        }

        /// <summary>
        /// On completion, the token request's id leaves both the correlation registry and the event
        /// queue, so the id can be reused.
        /// </summary>
        private class TokenGenerationRequestCompletionCallback : RequestCompletionCallback
       {
           private SessionImpl d_instance;
           private EventQueueImpl d_eventQueue;
           private CorrelationID d_cid;
           public TokenGenerationRequestCompletionCallback(SessionImpl instance, EventQueueImpl eventQueue, CorrelationID cid)
           {
               d_instance = instance;
               d_eventQueue = eventQueue;
               d_cid = cid;
           }
           public void onCompletion(CorrelationID cid)
           {
               d_instance.d_correlationRegistry.removeEntry(d_cid);
               if (null != d_eventQueue) {
                   d_eventQueue.DeregisterRequest(d_cid);
               }
           }
        }

         /// <summary>
         /// Completion for the blocking openService. It stores the result in the shared flag and
         /// removes the id before releasing the waiting thread.
         /// </summary>
         private class AnonymousOpenServiceCompletionCb : ServiceManager_Types.CompletionCallback
        {
            private SessionImpl d_instance;
            private Semaphore d_semaphore;
            private CorrelationID d_cid;
            private VolatileBoolean d_result;

            public AnonymousOpenServiceCompletionCb(SessionImpl instance, Semaphore semaphore, CorrelationID cid, VolatileBoolean result)
            {
                d_instance = instance;
                d_semaphore = semaphore;
                d_cid = cid;
                d_result = result;
            }
            public void onComplete(DetailedResult result, ServiceImpl service)
            {
                // The flag is written before the semaphore is released, so the waiting thread
                // reads the final result after WaitOne returns.
                d_result.d_value = !result.isFailure();
                d_instance.d_correlationRegistry.removeEntry(d_cid);
                d_semaphore.Release();
            }
        }

       ///<summary>
       /// To be used in onComplete callback when a reference to an outer class might
       /// become dangling.
       ///</summary>
       public class VolatileBoolean
       {
           public volatile Boolean d_value;
           public VolatileBoolean(Boolean v)
           {
               d_value = v;
           }
       }

        /// <summary>
        ///   Convenience method which will open a service and wait for it
        ///  to be available. Return result of open service
        /// </summary>
        public ServiceImpl openService(String serviceName,
                                        CorrelationID correlationId)
        {
            if(status() != SessionStatus.SESSION_ESTABLISHED)
            {
                throw new System.InvalidOperationException("Session Not Started");
            }
            if (0 != d_correlationRegistry.addEntry(correlationId, d_serviceManager.correlationCanceler())) {
                throw new DuplicateCorrelationIDException("Non unique correlation Id: " + correlationId);
            }

            VolatileBoolean opened = new VolatileBoolean(false);

            // The semaphore starts at zero with a maximum of one, so WaitOne blocks until the
            // completion callback releases it once.
            Semaphore semaphore = new Semaphore(0, 1);

            d_serviceManager.openService(serviceName, correlationId,
                    new AnonymousOpenServiceCompletionCb(this, semaphore, correlationId, opened));

            // This waits with no timeout. If the completion callback never runs, the calling
            // thread stays blocked.
            semaphore.WaitOne();

            // On a failed open, null is returned rather than an exception.
            if (!opened.d_value){
                return null;
            }
            return getService(serviceName);
        }

        /// <summary>
        ///   Return the service identified by the given service name if
        ///   openService has already been called on this service and the
        ///   service is available and null otherwise.
        /// </summary>

        public ServiceImpl getService(String serviceName)
        {
            return d_serviceManager.getService(serviceName);
        }

        /// <summary>
        ///  Subscribe for a list of subscriptions.
        /// </summary>
        /// <param name="identity">
        ///       User Handle for multiplexing.
        /// </param>
        /// <param name="userOptions">User Options
        /// </param>
        /// <returns>
        /// None.
        /// </returns>

        public void subscribe(IList<Subscription> subscriptionList,
                              UserHandleImpl identity,
                              String userOptions)
        {
            if(status() != SessionStatus.SESSION_ESTABLISHED)
            {
                throw new System.InvalidOperationException("Session Not Started");
            }
            // An empty list is refused in the same way as a null one.
            if (null == subscriptionList || subscriptionList.Count <= 0) {
            throw new System.ArgumentException("Null subscription list."); //$NON-NLS-1$
             }
            // All correlation ids are reserved before the subscribe is sent. A duplicate anywhere
            // in the list fails the whole call before anything is subscribed.
            addCorrelators(subscriptionList, identity, userOptions);
            d_subscriptionManager.subscribe(subscriptionList, identity, userOptions, new AnonymousSubscriptionStatusCallback(this));
        }

        /// <summary>
        /// On a subscription failure, its correlation id is released so it can be reused.
        /// </summary>
        private class AnonymousSubscriptionStatusCallback : SubscriptionStatusCallback
        {
            private SessionImpl d_instance;
            public AnonymousSubscriptionStatusCallback(SessionImpl instance)
            {
                d_instance = instance;
            }
            public void onFailure(CorrelationID cid)
            {
                d_instance.d_correlationRegistry.removeEntry(cid);
            }
        }

        /// <summary>
        /// Registers the whole batch under one write lock, so the duplicate check and the insert of
        /// each id see a consistent registry.
        /// </summary>
        private void addCorrelators(IList<Subscription> srcSubsList,
                       UserHandleImpl identity,
                       String   userOptions){

            int numSubServices = srcSubsList.Count;
            int idx = 0;
            d_correlationRegistry.lockWrite();
            try {
                for (; idx < numSubServices; idx++) {
                    CorrelationID cid = srcSubsList[idx].CorrelationID;

                    // A duplicate is detected against ids already registered, including earlier
                    // ids from this same list. With ids [A, B, A], the second A is rejected.
                    if (null != d_correlationRegistry.findEntry_unlocked(cid)) {
                        d_logger.warning(
                                         "Non unique correlation Id: " + cid);
                        throw new DuplicateCorrelationIDException(
                                "Non unique correlation Id: " + cid
                        );
                    }

                    d_correlationRegistry.addEntry_unlocked(cid,
                                                            d_subscriptionManager.correlationCanceler());
                }
            }
            finally {
                // When idx stopped short, an exception left the loop at that index. That entry was
                // never added, so removal starts one below it: a failure at idx 2 removes entries
                // 1 and 0.
                if (idx < numSubServices)
                {
                    --idx;
                    for (; idx >= 0; idx--) {
                        d_correlationRegistry.removeEntry_unlocked(srcSubsList[idx].CorrelationID);
                    }
                }
                // The write lock is released after the rollback, so other threads never see a
                // partially registered batch.
                d_correlationRegistry.unLockWrite();
            }
        }

        /// <summary>
        ///  Create the identity for a new user/application.
        /// </summary>
        /// <returns>
        /// A UserHandle for the new user in memory.
        /// </returns>

        public UserHandleImpl createIdentity()
        {
            return d_identityRegistry.createIdentity();
        }

        /// <summary>
        ///   Resubscribe for the set of subscription list that has been subscribed for before.
        /// </summary>
        /// <param name="userOptions">Optional parameters for resubscription.
        /// </param>
        /// <returns>
        ///  None.
        /// </returns>
        public void resubscribe(IList<Subscription> subscriptionList,
                                String userOptions)
        {
            if(status() != SessionStatus.SESSION_ESTABLISHED)
            {
                throw new System.InvalidOperationException("Session Not Started");
            }
            // Only null is checked here. Emptiness and other list rules are left to the
            // subscription manager.
            if (null == subscriptionList) {
                throw new System.ArgumentException("Null subscriptionList for resubscribe."); //$NON-NLS-1$
            }
            // Subscription list checked for validity in SubscriptionManager.resubscribe.
            d_subscriptionManager.resubscribe(subscriptionList, userOptions);
        }


        /// <summary>
        ///   Get the subscription status of one subscription
        /// </summary>
        public int subscriptionStatus(CorrelationID correlationId)
        {
            // Throws NotFoundException for an id that is not in the subscription registry, rather
            // than returning a status.
            SubscriptionRegistry.SubscriptionRegEntry handle = subscriptionRegistry().findEntry(correlationId);
            if (null != handle) {
                return handle.subscriptionHandle().subscriptionStatus();
            }
            throw new NotFoundException();
        }

        /// <summary>
        /// Return the topic string of the subscription with the correlationId
        /// </summary>
        public string subscriptionString(CorrelationID correlationId) {
            SubscriptionRegistry.SubscriptionRegEntry handle = subscriptionRegistry().findEntry(correlationId);
            if (null != handle) {
                return handle.subscriptionHandle().topicString();
            }
            throw new NotFoundException();
        }

        ///<summary>
        ///  Send the specified request to create a request with the given
        /// operation on the specified service and assigns the provided
        /// correlation id to the request.
        ///</summary>
        ///<exception cref="System.ArgumentException">
        /// </exception>

        public void sendRequest(RequestImpl    request,
                                UserHandleImpl identity,
                                EventQueueImpl eventQueue,
                                CorrelationID  correlationId,
                                String         userOptions)
        {
            if(status() != SessionStatus.SESSION_ESTABLISHED)
            {
                throw new System.InvalidOperationException("Session Not Started");
            }
            // Authorization requests must go through sendAuthorizationRequest, which attaches an
            // identity-aware canceler and completion.
            if (request.operationImpl().isAuthorizationRequest()) {
                throw new InvalidRequestException("Invalid request Use sendAuthorizationRequest for: " + request.operationImpl().Name);
            }
            CorrelationCanceler customCanceller = new AnonymousCorrelationCanceler(this, eventQueue,correlationId);

            // The id is reserved before the request is sent. On a duplicate, nothing is sent and
            // nothing is registered with the queue.
            if (0 != d_correlationRegistry.addEntry(correlationId, customCanceller)) {
                throw new DuplicateCorrelationIDException(correlationId.ToString());
            }
            if (null != eventQueue) {
                eventQueue.RegisterRequest(correlationId, new AnonymousQueueRequetCanceller(this));
            }
            d_requestManager.sendRequest(request, identity, eventQueue,correlationId, userOptions, new AnonymousRequestCompletionCallback(this,eventQueue));
        }

        /// <summary>
        /// Frees the request's correlation id on completion, so the id can be reused after the
        /// final response.
        /// </summary>
        private class AnonymousRequestCompletionCallback : RequestCompletionCallback
       {
           private SessionImpl d_instance;
           private EventQueueImpl d_eventQueue;
           public AnonymousRequestCompletionCallback(SessionImpl instance, EventQueueImpl eventQueue)
           {
               d_instance = instance;
               d_eventQueue = eventQueue;
           }
           public void onCompletion(CorrelationID cid)
           {
               if (null != d_eventQueue) {
                   d_eventQueue.DeregisterRequest(cid);
               }
               d_instance.d_correlationRegistry.removeEntry(cid);
           }
        }

        ///<summary>
        /// Send the specified request to create a request with the given
        /// operation on the AuthorizationService and assigns the provided
        /// correlation id to the request.
        ///</summary>
        ///<exception cref="System.ArgumentException">
        /// </exception>


        public void sendAuthorizationRequest(RequestImpl    request,
                                             UserHandleImpl identity,
                                             EventQueueImpl eventQueue,
                                             CorrelationID  correlationId,
                                             String         userOptions)
        {
            if(status() != SessionStatus.SESSION_ESTABLISHED)
            {
                throw new System.InvalidOperationException("Session Not Started");
            }

            OperationImpl operation = request.operationImpl();
            // Only authorization operations are accepted here; all others must use sendRequest.
            if (!operation.isAuthorizationRequest()) {
                throw new InvalidRequestException("Invalid authorization request." +
                        "Use sendRequest for: " + request.operationImpl().Name);
            }

            CorrelationCanceler customCanceller = new AnonymousCorrelationCancelerAuth(this, eventQueue);
            if (0 != d_correlationRegistry.addEntry(correlationId,customCanceller)) {
                throw new DuplicateCorrelationIDException(correlationId.ToString());
            }
            if (null != eventQueue) {
                eventQueue.RegisterRequest(correlationId, new AnonymousQueueRequetCanceller(this));
            }

            d_authorizationManager.sendAuthorizationRequest(request, identity, correlationId,
                            eventQueue, new AnonymousAuthRequestCompletionCallback(this, eventQueue, identity));
        }

        /// <summary>
        /// Authorization canceler: each id is deregistered from the queue and cancelled in the
        /// authorization manager one at a time.
        /// </summary>
        private class AnonymousCorrelationCancelerAuth : CorrelationCanceler
       {
           private SessionImpl d_instance;
           private EventQueueImpl d_eventQueue;
           public AnonymousCorrelationCancelerAuth(SessionImpl instance,  EventQueueImpl eventQueue)
           {
               d_instance = instance;
               d_eventQueue = eventQueue;
           }
           public void cancel(IList<CorrelationID> correlators, IList<MessageOption> userOptionsList)
           {
               foreach(CorrelationID cid in correlators) {
                   if (null != d_eventQueue) {
                       d_eventQueue.DeregisterRequest(cid);
                   }
                   d_instance.d_authorizationManager.cancelAuthorizationRequest(cid);
               }
           }
        }

        private class AnonymousAuthRequestCompletionCallback : RequestCompletionCallback
       {
           private SessionImpl d_instance;
           private EventQueueImpl d_eventQueue;
           private UserHandleImpl d_identity;
           public AnonymousAuthRequestCompletionCallback(SessionImpl instance, EventQueueImpl eventQueue, UserHandleImpl identity)
           {
               d_instance = instance;
               d_eventQueue = eventQueue;
               d_identity = identity;
           }
           public void onCompletion(CorrelationID cid)
           {
               if (null != d_eventQueue) {
                   d_eventQueue.DeregisterRequest(cid);
               }
               // The correlation id stays registered while the identity is authorized. It is
               // removed only when authorization did not succeed.
               if (d_identity.isAuthorized() == false) {
                    d_instance.d_correlationRegistry.removeEntry(cid);
               }
           }
        }

        /// <summary>
        ///   Cancel a single request. The status will be
        ///   RESPONSE_CANCELED.
        /// </summary>
        public void cancel(CorrelationID correlationId,
                          String userOptions)
        {
            // The single-id form wraps the id in a one-element list.
            if(status() != SessionStatus.SESSION_ESTABLISHED)
            {
                throw new System.InvalidOperationException("Session Not Started");
            }
            List<CorrelationID> correlators = new List<CorrelationID>();
            correlators.Add(correlationId);
            cancel(correlators, userOptions);

        }


        ///<summary>
        /// Attempt to cancel the specified requests after set of the correlators.
        ///</summary>

       public void cancel(IList<CorrelationID> correlators,
                        String userOptions)
        {
           if(status() != SessionStatus.SESSION_ESTABLISHED)
            {
                throw new System.InvalidOperationException("Session Not Started");
           }

           // User options are parsed once and shared by every canceler call.
           IList<MessageOption> userOptionsList = OptionsHelper.getOptions(userOptions);
           Dictionary<CorrelationCanceler, List<CorrelationID>> cancellerToCidList =
               new Dictionary<CorrelationCanceler, List<CorrelationID>>();

           foreach (CorrelationID correlationId in correlators) {
               if(Logger.isLoggable(TraceLevel.Verbose)) {
                   getLogger().verbose("Cancel request: " + correlationId);
               }
               // Each entry is removed from the registry before cancelling, so an unknown or
               // already completed id is silently skipped.
               CorrelationRegistry.CorrelationRegEntry e =
                                d_correlationRegistry.removeEntry(correlationId);
               if(null != e) {
                    Object userData = e.userData();
                    // Ids are grouped by canceler so that each canceler is called once with all of
                    // its ids. Cancelling subscriptions [S1, S2] and request R gives two calls,
                    // not three.
                    if (userData is CorrelationCanceler) {
                       CorrelationCanceler correlationCanceler = (CorrelationCanceler) userData;
                       List<CorrelationID> cids;
                       if (!cancellerToCidList.TryGetValue(correlationCanceler,
                                                           out cids))
                       {
                           cids = new List<CorrelationID>();
                           cancellerToCidList[correlationCanceler] = cids;
                       }
                       cids.Add(correlationId);
                   }
               }
           }
           foreach (KeyValuePair<CorrelationCanceler, List<CorrelationID>> kv in cancellerToCidList) {
               kv.Key.cancel(kv.Value, userOptionsList);
           }
       }

         /// <summary>
        ///   This function is called when the Session is starting up.
        /// </summary>
        private void onStartContinuation(PlatformProxy.ConnFailureReason reason, ConnectionContext ctx)
        {
            // A failed connect ends startup: the status becomes SESSION_STOPPED, and the failure
            // event is published as the last event. That also wakes a thread blocked in start.
            if (PlatformProxy.ConnFailureReason.CONN_SUCCESS != reason)
            {
                setSessionStatus(SessionStatus.SESSION_STOPPED);
                d_logger.verbose("Session status changed to stoppped");
                EventImpl eventObj =
                                AdminEventsUtil.createSessionStatusEvent(getAdminSchema(), SESSION_STARTUP_FAILURE,
                                        s_source,
                                        ERR_CONNECTING,
                                        "UNCLASSIFIED",
                                        reason.ToString(),
                                        null);
                onLastEvent(eventObj);
                return;
            }
            // Only a session still starting goes on to open the admin service. Once the session is
            // established, later connections do not repeat this step.
            if (this.d_sessionStatus == SessionStatus.SESSION_INPROGRESS)
            {
                // Add the correlationId to the registry before calling openService.
                if (0 != d_correlationRegistry.addEntry(d_deferredStartCid, d_serviceManager.correlationCanceler())) {
                    d_logger.warning("Trying to download admin schema twice: " + d_deferredStartCid);
                    AnonymousOpenAdminServiceCompletionCb cb = new AnonymousOpenAdminServiceCompletionCb(this);
                    cb.onComplete(new DetailedResult(-1,
                                                   s_source,
                                                   "Duplicate cid when trying to download admin schema twice."),
                                null);

                } else {
                    String serviceName = ServiceManager_Consts.ADMIN_SERVICE;
                    d_serviceManager.openService(serviceName, d_deferredStartCid,
                                                new AnonymousOpenAdminServiceCompletionCb(this));
                }
            }
        }

        /// <summary>
        /// Completion of the admin-service open. It decides whether startup ends in SessionStarted
        /// or SessionStartupFailure.
        /// </summary>
        private class AnonymousOpenAdminServiceCompletionCb : ServiceManager_Types.CompletionCallback
        {
            private SessionImpl d_instance;

            public AnonymousOpenAdminServiceCompletionCb(SessionImpl instance)
            {
                d_instance = instance;
            }
            public  void  onComplete(DetailedResult result, ServiceImpl service)
            {
                // The deferred-start id is released first, so it is free whichever way the open
                // ends.
                d_instance.d_correlationRegistry.removeEntry(d_instance.d_deferredStartCid);
                EventImpl eventObj;
                if (result.isFailure())
                {
                    d_instance.getLogger().warning("Failed to download admin schema. Error: " + result);
                    d_instance.setSessionStatus(SessionStatus.SESSION_STOPPED);
                    eventObj = AdminEventsUtil.createSessionStatusEvent(d_instance.getAdminSchema(), SESSION_STARTUP_FAILURE);
                    d_instance.onLastEvent(eventObj);
                    return;
                }
                // The event manager receives the admin schema before the SessionStarted event is
                // published.
                d_instance.d_eventManager.updateAdminSchema(d_instance.getAdminSchema());

                // The status is set to established before the event is published, so the woken
                // start() returns true.
                d_instance.setSessionStatus(SessionStatus.SESSION_ESTABLISHED);
               //Notify success
                eventObj = AdminEventsUtil.createSessionStatusEvent(d_instance.getAdminSchema(), SESSION_STARTED);
                d_instance.onConnectionEvent(eventObj);
            }
        }


        /// <summary>
        ///   Publish the last event and stop the event manager.
        /// </summary>
        /// <param name="eventObj">Last Event to be called</param>
        private void onLastEvent(EventImpl eventObj)
        {
            // Publishing and PulseAll happen under the session lock, so a thread waiting in start
            // sees the new status when it wakes. A null event publishes nothing and wakes nobody.
            lock(this)
            {
                if(eventObj != null) {
                    d_eventManager.publishAndStop(eventObj);
                    System.Threading.Monitor.PulseAll(this);
                }
            }
        }

        ///<summary>
        ///  This method is called when the Session state is changed but the session is still active
        ///</summary>
        private void onConnectionEvent(EventImpl eventObj)
        {
            lock(this)
            {
                if(eventObj != null) {
                    d_eventPublisher.publishEvent(eventObj);
                    System.Threading.Monitor.PulseAll(this);
                }
            }
        }

        /// <summary>
        /// Job that restarts the platform proxy on the session's behalf.
        /// </summary>
        private class RestartJob : ThrowableJob
        {
            private SessionImpl d_instance;

            public RestartJob(SessionImpl instance)
            {
                d_instance = instance;
            }

            public void run()
            {
                d_instance.d_platformProxy.start();
            }
        }


        /// <summary>
        ///   Handle out of band messages received on a connection.
        /// </summary>
        /// <returns>
        ///   True if the message was processed.
        /// </returns>
        public bool onConsumerConnectionOutofBandMessage(MessageProlog prolog, ByteBuffer payload,ConnectionContext ctx)
        {
            // Messages of known types count as handled, except service status, which reports its
            // own result. Unknown types return false.
            bool processed = true;
            switch (prolog.messageType())
            {

                case SessionMessageType.ID_PUB_SERVICE_UPDOWN:
                    // Received service status message.
                    processed = handleServiceUpDownMsg(prolog, payload);
                    break;
                case SessionMessageType.ID_PRIVATE_ALIVE:
                    d_logger.log(TraceLevel.Verbose, "Received ALIVE");
                    break;
                case SessionMessageType.ID_PRIVATE_SUBSCRIPTION_DATA:
                    d_subscriptionManager.processSubscriptionDataMessage(prolog, payload);
                    break;
                case SessionMessageType.ID_STATELESS_AUTHORIZATION_UPDATE:
                    d_authorizationManager.handleStatelessAuthorizationUpdate(prolog, payload, ctx);
                    break;
                case SessionMessageType.ID_PRIVATE_SUBSCRIPTION_STATUS:
                    d_subscriptionManager.handleSubscriptionLost(prolog, payload);
                    break;
                case SessionMessageType.ID_PRIVATE_ADMIN:
                    d_subscriptionManager.handleAdminData(prolog, payload);
                    break;

                default:
                    processed = false;
                    break;
            }
            return processed;
        }

        protected virtual void onServiceManagerFailoverDone()
        {
	        setIsConnectionUsable(true);
        }

        /// <summary>
        ///   Handle service status messages
        /// </summary>
        /// <remarks>
        ///   This method publishes a ServiceUp or ServiceDown event
        ///   for each opened service listed in the route message.
        /// </remarks>
        private bool handleServiceUpDownMsg(MessageProlog prolog, ByteBuffer payload)
        {

            // Only admin service status messages are decoded; any other service code is left
            // unhandled.
            if(((int)ServiceCode.SRVC_ADMIN) != prolog.serviceCode()) {
                return false;
            }
           System.Collections.IEnumerator iterator = prolog.optionsIterator();

            while (iterator.MoveNext()) {
                RawOption opt = null;
                try {
                    opt = (RawOption) iterator.Current;
                    if (opt.type() == SessionMessageType.OPT_MISC_VALUE) {
                       try {
                           MessageOptionMiscValue misc =
                                   new MessageOptionMiscValue(opt);
                           // Only the route-list misc option carries service status; other option
                           // values are ignored.
                           if(misc.miscValue() == SessionMessageType.ADMIN_DATA_ROUTE_LIST) {
                                ByteBufferInputStream bfBuffer =
                                        new ByteBufferInputStream(payload);
                                RouteMessage.RouteMessageIterator rmi =
                                        new RouteMessage.RouteMessageIterator(bfBuffer);
                                while(rmi.next()) {
                                    int serviceCode = rmi.serviceCode();
                                    Name  status = SERVICE_DOWN;
                                    // Route status 1 means available; every other value is
                                    // published as ServiceDown.
                                    if (rmi.routeStatus() == 1) { // ROUTE_AVAILABLE
                                       status = SERVICE_UP;
                                    }
                                    ServiceImpl service = d_serviceManager.getService(serviceCode);
                                    // Status is published only for services this session has
                                    // opened. Routes for unknown service codes are dropped.
                                    if (null != service) {
                                        EventImpl eventObj =
                                               AdminEventsUtil.createServiceStatusEvent(getAdminSchema(),
                                                                    status,
                                                                    null,
                                                                    service.Name);

                                        if(null != eventObj) {
                                            d_eventPublisher.publishEvent(eventObj);
                                        }
                                    }
                                }
                         }
                       }
                       catch(System.IO.IOException) {
                           getLogger().verbose("Service Status Message Could not be decoded");
                       }
                    }
               }
               catch(System.InvalidCastException) {
                    this.getLogger().warning("Bad options in message");
               }
           }
           // This returns false even after publishing events, so the caller sees the message as
           // unprocessed.
           return false;
       }

        /// <summary>
        ///   Publish or PutEvent an event.
        /// </summary>
        /// <remarks>
        ///   This method publishes or puts an event
        /// </remarks>
        /// <param name="event">
        ///   Event to be published or put
        /// </param>
        /// <param name="reqEventQueue">
        ///   EventQueue from which the event to be put
        /// </param>
        /// <param name="isForced">
        ///   Dispatch event even if closing
        /// </param>

        private void processEvent(EventImpl eventObj, EventQueueImpl reqEventQueue, bool isForced)
        {
            // An event for a request with its own event queue goes to that queue and never to the
            // session publisher. The isForced flag is not consulted.
            if (reqEventQueue != null)
            {
                 reqEventQueue.PutEvent(eventObj);
                 return;
            }
            d_eventPublisher.publishEvent(eventObj);
        }

        internal SubscriptionRegistry subscriptionRegistry()
        {
            return d_subscriptionManager.subscriptionRegistry();
        }

        /// <summary>
        /// Session Handler Interface
        /// </summary>
        public interface SessionEventHandler
        {
            void processEvent(Event eventObj);
        }

        #region Private Members

        private void connectionUpAuthorizationDone(ConnectionContext ctx) {
            bool doFailover = false;
            // Reading and clearing the pending flag under the same lock as
            // connectionPrimaryChanged stops a failover from being missed or run twice.
            lock(d_pendingFailover) {
                doFailover = 0 != d_pendingFailover.getAndSet(0);
            }
            // The service manager is told only if the connection is still up once authorization
            // has finished.
            if (d_platformProxy.isConnectionUp(ctx)) {
                d_serviceManager.connectionActive(ctx);
            }
            // Failover deferred by a primary change is run now that authorization on the
            // connection has completed.
            if (doFailover) {
                failover();
            }

        }

        protected virtual void connectionUp(ConnectionContext ctx) {
            EventImpl   eventObj = null;
            eventObj = AdminEventsUtil.createSessionStatusEvent(getAdminSchema(),
                            SESSION_CONNECTIONUP, d_platformProxy.getSocketAddress(ctx));
            d_eventPublisher.publishEvent(eventObj);

            // connectionUpAuthorizationDone runs after the authorization manager has handled the
            // new connection.
            d_authorizationManager.connectionUp(ctx, new AnonymousConnectionUpCompleteCb(this, ctx));

        }



        private class AnonymousConnectionUpCompleteCb : CompletionCallback
        {
            private SessionImpl d_instance;
            private ConnectionContext d_ctx;

            public AnonymousConnectionUpCompleteCb(SessionImpl instance, ConnectionContext ctx)
            {
                d_instance = instance;
                d_ctx = ctx;
            }
            public void onCompletion()
            {
                 d_instance.connectionUpAuthorizationDone(d_ctx);
            }
          
        }

       	protected virtual void connectionDown(ConnectionContext ctx) {
            // The connection is marked unusable before any event goes out. The flag is set usable
            // again only when a failover completes or the first primary appears.
            setIsConnectionUsable(false);
            EventImpl   eventObj = AdminEventsUtil.createSessionStatusEvent(getAdminSchema(),
                                    SESSION_CONNECTIONDOWN, d_platformProxy.getSocketAddress(ctx));

            d_eventPublisher.publishEvent(eventObj);

            d_authorizationManager.connectionDown(ctx);

            d_serviceManager.connectionDown(ctx);
        }


        /// <summary>
        /// Request provider, then subscription manager, then service manager. Usability is restored
        /// only when the service manager's failover completes.
        /// </summary>
        private void failover() {

           d_requestProvider.failover();
           d_subscriptionManager.failover();
           d_serviceManager.failover(new ServiceFailoverCompletionCallback(this));
        }

        private class ServiceFailoverCompletionCallback : CompletionCallback {

            private SessionImpl d_instance;

            public ServiceFailoverCompletionCallback(SessionImpl instance)
            {
                d_instance = instance;
            }

            public void onCompletion() {
                d_instance.onServiceManagerFailoverDone();
            }

        }


        private void connectionPrimaryChanged(ConnectionContext ctx) {
            // The first primary only marks the connection usable. A later primary change triggers
            // failover, either now or after authorization on the new connection completes.
            if (d_primaryExists.getAndSet(1) != 0) {
                bool authorizationDone = false;
                // The authorization check and setting the pending flag share the lock used in
                // connectionUpAuthorizationDone, so authorization finishing in between cannot
                // leave the flag set with nobody to act on it.
                lock(d_pendingFailover) {
                    authorizationDone = d_authorizationManager.isAuthorizaitonDone(ctx);
                    if (!authorizationDone) {
                        d_pendingFailover.set(1);
                    }
                }
                if (authorizationDone)
                    failover();
            }
            else {
                d_isConnectionUsable = true;
            }
        }

        private void connectionTerminated() {

            // Only an established or stopping session publishes SessionTerminated and stops the
            // event manager. Any other state cancels the pending admin-service open.
            bool sendTerminatedEvent = testAndSetSessionStatus(SessionStatus.SESSION_ESTABLISHED,
                                                        SessionStatus.SESSION_STOPPED)
                                       ||
                                       testAndSetSessionStatus(SessionStatus.SESSION_STOPPING,
                                                          SessionStatus.SESSION_STOPPED);

            if (sendTerminatedEvent) {
                EventImpl eventObj = AdminEventsUtil.createSessionStatusEvent(getAdminSchema(),
                                                                       SESSION_TERMINATED);
                d_eventManager.publishAndStop(eventObj);
            }
            else {
                cancelDeferredStart();
            }
        }


        private void connectionStatusChanged(ConnectionContext ctx, PlatformController.Status status) {
            switch (status) {
            case PlatformController.Status.CONNECTION_UP:
                connectionUp(ctx);
                break;
            case PlatformController.Status.CONNECTION_DOWN:
                connectionDown(ctx);
                break;
            case PlatformController.Status.CONNECTION_PRIMARY_CHANGED:
                connectionPrimaryChanged(ctx);
                break;
            case PlatformController.Status.CONNECTION_TERMINATED:
                connectionTerminated();
                break;
            default:
                d_logger.log(TraceLevel.Verbose,
                String.Format("ConnectionStatusChanged unhandled Status: {0} for connection {1}"
                        , status, ctx));
                break;
            }
        }

        private void cancelDeferredStart() {
            d_serviceManager.cancel(d_deferredStartCid);
        }
    #endregion Private Members

        #region Protected Members

        /// <summary>
        /// Default consumer platform config: the client never sends keep-alives, with a send
        /// interval of 0, and the receive interval comes from SessionUtil.
        /// </summary>
        public static PlatformProxy.Config defaultSubscriberConfig(SessionOptionsImpl sessionOptions) {
           PlatformProxy.Config cfg = new PlatformProxy.Config();
           cfg.setProductType(ProductType.CONSUMER);
           cfg.setClientMode(sessionOptions.clientMode());
           cfg.setFeatures("FUNCTION: CONSUME\r\nAPIPLUS_SUPPORTED:1\r\n");
           int ivl = SessionUtil.s_keepAliveRecvInterval;
           cfg.setDefaultKeepAliveSendIntervalSecs(0);
           cfg.setDefaultKeepAliveRecvIntervalSecs(ivl);
           cfg.setMaxOutstandingRequests(sessionOptions.maxOutstandingRequests());
           cfg.setMaxPendingRequests(sessionOptions.maxPendingRequests());
           return cfg;
        }

        protected class DefaultPlatformProxyFactory : PlatformProxyFactory {

           public PlatformProxy createPlatformProxy(
                   PlatformProxy.Config                 platformProxyConfig,
                   List<ConnectionConfig>               connectionConfigList,
                   PlatformProxy.OutOfBandMsgCallback   outOfBandMsgCallback,
                   int                                  sessionId) {
                return new PlatformProxyImpl (platformProxyConfig,
                        connectionConfigList,
                        outOfBandMsgCallback,
                        sessionId);
           }
        }

        protected class DefaultServiceManagerFactory : ServiceManagerFactory {

            public ServiceManager createServiceManager(PlatformProxy platformProxy,
                                                        RequestProvider requestProvider, EventPublisher eventPublisher,
                                                        int sessionId) {
                return new ServiceManagerImpl(platformProxy, requestProvider,
                        eventPublisher, sessionId);
            }
        }

        public interface ServiceManagerFactory {

            ServiceManager createServiceManager(PlatformProxy platformProxy,
                                                RequestProvider requestProvider, EventPublisher eventPublisher,
                                                int sessionId);

        }

        protected Logger getLogger() {
            return d_logger;
        }
        protected SessionOptionsImpl getSessionOptions() {
            return d_sessionOptions;

        }

        protected SchemaImpl getAdminSchema() {
            return AdminEventsUtil.adminServiceDefinition().Schema();
        }

        protected bool isConnectionUsable() {
            return d_isConnectionUsable;
        }
        protected void setIsConnectionUsable(bool isConnectionUsable) {
            d_isConnectionUsable = isConnectionUsable;
        }


        #endregion Protected Members

        #region Internal or Private Members

        protected int d_sessionId;
        // Correlation Registry. This keeps track of all correlation ids used
        // by this session.
        protected CorrelationRegistry d_correlationRegistry;
        private UserHandleRegistry d_identityRegistry;

        /// Session options used to create this session.
        protected SessionOptionsImpl d_sessionOptions;

        // Event Manager for handling and dispatching events.
        private ISessionEventManager d_eventManager;

        // Authorization Manager for authorizing users.
        private AuthorizationManager d_authorizationManager;


        // Number of Event Handlers runs currently in progress for this session.
        // Event threads wait for this countDown latch to be 0 before
        // returning for a stop()
        private int d_numEventHandlerCallsInProgress;
        private LocalDataStoreSlot d_eventHandlerInProgress;
        /// PlatformProxy manages the connections and and sends the messages to
        /// core API and sets the callbacks for the incoming events.
        protected PlatformProxy d_platformProxy;

        /// PlatformController manages the connection retries connection up downs.
        protected readonly PlatformController d_platformController;

        /// RequestProvider is used to sendRequest/AuthRequests, cancel Requests.
        protected RequestProvider d_requestProvider;

        /// RequestManager tracks all request messages sent by Session. It
        /// keeps track of request messages depending on the state of services
        /// resolved.
        protected RequestManager d_requestManager;

        /// ServiceManager tracks all services that are opened and maintains a stack
        /// to track the status of the services.
        protected ServiceManager d_serviceManager;

        /// Event Handler registered by the user.
        private SessionEventHandler d_eventHandler;

        /// Whether the current connection can be used.
        private volatile bool d_isConnectionUsable;

        /// Status of the session.
        private SessionStatus d_sessionStatus;

        /// Subscription Handle Requests would created subscriptions and all the
        /// fields are stored here.
        private SubscriptionManager d_subscriptionManager;

        /// EventPublisher to publish events to the
        protected EventPublisher d_eventPublisher;

        // Token Generator for tokens.
        private TokenGenerator d_tokenGenerator;


        private Logger d_logger;

        //static values for status.
        public enum SessionStatus {
               SESSION_CLOSED,
               SESSION_INPROGRESS,
               SESSION_ESTABLISHED,
               SESSION_STOPPING,
               SESSION_STOPPED
        }
        ///<summary>
        /// Name of the status Event when the session transitions to a started state.
        ///</summary>
        private static readonly Name SESSION_STARTED = Name.GetName("SessionStarted");
        ///<summary>
        /// Name of the status Event when the session transitions to a starting-up-failure state.
        ///</summary>
        private static readonly Name SESSION_STARTUP_FAILURE = Name.GetName("SessionStartupFailure");
        ///<summary>
        /// Name of the status Event when the session transitions to a terminated state.
        ///</summary>
        private static readonly Name SESSION_TERMINATED = Name.GetName("SessionTerminated");
        ///<summary>
        /// Name of the status Event to indicate that connection up is successful
        ///</summary>
        private static readonly Name SESSION_CONNECTIONUP = Name.GetName("SessionConnectionUp");
        ///<summary>
        /// Name of the status Event to indicate that there are no connections Up.
        ///</summary>
        private static readonly Name SESSION_CONNECTIONDOWN = Name.GetName("SessionConnectionDown");
        ///<summary>
        /// Name of the status Event to indicate that the service is Up.
        ///</summary>
        private static readonly Name SERVICE_UP = Name.GetName("ServiceUp");
        ///<summary>
        /// Name of the status Event to indicate that the
        /// service routes are no more available.
        ///</summary>
        private static readonly Name SERVICE_DOWN = Name.GetName("ServiceDown");

        #endregion Internal or Private Members

        private CorrelationID d_deferredStartCid = new CorrelationID();

        private readonly JaltetraAtomicInteger d_pendingFailover;

        private readonly JaltetraAtomicInteger d_primaryExists;

        private static JaltetraAtomicInteger s_sessionIdGenerator =  new JaltetraAtomicInteger(0);

        #region Session Event Handler
        /// <summary>
        /// Wraps the user handler. It counts calls in progress and marks the handler thread, so
        /// stop can wait for the handlers or skip the wait when called from one.
        /// </summary>
        private sealed class ProxyEventHandler : SessionEventHandler
        {
            private  SessionImpl d_instance;
            public ProxyEventHandler(SessionImpl instance)
            {
                d_instance = instance;
            }
            public void processEvent(Event eventObj)
            {
                lock(d_instance)
                {
                    // The count is raised and the thread is marked before the user code runs,
                    // under the same lock stop waits on.
                    ++d_instance.d_numEventHandlerCallsInProgress;
                    Thread.SetData(d_instance.d_eventHandlerInProgress, true);
                }
                try
                {
                    d_instance.d_eventHandler.processEvent(eventObj);
                }
                catch (Exception t) 
                {
                    if (Logger.isLoggable(TraceLevel.Warning)) {
                        d_instance.getLogger().log(TraceLevel.Warning, 
                                "Exception in SessionImpl.this.d_eventHandler.processEvent" + t.Message, 
                                t);
                    }
                }
                finally {
                    Thread.SetData(d_instance.d_eventHandlerInProgress, false);
                    lock(d_instance) {
                        // Waiters are woken only when the last handler call in progress finishes.
                        if(--d_instance.d_numEventHandlerCallsInProgress == 0) {
                            System.Threading.Monitor.PulseAll(d_instance);
                        }
                    }
                }
            }
        }

        public interface ISessionEventManager {

            /// <summary>
            /// If the eventHandler is specified create an EventDispatcher
            /// to run the eventHandler. Otherwise if dispatcher is non-null
            /// then have it managed by the EventManager. If neither of them
            /// are specified create a new dispatcher with a specified thread-count
            /// and manage the dispatcher.
            /// Use the Dispatcher and EventQueues to create
            /// Event Publishers for Admin and Generic events.
            ///</summary>
            ///<returns>
            /// return true on success.
            /// </returns>
            bool start() ;

            ///<summary>
            /// Publish the lastEvent and stop this EventManager.
            ///</summary>
            void publishAndStop(EventImpl lastEvent);

            ///<summary>
            /// Mode for stopping the SessionEventManager.
            ///</summary>
            void stop(AbstractSession.StopOption stopOption);

            ///<summary> Task the AdminEvent Handler about the new admin schema</summary>
            void updateAdminSchema(SchemaImpl adminSchema);

            ///<summary>
            /// Create a new event Publisher for generic events if one
            /// was not already created and return it.
            ///</summary>
            EventPublisher genericEventPublisher();

            ///<summary>
            /// Create a new event Publisher for generic events even if one
            /// was already created and return it. There is a small gamble here.
            /// We are creating a GenericPublisher on this session. If an
            /// AuthenticationError happens in the meantime the Authentication
            /// Publisher could also be forced to Create the Generic event
            /// Publisher Before we are able to access it. In this case
            /// our returned publisher would not be the instance referred by
            /// the eventManager and we would have a dangling publisher.
            /// Having every one acquire the event queue lock might fix the
            /// issue. For now am hoping that the AuthService would not
            /// be used in parallel when user tries to create a GenericPublisher.
            ///</summary>
            EventPublisher genericEventPublisherForced();

            ///<summary>
            ///  Create a new event Publisher for subscription events if one
            ///  was not already created and return it.
            ///</summary>
            EventPublisher subscriptionEventPublisher();

            ///<summary>
            ///  Create a new event Publisher for subscription events even if
            /// one was already created and return it. This has the same issue
            /// as forced generic event publisher.
            ///</summary>
            EventPublisher subscriptionEventPublisherForced();

             ///<summary>
            ///  Return EventDispatcher being used by this instance
            ///</summary>
            IEventDispatcher dispatcher();

            /// <summary>
            ///  Return the next event for this session.
            ///  This blocks for Timeout millis.
            /// </summary>
            /// <exception cref="IllegalStateException"></exception>
            EventImpl nextEvent(long timeoutMillis);

             /// <summary>
             ///   Return the next event for this session.
             ///</summary>
             ///<returns>Event Next Event. Returns null if there are no events currently available.</returns>
           /// <exception cref="IllegalStateException"></exception>
            EventImpl tryNextEvent();

            ///<summary>
            ///  Number of events pending to be consumed from the event queues associated with this session
            ///  Approximate count.
            ///</summary>
            int numPendingEvents();

        }


        public interface SessionEventManagerFactory {
            ISessionEventManager createSessionEventManager(
                    SessionEventHandler eventHandler,
                    IEventDispatcher dispatcher,
                    SessionOptionsImpl options,
                    SchemaImpl adminSchema,
                    int sessionId);
        }

        public class DefaultSessionEventManagerFactory : SessionEventManagerFactory {
            public ISessionEventManager createSessionEventManager(
                    SessionEventHandler eventHandler,
                    IEventDispatcher dispatcher,
                    SessionOptionsImpl options,
                    SchemaImpl adminSchema,
                    int sessionId)
            {

                return new SessionEventManager(eventHandler, dispatcher,
                        options, adminSchema, sessionId);

            }
        }

        public interface SubscriptionManagerFactory {
            SubscriptionManager createSubscriptionManager (
                    SessionOptionsImpl          options,
                    SchemaImpl                  adminSchema,
                    EventPublisher              statusPublisher,
                    EventPublisher              dataPublisher,
                    ServiceManager              serviceManager,
                    RequestProvider             requestProvider,
                    int                         sessionId);
        }

        public class DefaultSubscriptionManagerFactory : SubscriptionManagerFactory {

            public SubscriptionManager createSubscriptionManager(
                    SessionOptionsImpl          options,
                    SchemaImpl                  adminSchema,
                    EventPublisher              statusPublisher,
                    EventPublisher              dataPublisher,
                    ServiceManager              serviceManager,
                    RequestProvider             requestProvider,
                    int                         sessionId) {

                return new SubscriptionManager(
                        options,
                        adminSchema,
                        statusPublisher,
                        dataPublisher,
                        serviceManager,
                        requestProvider,
                        sessionId);
            }

        }

        #endregion Session Event handler
    }

}
