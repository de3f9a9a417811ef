/*
 * Tracks which RDP identities are authorized on which platform connections and drives
 * per-connection authorization requests between them. All shared state (identities, connections,
 * in-flight authorizers, route-down marks) is read and changed under mutex, including inside the
 * authorizer callbacks. Adding an identity or bringing a connection up starts an Authorize for
 * each usable identity/connection pair. Success, failure, connection loss or revocation then
 * remove the pending entry and let the matching ReleasableIdentity and ReleasableConnection drop
 * that pair and try to release. Results to callers go through the dispatcher, and a route-down for
 * this service either marks the connection or forces it to restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Aik;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.RdpAuthorization.Implementation
{

    internal class RdpAuthManager : IRdpAuthManager
    {
        /// <summary>
        /// Service code that RouteDown and RouteUp react to; calls with any other code return at
        /// once.
        /// </summary>
        private const uint RdpAuthorizationServiceId = 197083;

        /// <summary>
        /// Every identity added and not yet removed, with the wrapper that collects per-connection
        /// results and reports to the caller's callback.
        /// </summary>
        private readonly Dictionary<RdpIdentity, ReleasableIdentity> releaseableIdentities =
            new Dictionary<RdpIdentity, ReleasableIdentity>();

        /// <summary>
        /// Connections that are up, each with a wrapper created with the identities it must finish
        /// before its ConnectionUp callback is dispatched.
        /// </summary>
        private readonly Dictionary<ConnectionContext, ReleasableConnection> releaseableConnections =
            new Dictionary<ConnectionContext, ReleasableConnection>();

        /// <summary>
        /// Authorizers still in flight, keyed by identity and then connection; RemovePending drops
        /// an identity key when its inner map becomes empty.
        /// </summary>
        private readonly
            Dictionary<RdpIdentity, Dictionary<ConnectionContext, DisposableInstance<IConnectionAuthorizer>>>
            pendingMap =
                new Dictionary<RdpIdentity, Dictionary<ConnectionContext, DisposableInstance<IConnectionAuthorizer>>>();

        /// <summary>
        /// Connections whose authorization route went down and were not force restarted;
        /// AddIdentity restarts them instead of authorizing over them, and an ERROR_COMM failure on
        /// them is retried.
        /// </summary>
        private readonly HashSet<ConnectionContext> routeDown = new HashSet<ConnectionContext>();

        /// <summary>
        /// Guards every collection above; the authorizer success and failure callbacks take it too.
        /// </summary>
        private readonly object mutex = new object();
        private readonly IPlatformController platformController;
        private readonly IAsyncDispatcher dispatcher;
        private readonly IBackOffRetryFactory backOffRetryFactory;
        private readonly IConnectionAuthorizerFactory authorizerFactory;
        private readonly PlatformProxy platformProxy;
        private readonly IAuthorizationMessageCodec authorizationMessageCodec;
        private readonly Logger logger;

        public RdpAuthManager(
            [NotNull] IPlatformController platformController,
            [NotNull] IAsyncDispatcher dispatcher,
            [NotNull] IBackOffRetryFactory retryFactory,
            [NotNull] IConnectionAuthorizerFactory authorizerFactory,
            [NotNull] PlatformProxy platformProxy,
            [NotNull] IAuthorizationMessageCodec authorizationMessageCodec,
            [NotNull] LoggerCreator loggerCreator)
        {
            Precondition.ParameterNotNull(platformController, nameof(platformController));
            Precondition.ParameterNotNull(dispatcher, nameof(dispatcher));
            Precondition.ParameterNotNull(retryFactory, nameof(retryFactory));
            Precondition.ParameterNotNull(authorizerFactory, nameof(authorizerFactory));
            Precondition.ParameterNotNull(platformProxy, nameof(platformProxy));
            Precondition.ParameterNotNull(authorizationMessageCodec, nameof(authorizationMessageCodec));
            Precondition.ParameterNotNull(loggerCreator, nameof(loggerCreator));

            this.platformController = platformController;
            this.dispatcher = dispatcher;
            backOffRetryFactory = retryFactory;
            this.authorizerFactory = authorizerFactory;
            this.platformProxy = platformProxy;
            this.authorizationMessageCodec = authorizationMessageCodec;
            logger = loggerCreator.Create("RdpAuthManager");
        }

        /// <summary>
        /// Forgets the connection everywhere: its wrapper and route-down mark, its authorization on
        /// every identity, and any in-flight authorizer on it. Each such authorizer is cancelled
        /// and disposed, then its identity is told to stop waiting on this connection.
        /// </summary>
        public void ConnectionDown(ConnectionContext connection)
        {
            logger.Debug("Connection down {0}", connection, null);

            lock (mutex)
            {
                releaseableConnections.Remove(connection);
                routeDown.Remove(connection);

                foreach (var kvpId in releaseableIdentities)
                {
                    kvpId.Key.RemoveConnectionAuthorization(connection);
                }

                foreach (var kvpPending in pendingMap)
                {
                    var identity = kvpPending.Key;

                    // Only the inner map is changed here, so enumerating pendingMap itself stays
                    // valid.
                    if (kvpPending.Value.TryGetValue(connection, out var pendingAuthorizer) &&
                        kvpPending.Value.Remove(connection))
                    {
                        pendingAuthorizer.Instance.Cancel();
                        pendingAuthorizer.Dispose();

                        if (releaseableIdentities.TryGetValue(identity, out var releasableIdentity))
                        {
                            releasableIdentity.RemoveConnectionAndTryRelease(connection, null);
                        }
                        else
                        {
                            logger.Debug("Missing identity {0} on connection down {1}.", identity, connection, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Snapshots the current identities as the set this connection waits on; with none,
        /// TryRelease completes it right away. Example: with identities A and B registered, two
        /// Authorize calls start, and the wrapper is released as NotifySuccess or RemoveIdentity
        /// drops A and B from it.
        /// </summary>
        public void ConnectionUp(ConnectionContext connection, CompletionCallback callback)
        {
            logger.Debug("Connection up {0}", connection, null);
            lock (mutex)
            {
                var identities = releaseableIdentities.Keys.ToList();

                var releasableConnection =
                    new ReleasableConnection(connection, identities, new ConnectionUpCompleteCallback(() =>
                    {
                        DispatchConnectionCallback(callback);
                    }), logger);

                // Indexer assignment replaces any wrapper left from an earlier ConnectionUp on the
                // same context.
                releaseableConnections[connection] = releasableConnection;

                if (identities.Count == 0)
                {
                    releasableConnection.TryRelease();
                    return;
                }

                foreach (var identity in identities)
                {
                    Authorize(identity, connection);
                }
            }
        }

        /// <summary>
        /// For each identity with an in-flight request on this connection, its wrapper is told to
        /// drop the connection. If any of those calls returns true, the connection is force
        /// restarted and not marked; otherwise it goes into routeDown so later ERROR_COMM failures
        /// on it are retried.
        /// </summary>
        public void RouteDown(ConnectionContext connection, uint serviceCode)
        {
            if (serviceCode != RdpAuthorizationServiceId)
            {
                return;
            }
            logger.Info("rdpauth route down {0}", connection, null);
            lock (mutex)
            {
                var failedAtleastOne = false;

                foreach (var kvpPending in pendingMap)
                {
                    var identity = kvpPending.Key;

                    if (!kvpPending.Value.ContainsKey(connection))
                    {
                        continue;
                    }

                    if (!releaseableIdentities.TryGetValue(identity, out var releasableIdentity))
                    {
                        logger.Debug("Missing identity {0} on route down {1}.", identity, connection, null);
                        continue;
                    }

                    if (releasableIdentity.RemoveConnectionAndTryRelease(connection, null))
                    {
                        failedAtleastOne = true;
                    }
                }

                if (failedAtleastOne)
                {
                    ForceRestartConnection(connection);
                    return;
                }

                routeDown.Add(connection);
            }
        }


        /// <summary>
        /// Only clears the route-down mark; no authorization is started here.
        /// </summary>
        public void RouteUp(ConnectionContext connection, uint serviceCode)
        {
            if (serviceCode != RdpAuthorizationServiceId)
            {
                return;
            }
            logger.Info("rdpauth route up {0}", connection, null);

            lock (mutex)
            {
                routeDown.Remove(connection);
            }
        }

        /// <summary>
        /// Route-down connections are force restarted rather than used, so the new identity waits
        /// only on the remaining connections, and each of those gets an Authorize. Dictionary.Add
        /// throws if the same identity is already registered.
        /// </summary>
        public void AddIdentity(RdpIdentity identity, RdpAuthorizationCallback callback)
        {
            logger.Debug("Adding identity {0}", identity, null);
            lock (mutex)
            {
                var connections = new List<ConnectionContext>();
                var routDownConnections = new List<ConnectionContext>();

                foreach (var kvp in releaseableConnections)
                {
                    var connection = kvp.Key;

                    if (routeDown.Contains(connection))
                    {
                        routDownConnections.Add(connection);
                    }
                    else
                    {
                        connections.Add(connection);
                    }
                }

                // ForceRestartConnection removes from releaseableConnections, so this loop runs
                // over a separate list rather than over the dictionary being changed.
                foreach (var connection in routDownConnections)
                {
                    ForceRestartConnection(connection);
                }

                var closingIdentity =
                    new ReleasableIdentity(identity, connections, new RdpAuthorizationCallback((status, guid, error) =>
                    {
                        DispatchRdpAuthCallback(callback, status, guid, error);
                    }), logger);

                // Registered before the Authorize loop, because Authorize looks the identity up
                // and returns early when it is missing.
                releaseableIdentities.Add(identity, closingIdentity);

                foreach (var connection in connections)
                {
                    Authorize(identity, connection);
                }
            }
        }


        /// <summary>
        /// Unknown identities are only logged. Otherwise the wrapper is cancelled first, then
        /// RemoveIdentity cancels pending authorizers, deauthorizes where authorized and
        /// unregisters the identity.
        /// </summary>
        public void Cancel(RdpIdentity rdpIdentity)
        {
            lock (mutex)
            {
                if (!releaseableIdentities.ContainsKey(rdpIdentity))
                {
                    logger.Debug("Identity {0} was not canceled, not found.", rdpIdentity, null);
                    return;
                }

                logger.Debug("Cancelling identity {0}", rdpIdentity, null);

                releaseableIdentities[rdpIdentity].Cancel();

                RemoveIdentity(rdpIdentity);
            }
        }


        /// <summary>
        /// Only RDPAUTH_NOTIFICATION messages on a connection that is currently up are decoded; a
        /// decode failure is logged and the message dropped. Revocations are acted on, while
        /// updates and unknown events are only logged.
        /// </summary>
        public void HandleOutOfBandEvent(MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx)
        {
            if (prolog.MessageType != MessageType.RDPAUTH_NOTIFICATION)
            {
                logger.Debug("Ignoring out-of-band event, not {0}", MessageType.RDPAUTH_NOTIFICATION, null);
                return;
            }

            lock (mutex)
            {
                if (!releaseableConnections.TryGetValue(ctx, out _))
                {
                    logger.Debug("Ignoring out-of-band message on unknown connection {0}", ctx, null);
                    return;
                }

                Infrastructure.Messages.Apirdpauth.Event ev;

                try
                {
                    ev = authorizationMessageCodec.DecodeEvent(payload);
                }
                catch (EncodingErrorException exception)
                {
                    logger.Warning("Failed to decode auth event, connection:{0}", ctx, exception);
                    return;
                }

                if (ev.IsUpdate())
                {
                    logger.Warning("Received update for identity authorization. {0} {1}", ev, ctx, null);
                }
                else if (ev.IsRevocation())
                {
                    HandleRevocation(ctx, ev.revocation);
                }
                else
                {
                    logger.Warning("Received an unknown RdpAuth event: {0} {1}", ev, ctx, null);
                }
            }
        }

        /// <summary>
        /// RemoveIdentity deletes from releaseableIdentities, so the loop takes First() each pass
        /// instead of enumerating the dictionary, until it is empty.
        /// </summary>
        public void Stop()
        {
            lock (mutex)
            {
                while (releaseableIdentities.Count > 0)
                {
                    RemoveIdentity(releaseableIdentities.First().Key);
                }
            }
        }

        /// <summary>
        /// Creates a one-off authorizer with no-op callbacks, sends Deauthorize and disposes it
        /// when the using block ends; no result is awaited here.
        /// </summary>
        private void Deauthorize(RdpIdentity rdpIdentity,
            ConnectionContext ctx)
        {
            logger.Debug("Deauthorizing identity {0} over {1}", rdpIdentity, ctx, null);

            using (var authorizerDisposable = authorizerFactory.CreateInstance(
                ctx,
                backOffRetryFactory,
                rdpIdentity,
                (privileges, guid) => { },
                (result, info, guid) => { }))
            {
                authorizerDisposable.Instance.Deauthorize();
            }
        }

        /// <summary>
        /// Every caller holds mutex. Pairs already pending and identities no longer registered are
        /// skipped, and when the wrapper accepts the session info the pair counts as a success with
        /// no guid. Otherwise the new authorizer goes into pendingMap before Authorize() runs, so
        /// RemovePending finds it even if a callback arrives on this thread, since C# locks are
        /// re-entrant.
        /// </summary>
        private void Authorize(RdpIdentity rdpIdentity, ConnectionContext ctx)
        {
            if (pendingMap.TryGetValue(rdpIdentity, out var connectionContextToPending))
            {
                if (connectionContextToPending.ContainsKey(ctx))
                {
                    logger.Debug(
                        "Identity {0} is being authorized already on {1}.", rdpIdentity, ctx, null);
                    return;
                }
            }

            if (!releaseableIdentities.TryGetValue(rdpIdentity, out var releasableIdentity))
            {
                logger.Debug("Attempted to authorize unknown identity {0} on connection {1}.", rdpIdentity, ctx, null);
                return;
            }

            var sessionInfo = platformProxy.GetConnectionSessionInfo(ctx);

            if (releasableIdentity.TrySkipAuthorization(ctx, sessionInfo))
            {
                NotifySuccess(releasableIdentity, ctx, null);
                return;
            }

            logger.Info("Authorizing identity {0} on {1}", rdpIdentity, ctx, null);

            ConnectionAuthorizerSuccessCallback successCallback =
                (privileges, guid) => { HandleAuthSuccess(rdpIdentity, ctx, privileges, guid); };

            ConnectionAuthorizerFailureCallback failureCallback =
                (result, error, guid) => { HandleAuthFailure(rdpIdentity, ctx, result, error, guid); };

            var authorizer = authorizerFactory.CreateInstance(ctx,
                backOffRetryFactory,
                releasableIdentity.RdpIdentity,
                successCallback,
                failureCallback);

            pendingMap.AddToNestedDict(rdpIdentity, ctx, authorizer);

            authorizer.Instance.Authorize();
        }

        /// <summary>
        /// RemovePending drops results for pairs no longer pending, such as ones cancelled, on a
        /// downed connection or of a removed identity. Otherwise the privileges are stored on the
        /// identity and NotifySuccess releases the pair on both sides.
        /// </summary>
        private void HandleAuthSuccess(RdpIdentity rdpIdentity,
            ConnectionContext ctx,
            Privileges privilages,
            RequestGuid guid)
        {
            lock (mutex)
            {
                if (!RemovePending(rdpIdentity, ctx))
                {
                    return;
                }

                if (!releaseableIdentities.TryGetValue(rdpIdentity, out var releasableIdentity))
                {
                    logger.Debug(
                        "Ignoring success response on unknown identity {0} on {1} guid {2} ", rdpIdentity, ctx, guid, null);
                    return;
                }

                logger.Info("Successfully authorized {0} on {1} guid: {2}", rdpIdentity, ctx, guid, null);

                releasableIdentity.SetAuthorization(ctx, privilages);
                NotifySuccess(releasableIdentity, ctx, guid);
            }
        }

        /// <summary>
        /// An ERROR_COMM on a route-down connection is retried; RemovePending has already removed
        /// the entry, so Authorize does not see a duplicate. Any other failure removes the identity
        /// everywhere, treating this connection as failed so it is released rather than
        /// deauthorized, then reports the error and guid.
        /// </summary>
        private void HandleAuthFailure(RdpIdentity rdpIdentity,
            ConnectionContext ctx,
            PlatformProxy.RequestResult result,
            ErrorInfo errorInfo,
            RequestGuid guid)
        {
            lock (mutex)
            {
                if (!RemovePending(rdpIdentity, ctx))
                {
                    return;
                }

                if (!releaseableIdentities.TryGetValue(rdpIdentity, out var releasableIdentity))
                {
                    logger.Debug("Ignoring failure response on unknown identity {0} on {1} guid {2} ", rdpIdentity, ctx, guid, null);
                    return;
                }

                if (!releaseableConnections.ContainsKey(ctx))
                {
                    logger.Debug(
                        "Ignoring failure response on identity {0} on unknown connection {1} guid: {2}", rdpIdentity, ctx, guid, null);
                    return;
                }

                if (result == PlatformProxy.RequestResult.ERROR_COMM && routeDown.Contains(ctx))
                {
                    logger.Debug(
                        "Identity authorization received Error_Comm due to route down, retrying. {0} on connection {1} guid: {2}", rdpIdentity, ctx, guid, null);
                    Authorize(rdpIdentity, ctx);
                    return;
                }

                logger.Info("Failed authorization {0} on {1} guid {2} {3}", rdpIdentity, ctx, guid, errorInfo, null);
                RemoveIdentity(rdpIdentity, ctx);
                releasableIdentity.FailAuthorization(ctx, errorInfo, guid);
            }
        }

        /// <summary>
        /// Caller callbacks are handed to the dispatcher instead of being run inline while mutex is
        /// held.
        /// </summary>
        private void DispatchRdpAuthCallback(RdpAuthorizationCallback rdpAuthCallback,
            RdpAuthStatus status,
            RequestGuid guid,
            ErrorInfo errorInfo)
        {
            dispatcher.Dispatch(() => { rdpAuthCallback(status, guid, errorInfo); });
        }

        private void DispatchConnectionCallback([NotNull] CompletionCallback connectionCallback)
        {
            dispatcher.Dispatch(connectionCallback.onCompletion);
        }

        /// <summary>
        /// Returns true only when the pair was pending and is now removed. Example: A pending on c1
        /// and c2; removing c1 returns true and keeps A, removing c2 returns true and drops A, and
        /// removing c2 again returns false.
        /// </summary>
        private bool RemovePending(RdpIdentity rdpIdentity, ConnectionContext ctx)
        {
            if (!pendingMap.TryGetValue(rdpIdentity, out var connectionContextToPending))
            {
                logger.Debug("Pending request for identity {0} not found on {1}.", rdpIdentity, ctx, null);
                return false;
            }

            if (!connectionContextToPending.Remove(ctx))
            {
                logger.Debug("Pending request authorizer for identity {0} not found on {1}.", rdpIdentity, ctx, null);
                return false;
            }

            if (connectionContextToPending.Count == 0)
            {
                pendingMap.Remove(rdpIdentity);
            }

            return true;
        }


        /// <summary>
        /// Cancels every in-flight authorizer of the identity and drops them from pendingMap. Then
        /// each up connection either stops waiting on the identity, when it is failedCtx or not
        /// authorized there, or receives a Deauthorize. Last, the identity is unregistered.
        /// </summary>
        private void RemoveIdentity(RdpIdentity rdpIdentity, ConnectionContext failedCtx = null)
        {
            if (pendingMap.TryGetValue(rdpIdentity, out var connectionToPendingDictionary))
            {
                foreach (var keyValuePair in connectionToPendingDictionary)
                {
                    logger.Debug("Canceling pending identity {0} on {1}", rdpIdentity, keyValuePair.Key, null);
                    keyValuePair.Value.Instance.Cancel();
                }

                pendingMap.Remove(rdpIdentity);
            }
            else
            {
                logger.Debug("No pending found for the identity {0}.", rdpIdentity, null);
            }

            foreach (var keyValuePair in releaseableConnections)
            {
                var connection = keyValuePair.Key;
                var releasableConnection = keyValuePair.Value;

                // By the Equals contract, comparing with a null failedCtx gives false, so without
                // a failed connection only IsAuthorized decides.
                if (connection.Equals(failedCtx) || !rdpIdentity.IsAuthorized(connection))
                {
                    releasableConnection.RemoveIdentityAndTryRelease(rdpIdentity);
                    continue;
                }

                Deauthorize(rdpIdentity, connection);
            }

            releaseableIdentities.Remove(rdpIdentity);

            logger.Debug("Removed identity {0}", rdpIdentity, null);
        }

        /// <summary>
        /// The wrapper is dropped before the platform restart, so later lookups treat the
        /// connection as unknown until ConnectionUp registers it again.
        /// </summary>
        private void ForceRestartConnection(ConnectionContext ctx)
        {
            releaseableConnections.Remove(ctx);

            platformController.ForceRestart(ctx);
        }

        /// <summary>
        /// Releases the pair from both sides: the identity stops waiting on ctx, with guid null for
        /// a skipped authorization, and the connection, if still up, stops waiting on the identity.
        /// </summary>
        private void NotifySuccess(ReleasableIdentity releasableIdentity,
            ConnectionContext ctx,
            RequestGuid guid)
        {
            releasableIdentity.RemoveConnectionAndTryRelease(ctx, guid);

            if (!releaseableConnections.TryGetValue(ctx, out var releasableConnection))
            {
                logger.Debug(
                    "Ignoring success response on identity {0} on unknown connection {1} guid: {2}", releasableIdentity.RdpIdentity, ctx, guid, null);
                return;
            }

            releasableConnection.RemoveIdentityAndTryRelease(releasableIdentity.RdpIdentity);
        }

        /// <summary>
        /// Matches registered identities by ordinal IdentityId; zero or several matches are only
        /// logged. A single match is removed with ctx as the failed connection, then its wrapper
        /// fails with an error built here that carries the revocation reason, or "Revoked" when
        /// that is null.
        /// </summary>
        private void HandleRevocation(ConnectionContext ctx, AuthorizationRevocation revocation)
        {
            logger.Info("Received revocation {0} on {1}", revocation, ctx, null);

            var identities =
                releaseableIdentities.Where(x => StringExtensions.EqualsOrdinal(x.Key.IdentityId, revocation.identityId))
                    .ToList();
            if (identities.Count == 0)
            {
                logger.Warning("Received revocation for unknown identityId = {0} on {1}", revocation.identityId, ctx, null);
                return;
            }

            if (identities.Count > 1)
            {
                logger.Warning(
                    "Received revocation for multiple identities with identityId = {0} on {1}", revocation.identityId, ctx, null);
                return;
            }

            var identityRef = identities.Single();
            var rdpId = identityRef.Key;
            RemoveIdentity(rdpId, ctx);

            var error = new ErrorInfo();
            error.setSource("RDPAUTH");
            error.setCode(1);
            error.setCategory("Revocation");
            error.setMessage(revocation.reason ?? "Revoked");

            identityRef.Value.FailAuthorization(ctx, error, null);
        }

        /// <summary>
        /// Adapts an Action to the CompletionCallback interface, letting ConnectionUp pass a lambda
        /// to ReleasableConnection.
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
    }
}
