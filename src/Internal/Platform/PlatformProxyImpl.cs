/*
 * Keeps an indexed list of platform connections and routes requests, messages and queries to them.
 * Connections come from a connection factory, either at construction from a list of configs or
 * later through AddPlatform, and each gets a platform identifier equal to its index in the list,
 * which lookups use directly as a list index. A ReaderWriterLock guards the list and the primary
 * connection; most methods take the lock only to find a connection and then call into it after
 * releasing the lock. Start must succeed before StartPlatform will start any single connection,
 * and Stop stops every connection and then the shared event dispatcher. Work addressed to
 * ConnectionContext.Any goes to the connection chosen by SetPrimary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PrologAppender;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Implementation;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Platform
{
    internal class PlatformProxyImpl : PlatformProxy
    {
        #region default ALIVE_REQUEST_SUPPORTED
        /// <summary>
        /// Appended to the configured features string handed to every connection, both in the
        /// constructor and in AddPlatform, so every connection sends this flag whatever the
        /// configuration holds.
        /// </summary>
        private const string AliveRequestSupported = "ALIVE_REQUEST_SUPPORTED:1\r\n";
        #endregion

        /// <summary>
        /// Holds 0 while stopped and 1 while started; Start and Stop flip it with compare-and-set,
        /// so of two racing Start calls only one returns 0.
        /// </summary>
        private readonly JaltetraAtomicInteger proxyStarted;
        /// <summary>
        /// The index of each entry equals the Id of its PlatformIdentifier; entries are only
        /// appended here, so an identifier keeps pointing at the same connection. Guarded by
        /// rwLock.
        /// </summary>
        private readonly List<IPlatformConnection> platformConnections;
        private readonly IEventDispatcher eventDispatcher;
        /// <summary>
        /// Guards platformConnections and primaryConnection; every acquire here passes -1, which
        /// waits with no timeout.
        /// </summary>
        private readonly ReaderWriterLock rwLock;
        private readonly Logger logger;
        private readonly IOutOfBandMessageHandler outOfBandMsgHandler;
        private readonly PlatformProxy.Config platformProxyConfig;
        private readonly LoggerCreator loggerCreator;
        private readonly PlatformConnectionFactory connectionFactory;
        private readonly ITlsInitialHandshaker tlsInitialHandshaker;
        private readonly IAsyncDispatcher asyncDispatcher;
        private readonly ITimerEventManagerFactory timerEventManagerFactory;
        private readonly IPrologAppender prologAppender;

        /// <summary>
        /// Target of ConnectionContext.Any lookups; stays null until SetPrimary, and while null
        /// those lookups log a warning and return null.
        /// </summary>
        private IPlatformConnection primaryConnection;

        /// <summary>
        /// Passes a null factory, so the main constructor falls back to
        /// AnonymousPlatformConnectionFactory, and supplies a new EventDispatcherImpl.
        /// </summary>
        public PlatformProxyImpl([NotNull] PlatformProxy.Config platformProxyConfig,
                           List<ConnectionConfig> connectionConfigList,
                           IOutOfBandMessageHandler outOfBandMsgHandler,
                           ITlsInitialHandshaker tlsInitialHandshaker,
                           IAsyncDispatcher asyncDispatcher,
                           ITimerEventManagerFactory timerEventManagerFactory,
                           IPrologAppender prologAppender,
                           LoggerCreator loggerCreator)
            : this(platformProxyConfig, connectionConfigList, outOfBandMsgHandler, null, tlsInitialHandshaker, asyncDispatcher, timerEventManagerFactory, prologAppender, loggerCreator, new EventDispatcherImpl())
        {
            // empty
        }

        /// <summary>
        /// Same as the overload above but with a caller-supplied factory; a null factory still
        /// falls back to AnonymousPlatformConnectionFactory.
        /// </summary>
        public PlatformProxyImpl([NotNull] PlatformProxy.Config platformProxyConfig,
                           List<ConnectionConfig> connectionConfigList,
                           IOutOfBandMessageHandler outOfBandMsgHandler,
                           PlatformConnectionFactory connectionFactory,
                           ITlsInitialHandshaker tlsInitialHandshaker,
                           IAsyncDispatcher asyncDispatcher,
                           ITimerEventManagerFactory timerEventManagerFactory,
                           IPrologAppender prologAppender,
                           LoggerCreator loggerCreator)
            : this(platformProxyConfig, connectionConfigList, outOfBandMsgHandler, connectionFactory, tlsInitialHandshaker, asyncDispatcher, timerEventManagerFactory, prologAppender, loggerCreator, new EventDispatcherImpl())
        {
            // empty
        }

        public PlatformProxyImpl([NotNull] PlatformProxy.Config platformProxyConfig,
                           List<ConnectionConfig> connectionConfigList,
                           [NotNull] IOutOfBandMessageHandler outOfBandMsgHandler,
                           [CanBeNull] PlatformConnectionFactory connectionFactory,
                           [CanBeNull] ITlsInitialHandshaker tlsInitialHandshaker,
                           [CanBeNull] IAsyncDispatcher asyncDispatcher,
                           ITimerEventManagerFactory timerEventManagerFactory,
                           [NotNull] IPrologAppender prologAppender,
                           LoggerCreator loggerCreator,
                           [NotNull] IEventDispatcher eventDispatcher)
        {
            // These checks run before any state is built, so a null handler, dispatcher or
            // appender throws without creating connections. connectionConfigList must also be
            // non-null, since its Count is read below.
            Precondition.ParameterNotNull(outOfBandMsgHandler, nameof(outOfBandMsgHandler));
            Precondition.ParameterNotNull(eventDispatcher, nameof(eventDispatcher));
            Precondition.ParameterNotNull(prologAppender, nameof(prologAppender));

            // The proxy starts out stopped; connections built below are not started either.
            proxyStarted = new JaltetraAtomicInteger(0);

            if (connectionFactory == null)
            {
                connectionFactory = new AnonymousPlatformConnectionFactory();
            }

            this.tlsInitialHandshaker = tlsInitialHandshaker;
            this.asyncDispatcher = asyncDispatcher;
            this.timerEventManagerFactory = timerEventManagerFactory;

            platformConnections = new List<IPlatformConnection>(connectionConfigList.Count);
            this.eventDispatcher = eventDispatcher;
            this.prologAppender = prologAppender;

            // Computed once so every initial connection receives the same string, the configured
            // features followed by the alive-request flag.
            string features = platformProxyConfig.Features;
            features += AliveRequestSupported;

            // The loop index becomes the PlatformIdentifier, so the i-th config's connection sits
            // at index i; three configs give ids 0, 1 and 2, and a later AddPlatform gets 3.
            for (var i = 0; i < connectionConfigList.Count; i++)
            {
                platformConnections.Add(
                               connectionFactory.create(
                                    connectionConfigList[i],
                                    new ConnectionContext.PlatformIdentifier(i),
                                    this.eventDispatcher,
                                    this.tlsInitialHandshaker,
                                    this.asyncDispatcher,
                                    platformProxyConfig.ProductType,
                                    features,
                                    platformProxyConfig.ClientMode,
                                    platformProxyConfig.MaxPendingRequests,
                                    platformProxyConfig.MaxOutstandingRequests,
                                    outOfBandMsgHandler,
                                    this.timerEventManagerFactory,
                                    loggerCreator));
            }

            // No primary is chosen here; ConnectionContext.Any resolves to nothing until
            // SetPrimary runs.
            this.primaryConnection = null;
            // The proxy's own logger is made after the loop; connections receive loggerCreator and
            // build their own.
            logger = loggerCreator.Create("PlatformProxyImpl");
            rwLock = new ReaderWriterLock();
            this.outOfBandMsgHandler = outOfBandMsgHandler;
            this.loggerCreator = loggerCreator;
            this.platformProxyConfig = platformProxyConfig;
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Reports the event dispatcher's state, not proxyStarted, so the two can differ between
        /// the compare-and-set and the dispatcher call in Start or Stop.
        /// </summary>
        public bool IsStarted
        {
            get
            {
                return eventDispatcher.isStarted();
            }
        }

        /// <summary>
        /// The writer lock makes reading Count and appending one step, so concurrent calls get
        /// distinct consecutive ids. The new connection is not started; call StartPlatform with the
        /// returned id. If the factory throws, nothing is added and the lock is still released.
        /// </summary>
        public override ConnectionContext.PlatformIdentifier AddPlatform(ConnectionConfig connConfig)
        {
            rwLock.AcquireWriterLock(-1);
            try
            {
                var pId = new ConnectionContext.PlatformIdentifier(platformConnections.Count);
                platformConnections.Add(
                               connectionFactory.create(
                                   connConfig,
                                   pId,
                                   eventDispatcher,
                                   tlsInitialHandshaker,
                                   asyncDispatcher,
                                   platformProxyConfig.ProductType,
                                   platformProxyConfig.Features + AliveRequestSupported,
                                   platformProxyConfig.ClientMode,
                                   platformProxyConfig.MaxPendingRequests,
                                   platformProxyConfig.MaxOutstandingRequests,
                                   outOfBandMsgHandler,
                                   timerEventManagerFactory,
                                   loggerCreator));
                return pId;
            }
            finally
            {
                rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Returns InvalidState when already started; otherwise starts only the shared event
        /// dispatcher and returns 0. Individual connections are started separately through
        /// StartPlatform.
        /// </summary>
        public override int Start()
        {
            if (false == proxyStarted.compareAndSet(0, 1))
            {
                return InvalidState;
            }

            eventDispatcher.start();
            return 0;
        }

        public override int Stop()
        {
            // Returns InvalidState unless the proxy was started, so a second Stop does nothing.
            if (false == proxyStarted.compareAndSet(1, 0))
            {
                return InvalidState;
            }

            // Copies the list under the reader lock so each connection can be stopped without
            // holding the lock while it shuts down.
            rwLock.AcquireReaderLock(-1);
            List<IPlatformConnection> allPlatformProxies;
            try
            {
                allPlatformProxies = new List<IPlatformConnection>(platformConnections);
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }

            foreach (IPlatformConnection cxn in allPlatformProxies)
            {
                cxn.Stop();
            }

            // The dispatcher is stopped last, after every connection in the snapshot has been
            // asked to stop.
            eventDispatcher.stop(IEventDispatcher.StopOption.SYNC);
            return 0;
        }

        /// <summary>
        /// Indexes the list directly with no range check, so an unknown id throws from the list
        /// indexer; the lock covers only the lookup, not the Stop call.
        /// </summary>
        public override void StopPlatform(ConnectionContext.PlatformIdentifier platId)
        {
            rwLock.AcquireReaderLock(-1);
            IPlatformConnection conn;
            try
            {
                conn = platformConnections[platId.Id];
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
            conn.Stop();
        }

        /// <summary>
        /// Same lookup as StopPlatform, but calls ForceStop on the connection; an out-of-range id
        /// throws from the list indexer.
        /// </summary>
        public override void ForceStopPlatform(ConnectionContext.PlatformIdentifier pId)
        {
            rwLock.AcquireReaderLock(-1);
            IPlatformConnection conn;
            try
            {
                conn = platformConnections[pId.Id];
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
            conn.ForceStop();   
        }

        /// <summary>
        /// Always sends with FORCE_BUFFERING and swallows QueueOverflowException; other failures,
        /// such as the IoErrorException for an unknown context, still reach the caller.
        /// </summary>
        public override void SendForceRequest(
            RequestId requestId,
            MessageProlog prolog,
            ByteBuffer[] payload,
            AbstractIdentity identity,
            ResponseCallback responseCallback,
            RequestRegistrationOptions registerRequest,
            ConnectionContext ctx)
        {
            try
            {

                SendRequest(requestId,
                            prolog,
                            payload,
                            identity,
                            responseCallback,
                            registerRequest,
                            RequestBufferingOptions.FORCE_BUFFERING,
                            ctx);
            }
            catch (QueueOverflowException)
            {
                // Not thrown since we use FORCE_BUFFERING
            }
        }

        /// <summary>
        /// This overload has no context, so through SendRequest it goes to ConnectionContext.Any,
        /// the primary connection.
        /// </summary>
        public override void SendForceRequest(RequestId requestId,
            MessageProlog prolog,
            ByteBuffer[] payload,
            UserHandleImpl identity,
            ResponseCallback responseCallback,
            RequestRegistrationOptions registerRequest)
        {
            try
            {
                SendRequest(requestId, prolog, payload, identity, responseCallback, registerRequest,
                    RequestBufferingOptions.FORCE_BUFFERING);
            }
            catch (QueueOverflowException)
            {
                // Not thrown since we use FORCE_BUFFERING
            }
        }

        /// <summary>
        /// Routes to ConnectionContext.Any, so the request goes to whichever connection SetPrimary
        /// chose.
        /// </summary>
        public override void SendRequest(RequestId requestId,
            MessageProlog prolog,
            ByteBuffer[] payload,
            UserHandleImpl identity,
            ResponseCallback responseCallback,
            RequestRegistrationOptions registerRequest,
            RequestBufferingOptions forceBuffering)
        {
            SendRequest(requestId, prolog, payload, identity, responseCallback, registerRequest,
                forceBuffering, ConnectionContext.Any);
        }

        public override void SendRequest(
            RequestId requestId,
            MessageProlog prolog,
            ByteBuffer[] payload,
            AbstractIdentity identity,
            ResponseCallback responseCallback,
            RequestRegistrationOptions registerRequest,
            RequestBufferingOptions forceBuffering,
            ConnectionContext ctx)
        {
            // Null means an unknown or mismatched context, or Any with no primary set; both cases
            // log and then throw IoErrorException, so nothing is sent.
            IPlatformConnection conn = GetConnection(ctx);
            if (conn == null)
            {
                logger.Info("sendRequest failed: Bad ConnectionContext '{0}' for {1}'", ctx, requestId);
                throw new IoErrorException(string.Format("No platform connection found for '{0}'.", ctx));
            }

            // Uses the chosen connection's own context rather than ctx, so a request sent to Any
            // gets identity and prolog extensions for the primary's real context.
            ConnectionContext connCtx = conn.ConnectionContext();

            // Append identity to prolog if identity is not null
            if (identity != null)
            {
                // Identity is written first so the appender below sees a prolog that already
                // carries it; the prolog object is changed in place before sending.
                identity.ReplaceIdentity(prolog, connCtx);
            }

            // Append prolog-extensions, if any, to the prolog
            prologAppender.AppendToProlog(prolog, connCtx);
            // Buffering behavior, registration and callback handling are left to the connection.
            conn.SendRequest(prolog, payload, responseCallback, requestId, registerRequest, forceBuffering);
        }

        /// <summary>
        /// Unlike sending, cancelling for an unknown context does nothing and raises no error.
        /// </summary>
        public override void CancelRequest(
            RequestId requestId,
            ConnectionContext ctx)
        {
            IPlatformConnection conn = GetConnection(ctx);
            conn?.CancelRequest(requestId);
        }

        public override void SendMessage(MessageProlog prolog,
            ByteBuffer[] payload)
        {
            // Goes to the primary connection through ConnectionContext.Any.
            SendMessage(prolog, payload, ConnectionContext.Any);
        }

        /// <summary>
        /// Messages skip identity replacement and prolog extensions; only the connection lookup and
        /// its failure handling match SendRequest.
        /// </summary>
        public override void SendMessage(MessageProlog prolog,
            ByteBuffer[] payload,
            ConnectionContext ctx)
        {
            IPlatformConnection conn = GetConnection(ctx);
            if (conn == null)
            {
                logger.Info("SendMessage failed: Bad ConnectionContext '{0}'.", ctx);
                throw new IoErrorException(string.Format("No platform connection found for '{0}'.", ctx));
            }
            conn.SendMessage(prolog, payload);
        }

        /// <summary>
        /// Returns a new list, filled in index order under the reader lock, so later AddPlatform
        /// calls do not change a result already returned.
        /// </summary>
        public override IList<ConnectionContext.PlatformIdentifier> GetPlatformIds()
        {
            IList<ConnectionContext.PlatformIdentifier> ids = new List<ConnectionContext.PlatformIdentifier>();
            rwLock.AcquireReaderLock(-1);
            try
            {
                foreach (var c in platformConnections)
                {
                    ids.Add(c.PlatformId());
                }
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
            return ids;
        }

        /// <summary>
        /// Resolves by ctx.PlatformId, not the full context: the Any id returns the current primary
        /// and leaves it as is, and an out-of-range id makes the primary null. The lookup takes and
        /// releases its own reader lock before the writer lock is taken, so the two are never held
        /// together here.
        /// </summary>
        public override void SetPrimary(ConnectionContext ctx)
        {
            IPlatformConnection pcxn = GetConnection(ctx.PlatformId);
            rwLock.AcquireWriterLock(-1);
            try
            {
                primaryConnection = pcxn;
            }
            finally
            {
                rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Returns -1 if Start has not succeeded or the id is out of range; otherwise returns the
        /// connection's own Start result. Connecting happens after the reader lock is released.
        /// </summary>
        public override int StartPlatform(
            ConnectionContext.PlatformIdentifier platId,
            PlatformConnection.ConnectionEventHandler eventHandler,
            int connectionTimeout)
        {
            IPlatformConnection conn;
            rwLock.AcquireReaderLock(-1);
            try
            {
                if (0 == proxyStarted.get())
                {
                    logger.Warning("PlatformProxy has not started yet");
                    return -1;
                }

                var platformId = platId.Id;
                if (platformId >= 0 && platformId < platformConnections.Count)
                {
                    conn = platformConnections[platformId];
                }
                else
                {
                    logger.Warning("Invalid platformId: {0} (connection count is {1})", platformId, platformConnections.Count);
                    return -1;
                }
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }

            // An entry is null only if the factory returned null for it.
            if (null != conn)
            {
                return conn.Start(eventHandler, connectionTimeout);
            }

            logger.Verbose("{0} failed for platformId '{1}', no valid platform connection found.", "StartPlatform", platId);
            return -1;
        }

        /// <summary>
        /// Indexes directly with no range check or Any handling, so an unknown id throws from the
        /// list indexer.
        /// </summary>
        public override ConnectionContext GetConnectionContext(ConnectionContext.PlatformIdentifier platId)
        {
            rwLock.AcquireReaderLock(-1);
            try
            {
                return platformConnections[platId.Id].ConnectionContext();
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Resolves by PlatformId, so the Any id gives the primary; the caller needs a valid id or
        /// a set primary, since the lookup result is used without a null check.
        /// </summary>
        public override SessionInfo GetConnectionSessionInfo([NotNull] ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(ctx, nameof(ctx));
            return GetConnection(ctx.PlatformId).GetSessionInfo();
        }

        /// <summary>
        /// Same lookup as GetConnectionSessionInfo, returning the address the connection currently
        /// holds, which UpdateServerAddress can replace.
        /// </summary>
        public override ServerAddressImpl GetServerAddress([NotNull] ConnectionContext.PlatformIdentifier platformId)
        {
            Precondition.ParameterNotNull(platformId, nameof(platformId));
            return GetConnection(platformId).ServerAddress;
        }

        public override IPEndPoint GetLocalAddress([NotNull] ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(ctx, nameof(ctx));
            return GetConnection(ctx.PlatformId).GetLocalAddress();
        }

        /// <summary>
        /// Returns false instead of throwing when no connection matches ctx.
        /// </summary>
        public override bool IsConnectionUp(ConnectionContext ctx)
        {
            IPlatformConnection conn = GetConnection(ctx);
            rwLock.AcquireReaderLock(-1);
            try
            {
                return (conn != null && conn.IsConnected());
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Delegates to the static RequestId source, so ids do not depend on this proxy instance.
        /// </summary>
        public override RequestId GenerateRequestId()
        {
            return RequestId.GetNextRequestId();
        }

        public override int GetConnectionCount()
        {
            rwLock.AcquireReaderLock(-1);
            try
            {
                return platformConnections.Count;
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Returns (connected, total); with three connections of which two are up the result is (2,
        /// 3). Both counts are taken under one reader lock.
        /// </summary>
        public override Tuple<int, int> GetConnectedConnectionCount()
        {
            rwLock.AcquireReaderLock(-1);
            try
            {
                return new Tuple<int, int>(
                    platformConnections.Count(x => x.IsConnected()),
                    platformConnections.Count);
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Lists the endpoint strings of connected entries only, in index order.
        /// </summary>
        public override IList<string> GetActiveEndpoints()
        {
            rwLock.AcquireReaderLock(-1);
            try
            {
                return platformConnections
                    .Where(x => x.IsConnected())
                    .Select(x => x.ServerAddress.ToEndpointString())
                    .ToList();
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Indexes by ctx.PlatformId.Id directly; unlike GetConnection, Any gets no special
        /// handling and a bad id throws from the list indexer.
        /// </summary>
        public override PointOfPresenceId GetConnectionPopId(ConnectionContext ctx)
        {
            rwLock.AcquireReaderLock(-1);
            try
            {
                return platformConnections[ctx.PlatformId.Id].GetPointofPresenceId();
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Replaces the address object on the connection under the writer lock; ReleaseLock drops
        /// that writer lock along with any nested acquisitions this thread holds.
        /// </summary>
        public override void UpdateServerAddress([NotNull] ConnectionContext.PlatformIdentifier platformId,
            [NotNull] ServerAddressImpl serverAddress)
        {
            Precondition.ParameterNotNull(platformId, nameof(platformId));
            Precondition.ParameterNotNull(serverAddress, nameof(serverAddress));

            rwLock.AcquireWriterLock(-1);
            try
            {
                platformConnections[platformId.Id].ServerAddress = serverAddress;
            }
            finally
            {
                rwLock.ReleaseLock();
            }
        }
        
        /// <summary>
        /// Any resolves to the primary. Otherwise the entry at ctx.PlatformId.Id is returned only
        /// if its current context equals ctx, so a context with a matching id that no longer equals
        /// the connection's context yields null. A null ctx or PlatformId also yields null.
        /// </summary>
        private IPlatformConnection GetConnection(ConnectionContext ctx)
        {
            rwLock.AcquireReaderLock(-1);
            try
            {
                if (Equals(ctx, ConnectionContext.Any))
                {
                    if (null == primaryConnection)
                    {
                        logger.Warning("Primary connection is null for connection '{0}'", ctx);
                    }
                    return primaryConnection;
                }

                if (ctx != null &&
                    ctx.PlatformId != null)
                {
                    IPlatformConnection conn = platformConnections[ctx.PlatformId.Id];
                    if (Equals(conn.ConnectionContext(), ctx))
                    {
                        return conn;
                    }
                }


                logger.Verbose("{0} failed: No platform connection found for connection '{1}'",
                    "GetConnection", ctx);
                return null;
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Resolves by id alone: the Any id gives the primary, an id in range gives that entry, and
        /// anything else logs and returns null. A null id throws through the precondition.
        /// </summary>
        private IPlatformConnection GetConnection(ConnectionContext.PlatformIdentifier platId)
        {
            Precondition.ParameterNotNull(platId, nameof(platId));
            rwLock.AcquireReaderLock(-1);

            try
            {
                if (Equals(platId, ConnectionContext.Any.PlatformId))
                {
                    if (null == primaryConnection)
                    {
                        logger.Warning("Primary connection is null for platform id '{0}'", platId);
                    }
                    return primaryConnection;
                }

                int pid = platId.Id;
                if (pid >= 0 && pid < platformConnections.Count)
                {
                    return platformConnections[platId.Id];
                }
                logger.Verbose("{0} failed: No platform connection found for platform id '{1}'", "GetConnection", platId);
                return null;
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Default factory used when none is supplied; it builds a PlatformConnection from its
        /// arguments without changing any of them.
        /// </summary>
        private class AnonymousPlatformConnectionFactory : PlatformConnectionFactory
        {
            public IPlatformConnection create(ConnectionConfig connectionConfig
                                              , ConnectionContext.PlatformIdentifier platformId
                                              , IEventDispatcher eventDispatcher
                                              , ITlsInitialHandshaker tlsInitialHandshaker
                                              , IAsyncDispatcher asyncDispatcher
                                              , ProductType productType
                                              , string feature
                                              , SessionOptions.ClientModeType clientMode
                                              , int maxPendingRequests
                                              , int maxOutstandingRequests
                                              , IOutOfBandMessageHandler outOfBandMsgHandler
                                              , ITimerEventManagerFactory timerEventManagerFactory
                                              , LoggerCreator loggerCreator)
            {
                return new PlatformConnection(connectionConfig, platformId, eventDispatcher,
                    tlsInitialHandshaker, asyncDispatcher,
                    productType, feature, clientMode,
                    maxPendingRequests, maxOutstandingRequests,
                    outOfBandMsgHandler, timerEventManagerFactory, loggerCreator);
            }
        } // AnonymousPlatformConnectionFactory
    } // PlatformProxyImpl
} // Talrotrolp.Bravelor.Internal.Platform
