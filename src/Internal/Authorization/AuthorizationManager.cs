/*
 * Coordinates user authorization requests for identities across every platform connection. A user
 * request is registered per identity, only one request per identity is active at a time, and the
 * active one is fanned out either as cloned tokens obtained through CloneTokenRegistry or as
 * copies of a normalized non-token request, one per platform connection.
 * AuthorizationHandlerRegistry pools the resulting protocol handlers per identity and binds them
 * to connections as connections come up and go down. Replies reach the stateless or
 * virtual-circuit handler classes, which update the identity's permissions and deliver success,
 * failure or revocation events to the user. All shared state sits behind one mutex, which is
 * released around network sends and user callbacks and re-entered afterwards.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PermissionService;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using JetBrains.Annotations;

#endregion

namespace Talrotrolp.Bravelor.Internal.Authorization
{
    /// <summary>
    /// Every public entry point takes mutex before touching the three shared structures: the user
    /// request registry, the handler registry and cloneTokenRequestMap. Private helpers whose
    /// comments say the lock is expected assume it is already held. Around each network send or
    /// user callback the code calls Monitor.Exit and re-enters in a finally block. Monitor.Exit
    /// undoes only one level of recursion, so the lock is actually free during that call only when
    /// the thread entered mutex once.
    /// </summary>
    class AuthorizationManager : IAuthorizationManager, IDisposable
    {
        /// <summary>
        /// Used as the logger name, as the source passed to request-status events and as the source
        /// field of revocation reasons, so changing it changes what users see in those events.
        /// </summary>
        const String Source = "AuthorizationManager";

        /// <summary>
        /// When a user request has this element (checked with HasElement(NameToken, true)), the
        /// token-cloning path is taken; each cloned request then gets one cloned token under the
        /// same name.
        /// </summary>
        public static readonly Name NameToken = Name.GetName("token");
        /// <summary>
        /// NormalizeAuthRequest copies an element with this name under NameAuthId, unless the
        /// request already carries NameAuthId, in which case the emrsId element is dropped.
        /// </summary>
        static readonly Name NameEmrsId = Name.GetName("emrsId");
        static readonly Name NameAuthId = Name.GetName("authId");
        /// <summary>
        /// NameSource through NameMessage name the fields of the reason element that both
        /// SendRevocation methods fill in.
        /// </summary>
        static readonly Name NameSource = Name.GetName("source");
        static readonly Name NameCategory = Name.GetName("category");
        static readonly Name NameSubcategory = Name.GetName("subcategory");
        static readonly Name NameCode = Name.GetName("code");
        static readonly Name NameMessage = Name.GetName("message");
        /// <summary>
        /// Names the reason sub-element of the revocation and failure elements that the
        /// SendRevocation methods build.
        /// </summary>
        static readonly Name NameReason = new Name("reason");

        /// <summary>
        /// Supplies every collaborator the manager calls: identity registry, event publisher,
        /// platform proxy, token generator, retry strategy factory, correlation registry, request
        /// provider and the compatibility flag read by the virtual-circuit handler.
        /// </summary>
        private readonly AuthManagerConfig authConfig;

        private readonly AuthorizationHandlerRegistry handlerRegistry;
        /// <summary>
        /// Single lock for all state in this object and in its nested registries; handler classes,
        /// clone registries and retry actions reach it through their back reference to the manager.
        /// </summary>
        private readonly object mutex;
        /// <summary>
        /// Tracks the user-visible authorization requests per identity and per correlation ID,
        /// including which request is active for each identity.
        /// </summary>
        private readonly UserRequestRegistry userRequestRegistry;
        /// <summary>
        /// Holds a CloneTokenRegistry for each identity with token-based authorization in progress.
        /// An entry is created by the first clone request and removed by CancelCloneTokenRequests;
        /// after removal, late clone replies for that registry are ignored.
        /// </summary>
        private readonly Dictionary<UserHandleImpl, CloneTokenRegistry> cloneTokenRequestMap;
        private readonly Logger logger;

        public AuthorizationManager([NotNull] AuthManagerConfig authConfig, [NotNull] LoggerCreator loggerCreator)
        {
            // The two registries receive this instance so they can use mutex, logger and
            // CurrentConnections.
            logger = loggerCreator.Create(Source);
            this.authConfig = authConfig;
            handlerRegistry = new AuthorizationHandlerRegistry(this);
            mutex = new object();
            userRequestRegistry = new UserRequestRegistry(this);
            cloneTokenRequestMap = new Dictionary<UserHandleImpl, CloneTokenRegistry>();
        }

        public static long MakeLong(int param1, int param2)
        {
            // Packs param1 into the high 32 bits and param2 into the low 32 bits. The uint cast
            // stops sign extension: MakeLong(5, -1) gives 0x00000005FFFFFFFF, whereas converting
            // -1 straight to long would set every high bit and erase the 5. HighWord and LowWord
            // undo the packing.
            return ((long) param1 << 32) | ((uint) param2);
        }

        public bool ContainsIdentity(UserHandleImpl identity)
        {
            // The three checks run under one lock so the identity cannot move between structures
            // while it is tested; a registered user request, any handler, or a clone registry each
            // make it count as in use.
            lock (mutex)
            {
                CloneTokenRegistry cloneTokenRegistry;
                return userRequestRegistry.GetRequestsForIdentity(identity) != null ||
                    handlerRegistry.GetHandlersForIdentity(identity).Count > 0 ||
                    cloneTokenRequestMap.TryGetValue(identity, out cloneTokenRegistry);
            }
        }

        public void SendAuthorizationRequest([NotNull] RequestImpl request, UserHandleImpl identity,
                                             [NotNull] CorrelationID correlationId,
                                             AuthorizationSuccessCallback successCallback,
                                             AuthorizationFailureCallback failureCallback,
                                             IEventQueueImpl eventQueue)
        {
            // These checks run before the try block, so a failure here does not invoke
            // failureCallback.
            Precondition.ParameterNotNull(request, "request");
            Precondition.ParameterNotNull(request.Service, "Service");
            Precondition.ParameterNotNull(correlationId, "correlationId");

            // The cast result is used only for the service name in the error text below.
            var service = (ServiceImpl) request.Service;

            logger.Info("Sending authorization request with cid {0} to {1}", correlationId, request.Service.Name);

            // Each validation failure below throws ArgumentException, which the catch turns into a
            // failureCallback call before rethrowing to the caller.
            try
            {
                OperationImpl reqOperation = request.OperationImpl;
                if (reqOperation == null)
                {
                    throw new ArgumentException("Attempt to send an invalid request");
                }

                if (!reqOperation.IsAuthorizationRequest())
                {
                    throw new ArgumentException("Attempt to send authorization request for non" +
                        String.Format(" authorization operation '{0}' on ", reqOperation.Name) +
                        "service '" + service.Name + "'");
                }

                // The identity must be non-null and still accepted by the identity registry; an
                // identity the registry rejects is refused here rather than registered.
                if (identity == null || !authConfig.IdentityRegistry.isValid(identity))
                {
                    throw new ArgumentException(
                        "Attempt to send authorization request with an invalid Identity");
                }
            }
            catch (ArgumentException)
            {
                // The callback gets a null RequestGuid because no message was exchanged; the
                // exception is still rethrown, so the caller sees the failure as well.
                if (failureCallback != null)
                {
                    failureCallback(correlationId, identity, null);
                }
                throw;
            }

            // The context keeps request, correlation ID, callbacks and event queue together, so a
            // queued request can be sent later, from another thread, with the same delivery
            // targets.
            var userRequestContext = new AuthRequestContext(
                request, correlationId, successCallback, failureCallback, eventQueue);

            // The private overload takes mutex and decides whether this request starts
            // authorization, waits behind the active one, or succeeds at once.
            SendAuthorizationRequest(userRequestContext, identity);
        }


        public bool IsAuthorizationDone(ConnectionContext ctx)
        {
            lock (mutex)
            {
                // True when the connection is not tracked or every handler sent at its
                // connection-up has reported success or been removed.
                return handlerRegistry.IsAuthorizationDone(ctx);
            }
        }

        /// <summary>
        /// Removes one user request and, depending on its state, tears down the identity's
        /// authorization. If the request had already succeeded, handlers are cancelled only when it
        /// was the last request and an active request is still recorded. If it had not succeeded
        /// and was the active request, its handlers are cancelled and the oldest queued request for
        /// the identity is sent next. Event-queue deregistration and the follow-up send happen
        /// after the lock is released.
        /// </summary>
        public void CancelAuthorizationRequest([NotNull] CorrelationID cid)
        {
            AuthRequestContext toCancel;
            AuthRequestContext authRequestToSend = null;
            UserHandleImpl identity;
            lock (mutex)
            {
                UserVisibleRequests authRequests = userRequestRegistry.GetRequestsForCid(cid);
                if (authRequests == null)
                {
                    return;
                }

                // RemoveRequestByCid takes the context out of the identity's list, but the
                // registry's cid map keeps cid until DeRegisterRequest below, so
                // CancelAuthorizationRequestAfterUserChecks can still find the identity through
                // GetRequestsForCid.
                toCancel = authRequests.RemoveRequestByCid(cid);
                if (toCancel == null)
                {
                    return;
                }
                identity = authRequests.Identity;
                // A succeeded request shares the identity's authorization with the other requests,
                // so the handlers stay alive while any of those remain.
                if (toCancel.RequestSucceeded())
                {
                    if (authRequests.Requests.Count == 0 && authRequests.ActiveRequestCid != null)
                    {
                        // The last request for this user has been cancelled and there's another request
                        // in progress; cancel it too.
                        CancelAuthorizationRequestAfterUserChecks(toCancel);
                        authRequests.ClearActiveRequest();
                    }
                    // Deregistering the last cid also removes the identity's entry, so later
                    // GetRequestsForIdentity calls for it return null.
                    userRequestRegistry.DeRegisterRequest(cid);
                }
                else
                {
                    // Set only when the cancelled request was the one being authorized; a request
                    // that was merely queued is removed and leaves the active authorization alone.
                    bool sendNextRequest = false;
                    // A request that has not succeeded may have no active cid, for example after
                    // a failure has cleared the active request.
                    if (authRequests.ActiveRequestCid != null && authRequests.ActiveRequestCid.Equals(cid))
                    {
                        CancelAuthorizationRequestAfterUserChecks(toCancel);
                        authRequests.ClearActiveRequest();
                        sendNextRequest = true;
                    }
                    userRequestRegistry.DeRegisterRequest(cid);
                    if (sendNextRequest)
                    {
                        // With the active request gone, the head of the remaining list is the next
                        // one to send; null when none remain, because DeRegisterRequest then
                        // removed the identity entry.
                        authRequestToSend = userRequestRegistry.NextUserRequest(identity);
                    }
                }
            }
            // Runs after the lock is released, on both branches.
            toCancel.DeregisterFromEventQueue();

            if (authRequestToSend != null)
            {
                logger.Info("Authorization request {0} cancelled - now sending queued user request {1}",
                    cid, authRequestToSend.Cid);
                // The private overload registers the queued context again; its cid is already
                // mapped so it is not added twice, and with the active request cleared it normally
                // becomes active and starts authorization.
                SendAuthorizationRequest(authRequestToSend, identity);
            }

        }

        /// <summary>
        /// Caller holds mutex, and the cancelled cid must still be mapped in the user request
        /// registry, because the identity is found through it. Pending clone-token requests are
        /// cancelled first so late tokens create no new handlers; then every handler of the
        /// identity is cancelled, the request's failure callback runs with a null guid, and the
        /// identity's state is cleared.
        /// </summary>
        public void CancelAuthorizationRequestAfterUserChecks(AuthRequestContext cancelledRequest)
        {
            CorrelationID cid = cancelledRequest.Cid;

            logger.Verbose("Canceling auth request with CID {0}", cid);

            UserHandleImpl identity = userRequestRegistry.GetRequestsForCid(cid).Identity;
            CancelCloneTokenRequests(identity);

            // The handler list is copied because CancelAuthorizationHandler removes each handler
            // from the same AllHandlers list that GetHandlersForIdentity returns; enumerating that
            // live list while it changes would throw.
            foreach (IAuthorizationProtocolHandler handler in
                new List<IAuthorizationProtocolHandler>(handlerRegistry.GetHandlersForIdentity(identity)))
            {
                CancelAuthorizationHandler(handler);
            }

            // The callback runs while CancelAuthorizationRequest still holds mutex.
            cancelledRequest.FailureCallback?.Invoke(cancelledRequest.Cid, identity, null);

            identity.Clear();
        }
        
        /// <summary>
        /// Applies an unsolicited authorization update for a stateless identity. The payload is
        /// parsed before taking the lock; the destination address option supplies the emrsId, which
        /// selects the identity and, with the connection, the handler bound there. A revocation
        /// fails that handler and every user request it served; a permissions change sets or adds
        /// permissions. Any event part is published once per user request, and after a revocation
        /// the failure callbacks run and the next queued request is started.
        /// </summary>
        public void HandleStatelessAuthorizationUpdate(
            MessageProlog prolog,
            ByteBuffer payload,
            ConnectionContext ctx)
        {
            RequestGuid guid = prolog.GetRequestGuid();

            logger.Verbose("Received Authorization update for contextId '{0}' with requestId '{1}'", prolog.ContextIdAsLong(), guid);

            // Only MULTIPART payloads are understood; anything else is dropped after a warning,
            // with no state change.
            if (prolog.PayloadEncoding != Encoding.MULTIPART)
            {
                logger.Warning("Bad encoding for authorization update");
                return;
            }

            var authorizationUpdate = new AuthorizationUpdate();
            // Parsing runs outside the lock because it only fills local objects; the returned
            // buffer is part 3 of the payload, or null when there is none.
            ByteBuffer eventBuf = ParseAuthorizationUpdate(payload, (int) prolog.PayloadNumBytes, authorizationUpdate);

            lock (mutex)
            {
                long emrsIdAndAuthId = GetIdentityNAuthorizationId(prolog);
                // Negative values are the error codes -1 to -4 from GetIdentityNAuthorizationId; a
                // valid result never has its top bit set.
                if (emrsIdAndAuthId < 0)
                {
                    logger.Error("Error in getting identity and authId");
                    return;
                }

                // Unpacks the MakeLong layout: 0x0000000700000002 gives emrsId 7 and authId 2.
                // authId is used only in the log message below.
                int emrsId = HighWord(emrsIdAndAuthId);
                int authId = LowWord(emrsIdAndAuthId);

                // findIdentity is keyed by the emrsId; GetHandle below uses the same value as the
                // ServerIdentity key of the handler registry.
                UserHandleImpl identity = authConfig.IdentityRegistry.findIdentity(emrsId);
                if (identity == null)
                {
                    logger.Warning("Failed to find identity or auth info for identity: {0}, authId: {1}",
                        emrsId, authId);
                    return;
                }

                // Updates for a connection on which the identity holds no authorization are
                // dropped silently.
                if (!identity.IsAuthorized(ctx))
                {
                    return;
                }

                // The handle must be the one bound to ctx for this identity; an update arriving
                // after that handler was released or moved is ignored.
                AuthorizationHandle handle = handlerRegistry.GetHandle(emrsId, ctx);
                if (handle == null)
                {
                    logger.Warning("Authorization update with requestId '{0}'for identity '{1}' on connection '{2}' without an active authorization request; update ignored.",
                        guid, identity, ctx);
                    return;
                }

                // Without a user request nobody could be notified, so the update is not applied.
                UserVisibleRequests authRequests = userRequestRegistry.GetRequestsForIdentity(identity);
                if (authRequests == null)
                {
                    logger.Warning("Authorization update for identity {0} which has no user authorization request; update ignored.", identity);
                    return;
                }

                bool connectionDown = false;

                // Snapshot taken before the switch because a revocation deregisters the requests;
                // it still lets the event below reach every request that existed when the update
                // arrived.
                var requestContexts = new List<AuthRequestContext>(authRequests.Requests);
                var service = handle.Service;
                AuthorizationUpdateInfo authorizationUpdateInfo = authorizationUpdate.authorizationUpdateInfo();

                List<AuthRequestContext> failedRequests = null;
                // selectionId 0 is a revocation and 1 a permissions change; any other value
                // returns before events are published.
                switch (authorizationUpdateInfo.selectionId())
                {
                    case 0: // revoked
                        AuthorizationRevokedValue revokedValue = authorizationUpdateInfo.revokedValue();
                        if (revokedValue != null)
                        {
                            logger.Info("Authorization revoked code: {0}, requestId: {1}", revokedValue.reason(), guid);
                        }
                        // Set so that the failure callbacks and the next-request send below run
                        // only after a revocation.
                        connectionDown = true;
                        // Fails the user request served by this handle, cancels the identity's
                        // other handlers and releases this handle; the returned contexts are the
                        // requests whose failure callbacks must run.
                        failedRequests = FailAuthorizationHandler(handlerRegistry.GetHandler(handle.Cid));
                        // Cleared after the handlers are released, so the identity keeps no
                        // authorization state until it is authorized again.
                        identity.Clear();
                        break;
                    case 1: // permissions changed
                        PermissionsChangedValue permissions = authorizationUpdateInfo.permissionChangedValue();

                        if (permissions != null)
                        {
                            // removeAll selects SetPermissions, otherwise AddPermissions receives
                            // the same consume lists; the catalog and publish arguments are null
                            // in both cases.
                            if (permissions.removeAll())
                            {
                                identity.SetPermissions(permissions.consumeSvcs(), null,
                                                        permissions.consumeEids(), null,
                                                        null, null);
                            }
                            else
                            {
                                identity.AddPermissions(permissions.consumeSvcs(), null,
                                                        permissions.consumeEids(), null,
                                                        null, null);
                            }
                        }
                        else
                        {
                            logger.Warning("Bad privilege update received");
                        }
                        break;
                    default:
                        logger.Warning("Unhandled authorization update");
                        return;
                }

                // The event goes through EventPublisher directly, not through each request's own
                // queue; every snapshotted request gets its own event with its correlation ID and
                // the same buffer, event ID and request GUID.
                if (eventBuf != null)
                {
                    RequestGuid requestGuid = prolog.GetRequestGuid();
                    foreach (AuthRequestContext requestContext in requestContexts)
                    {
                        EventImpl evt = EventFactory.createBerEvent(Event.EventType.AUTHORIZATION_STATUS,
                                                                    requestContext.Cid, service, eventBuf,
                                                                    authorizationUpdate.eventId(), requestGuid);

                        logger.Debug("Publishing authorization update message {0}", evt);
                        authConfig.EventPublisher.PublishEvent(evt);
                    }
                }
                else
                {
                    logger.Verbose("Authorization update with no user update data");
                }

                if (connectionDown)
                {
                    // Failure callbacks run here with mutex held; SendNextAuthorizationRequest
                    // then releases the lock only while sending the queued request.
                    CallFailureCallbacks(failedRequests, identity, guid);
                    SendNextAuthorizationRequest(handle);
                }
            }
        }

        /// <summary>
        /// failedRequests must be non-null; each context's failure callback receives the identity
        /// and the GUID of the message behind the failure, which may be null.
        /// </summary>
        private static void CallFailureCallbacks(List<AuthRequestContext> failedRequests, UserHandleImpl identity, RequestGuid guid)
        {
            foreach (AuthRequestContext context in failedRequests)
            {
                context.FailureCallback?.Invoke(context.Cid, identity, guid);
            }
        }

        private static int HighWord(long param)
        {
            // Shifts the high 32 bits down and masks them; 0xFFFFFFFF00000003 gives -1 after the
            // cast, the value MakeLong stored as param1.
            return (int) ((param >> 32) & 0x00000000ffffffff); 
        }

        private static int LowWord(long param)
        {
            // Keeps only the low 32 bits; for 0x00000005FFFFFFFF the cast gives -1, the signed
            // value MakeLong received as param2.
            return (int) (param & 0x00000000ffffffff);
        }

        /// <summary>
        /// Runs when a platform connection comes up. Before the connection is added, token
        /// identities whose token count falls short of the new connection count get one more cloned
        /// token, and non-token identities with no spare handler get one more handler built from
        /// their active request. AddConnection then binds one available handler per identity to the
        /// connection and each is sent. The completion callback runs here when nothing was bound;
        /// otherwise ConnectionInfo runs it when the last of those handlers succeeds or is removed.
        /// </summary>
        public void ConnectionUp(ConnectionContext ctx, CompletionCallback completeCb)
        {
            logger.Info("AuthorizationManager connectionUp {0}", ctx);
            IList<IAuthorizationProtocolHandler> handlersToSend;

            lock (mutex)
            {
                // First, check each identity's token status to determine whether we just went from a 1 to 2+
                // connection situation. If so, we have some additional work to do.
                int activeConnectionCountAfterConnUp = handlerRegistry.ActiveConnectionCount() + 1;
                // The count includes the new connection in advance, because it is added only by
                // AddConnection below. Example: two active connections and a registry with 2
                // cloned and 0 pending tokens gives 2 < 3, so one token is requested; a registry
                // already totalling 3 is left alone.
                foreach (KeyValuePair<UserHandleImpl, CloneTokenRegistry> pair in cloneTokenRequestMap)
                {
                    CloneTokenRegistry tokenRegistry = pair.Value;
                    if (tokenRegistry.NumTokensTotal < activeConnectionCountAfterConnUp)
                    {
                        // One token per call, matching the single connection being added; its
                        // handler is created only when the token arrives, so it is not among the
                        // handlers sent below.
                        SendAdditionalCloneTokenRequest(pair.Key, 1);
                    }
                }
                // Next, check whether any identities with n handlers where n > 1 will need additional 
                // no-token handlers - they won't get their authorization clones at the usual point for 
                // no-token identities.
                foreach (UserHandleImpl id in handlerRegistry.IdentitiesWithoutAvailableHandlers())
                {
                    // Identities listed here have handlers but none unbound, so the new connection
                    // would otherwise get no handler for them.
                    UserVisibleRequests holder = userRequestRegistry.GetRequestsForIdentity(id);
                    if (holder == null)
                    {
                        logger.Error(
                            "Internal error: identity {0} is active but has no registered authorization requests", id);
                        continue;
                    }
                    // Token identities are skipped here because their extra handler comes from the
                    // clone request above.
                    if (holder.CredentialType == AuthCredentialType.NonToken)
                    {
                        AuthRequestContext context = holder.ActiveRequestContext;
                        if (context == null)
                        {
                            logger.Error(
                                "Internal error: identity {0} is active but has no active authorization requests", id);
                            continue;
                        }
                        // A single normalized copy of the active request;
                        // RegisterHandlerForRequest puts its handler at the front of the available
                        // list, so AddConnection below binds it to ctx.
                        RequestImpl requestToClone = CloneNonTokenAuthRequest(context.Request, 1)[0];
                        RegisterHandlerForRequest(requestToClone, id, context.Cid, context.EventQueue);
                    }
                }

                // Binds at most one available handler per identity to ctx, marks it PendingAuth
                // and returns the connection's own ConnectionUpHandlers list.
                handlersToSend = handlerRegistry.AddConnection(ctx, completeCb);

                foreach (IAuthorizationProtocolHandler handler in handlersToSend)
                {
                    logger.Info("{0} --> request on connection up. CorrelationId: {1}", ctx, handler.GetHandle().Cid);
                    // SendAuthRequest releases mutex during the platform send and re-enters it
                    // before returning.
                    handler.SendAuthRequest();
                }
            }

            // An empty list means no handler was bound to ctx, so ConnectionInfo will never see a
            // removal and the completion must be signalled here.
            if (handlersToSend.Count == 0)
            {
                logger.Info("Nothing to authorize. No pre-loaded authorization requests.");

                // App isn't using authorization so we just consider connection authorized and move on.
                completeCb.onCompletion();
            }
        }

        /// <summary>
        /// Runs when a connection goes down. Handlers bound to it return to their identities'
        /// available lists and lose their connection authorization. For identities whose last
        /// connection pending startup authorization was this one, and which already hold success
        /// parts from another connection, every request is marked succeeded and success events are
        /// delivered after the lock is released.
        /// </summary>
        public void ConnectionDown(ConnectionContext ctx)
        {
            logger.Info("AuthorizationManager connectionDown {0}", ctx);
            ICollection<Tuple<UserHandleImpl, SuccessInfo>> identitiesToNotify =
                new List<Tuple<UserHandleImpl, SuccessInfo>>();
            lock (mutex)
            {
                handlerRegistry.RemoveConnection(ctx);
                // Returns identities whose only remaining connection pending startup authorization
                // was ctx; the registry drops ctx for every identity either way.
                foreach (UserHandleImpl id in userRequestRegistry.ConnectionDown(ctx))
                {
                    // No null check is needed because ConnectionDown returns only identities it
                    // found in the registry's identity map.
                    UserVisibleRequests userVisibleRequests = userRequestRegistry.GetRequestsForIdentity(id);
                    AuthorizationSuccessParts successParts = userVisibleRequests.AuthSuccessParts;
                    // Success parts exist once some connection authorized this identity; without
                    // them no connection succeeded and nothing is delivered.
                    if (successParts != null)
                    {
                        // All initially awaited connections have been down before one of them is authorized, so
                        // we notify the user of success rather than failure.
                        List<AuthRequestContext> requests = userVisibleRequests.Requests;
                        foreach (AuthRequestContext request in requests)
                        {
                            logger.Info("Last awaited connection is down, delivering auth success event for correlation ID {0}", request.Cid);
                            request.MarkRequestSuccess();
                        }
                        // The request list is kept and read after the lock is released.
                        identitiesToNotify.Add(new Tuple<UserHandleImpl, SuccessInfo>(id, new SuccessInfo(successParts, requests)));
                    }
                }
            }
            // Deliver any needed success events.
            foreach (Tuple<UserHandleImpl, SuccessInfo> notifyPair in identitiesToNotify)
            {
                // Delivered outside mutex because NotifyAuthorizationSuccess puts events on queues
                // and runs user success callbacks.
                UserHandleImpl id = notifyPair.Item1;
                SuccessInfo value = notifyPair.Item2;
                AuthorizationSuccessParts successParts = value.SuccessParts;
                NotifyAuthorizationSuccess(successParts.SuccessPayload, successParts.SuccessService,
                                           successParts.SuccessOperation, successParts.SuccessEventType,
                                           value.UserRequests, id);
            }
        }


        public UserHandleImpl GetIdentity(CorrelationID cid)
        {
            // Returns null when cid was never registered or its request has been deregistered.
            Precondition.ParameterNotNull(cid, "cid");

            lock (mutex)
            {
                return userRequestRegistry.GetRequestsForCid(cid)?.Identity;
            }
        }

        public void Dispose()
        {
            // Disposes only the handlers still in cidHandlerMap, and does not take mutex.
            handlerRegistry.Dispose();
        }

        private static RequestImpl NormalizeAuthRequest(RequestImpl original)
        {
            // Builds a copy without a request GUID that holds each top-level element of the
            // original as a string value. An emrsId element is copied as authId unless the
            // original already has authId, in which case emrsId is dropped. Example: {emrsId: 7,
            // app: x} becomes {authId: 7, app: x}; {emrsId: 7, authId: 9} becomes {authId: 9}.
            RequestImpl normalizedRequest = RequestImpl.CreateRequestWithoutGuid(
                original.Service, original.OperationImpl);

            Element origElem = original.AsElement;
            foreach (Element elem in origElem.Elements)
            {
                if (NameEmrsId.Equals(elem.Name))
                {
                    if (!origElem.HasElement(NameAuthId))
                    {
                        normalizedRequest.Set(NameAuthId, elem.GetValueAsString());
                    }
                }
                else
                {
                    normalizedRequest.Set(elem.Name, elem.GetValueAsString());
                }
            }

            return normalizedRequest;
        }

        private static SchemaImpl GetAdminSchema()
        {
            // Admin schema that request-status events are built against.
            return AdminEventsUtil.AdminServiceDefinition().Schema();
        }

        // Caller is expected to acquire a lock on identity to ensure that multiple threads don't get 
        // conflicting information.
        private IAuthorizationProtocolHandler RegisterHandlerForRequest(RequestImpl newRequest,
                                               [NotNull] UserHandleImpl identity,
                                               CorrelationID userRequestCid,
                                               IEventQueueImpl eventQueue)
        {
            // Caller holds mutex. Wraps the request in a new handle and chooses the handler class
            // from identity.IsVirtualCircuit(), which SendAuthorizationRequest sets before any
            // handler is created. AddHandler places the handler at the front of the identity's
            // available list in state NewRequest; nothing is sent until TryUseHandler or
            // AddConnection binds it to a connection.
            var newRequestHandle = new AuthorizationHandle(newRequest, identity,
                                                           userRequestCid, eventQueue,
                                                           logger);

            IAuthorizationProtocolHandler handler;
            if (identity.IsVirtualCircuit())
            {
                handler = new AuthorizationProtocolVc(newRequestHandle, this);
            }
            else
            {
                handler = new AuthorizationProtocolStateless(newRequestHandle, this);
            }

            handlerRegistry.AddHandler(handler);
            return handler;
        }

        private static IList<RequestImpl> CloneNonTokenAuthRequest(RequestImpl originalRequest, int numClones)
        {
            // Every entry refers to the same normalized RequestImpl, not separate copies;
            // per-connection state lives in the AuthorizationHandle each handler creates.
            // numClones 3 gives three references to one request; 0 gives an empty list, so nothing
            // is sent.
            IList<RequestImpl> clones = new List<RequestImpl>();
            RequestImpl nonTokenRequest = NormalizeAuthRequest(originalRequest);
            for (int i = 0; i < numClones; ++i)
            {
                clones.Add(nonTokenRequest);
            }
            return clones;
        }

        // Caller is expected to acquire a lock on identity to ensure that multiple threads don't start concurrent requests
        private void SendCloneTokenRequest(UserHandleImpl identity, int numTokens, string originalToken, CorrelationID authCid)
        {
            // Caller holds mutex. Creates the identity's clone registry on first use, records the
            // pending clone under a fresh correlation ID and asks the token generator for
            // numTokens copies of originalToken; the reply arrives on the returned
            // PendingTokenRequest. Without a registered user request nothing is sent.
            UserVisibleRequests visibleRequests = userRequestRegistry.GetRequestsForIdentity(identity);
            if (visibleRequests == null)
            {
                logger.Error("Internal error: need to send a clone token request for identity {0} but no user authorization request found.",
                    identity);
                return;
            }
            CloneTokenRegistry registry;
            if (!cloneTokenRequestMap.TryGetValue(identity, out registry))
            {
                registry = new CloneTokenRegistry(visibleRequests, this);
                cloneTokenRequestMap.Add(identity, registry);
            }
            CorrelationID cloneCid = new CorrelationID();
            // Registered before CloneToken is called, so a reply for cloneCid finds its pending
            // entry in ValidateResponse and NumTokensTotal includes these tokens at once.
            CloneTokenRegistry.PendingTokenRequest pendingCloneRequest = registry.RegisterCloneRequest(cloneCid, originalToken, numTokens, authCid);
            authConfig.TokenGenerator.CloneToken(originalToken, numTokens, cloneCid, pendingCloneRequest);
        }

        // Caller is expected to hold a lock in this.mutex
        private void SendAdditionalCloneTokenRequest(UserHandleImpl identity, int numTokens)
        {
            // Caller holds mutex. Reads the token from the identity's active request and asks for
            // numTokens more; returns without sending when the identity has no clone registry, no
            // active request, or no token in that request.
            CloneTokenRegistry registry;
            if (!cloneTokenRequestMap.TryGetValue(identity, out registry))
            {
                logger.Warning(
                    "Clone token request for identity {0} not sent since there is no active token based authorization for this identity.",
                    identity);
                return;
            }
            AuthRequestContext context = userRequestRegistry.GetRequestsForIdentity(identity).ActiveRequestContext;
            if (context == null)
            {
                logger.Info(
                    "Clone token request for the identity {0} not sent since there is no active authorization for this identity.", identity);
                return;
            }

            string originalToken = context.Request.AsElement.GetElementAsString(NameToken);
            CorrelationID authCid = context.Cid;

            if (originalToken == null)
            {
                logger.Error("Internal error: could not find a token in the active authorization request CID {0}; clone request for identity {1} not sent",
                    authCid, identity);
                return;
            }

            SendCloneTokenRequest(identity, numTokens, originalToken, authCid);
        }

        // Caller is expected to hold locks in this.mutex and on identity
        private void CancelCloneTokenRequests(UserHandleImpl identity)
        {
            // Caller holds mutex. Removes the identity's clone registry and cancels each clone
            // still pending with the token generator. Because the registry's pending map is
            // emptied first, a reply that still arrives fails ValidateResponse and is ignored.
            CloneTokenRegistry registry;
            if (cloneTokenRequestMap.TryGetValue(identity, out registry))
            {
                IList<CorrelationID> remainingCloneCids = registry.DeRegisterPendingRequests();
                cloneTokenRequestMap.Remove(identity);
                foreach (CorrelationID cloneCid in remainingCloneCids)
                {
                    authConfig.TokenGenerator.CancelCloneToken(cloneCid);
                }
            }
        }
        
        // Caller is expected to hold a lock in this.mutex
        private void SendNextAuthorizationRequest(AuthorizationHandle failedAuthHandle)
        {
            // Caller holds mutex. Picks the oldest remaining request for the failed handle's
            // identity and sends it with mutex released, re-entering before returning to the
            // caller; nothing happens when no request is queued.
            AuthRequestContext userRequestContext = userRequestRegistry.NextUserRequest(failedAuthHandle.Identity);
            if (userRequestContext != null)
            {
                logger.Info("Received failure or error for authorization request {0} - now sending queued user request {1}",
                    failedAuthHandle.Cid, userRequestContext.Cid);
                Monitor.Exit(mutex);
                try
                {
                    SendAuthorizationRequest(userRequestContext, failedAuthHandle.Identity);
                }
                finally
                {
                    Monitor.Enter(mutex);
                }
            }
        }

        /// <summary>
        /// Registers the context and acts on the identity's state under mutex. If the active
        /// request has already succeeded, the new request succeeds at once from the stored success
        /// parts. If another request is active, the new one only waits in the list. Otherwise it is
        /// the active request: the protocol is chosen, and either a clone-token request or one
        /// normalized copy per platform connection is sent.
        /// </summary>
        private void SendAuthorizationRequest(AuthRequestContext userRequestContext, UserHandleImpl identity)
        {
            // This function may be called from multiple threads with a mixture of requests for the same identity
            // and different identities,
            // so we need to ensure that we keep the registry state in harmony with identity state and handle state.
            lock (mutex)
            {
                bool activeRequestRegistered = userRequestRegistry.RegisterRequest(identity, userRequestContext);
                UserVisibleRequests identRequests = userRequestRegistry.GetRequestsForIdentity(identity);
                if (identRequests.ActiveRequestContext.RequestSucceeded())
                {
                    // identity is already authorized, hence done
                    AuthorizationSuccessParts successParts = identRequests.AuthSuccessParts;
                    // Without stored success parts nothing is delivered now and the request stays
                    // registered.
                    if (successParts != null)
                    {
                        CorrelationID userRequestCid = userRequestContext.Cid;
                        logger.Info("Immediate success delivered for correlation ID {0} (identity already authorized)", userRequestCid);
                        // Marked before the lock is released so that concurrent cancel and failure
                        // paths already treat it as succeeded.
                        userRequestContext.MarkRequestSuccess();
                        Monitor.Exit(mutex);
                        try
                        {
                            NotifyAuthorizationSuccess(successParts.SuccessPayload,
                                                       successParts.SuccessService,
                                                       successParts.SuccessOperation,
                                                       successParts.SuccessEventType,
                                                       userRequestContext, identity);
                        }
                        finally
                        {
                            Monitor.Enter(mutex);
                        }
                    }
                    return;
                }
                if (!activeRequestRegistered)
                {
                    // Another authorization request is already in progress.
                    return;
                }

                // No pending request, the identity is not authorized, and this is the active user request.
                // We continue with auth.

                RequestImpl request = userRequestContext.Request;
                // Operations of service 99 use the stateless protocol and every other service uses
                // the virtual-circuit protocol; the flag is stored on the identity and read by
                // RegisterHandlerForRequest.
                bool virtualCircuit = !(request.OperationImpl.ServiceId() == 99);
                identity.SetVirtualCircuit(virtualCircuit);
                // The platform's connection count, not the handler registry's active count, sets
                // the fan-out: with 3 connections, 3 tokens are cloned or 3 non-token copies
                // registered.
                int connectionCount = authConfig.PlatformProxy.GetConnectionCount();

                Element reqElement = request.AsElement;
                if (reqElement.HasElement(NameToken, true))
                {
                    string originalToken = reqElement.GetElementAsString(NameToken);
                    // Handlers for token requests are created only when the cloned tokens arrive
                    // in PendingTokenRequest.OnTokensCloned.
                    SendCloneTokenRequest(identity, connectionCount, originalToken, userRequestContext.Cid);
                    return;
                }

                IList<RequestImpl> nonTokenRequest = 
                    CloneNonTokenAuthRequest(request, connectionCount);
                SendMultiAuthorizationRequests(nonTokenRequest, identity, userRequestContext.Cid, userRequestContext.EventQueue);
            }
        }

        // Caller is expected to lock identity to ensure that multiple threads don't start concurrent requests
        private void SendMultiAuthorizationRequests(
            IList<RequestImpl> requests,
            UserHandleImpl identity,
            CorrelationID cid,
            IEventQueueImpl eventQueue)
        {
            // Caller holds mutex. Each request gets a handler and is bound to a free active
            // connection if one exists. A handler with no connection stays available and is bound
            // later by AddConnection. Bound handlers get a retry strategy and are sent; each send
            // releases mutex while it runs.
            foreach (RequestImpl request in requests)
            {
                IAuthorizationProtocolHandler handler = RegisterHandlerForRequest(request, identity, cid, eventQueue);
                // TryUseHandler picks the lowest-ID active connection with no handler of this
                // identity yet: with connections 1, 2 and 3 and connection 1 taken, it returns 2.
                if (handlerRegistry.TryUseHandler(handler) == null)
                {
                    // No connection is ready for this request. If not all handlers have been assigned connections, 
                    // there may be more connections coming. If all the connections are assigned already, then auth requests 
                    // have been sent for all authorized connections. Either way, this is not an error.
                    logger.Verbose(
                        "No connection is available for this authorization request. It may be because there are no connections or all connections are authorized for this identity.");
                    continue;
                }
                AuthorizationHandle authorizationHandle = handler.GetHandle();
                logger.Info("{0} <-- request {1}, correlationid: {2}", authorizationHandle.Connection,
                    authorizationHandle.Request.EncodingRootElement, cid);
                // The retry action takes mutex itself because SendAuthRequest calls Monitor.Exit
                // on it, which throws SynchronizationLockException when the thread does not hold
                // the lock.
                authorizationHandle.RetryStrategy = authConfig.RetryStrategyFactory.Create(() =>
                    {
                        lock (mutex)
                        {
                            handler.SendAuthRequest();
                        }
                    });
                handler.SendAuthRequest();
            }
        }

        /// <summary>
        /// Delivers success to each request in turn with the same payload, service, operation and
        /// event type; callers invoke it with mutex released.
        /// </summary>
        private void NotifyAuthorizationSuccess(
            ByteBuffer byteBuffer,
            ServiceImpl service,
            OperationImpl operation,
            Event.EventType eventType,
            List<AuthRequestContext> requests,
            UserHandleImpl identity)
        {
            foreach (AuthRequestContext request in requests)
            {
                NotifyAuthorizationSuccess(byteBuffer, service, operation, eventType, request, identity);
            }

        }

        private void NotifyAuthorizationSuccess(
                ByteBuffer byteBuffer,
                ServiceImpl service,
                OperationImpl operation,
                Event.EventType eventType,
                AuthRequestContext request,
                UserHandleImpl identity)
        {
            // Each delivery builds a fresh response event from the shared buffer, addressed to
            // this request's correlation ID.
            EventImpl evt = EventFactory.createBerResponseEvent(
                eventType, request.Cid, service,
                byteBuffer, operation, null);

            // The event is queued before the success callback runs.
            ProcessEvent(evt, request.EventQueue);
            request.SuccessCallback?.Invoke(request.Cid, identity);
        }
        

        /// <summary>
        /// Asks the platform proxy for each known platform and keeps the connections reported up;
        /// RegisterRequest passes the result to each new identity entry.
        /// </summary>
        private IList<ConnectionContext> CurrentConnections()
        {
            IList<ConnectionContext> result = new List<ConnectionContext>();

            foreach (ConnectionContext.PlatformIdentifier platformId in authConfig.PlatformProxy.GetPlatformIds())
            {
                ConnectionContext context = authConfig.PlatformProxy.GetConnectionContext(platformId);
                if (authConfig.PlatformProxy.IsConnectionUp(context))
                {
                    result.Add(context);
                }
            }

            return result;
        }

        // Caller is expected to hold a lock on the identity being processed
        private void CancelAuthorizationHandler(IAuthorizationProtocolHandler handler)
        {
            // Caller holds mutex. Resets the handle, cancels its platform request, removes it from
            // the registry and, if it was bound to a connection, withdraws the identity's
            // authorization on that connection.
            AuthorizationHandle requestHandle = handler.GetHandle();
            logger.Verbose("Failing handler with cid {0} for user request {1} on connection {2}", requestHandle.Cid, requestHandle.UserRequestCid, requestHandle.Connection);
            // NewRequest is set before CancelAuthRequest, which releases mutex; a reply arriving
            // in that window is rejected by IsHandleReadyForResponse and CheckResponse.
            requestHandle.State = AuthHandleState.NewRequest;
            handler.CancelAuthRequest();

            ConnectionContext handleCtx = handlerRegistry.RemoveHandle(requestHandle);
            if (handleCtx == null)
            {
                return;
            }

            // handleCtx is null when the handle was not registered or had no connection, and then
            // no connection authorization is touched.
            requestHandle.Identity.FailConnectionAuthorization(handleCtx);
        }

        // requestId is the ID of the incoming request; we check it against the ID of the actual
        // request we expect a response for, hence the need for a separate parameter.
        private bool IsHandleReadyForResponse(RequestId requestId, AuthorizationHandle requestHandle)
        {
            // A reply is accepted only when the handler is still registered, has a request in
            // progress and the reply carries the ID of the latest send; SendAuthRequest gives
            // every send a new ID, so replies to earlier attempts fail the last check.
            if (handlerRegistry.GetHandler(requestHandle.Cid) == null)
            {
                logger.Info("{0} --> response on non-existing authorization", requestHandle.Connection);
                return false;
            }

            if (requestHandle.State == AuthHandleState.NewRequest)
            {
                logger.Info("Authorization response not expected for authorization request {0} for user request {1}",
                    requestHandle.Cid, requestHandle.UserRequestCid);
                return false;
            }
            if (!requestHandle.RequestId.Equals(requestId))
            {
                logger.Info(
                    "Authorization response is for ID {0} but expected {1}",
                    requestHandle.RequestId, requestId);
                return false;
            }
            return true;
        }

        private void ResetHandleOnConnectionDown(IAuthorizationProtocolHandler handler)
        {
            // Used on IO_ERROR: the handler goes back to the front of its identity's available
            // list with its connection authorization removed and retries reset, so AddConnection
            // can bind it again; it stays in AllHandlers.
            AuthorizationHandle requestHandle = handler.GetHandle();
            logger.Info("Authorization request failed with IO_ERROR, put it back in available list.");
            if (requestHandle.Connection != null)
            {
                requestHandle.Identity.RemoveConnectionAuthorization(requestHandle.Connection);
            }
            handlerRegistry.SetHandlerAvailable(requestHandle);
        }

        /// <summary>
        /// Classifies a platform result for a handle with a request in progress. TIMEOUT, IO_ERROR,
        /// ERROR_COMM and AUTH_FAILURE go to Retry; FINAL_RESPONSE and PARTIAL_RESPONSE pass,
        /// except that a stateless identity needs message type AUTHORIZATION_RESPONSE; anything
        /// else fails. Every caller handles IO_ERROR before calling, so it is not retried here in
        /// practice.
        /// </summary>
        private AuthCheckResponseResult CheckResponse(
            PlatformProxy.RequestResult result,
            MessageProlog prolog,
            IAuthorizationProtocolHandler handler,
            out string errorMsg)
        {
            Precondition.ParameterNotNull(handler, "handler");

            AuthorizationHandle handle = handler.GetHandle();
            errorMsg = null;
            // A handle reset to NewRequest was cancelled or released; errorMsg stays null in this
            // case.
            if (handle.State == AuthHandleState.NewRequest)
            {
                logger.Warning("Authorization response not expected for request CID {0} with requestId '{1}' will be ignored.",
                    handle.Cid, prolog.GetRequestGuid());
                return AuthCheckResponseResult.CheckFail;
            }

            switch (result)
            {
                case PlatformProxy.RequestResult.TIMEOUT:
                case PlatformProxy.RequestResult.IO_ERROR:
                case PlatformProxy.RequestResult.ERROR_COMM:
                case PlatformProxy.RequestResult.AUTH_FAILURE:
                    return Retry(handle, "ERROR_COMM (timeout?)", out errorMsg);
                default:
                    errorMsg = String.Format("Unexpected response type ({0}) received", result);
                    logger.Warning(errorMsg);
                    return AuthCheckResponseResult.CheckFail;
                case PlatformProxy.RequestResult.FINAL_RESPONSE:
                case PlatformProxy.RequestResult.PARTIAL_RESPONSE:
                    // Virtual-circuit identities skip the message-type check here; their
                    // OnResponse checks the type itself.
                    if (!handle.Identity.IsVirtualCircuit() && prolog.MessageType != MessageType.AUTHORIZATION_RESPONSE)
                    {
                        errorMsg = String.Format("Wrong message type ({0}) for authorization response", prolog.MessageType);
                        logger.Warning(errorMsg);
                        return AuthCheckResponseResult.CheckFail;
                    }
                    return AuthCheckResponseResult.CheckOk;
            }
        }

        private AuthCheckResponseResult Retry(AuthorizationHandle request, string reason, out string errorMsg)
        {
            // Asks the handle's retry strategy for another attempt. Without a strategy, or when
            // the strategy answers Fail, the result is CheckFail; any other answer means a resend
            // was arranged and the caller must return without changing state. errorMsg is set in
            // every case.
            errorMsg = "authorization failed: " + reason;

            if (request.RetryStrategy == null)
            {
                logger.Info("Error processing: {0} -- retryStrategy is not set. ctx={1}", errorMsg, request.Connection);
                return AuthCheckResponseResult.CheckFail;
            }

            AuthRetryResult retryResult = request.RetryStrategy.Retry();
            AuthCheckResponseResult result = AuthCheckResponseResult.CheckFail;
            if (retryResult != AuthRetryResult.Fail)
            {
                result = AuthCheckResponseResult.CheckRetried;
            }

            logger.Info("--> {0} (retries {1}). ctx={2}", errorMsg,
                request.RetryStrategy.RetryCount(), request.Connection);

            return result;
        }

        // Caller is expected to hold a lock on the identity being processed
        private List<AuthRequestContext> FailAuthorizationHandler(IAuthorizationProtocolHandler handler)
        {
            // Caller holds mutex. Fails the user request this handle served, cancels every other
            // handler of the identity, then releases this handle and withdraws its connection
            // authorization. The returned contexts are those whose failure callbacks the caller
            // must run.
            AuthorizationHandle requestHandle = handler.GetHandle();
            logger.Verbose("Failing auth handle with cid {0}", requestHandle.Cid);

            // The failure is still processed when the handle has no request in progress; only a
            // warning is logged.
            if (requestHandle.State == AuthHandleState.NewRequest)
            {
                logger.Warning(
                    "Attempt to mark authorization for CID {0} (user CID {1}) as failed, but no authorization request with this CID is in progress. This should not happen.",
                    requestHandle.Cid, requestHandle.UserRequestCid);
            }

            UserHandleImpl identity = requestHandle.Identity;
            // Copied from the live AllHandlers list because cancelling removes entries from it.
            var handlersToCancel = new List<IAuthorizationProtocolHandler>(handlerRegistry.GetHandlersForIdentity(identity));
            // FailAuthorizationHandler only processes the failure of a single handler, not the cancellation of 
            // handlers for the entire user request, hence we need to remove the failed handler from the list that will 
            // ultimately be passed to FailUserAuthorizationAndCancelHandlers.
            handlersToCancel.RemoveAll(h => h == handler);
            List<AuthRequestContext> failedRequests = FailUserAuthorizationAndCancelHandlers(
                    requestHandle.UserRequestCid, handlersToCancel, identity);

            // Released after the other handlers are cancelled; no cancel message is sent for this
            // one.
            ConnectionContext reqCtx = handlerRegistry.RemoveHandle(requestHandle);
            identity.FailConnectionAuthorization(reqCtx);

            return failedRequests;
        }

        private List<AuthRequestContext> FailUserAuthorization(CorrelationID userRequestCid)
        {
            // Fails a user request and cancels every handler of its identity; an unknown or
            // already removed cid gives an empty list.
            UserVisibleRequests identRequests = userRequestRegistry.GetRequestsForCid(userRequestCid);
            // If no user authorization request with this CID has been registered, it must already be failed and cleaned up.
            if (identRequests?.GetRequestByCid(userRequestCid) == null)
            {
                return new List<AuthRequestContext>();
            }

            UserHandleImpl identity = identRequests.Identity;

            IList<IAuthorizationProtocolHandler> handlers =
                new List<IAuthorizationProtocolHandler>(
                    handlerRegistry.GetHandlersForIdentity(identity));
            return FailUserAuthorizationAndCancelHandlers(userRequestCid, handlers, identity);
        }

        // Caller is expected to hold a lock on the identity being processed
        private List<AuthRequestContext> FailUserAuthorizationAndCancelHandlers(
                CorrelationID userRequestCid, 
                IList<IAuthorizationProtocolHandler> handlersToCancel, 
                UserHandleImpl identity)
        {
            // Caller holds mutex. Fails the request first so the remaining requests are known,
            // cancels clone-token requests only when none remain, cancels the given handlers and
            // removes each failed correlation ID from the correlation registry.
            List<AuthRequestContext> failedRequests =
                userRequestRegistry.FailRequest(userRequestCid);
            UserVisibleRequests outstandingRequests = userRequestRegistry.GetRequestsForIdentity(identity);
            if (outstandingRequests == null || outstandingRequests.Requests.Count == 0)
            {
                // No other user requests are using this identity, so we can cancel any pending clone requests.
                CancelCloneTokenRequests(identity);
            }

            foreach (IAuthorizationProtocolHandler handler in handlersToCancel)
            {
                CancelAuthorizationHandler(handler);
            }
            foreach (AuthRequestContext authRequest in failedRequests)
            {
                authConfig.CorrelationRegistry.RemoveEntry(authRequest.Cid);
            }
            return failedRequests;
        }

        private void ProcessEvent(EventImpl eventObj, IEventQueueImpl reqEventQueue)
        {
            logger.Verbose("Delivering event to client: {0}", eventObj);

            // The request's own queue wins when one was given; otherwise the event goes to the
            // session's EventPublisher.
            if (reqEventQueue != null)
            {
                // Request-specific event queue takes priority over session-default and operation-default queues.
                reqEventQueue.PutEvent(eventObj);
            }
            else
            {
                authConfig.EventPublisher.PublishEvent(eventObj);
            }
        }

        private void SendStatusEventUnlocked(Event.EventType eventType,
                                             int errorCode,
                                             string errorMsg,
                                             string category,
                                             string subcategory,
                                             CorrelationID cid,
                                             IEventQueueImpl eventQueue,
                                             RequestGuid requestGuid)
        {
            // Caller has released mutex. Builds a RequestFailure status event for one correlation
            // ID and GUID and delivers it through ProcessEvent.
            EventImpl eventObj = AdminEventsUtil.CreateRequestStatusEvent(
                GetAdminSchema(), Names.RequestFailure, eventType, Source, errorCode, category, errorMsg,
                subcategory, new List<CorrelationID> {cid}, new List<RequestGuid> {requestGuid});

            ProcessEvent(eventObj, eventQueue);
        }

        /// Returns event buffer, or null if there is no event buffer.
        // Also sets the out-parameter authorizationUpdate with the decoded data from the update.
        private ByteBuffer ParseAuthorizationUpdate(
            ByteBuffer payload,
            int payloadSize,
            AuthorizationUpdate authorizationUpdate)
        {
            // Walks the multipart parts: part 1 is decoded into authorizationUpdate, part 3 is
            // returned as the event buffer and other parts are ignored. A decode failure is logged
            // and the walk goes on; the event buffer is still returned.
            var iter =
                new MultipartMsgIterator(new ByteBufferInputStream(payload), payloadSize);
            bool parsedAuthorizationUpdate = false;

            ByteBuffer eventBuffer = null;

            while (iter.isValid())
            {
                switch (iter.partId())
                {
                    case 1:
                        try
                        {
                            BerDecoderUtil.Decode(new ByteBufferInputStream(iter.partData()), authorizationUpdate);
                            parsedAuthorizationUpdate = true;
                        }
                        catch (System.IO.IOException e)
                        {
                            logger.Warning("Failed to decode authorization update", e);
                        }
                        break;
                    case 3:
                        eventBuffer = iter.partData();
                        break;
                }
                iter.next();
            }

            if (!parsedAuthorizationUpdate)
            {
                logger.Warning("Invalid authorization update");
            }

            return eventBuffer;
        }

        // if there is a problem the negative value is returned, otherwise the emrsID is returned in the high word and
        // the authID is returned in the low word unless there is no authID; then the low word is 0
        private long GetIdentityNAuthorizationId(MessageProlog prolog)
        {
            // 6: destination address stack option
            RawOption rawOption = prolog.FindRawOption(6);
            // Reads the first address of the destination address stack option. Each failure gives
            // a distinct negative code: -1 no option, -2 unreadable option, -3 empty stack, -4
            // negative address. Example: address 0x0000000700000000 yields emrsId 7 and authId 0.
            if (rawOption == null)
            {
                logger.Warning("Failed to find destination address option");
                return -1;
            }
            MessageOptionAddressStack destAddressStack;
            try
            {
                destAddressStack = new MessageOptionAddressStack(rawOption);
            }
            catch (System.IO.IOException)
            {
                logger.Warning("Failed to stream in dest address");
                return -2;
            }

            // Message will come from the application's emrsId stack entry, or the SAF source.

            MessageOptionAddressStack.Address appAddress = destAddressStack.pop();
            if (appAddress == null)
            {
                logger.Warning("Failed to get application address");
                return -3;
            }

            // Tolerate nonexistent authId stack entry: authId will be zero-filled.
            long emrsIdAndAuthId = appAddress.addressAsLong();

            // An address with the top bit set reads as negative and is rejected, so a valid emrsId
            // is non-negative and cannot be confused with an error code.
            if (emrsIdAndAuthId < 0)
            {
                logger.Warning("Bad identity and authorization ids");
                return -4;
            }

            return emrsIdAndAuthId;
        }

        /// <summary>
        /// Class that  holds all <see cref="AuthRequestContext"/>  objects associated with an identity
        /// in this AuthorizationManager. For each user identity this class holds a list of active user 
        /// <see cref="AuthRequestContext"/>s, and a pointer to the one that is currently active. The methods 
        /// in this class only modify the internal requestList of the class, and not other attributes of the 
        /// user identity. Hence, the client of this class is responsible for updating the state of the identity
        /// in relation to this authorization request.
        /// </summary>
        private class UserRequestRegistry
        {
            /// <summary>
            /// Back reference used for logging and for CurrentConnections when an identity entry is
            /// created.
            /// </summary>
            private readonly AuthorizationManager authManager;

            /// <summary>
            /// Both maps point to the same request set per identity; the registering and
            /// deregistering methods here change them together.
            /// </summary>
            private readonly Dictionary<UserHandleImpl, UserVisibleRequests> identityToUserRequestMap;

            private readonly Dictionary<CorrelationID, UserVisibleRequests> cidToUserRequestMap;


            public UserRequestRegistry(AuthorizationManager authManager)
            {
                this.authManager = authManager;
                identityToUserRequestMap =
                    new Dictionary<UserHandleImpl, UserVisibleRequests>();
                cidToUserRequestMap =
                    new Dictionary<CorrelationID, UserVisibleRequests>();
            }

            /// <summary>
            /// Removes the identity entry and the cid mapping of each of its requests, then clears
            /// the request set; an unknown identity is a no-op.
            /// </summary>
            public void DeRegisterAllRequests(UserHandleImpl identity)
            {
                UserVisibleRequests userVisibleRequests;
                if (!identityToUserRequestMap.TryGetValue(identity, out userVisibleRequests))
                {
                    return;
                }

                identityToUserRequestMap.Remove(identity);
                foreach (AuthRequestContext request in userVisibleRequests.Requests)
                {
                    cidToUserRequestMap.Remove(request.Cid);
                }

                userVisibleRequests.Clear();
            }

            /// <summary>
            /// Removes one cid; when that leaves the identity with no requests, the identity entry
            /// goes too, so later lookups for it return null.
            /// </summary>
            public void DeRegisterRequest(CorrelationID cid)
            {
                UserVisibleRequests userVisibleRequests;

                if (!cidToUserRequestMap.TryGetValue(cid, out userVisibleRequests))
                {
                    return;
                }

                cidToUserRequestMap.Remove(cid);

                userVisibleRequests.RemoveRequestByCid(cid);
                if (userVisibleRequests.Requests.Count == 0)
                {
                    DeRegisterAllRequests(userVisibleRequests.Identity);
                }
            }

            /// <summary>Registers a user authorization request received by  the AuthorizationManager</summary>
            /// <returns>True if <paramref name="requestContext"/> is the active request for the user, false otherwise.</returns>
            public bool RegisterRequest(UserHandleImpl identity, AuthRequestContext requestContext)
            {
                // Creates the identity's request set on first use, with the connections currently
                // up. A cid already mapped is not added twice. Example: A arrives with no active
                // request and becomes active (true); B arrives while A is active and is only
                // appended (false); registering A again adds nothing.
                UserVisibleRequests visibleRequests;
                if (!identityToUserRequestMap.TryGetValue(identity, out visibleRequests))
                {
                    visibleRequests = new UserVisibleRequests(identity, authManager.CurrentConnections());
                    identityToUserRequestMap[identity] = visibleRequests;
                }

                if (!cidToUserRequestMap.ContainsKey(requestContext.Cid))
                {
                    visibleRequests.Requests.Add(requestContext);
                    cidToUserRequestMap.Add(requestContext.Cid, visibleRequests);
                }

                bool request = visibleRequests.ActiveRequestCid == null;
                if (request)
                    visibleRequests.ActiveRequestContext = requestContext;
                return request;
            }

            /// <summary>
            /// Marks and deregisters failed requests and clears the active request. If the target
            /// had already succeeded, every request of the identity shared that authorization and
            /// all fail together; otherwise only the target fails and queued requests stay.
            /// Example: A succeeded with B queued, failing A fails A and B; A pending with B
            /// queued, only A fails and B is next.
            /// </summary>
            public List<AuthRequestContext> FailRequest(CorrelationID cid)
            {
                var listToFail = new List<AuthRequestContext>();

                authManager.logger.Verbose("Failing user request cid {0}", cid);

                UserVisibleRequests userVisibleRequests = GetRequestsForCid(cid);
                AuthRequestContext toFail = userVisibleRequests?.GetRequestByCid(cid);
                if (toFail == null)
                {
                    return listToFail;
                }

                if (toFail.RequestSucceeded())
                {
                    listToFail.AddRange(userVisibleRequests.Requests);
                    foreach (AuthRequestContext authRequest in userVisibleRequests.Requests)
                    {
                        authRequest.MarkRequestFailure();
                        authRequest.DeregisterFromEventQueue();
                    }
                    DeRegisterAllRequests(userVisibleRequests.Identity);
                }
                else
                {
                    listToFail.Add(toFail);
                    toFail.MarkRequestFailure();
                    toFail.DeregisterFromEventQueue();
                    // DeRegisterRequest may drop the identity entry, but userVisibleRequests stays
                    // usable for ClearActiveRequest below.
                    DeRegisterRequest(toFail.Cid);
                }

                userVisibleRequests.ClearActiveRequest();

                return listToFail;
            }

            /// <summary>
            /// Returns the oldest registered request without removing it; null when the identity
            /// has no requests.
            /// </summary>
            public AuthRequestContext NextUserRequest(UserHandleImpl identity)
            {
                UserVisibleRequests userVisibleRequests = GetRequestsForIdentity(identity);
                if (userVisibleRequests != null && userVisibleRequests.Requests.Count > 0)
                {
                    return userVisibleRequests.Requests[0];
                }
                return null;
            }


            public UserVisibleRequests GetRequestsForIdentity(UserHandleImpl identity)
            {
                UserVisibleRequests requests = null;
                identityToUserRequestMap.TryGetValue(identity, out requests);
                return requests;
            }

            public UserVisibleRequests GetRequestsForCid(CorrelationID userRequestCid)
            {
                UserVisibleRequests requests = null;
                cidToUserRequestMap.TryGetValue(userRequestCid, out requests);
                return requests;
            }

            /// <summary>
            /// Reports identities for which connection was the only one still pending startup
            /// authorization. The test runs before visibleRequests.ConnectionDown, which changes
            /// the pending set. Example: pending {c1} and c1 goes down, reported; pending {c1, c2},
            /// not reported.
            /// </summary>
            public IList<UserHandleImpl> ConnectionDown(ConnectionContext connection)
            {
                var idsEnteredSuccessState = new List<UserHandleImpl>();
                foreach (KeyValuePair<UserHandleImpl, UserVisibleRequests> id2Reqs in identityToUserRequestMap)
                {
                    UserHandleImpl identity = id2Reqs.Key;
                    UserVisibleRequests visibleRequests = id2Reqs.Value;
                    bool wasStartupPending = visibleRequests.IsStartupAuthorizationPending(connection)
                        && visibleRequests.NumConnectionsPendingStartupAuthorization() == 1;

                    visibleRequests.ConnectionDown(connection);
                    
                    if (wasStartupPending)
                    {
                        idsEnteredSuccessState.Add(identity);
                    }
                }
                return idsEnteredSuccessState;
            }
        }

        /// <summary>
        /// Owns every protocol handler. Each handler is in its identity's AllHandlers and in
        /// exactly one of AvailableHandlers (unbound) or UsedHandlers (bound to one connection),
        /// and at most one handler per identity is bound to a given connection.
        /// </summary>
        private class AuthorizationHandlerRegistry : IDisposable
        {
            /// <summary>
            /// Finds handlers by their handle's correlation ID for reply checks and removal.
            /// </summary>
            private readonly Dictionary<CorrelationID, IAuthorizationProtocolHandler> cidHandlerMap;
            /// <summary>
            /// Maps ServerIdentity to identity; GetHandle looks identities up here by the emrsId of
            /// an authorization update.
            /// </summary>
            private readonly Dictionary<int, UserHandleImpl> authorizationMap;
            /// <summary>
            /// Ordered by ConnectionId through ConnectionContextComparer, so TryUseHandler tries
            /// connections in ascending ID order.
            /// </summary>
            private readonly SortedDictionary<ConnectionContext, ConnectionInfo> activeConnections;
            private readonly Dictionary<UserHandleImpl, HandlerPool> handlersByIdentity;

            private readonly AuthorizationManager instance;

            public AuthorizationHandlerRegistry(AuthorizationManager instance)
            {
                cidHandlerMap = new Dictionary<CorrelationID, IAuthorizationProtocolHandler>();
                authorizationMap = new Dictionary<int, UserHandleImpl>();
                activeConnections = new SortedDictionary<ConnectionContext, ConnectionInfo>(
                    new ConnectionContextComparer());
                handlersByIdentity = new Dictionary<UserHandleImpl, HandlerPool>();
                this.instance = instance;
            }


            /// <summary>
            /// Per-identity handler sets; keying UsedHandlers by connection limits an identity to
            /// one bound handler per connection.
            /// </summary>
            private class HandlerPool
            {
                public HandlerPool()
                {
                    AllHandlers = new List<IAuthorizationProtocolHandler>();
                    AvailableHandlers = new LinkedList<IAuthorizationProtocolHandler>();
                    UsedHandlers = new Dictionary<ConnectionContext, IAuthorizationProtocolHandler>();
                }
                public IList<IAuthorizationProtocolHandler> AllHandlers { get; }

                public LinkedList<IAuthorizationProtocolHandler> AvailableHandlers { get; }

                public Dictionary<ConnectionContext, IAuthorizationProtocolHandler> UsedHandlers { get; }
            }

            /// <summary>
            /// Tracks the handlers sent when a connection came up and the callback that reports the
            /// connection authorized once they have all finished.
            /// </summary>
            private class ConnectionInfo
            {
                public ConnectionInfo(CompletionCallback completionCb)
                {
                    ConnectionUpCompletionCb = completionCb;
                    ConnectionUpHandlers = new List<IAuthorizationProtocolHandler>();
                }

                public IList<IAuthorizationProtocolHandler> ConnectionUpHandlers { get; }

                private CompletionCallback ConnectionUpCompletionCb { get; }

                // Instance must be locked externally.
                // Returns true if argument was removed, false otherwise.
                public bool RemoveRequestHandler(IAuthorizationProtocolHandler handler, object mutex)
                {
                    // Caller holds mutex. The completion callback runs only on the removal that
                    // empties the list, with mutex released; removing a handler that is not in the
                    // list returns false and runs nothing.
                    bool result = ConnectionUpHandlers.Remove(handler);
                    if (result && ConnectionUpHandlers.Count == 0)
                    {
                        Monitor.Exit(mutex);
                        try
                        {
                            ConnectionUpCompletionCb.onCompletion();
                        }
                        finally
                        {
                            Monitor.Enter(mutex);
                        }
                    }
                    return result;
                }
            }

            private class ConnectionContextComparer : IComparer<ConnectionContext>
            {
                public int Compare(ConnectionContext x, ConnectionContext y)
                {
                    // Orders by the difference of ConnectionIds; equal IDs count as the same key.
                    return x.ConnectionId - y.ConnectionId;
                }
            }

            /// <summary>
            /// Disposes each registered handler, which in turn disposes its handle.
            /// </summary>
            public void Dispose()
            {
                foreach (var handlerEntry in cidHandlerMap)
                {
                    handlerEntry.Value.Dispose();
                }
            }

            // call holds object lock
            public IList<IAuthorizationProtocolHandler> GetHandlersForIdentity(UserHandleImpl identity)
            {
                // Returns the live AllHandlers list, not a copy, so callers that cancel or remove
                // handlers while iterating copy it first; an unknown identity gets a new empty
                // list.
                HandlerPool pool;
                if (handlersByIdentity.TryGetValue(identity, out pool))
                {
                    return pool.AllHandlers;
                }
                return new List<IAuthorizationProtocolHandler>();
            }

            public void AddHandler(IAuthorizationProtocolHandler handler)
            {
                AuthorizationHandle handle = handler.GetHandle();
                // Registers by cid and maps the identity's ServerIdentity, then puts the handler
                // at the front of the available list in state NewRequest, so AddConnection binds
                // the newest handler first.
                cidHandlerMap[handle.Cid] = handler;
                authorizationMap[handle.Identity.ServerIdentity] = handle.Identity;
                HandlerPool pool;
                if (!handlersByIdentity.TryGetValue(handle.Identity, out pool))
                {
                    pool = new HandlerPool();
                    handlersByIdentity[handle.Identity] = pool;
                }
                pool.AllHandlers.Add(handler);
                pool.AvailableHandlers.AddFirst(handler);
                handle.State = AuthHandleState.NewRequest;
            }

            // If this function uses the given handler and there are no more available handlers for a given identity, 
            // this function does NOT automatically create a new handler for that identity.
            public ConnectionContext TryUseHandler(IAuthorizationProtocolHandler handler)
            {
                // Binds an available handler to the first active connection, in ID order, with no
                // handler of this identity, and marks it PendingAuth. Returns null when the
                // handler is null, not available, or every active connection already has one of
                // the identity's handlers; the handler then stays available.
                if (handler == null)
                {
                    return null;
                }
                AuthorizationHandle handle = handler.GetHandle();
                if (handle == null)
                {
                    return null;
                }
                HandlerPool pool = handlersByIdentity[handle.Identity];
                if (pool == null)
                {
                    return null;
                }
                LinkedListNode<IAuthorizationProtocolHandler> handlerListNode = pool.AvailableHandlers.Find(handler);
                if (handlerListNode == null)
                {
                    return null;
                }

                foreach (ConnectionContext conn in activeConnections.Keys)
                {
                    if (!pool.UsedHandlers.ContainsKey(conn))
                    {
                        pool.AvailableHandlers.Remove(handlerListNode);
                        pool.UsedHandlers[conn] = handler;
                        handle.Connection = conn;
                        handle.State = AuthHandleState.PendingAuth;
                        return conn;
                    }
                }
                return null;
            }

            /// <summary>
            /// Unregisters a handle's handler. A bound handler also leaves the connection's
            /// ConnectionInfo, which can fire the connection-up completion, and UsedHandlers; an
            /// unbound one leaves AvailableHandlers. When the identity has no handlers left, its
            /// pool and ServerIdentity mapping go. Returns the connection it was bound to, or null.
            /// </summary>
            public ConnectionContext RemoveHandle(AuthorizationHandle requestHandle)
            {
                IAuthorizationProtocolHandler handler;
                if (cidHandlerMap.TryGetValue(requestHandle.Cid, out handler))
                {
                    cidHandlerMap.Remove(requestHandle.Cid);
                }
                else
                {
                    return null;
                }

                HandlerPool pool;
                if (!handlersByIdentity.TryGetValue(requestHandle.Identity, out pool))
                {
                    return null;
                }
                ConnectionContext reqCtx = requestHandle.Connection;
                // Connection is cleared before RemoveRequestHandler, which may release mutex to
                // run the completion callback.
                requestHandle.Connection = null;
                if (reqCtx != null)
                {
                    activeConnections[reqCtx].RemoveRequestHandler(handler, instance.mutex);
                    if (pool.UsedHandlers.TryGetValue(reqCtx, out handler))
                    {
                        pool.UsedHandlers.Remove(reqCtx);
                    }
                }
                else
                {
                    pool.AvailableHandlers.Remove(handler);
                }

                pool.AllHandlers.Remove(handler);
                if (pool.AvailableHandlers.Count == 0 && pool.UsedHandlers.Count == 0)
                {
                    // The last handler with this emrsId is being removed.
                    handlersByIdentity.Remove(requestHandle.Identity);
                    authorizationMap.Remove(requestHandle.Identity.ServerIdentity);
                }

                // Retries are reset and the state set to NewRequest, so any late reply for this
                // handle is rejected.
                requestHandle.ResetRetryStrategy();
                requestHandle.State = AuthHandleState.NewRequest;

                return reqCtx;
            }

            public IList<UserHandleImpl> IdentitiesWithoutAvailableHandlers()
            {
                // Lists identities that have handlers but none unbound; ConnectionUp gives such
                // non-token identities one more handler for the new connection.
                var identitiesWithoutHandlers = new List<UserHandleImpl>();
                foreach (KeyValuePair<UserHandleImpl, HandlerPool> pair in handlersByIdentity)
                {
                    HandlerPool holder = pair.Value;
                    if (holder.AvailableHandlers.Count == 0 && holder.AllHandlers.Count > 0)
                    {
                        identitiesWithoutHandlers.Add(pair.Key);
                    }
                }

                return identitiesWithoutHandlers;
            }

            public IList<IAuthorizationProtocolHandler> AddConnection(ConnectionContext ctx, CompletionCallback completionCb)
            {
                // Registers ctx, then takes the first available handler of each identity and binds
                // it to ctx in state PendingAuth. Example: identity X with two available handlers
                // and Y with none, only X's first handler is bound. The returned list is the
                // ConnectionInfo's own list, which shrinks later as handlers succeed or are
                // removed.
                var cInfo = new ConnectionInfo(completionCb);
                activeConnections[ctx] = cInfo;
                foreach (HandlerPool pool in handlersByIdentity.Values)
                {
                    if (pool.AvailableHandlers.Count != 0)
                    {
                        IAuthorizationProtocolHandler handler = pool.AvailableHandlers.First.Value;
                        pool.AvailableHandlers.RemoveFirst();
                        pool.UsedHandlers[ctx] = handler;
                        handler.GetHandle().State = AuthHandleState.PendingAuth;
                        handler.GetHandle().Connection = ctx;
                        cInfo.ConnectionUpHandlers.Add(handler);
                    }
                }
                return cInfo.ConnectionUpHandlers;
            }

            public void RemoveConnection(ConnectionContext ctx)
            {
                // Drops ctx without running its completion callback. Each identity's handler bound
                // to it goes back to the front of its available list, loses its connection
                // authorization, and is reset to NewRequest with no connection.
                activeConnections.Remove(ctx);
                foreach (HandlerPool pool in handlersByIdentity.Values)
                {
                    IAuthorizationProtocolHandler handler;
                    if (pool.UsedHandlers.TryGetValue(ctx, out handler))
                    {
                        pool.UsedHandlers.Remove(ctx);
                        pool.AvailableHandlers.AddFirst(handler);
                        AuthorizationHandle requestHandle = handler.GetHandle();
                        requestHandle.Identity.RemoveConnectionAuthorization(ctx);
                        requestHandle.State = AuthHandleState.NewRequest;
                        requestHandle.ResetRetryStrategy();
                        requestHandle.Connection = null;
                    }
                }
            }

            // Caller is expected to hold a lock in this.mutex
            public void SetHandlerAvailable(AuthorizationHandle request)
            {
                // Caller holds mutex. Moves a bound handler back to the front of the available
                // list; retries and state are reset even when the handler is not found bound.
                HandlerPool pool;
                if (!handlersByIdentity.TryGetValue(request.Identity, out pool))
                {
                    return;
                }
                request.ResetRetryStrategy();
                request.State = AuthHandleState.NewRequest;
                IAuthorizationProtocolHandler handler;
                if (pool.UsedHandlers.TryGetValue(request.Connection, out handler))
                {
                    pool.UsedHandlers.Remove(request.Connection);
                    pool.AvailableHandlers.AddFirst(handler);
                    request.Connection = null;
                }
            }

            public void MarkHandlerSuccessful(IAuthorizationProtocolHandler handler)
            {
                // Takes the handler off the connection's connection-up list, possibly completing
                // that connection; the handler stays bound in UsedHandlers.
                AuthorizationHandle handle = handler.GetHandle();
                ConnectionInfo connInfo;
                if (activeConnections.TryGetValue(handle.Connection, out connInfo))
                {
                    connInfo.RemoveRequestHandler(handler, instance.mutex);
                }
            }

            // Returns null if no match
            public AuthorizationHandle GetHandle(int id, ConnectionContext ctx)
            {
                // Returns the handle bound to ctx for the identity whose ServerIdentity equals id,
                // or null at the first missing link.
                UserHandleImpl identity;
                if (!authorizationMap.TryGetValue(id, out identity))
                {
                    return null;
                }
                HandlerPool pool;
                if (!handlersByIdentity.TryGetValue(identity, out pool))
                {
                    return null;
                }
                IAuthorizationProtocolHandler usedHandler;
                if (!pool.UsedHandlers.TryGetValue(ctx, out usedHandler))
                {
                    return null;
                }
                return usedHandler.GetHandle();
            }

            public IAuthorizationProtocolHandler GetHandler(CorrelationID cid)
            {
                IAuthorizationProtocolHandler handler;
                if (cidHandlerMap.TryGetValue(cid, out handler))
                {
                    return handler;
                }
                return null;
            }

            public bool IsAuthorizationDone(ConnectionContext ctx)
            {
                ConnectionInfo cInfo;
                // A connection that is not tracked counts as done.
                return (!activeConnections.TryGetValue(ctx, out cInfo)) || (cInfo.ConnectionUpHandlers.Count == 0);
            }

            public int ActiveConnectionCount()
            {
                return activeConnections.Count;
            }
        }


        /// <summary>
        /// Handler for identities not on a virtual circuit: it sends the authorization request,
        /// takes the reply in OnResponse, and on cancel also sends a node status of false to the
        /// connection when the identity was authorized there.
        /// </summary>
        private class AuthorizationProtocolStateless : IAuthorizationProtocolHandler
        {
            private readonly AuthorizationHandle request;
            private readonly AuthorizationManager instance;

            public AuthorizationProtocolStateless([NotNull] AuthorizationHandle request, [NotNull] AuthorizationManager instance)
            {
                Precondition.ParameterNotNull(request, "request");
                Precondition.ParameterNotNull(instance, "instance");

                this.request = request;
                this.instance = instance;
            }

            public void Dispose()
            {
                request.Dispose();
            }

            /// <summary>
            /// Caller holds mutex. Each send gets a new platform request ID, stored on the handle
            /// so IsHandleReadyForResponse rejects replies to older sends. Payload buffers are
            /// rewound so a retry sends them from the start. The lock is released during the send,
            /// and IoErrorException is caught and discarded, so the caller sees no error.
            /// </summary>
            public void SendAuthRequest()
            {
                instance.logger.Verbose("Sending V2 authorization protocol request");

                RequestId requestId = instance.authConfig.PlatformProxy.GenerateRequestId();

                request.RequestId = requestId;

                foreach (ByteBuffer buffer in request.Payload)
                {
                    buffer.Rewind();
                }

                Monitor.Exit(instance.mutex);
                try
                {
                    instance.authConfig.PlatformProxy.SendForceRequest(
                        requestId, request.Prolog, request.Payload, null, OnResponse,
                        RequestRegistrationOptions.REGISTER_REQUEST,
                        request.Connection);
                }
                catch (IoErrorException)
                {
                }
                finally
                {
                    Monitor.Enter(instance.mutex);
                }
            }

            /// <summary>
            /// Caller holds mutex. An unbound handle needs nothing. Otherwise the platform request
            /// is cancelled, and if the identity was authorized on this connection a NODE_STATUS
            /// message with status false is sent there, addressed to the identity's ServerIdentity;
            /// the lock is released around both sends.
            /// </summary>
            public void CancelAuthRequest()
            {
                if (request.Connection == null)
                {
                    return;
                }

                // Read before the lock is released, since the identity's authorization can change
                // while the lock is free.
                bool validateNodeStatus = request.Identity.IsAuthorized(request.Connection);

                Monitor.Exit(instance.mutex);
                try
                {
                    instance.authConfig.PlatformProxy.CancelRequest(request.RequestId, request.Connection);
                }
                catch (System.IO.IOException)
                {
                }
                finally
                {
                    Monitor.Enter(instance.mutex);
                }

                if (!validateNodeStatus)
                {
                    return;
                }

                var nodeStatus = new NodeStatus();
                nodeStatus.setNodeStatus(false);
                var byteDump = new ByteBufferOutputStream();

                // Encoding errors are discarded; the message is then sent with whatever the stream
                // holds.
                try
                {
                    BerEncoderUtil.Encode(byteDump, nodeStatus);
                }
                catch (Exception)
                {
                }

                int byteSize = byteDump.Size;

                ByteBuffer[] payload = byteDump.Reset();

                var messageProlog =
                    new MessageProlog(MessageType.NODE_STATUS, request.Operation.ServiceId())
                    {
                        PayloadEncoding = Encoding.BER,
                        BuildAddressStackFlag = true,
                        PayloadNumBytes = byteSize
                    };

                var addrStack = new MessageOptionAddressStack(5);

                // MakeLong puts ServerIdentity in the high word and 0 in the low word, the layout
                // GetIdentityNAuthorizationId reads back: ServerIdentity 7 gives
                // 0x0000000700000000.
                addrStack.push(0, MakeLong(request.Identity.ServerIdentity, 0));

                messageProlog.AppendOption(addrStack);

                Monitor.Exit(instance.mutex);
                try
                {
                    instance.authConfig.PlatformProxy.SendForceRequest(
                        instance.authConfig.PlatformProxy.GenerateRequestId(), messageProlog,
                        payload, null, null, RequestRegistrationOptions.NO_REGISTER_REQUEST,
                        request.Connection);
                }
                catch (IoErrorException)
                {
                }
                finally
                {
                    Monitor.Enter(instance.mutex);
                }
            }

            public AuthorizationHandle GetHandle()
            {
                return request;
            }

            /// <summary>
            /// Builds one AuthorizationRevoked element from the service's event definition and
            /// sends it to every given request, each in its own message with that request's
            /// correlation ID and the same timestamp. Events go to the session's EventPublisher,
            /// not to request queues.
            /// </summary>
            private void SendRevocation(List<AuthRequestContext> requestsForNotification,
                                        RequestGuid guid,
                                        int revocationCode,
                                        string revocationMessage)
            {
                ElementImpl elem =
                    ElementImplFactory.createField(
                        request.Service.GetEventDefinitionImpl("AuthorizationRevoked"), false);
                Element reason = elem.GetElement(NameReason);
                reason.SetElement(NameSource, Source);
                reason.SetElement(NameCategory, "NO_AUTH");
                reason.SetElement(NameSubcategory, "N/A");
                reason.SetElement(NameCode, revocationCode);
                reason.SetElement(NameMessage, revocationMessage);

                DateTime now = DateTime.Now;
                foreach (AuthRequestContext context in requestsForNotification)
                {
                    var msg =
                        new MessageImpl(elem,
                                        context.Cid,
                                        now,
                                        guid != null ? guid.ToString() : null,
                                        "",
                                        null);
                    EventImpl evt = EventFactory.createSimpleEvent(Event.EventType.AUTHORIZATION_STATUS, msg);
                    instance.logger.Verbose("Delivering revocation event for {0}: {1}", context.Cid, evt);
                    instance.authConfig.EventPublisher.PublishEvent(evt);
                }
            }

            // Called with the lock held, returns true if the payload can be disposed
            private bool OnResponse(PlatformProxy.RequestResult result,
                                    MessageProlog prolog,
                                    ByteBuffer payload,
                                    RequestId requestId,
                                    [CanBeNull] RequestGuid guid)
            {
                // Takes mutex itself. Stale replies and IO_ERROR end early; the result is then
                // checked and decoded, with retries where the strategy allows. A success updates
                // the identity and, once AllInitialConnectionsAuthorized holds, delivers success
                // to every request. A failure releases the handler and reports a revocation, an
                // internal status event or the server's response, then starts the next queued
                // request.
                instance.logger.Info("{0} --> response AUTHv2 result: {1} correlation Id: '{2}', requestId: '{3}'",
                    request.Connection, result, request.Cid, guid);

                ByteBuffer userResponseData = null;
                bool failAuthorization = false;
                bool internalFailure = false;
                // Code reported in a revocation; replaced by the server's error code when the
                // control part carries a non-zero one.
                int otherError = 1016;
                var requestsForNotification = new List<AuthRequestContext>();

                lock (instance.mutex)
                {
                    if (!instance.IsHandleReadyForResponse(requestId, request))
                    {
                        return true;
                    }

                    if (result == PlatformProxy.RequestResult.IO_ERROR)
                    {
                        instance.ResetHandleOnConnectionDown(this);
                        return true;
                    }

                    UserHandleImpl identity = request.Identity;
                    UserVisibleRequests visibleRequests = instance.userRequestRegistry.GetRequestsForIdentity(identity);
                    if (visibleRequests == null)
                    {
                        instance.logger.Warning(
                            "Authorization response with requestId '{0}' received for CID {1} for identity {2} but no user authorization request found.",
                            guid, request.Cid, identity);
                        return true;
                    }

                    AuthRequestContext requestToComplete = visibleRequests.ActiveRequestContext;
                    if (requestToComplete == null)
                    {
                        instance.logger.Warning(
                            "Authorization response received with requestId '{0}' for CID {1} for identity {2} but no user authorization request is active.",
                            guid, request.Cid, identity);
                        return true;
                    }

                    // Snapshot taken before failure paths deregister the requests.
                    requestsForNotification.AddRange(visibleRequests.Requests);

                    AuthCheckResponseResult checkResult;

                    string errorMessage;
                    checkResult = instance.CheckResponse(result, prolog, this, out errorMessage);
                    // A scheduled retry leaves all state as it is; the next reply arrives on this
                    // method again.
                    if (checkResult == AuthCheckResponseResult.CheckRetried)
                    {
                        return true;
                    }
                    if (checkResult == AuthCheckResponseResult.CheckFail)
                    {
                        failAuthorization = true;
                        internalFailure = true;
                    }

                    AuthorizationResponseControl tokenData = new AuthorizationResponseControl();
                    AuthorizationResponsePrivileges privilegeInfo = new AuthorizationResponsePrivileges();
                    // Parsing is skipped when the check already failed. A parse failure is treated
                    // like a transport error: retried if the strategy allows, otherwise an
                    // internal failure.
                    if (!failAuthorization && !ParseAuthorizationResponse(
                        prolog, payload, tokenData, privilegeInfo, out userResponseData, out errorMessage))
                    {
                        checkResult = instance.Retry(request,
                            String.Format("Failed to decode V2 auth response with requestId {0}.", guid), out errorMessage);
                        if (checkResult == AuthCheckResponseResult.CheckRetried)
                        {
                            return true;
                        }
                        failAuthorization = true;
                        internalFailure = true;
                    }
                    // Retries are reset once the reply is settled here.
                    request.ResetRetryStrategy();

                    // A server error code is a non-internal failure: the user receives the
                    // server's response payload, or a revocation carrying that code if the request
                    // had already succeeded.
                    if (!failAuthorization && tokenData.errorCode() != 0)
                    {
                        failAuthorization = true;
                        otherError = tokenData.errorCode();
                        errorMessage = "Authorization request failed for" +
                            String.Format(" connection {0}", request.Connection);
                        instance.logger.Info("Authorization request with requestId '{0}' and cid '{1}' for user request {2} on connection {3} failed", guid, request.Cid, request.UserRequestCid, request.Connection);
                    }

                    if (!failAuthorization)
                    {
                        // The handle is Completed, the request set records this connection's
                        // completion, and the identity gets authorization on this connection, the
                        // privileges from part 2 and any token data.
                        request.State = AuthHandleState.Completed;
                        visibleRequests.AuthorizationComplete(request.Connection);
                        identity.SetConnectionAuthorization(request.Connection, prolog);

                        instance.logger.Debug("{0} --> response privileges: {1}", request.Connection, privilegeInfo);
                        identity.SetPermissions(privilegeInfo.consumerServices(), null,
                                                privilegeInfo.consumerEids(), null,
                                                null, null);
                        if (tokenData.authorizationToken() != null)
                        {
                            identity.SetTokenData(tokenData.authorizationTokenType(),
                                                  tokenData.authorizationToken());
                        }

                        // Success parts are stored only before success has been delivered; they
                        // are reused for immediate successes and by ConnectionDown.
                        if (!requestToComplete.RequestSucceeded())
                        {
                            Event.EventType eventType = 
                                identity.UseAuthStatusEvents
                                    ? Event.EventType.AUTHORIZATION_STATUS
                                    : Event.EventType.RESPONSE;

                            var successParts = new AuthorizationSuccessParts(
                                    userResponseData, eventType, request.Service, request.Operation);

                            visibleRequests.AuthSuccessParts = successParts;
                        }

                        instance.handlerRegistry.MarkHandlerSuccessful(this);

                        // Success is delivered to all requests only once
                        // AllInitialConnectionsAuthorized holds; earlier replies only store the
                        // parts and mark their handler successful.
                        if (!requestToComplete.RequestSucceeded() && visibleRequests.AllInitialConnectionsAuthorized())
                        {
                            foreach (AuthRequestContext requestContext in requestsForNotification)
                            {
                                requestContext.MarkRequestSuccess();    // Set its authSuccessNotified flag...
                            }
                            Monitor.Exit(instance.mutex);
                            // ... and notify now the lock is out of the way. (Client code may respond to the notifications
                            // by canceling requests, but we've already set the flag so no further authorization messages
                            // should be received).
                            try
                            {
                                Event.EventType eventType = identity.UseAuthStatusEvents
                                    ? Event.EventType.AUTHORIZATION_STATUS
                                    : Event.EventType.RESPONSE;

                                instance.NotifyAuthorizationSuccess(
                                    userResponseData, request.Service, request.Operation,
                                    eventType, requestsForNotification, identity);
                            }
                            finally
                            {
                                Monitor.Enter(instance.mutex);
                            }
                        }
                    }
                    else
                    {
                        // A failure after success is reported as a revocation, before success as
                        // an authorization failure.
                        bool wasRevocation = requestToComplete.RequestSucceeded();
                        // Releases this handler and fails the user requests while mutex is held;
                        // the notifications follow with it released.
                        List<AuthRequestContext> failedRequests = instance.FailAuthorizationHandler(this);

                        Monitor.Exit(instance.mutex);
                        try
                        {
                            if (wasRevocation)
                            {
                                SendRevocation(requestsForNotification, guid, otherError, errorMessage);
                            }
                            else if (internalFailure)
                            {
                                Event.EventType eventType = identity.UseAuthStatusEvents
                                    ? Event.EventType.AUTHORIZATION_STATUS
                                    : Event.EventType.REQUEST_STATUS;
                                // Internal failures surface as a status event with code 1000 and
                                // category UNCLASSIFIED, addressed to the active request only.
                                instance.SendStatusEventUnlocked(eventType, 1000, errorMessage,
                                    "UNCLASSIFIED", null, requestToComplete.Cid, request.EventQueue, guid);
                            }
                            else
                            {
                                Event.EventType eventType = identity.UseAuthStatusEvents
                                    ? Event.EventType.AUTHORIZATION_STATUS
                                    : Event.EventType.RESPONSE;
                                // The server's response payload is delivered as the failure
                                // response to the active request.
                                var evt =
                                    EventFactory.createBerResponseEvent(
                                        eventType, requestToComplete.Cid, request.Service,
                                        userResponseData, request.Operation, guid);
                                instance.ProcessEvent(evt, request.EventQueue);
                            }

                            CallFailureCallbacks(failedRequests, identity, guid);
                        }
                        finally
                        {
                            Monitor.Enter(instance.mutex);
                        }

                        // Runs with mutex re-entered; a queued request, if any, is sent with the
                        // lock released again.
                        instance.SendNextAuthorizationRequest(request);
                    }
                }

                return true;
            }

            private bool ParseAuthorizationResponse(
                MessageProlog prolog,
                ByteBuffer payload,
                AuthorizationResponseControl tokenData,
                AuthorizationResponsePrivileges privilegeInfo,
                out ByteBuffer userResponseData,
                out String errorMessage)
            {
                // Starts as an empty buffer so the caller never receives null when part 3 is
                // absent.
                userResponseData = ByteBuffer.Allocate(0);
                errorMessage = null;

                if (prolog.PayloadEncoding != Encoding.MULTIPART)
                {
                    errorMessage = "Bad encoding for authorization response";
                    instance.logger.Warning(errorMessage);
                    return false;
                }

                // Part 1 is required, part 2 only when part 1 reports error code 0, and part 3
                // always. Example: error code 5 with parts 1 and 3 parses; error code 0 without
                // part 2 fails. An IOException stops the walk and leaves later parts unparsed.
                bool tokenDataParsed = false;
                bool privilegeInfoParsed = false;
                bool userResponseDataParsed = false;

                var iterator =
                    new MultipartMsgIterator(new ByteBufferInputStream(payload), (int) prolog.PayloadNumBytes);
                try
                {
                    while (iterator.isValid())
                    {
                        ByteBuffer partData = iterator.partData();
                        switch (iterator.partId())
                        {
                            case 1:
                                BerDecoderUtil.Decode(new ByteBufferInputStream(partData), tokenData);
                                tokenDataParsed = true;
                                break;
                            case 2:
                                BerDecoderUtil.Decode(new ByteBufferInputStream(partData), privilegeInfo);
                                privilegeInfoParsed = true;
                                break;
                            case 3:
                                userResponseData = partData.Duplicate();
                                userResponseDataParsed = true;
                                break;
                            default:
                                instance.logger.Warning("Unknown authorization part label: {0}", iterator.partId());
                                break;
                        }
                        iterator.next();
                    }
                }
                catch (System.IO.IOException e)
                {
                    instance.logger.Warning("IO error parsing V2 authorization response message", e);
                }

                if (!tokenDataParsed)
                {
                    errorMessage = "Failed to parse token data;";
                }
                else if (tokenData.errorCode() == 0 && !privilegeInfoParsed)
                {
                    errorMessage = "Failed to parse user privileges;";
                }
                else if (!userResponseDataParsed)
                {
                    errorMessage = "No user response available;";
                }

                if (errorMessage != null)
                {
                    instance.logger.Warning(errorMessage);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Handler for virtual-circuit identities. Authorization has two steps: the reply to the
        /// authorization request decides whether to go on, then a permission request sets the
        /// identity's permissions before success is reported.
        /// </summary>
        private class AuthorizationProtocolVc : IAuthorizationProtocolHandler
        {
            private readonly AuthorizationHandle request;
            private readonly AuthorizationManager instance;

            public AuthorizationProtocolVc([NotNull] AuthorizationHandle request, [NotNull] AuthorizationManager instance)
            {
                Precondition.ParameterNotNull(request, "request");
                Precondition.ParameterNotNull(instance, "instance");

                this.request = request;
                this.instance = instance;
            }

            public void Dispose()
            {
                request.Dispose();
            }

            /// <summary>
            /// Same sending rules as the stateless handler: new request ID per send, rewound
            /// payload, mutex released during the send and IoErrorException discarded.
            /// </summary>
            public void SendAuthRequest()
            {
                instance.logger.Verbose("Sending VC authorization protocol request");

                RequestId requestId = instance.authConfig.PlatformProxy.GenerateRequestId();

                request.RequestId = requestId;

                foreach (ByteBuffer buffer in request.Payload)
                {
                    buffer.Rewind();
                }

                Monitor.Exit(instance.mutex);
                try
                {
                    instance.authConfig.PlatformProxy.SendForceRequest(
                        requestId, request.Prolog, request.Payload, null, OnResponse,
                        RequestRegistrationOptions.REGISTER_REQUEST,
                        request.Connection);
                }
                catch (IoErrorException)
                {
                }
                finally
                {
                    Monitor.Enter(instance.mutex);
                }
            }

            // Called with the lock held, returns true if the payload can be disposed
            public bool OnResponse(
                PlatformProxy.RequestResult result,
                MessageProlog prolog,
                ByteBuffer payload,
                RequestId requestId,
                [CanBeNull] RequestGuid guid)
            {
                // Takes mutex and handles the authorization reply. After the stale, IO_ERROR and
                // retry checks the event type is chosen; a failed check or an
                // AUTHORIZATION_RESPONSE message goes to ProcessVcAuthFailure, while a
                // DOWNSTREAM_SESSION_MSG moves the handle to PendingPerm and sends the permission
                // request under a retry strategy that resends it.
                instance.logger.Info("{0} --> response Auth VC result: {1} correlation Id: {2}, requestId: {3}",
                    request.Connection, result, request.Cid, guid);

                bool failAuthorization = false;

                lock (instance.mutex)
                {
                    if (!instance.IsHandleReadyForResponse(requestId, request))
                    {
                        return true;
                    }

                    if (result == PlatformProxy.RequestResult.IO_ERROR)
                    {
                        instance.ResetHandleOnConnectionDown(this);
                        return true;
                    }

                    // Completion result events as well as admin events are handled here.
                    AuthCheckResponseResult checkResult;

                    string errorMessage;

                    checkResult = instance.CheckResponse(result, prolog, this, out errorMessage);

                    if (checkResult == AuthCheckResponseResult.CheckRetried)
                    {
                        return true;
                    }

                    request.ResetRetryStrategy();

                    Event.EventType eventType;

                    if (checkResult == AuthCheckResponseResult.CheckFail)
                    {
                        failAuthorization = true;
                        eventType = Event.EventType.RESPONSE;
                    }
                    else
                    {
                        // Other message types are dropped without changing state; the handle stays
                        // pending.
                        if (prolog.MessageType != MessageType.AUTHORIZATION_RESPONSE && prolog.MessageType != MessageType.DOWNSTREAM_SESSION_MSG)
                        {
                            instance.logger.Info("Wrong message type ({0}) for V3 authorization response with requestId {1}.",
                                prolog.MessageType, guid);
                            return true;
                        }
                        // The event type chosen here is kept by the permission handler for the
                        // success events. DOWNSTREAM_SESSION_MSG gives PARTIAL_RESPONSE, or
                        // RESPONSE when IsCompat33x is set; UseAuthStatusEvents below replaces any
                        // choice with AUTHORIZATION_STATUS.
                        if (prolog.MessageType == MessageType.AUTHORIZATION_RESPONSE)
                        {
                            eventType = Event.EventType.RESPONSE;
                        }
                        else
                        {
                            if (instance.authConfig.IsCompat33x)
                            {
                                eventType = Event.EventType.RESPONSE;
                            }
                            else
                            {
                                eventType = Event.EventType.PARTIAL_RESPONSE;
                            }
                        }
                    }

                    if (request.Identity.UseAuthStatusEvents)
                    {
                        eventType = Event.EventType.AUTHORIZATION_STATUS;
                    }

                    CorrelationID userRequestCid = request.UserRequestCid;

                    // An AUTHORIZATION_RESPONSE on a virtual circuit is handled as a non-internal
                    // failure, so its payload reaches the user; a failed check is an internal
                    // failure.
                    if (failAuthorization || prolog.MessageType == MessageType.AUTHORIZATION_RESPONSE)
                    {
                        instance.logger.Info(
                            "Authorization request for user request {0}on connection {1} failed with requestId {2}.",
                            userRequestCid, request.Connection, guid);

                        ProcessVcAuthFailure(failAuthorization, errorMessage, payload, guid);
                        return true;
                    }

                    // PendingPerm lets the permission reply pass its state check; cancel, release
                    // and connection loss reset the handle to NewRequest, so a late permission
                    // reply is then ignored.
                    request.State = AuthHandleState.PendingPerm;

                    IPermissionHandler permissionHandler;
                    permissionHandler = new PermissionHandlerPlatformV3(eventType, prolog, payload, this, instance);
                    // The connection authorization is recorded now, before the permissions are
                    // known.
                    request.Identity.SetConnectionAuthorization(request.Connection, prolog);

                    // The retry strategy is replaced so that retries from here on resend the
                    // permission request, not the authorization request; the action takes mutex
                    // because SendPermissionRequest releases it.
                    request.RetryStrategy = instance.authConfig.RetryStrategyFactory.Create(
                        () =>
                            {
                                lock (instance.mutex)
                                {
                                    permissionHandler.SendPermissionRequest(
                                        request.Identity.Bpuid, request.Connection);
                                }
                            });
                    permissionHandler.SendPermissionRequest(request.Identity.Bpuid, request.Connection);
                }

                return true;
            }

            /// <summary>
            /// Cancels the platform request with mutex released; unlike the stateless handler, no
            /// node status message is sent.
            /// </summary>
            public void CancelAuthRequest()
            {
                if (request.Connection == null)
                {
                    return;
                }

                Monitor.Exit(instance.mutex);
                try
                {
                    instance.authConfig.PlatformProxy.CancelRequest(request.RequestId, request.Connection);
                }
                catch (System.IO.IOException)
                {
                }
                finally
                {
                    Monitor.Enter(instance.mutex);
                }
            }

            public AuthorizationHandle GetHandle()
            {
                return request;
            }

            /// <summary>
            /// Caller holds mutex. Fails this handler and the user request, then reports with the
            /// lock released. After an earlier success it is a revocation: an internal failure
            /// sends a revocation with code 1016, otherwise the error payload goes to every
            /// request. Before success, an internal failure sends a status event with code 1016 and
            /// a non-internal one sends the payload to the user request. Failure callbacks follow,
            /// then the next queued request is started.
            /// </summary>
            private void ProcessVcAuthFailure(bool internalFailure, string errorMessage, ByteBuffer errorPayload, RequestGuid guid)
            {
                CorrelationID userRequestCid = request.UserRequestCid;

                UserVisibleRequests visibleRequests =
                            instance.userRequestRegistry.GetRequestsForIdentity(request.Identity);

                // Looked up by this handle's user request cid, not by the identity's active
                // request.
                AuthRequestContext requestToComplete = visibleRequests.GetRequestByCid(userRequestCid);

                // Snapshot taken before FailAuthorizationHandler deregisters the requests.
                var requestsForNotification = new List<AuthRequestContext>(visibleRequests.Requests);
                bool wasRevocation = requestToComplete.RequestSucceeded();
                List<AuthRequestContext> failedRequests = instance.FailAuthorizationHandler(this);

                Monitor.Exit(instance.mutex);
                try
                {
                    if (wasRevocation)
                    {
                        if (internalFailure)
                        {
                            SendRevocation(requestsForNotification, 1016 /* Non-specific error */, errorMessage, guid);
                        }
                        else
                        {
                            Event.EventType eventTypeForCompletions = request.Identity.UseAuthStatusEvents
                                ? Event.EventType.AUTHORIZATION_STATUS
                                : Event.EventType.RESPONSE;

                            foreach (AuthRequestContext requestToNotify in requestsForNotification)
                            {
                                var element =
                                    EventFactory.createBerResponseEvent(
                                        eventTypeForCompletions, requestToNotify.Cid, request.Service,
                                        errorPayload, request.Operation, guid);
                                instance.ProcessEvent(element, requestToNotify.EventQueue);
                            }
                        }
                    }
                    else if (internalFailure)
                    {
                        Event.EventType eventType = request.Identity.UseAuthStatusEvents
                            ? Event.EventType.AUTHORIZATION_STATUS
                            : Event.EventType.REQUEST_STATUS;
                        instance.SendStatusEventUnlocked(eventType, 1016, errorMessage,
                            "UNCLASSIFIED", null, userRequestCid, request.EventQueue, guid);
                    }
                    else
                    {
                        Event.EventType eventType = request.Identity.UseAuthStatusEvents
                            ? Event.EventType.AUTHORIZATION_STATUS
                            : Event.EventType.RESPONSE;
                        var evt =
                            EventFactory.createBerResponseEvent(
                                eventType, userRequestCid, request.Service,
                                errorPayload, request.Operation, guid);
                        instance.ProcessEvent(evt, request.EventQueue);
                    }

                    CallFailureCallbacks(failedRequests, request.Identity, guid);
                }
                finally
                {
                    Monitor.Enter(instance.mutex);
                }

                instance.SendNextAuthorizationRequest(request);
            }

            private void SendRevocation([NotNull] List<AuthRequestContext> requestsForNotification, 
                    int revocationCode, string revocationMessage, RequestGuid guid)
            {
                // Finds the AuthorizationFailure definition among the operation's response choices
                // and fills its reason fields once; the same element is wrapped for every request.
                // All events go to this handle's event queue, or to the publisher when it has
                // none, each with its own correlation ID.
                SchemaElementDefinitionImpl[] responseDefs = request.Operation.ResponseSelectionDefinition();

                SchemaElementDefinitionImpl failureDef = null;

                foreach (var responseDef in responseDefs)
                {
                    if (responseDef.Name == Name.GetName("AuthorizationFailure"))
                    {
                        failureDef = responseDef;
                        break;
                    }
                }

                ElementImpl elem =
                    ElementImplFactory.createField(
                        failureDef, false);
                Element reason = elem.GetElement(NameReason);
                reason.SetElement(NameSource, Source);
                reason.SetElement(NameCategory, "NO_AUTH");
                reason.SetElement(NameSubcategory, "N/A");
                reason.SetElement(NameCode, revocationCode);
                reason.SetElement(NameMessage, revocationMessage);

                Event.EventType eventType = 
                    request.Identity.UseAuthStatusEvents
                        ? Event.EventType.AUTHORIZATION_STATUS
                        : Event.EventType.RESPONSE;
                
                DateTime now = DateTime.Now;
                foreach (AuthRequestContext context in requestsForNotification)
                {
                    var msg = new MessageImpl(elem, context.Cid, now,
                                              guid != null ? guid.ToString() : null,
                                              "", null);
                    EventImpl evt = EventFactory.createSimpleEvent(eventType, msg);
                    instance.ProcessEvent(evt, request.EventQueue);
                }
            }

            /// <summary>
            /// Second step of virtual-circuit authorization. It keeps the event type and payload of
            /// the authorization reply; on a good permission reply, that authorization payload, not
            /// the permission reply, is what the success events carry.
            /// </summary>
            private class PermissionHandlerPlatformV3 : IPermissionHandler, IResponseHandler
            {
                private readonly Event.EventType eventType;
                private readonly ByteBuffer payload;
                private readonly MessageProlog authResponseProlog;

                private readonly AuthorizationProtocolVc enclosingInstance;
                private readonly AuthorizationManager instance;

                public PermissionHandlerPlatformV3(
                    Event.EventType eventType,
                    MessageProlog prolog,
                    ByteBuffer payload,
                    AuthorizationProtocolVc enclosingInstance,
                    AuthorizationManager instance)
                {
                    this.eventType = eventType;
                    authResponseProlog = prolog;
                    this.payload = payload;
                    this.enclosingInstance = enclosingInstance;
                    this.instance = instance;
                }

                /// <summary>
                /// Requests the user's permissions by the Bpuid user and app names through
                /// RequestProvider, with a new correlation ID and on the given connection; mutex is
                /// released for the send, and the reply arrives in OnResponse.
                /// </summary>
                public void SendPermissionRequest(Bpuid bpuid, ConnectionContext ctx)
                {
                    var perReq = new Infrastructure.Messages.PermissionService.Request();
                    perReq.makePermissionRequest();
                    PermissionRequest permReq = perReq.permissionRequest();
                    permReq.setUserName(bpuid.userName());
                    permReq.setAppName(bpuid.appName());

                    instance.logger.Info("{0} <-- V3 PermissionRequest: {1}",
                                         enclosingInstance.request.Connection,
                                         PlainTextEncoderUtil.encodeToString(perReq));

                    Monitor.Exit(instance.mutex);
                    try
                    {
                        instance.authConfig.RequestProvider.SendForceRequest(this, enclosingInstance.request.Identity,
                            perReq, new CorrelationID(), MessageType.REQUEST,
                            14871 /* Permission Service */, null, null, null, ctx);
                    }
                    finally
                    {
                        Monitor.Enter(instance.mutex);
                    }
                }

                // Called with the lock held
                public void OnResponse(
                    PlatformProxy.RequestResult result, 
                    MessageProlog prolog, 
                    ByteBuffer payload, 
                    [CanBeNull] RequestGuid guid)
                {
                    // Both flags start true, so every path that does not clear them counts as an
                    // internal failure.
                    bool internalHandleFailure = true;
                    bool failAuthorization = true;
                    String errorMessage = null;
                    Response response = null;

                    AuthorizationHandle requestHandle = enclosingInstance.request;

                    lock (instance.mutex)
                    {
                        // It may be that we got a revocation after sending our request. In that case, handle state is NewRequest
                        // and we should ignore the response. The revocation logic will take care of restarting authorization
                        // if necessary.
                        if (requestHandle.State != AuthHandleState.PendingPerm &&
                                requestHandle.State != AuthHandleState.Completed)
                        {
                            instance.logger.Info("Authorization is revoked, ignoring permission response with requestId {0}.", guid);
                            return;
                        }
                        
                        // IO_ERROR puts the enclosing handler back in its identity's available
                        // list for a later connection.
                        if (result == PlatformProxy.RequestResult.IO_ERROR)
                        {
                            instance.ResetHandleOnConnectionDown(enclosingInstance);
                            return;
                        }

                        // CheckResponse works on the enclosing handler, so retries use the
                        // permission-request strategy set in the virtual-circuit OnResponse.
                        AuthCheckResponseResult checkResult = instance.CheckResponse(result, prolog, enclosingInstance, out errorMessage);

                        if (checkResult == AuthCheckResponseResult.CheckRetried)
                        {
                            return;
                        }

                        if (checkResult == AuthCheckResponseResult.CheckFail)
                        {
                            internalHandleFailure = true;
                        }
                        else
                        {
                            response = new Response();
                            var inStream = new ByteBufferInputStream(payload);
                            try
                            {
                                BerDecoderUtil.Decode(inStream, response);
                                failAuthorization = false;
                            }
                            catch (Exception e)
                            {
                                instance.logger.Warning("Failed to decode permission response with requestId {0}.", guid, e);
                                // Only IOException decoding errors are retried; other exceptions
                                // propagate out of the callback, and the lock statement releases
                                // mutex on the way out.
                                if (e is System.IO.IOException)
                                {
                                    checkResult = instance.Retry(enclosingInstance.request, "Failed to decode permission response", out errorMessage);
                                    if (checkResult == AuthCheckResponseResult.CheckRetried)
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                        requestHandle.ResetRetryStrategy();

                        UserHandleImpl identity = requestHandle.Identity;
                        // A missing request set or active request ends processing here without
                        // failing the handler.
                        UserVisibleRequests visibleRequests = instance.userRequestRegistry.GetRequestsForIdentity(identity);
                        if (visibleRequests == null)
                        {
                            instance.logger.Warning(
                                "Permission response received for CID {0} for identity {1} with requestId {2} but no user authorization request found.",
                                requestHandle.Cid, identity, guid);
                            return;
                        }
                        AuthRequestContext requestToComplete = visibleRequests.ActiveRequestContext;
                        if (requestToComplete == null)
                        {
                            instance.logger.Warning(
                                "Permission response received for CID {0} for identity {1} with requestId {2} but no user authorization request is active.",
                                requestHandle.Cid, identity, guid);
                            return;
                        }
                        
                        if (!failAuthorization)
                        {
                            instance.logger.Info("{0} --> V3 Permission Response: {1}with requestId {2}",
                                requestHandle.Connection, PlainTextEncoderUtil.encodeToString(response), guid);

                            switch (response.selectionId())
                            {
                                case 0: // permission response
                                    UserPermissions userPermissions = 
                                            response.permissionResponse().permissions().Single();
                                    IList<ServiceInformation> serviceInfos = userPermissions.ServiceInfos;
                                    if (serviceInfos.Count == 0)
                                    {
                                        // We must be running against servers older than the ones that 
                                        // provide serviceInfo.
                                        identity.SetPermissions(userPermissions.consumeServices(), null 
                                                /* EIDs have no catalog IDs, so no catalog to pass with them */,
                                                userPermissions.consumeEids(), 
                                                userPermissions.publishServices(), null, userPermissions.publishEids());
                                        break;
                                    }
                                    // Builds index-aligned lists, so a service's catalog ID sits
                                    // at the same position as its code. Example: code 10 with
                                    // catalog 3, consume only, adds 10 to consumeSvcs and 3 to
                                    // consumeCatalogs; a service that can consume and publish goes
                                    // into both pairs.
                                    var consumeSvcs = new List<uint>();
                                    var consumeCatalogs = new List<uint>();
                                    var publishSvcs = new List<uint>(); 
                                    var publishCatalogs = new List<uint>();
                                    foreach (ServiceInformation serviceInfo in serviceInfos)
                                    {
                                        if (serviceInfo.CanConsume)
                                        {
                                            consumeSvcs.Add((uint)serviceInfo.ServiceCode);
                                            consumeCatalogs.Add((uint)serviceInfo.CatalogId);
                                        }
                                        if (serviceInfo.CanPublish)
                                        {
                                            publishSvcs.Add((uint)serviceInfo.ServiceCode);
                                            publishCatalogs.Add((uint)serviceInfo.CatalogId);
                                        }
                                    }
                                    identity.SetPermissions(
                                        consumeSvcs,
                                        consumeCatalogs,
                                        userPermissions.consumeEids(),
                                        publishSvcs,
                                        publishCatalogs, 
                                        userPermissions.publishEids());
                                    break;

                                case 2: // error information
                                    errorMessage = String.Format("Permission Response error information: {0}",
                                                                 response.errorInfo());
                                    instance.logger.Warning(errorMessage);
                                    failAuthorization = true;
                                    // Server-reported errors are non-internal, so the permission
                                    // reply payload is delivered as the failure response; an
                                    // unknown selection stays internal.
                                    internalHandleFailure = false;
                                    break;

                                default:
                                    errorMessage = String.Format("Wrong permission response! selection = {0}",
                                                                 response.selectionId());
                                    instance.logger.Warning(errorMessage);
                                    failAuthorization = true;
                                    break;
                            }
                        }

                        if (failAuthorization)
                        {
                            instance.logger.Info(
                                "Permission request {0} for user request {1} on connection {2} failed with requestId {3}.",
                                requestHandle.Cid, requestHandle.UserRequestCid, requestHandle.Connection, guid);

                            // The payload passed on is the permission reply, not the authorization
                            // reply.
                            enclosingInstance.ProcessVcAuthFailure(internalHandleFailure, errorMessage, payload, guid);
                            return;
                        }

                        // From here this connection counts as authorized; isStartupAuth is
                        // computed before MarkHandlerSuccessful, which may release mutex to run a
                        // connection completion callback.
                        requestHandle.State = AuthHandleState.Completed;
                        visibleRequests.AuthorizationComplete(requestHandle.Connection);


                        bool isStartupAuth = 
                                !requestToComplete.RequestSucceeded() && visibleRequests.AllInitialConnectionsAuthorized();

                        if (!requestToComplete.RequestSucceeded())
                        {
                            // We keep the response ComponentMessage here, so that it can be delivered every time
                            // there has been a revocation and reauthorization.
                            var successParts = new AuthorizationSuccessParts(
                                    this.payload, eventType, requestHandle.Service, requestHandle.Operation);
                            visibleRequests.AuthSuccessParts = successParts;
                        }

                        // May complete the connection-up tracking for this connection.
                        instance.handlerRegistry.MarkHandlerSuccessful(enclosingInstance);

                        if (isStartupAuth)
                        {
                            var requestsForNotification = new List<AuthRequestContext>(visibleRequests.Requests);
                            foreach (AuthRequestContext requestContext in requestsForNotification)
                            {
                                requestContext.MarkRequestSuccess();    // Set its authSuccessNotified flag...
                            }
                            Monitor.Exit(instance.mutex);
                            // ... and notify now the lock is out of the way. (Client code may respond to the notifications
                            // by canceling requests, but we've already set the flag so no further authorization messages
                            // should be received).
                            try
                            {
                                instance.NotifyAuthorizationSuccess(
                                    this.payload, requestHandle.Service, requestHandle.Operation,
                                    eventType, requestsForNotification, identity);
                            }
                            finally
                            {
                                Monitor.Enter(instance.mutex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This class holds the map of authorization requests sent for cloning the tokens. It keeps track of the number of
        /// tokens requested and received by the AuthorizationManager.
        /// </summary>
        private class CloneTokenRegistry
        {
            /// <summary>
            /// Pending clone requests by clone correlation ID; ValidateResponse treats a cid
            /// missing here as a stale reply.
            /// </summary>
            private readonly Dictionary<CorrelationID, PendingTokenRequest>
                pendingTokenRequestMap;

            /// <summary>
            /// The identity's request set; its active request supplies the template request and
            /// correlation ID when tokens arrive.
            /// </summary>
            private readonly UserVisibleRequests userAuthRequests;

            private readonly AuthorizationManager authMgrInstance;

            /// <summary>
            /// Completed clones add to it and no method here subtracts from it.
            /// </summary>
            private int numTokensCloned;

            private int numTokensPending;

            public CloneTokenRegistry(
                UserVisibleRequests userRequests, AuthorizationManager authManager)
            {
                userAuthRequests = userRequests;
                numTokensCloned = 0;
                numTokensPending = 0;
                pendingTokenRequestMap =
                    new Dictionary<CorrelationID, PendingTokenRequest>();
                authMgrInstance = authManager;
            }

            /// <summary>
            /// Tokens received plus tokens still requested; ConnectionUp compares it with the
            /// connection count. Example: asking for 2 gives 0 + 2; when they arrive, 2 + 0; a
            /// third connection makes 2 &lt; 3, so one more is requested.
            /// </summary>
            public int NumTokensTotal
            {
                get { return numTokensCloned + numTokensPending; }
            }

            // Adds a pending request to the map of requests, and returns it.
            public PendingTokenRequest RegisterCloneRequest
                    (CorrelationID cloneRequestCid, string originalToken, int nTokens, CorrelationID authRequestCid)
            {
                // Adds nTokens to the pending count before the request goes out.
                var pendingReq =
                    new PendingTokenRequest(cloneRequestCid, nTokens, authRequestCid, authMgrInstance, this);
                pendingTokenRequestMap[cloneRequestCid] = pendingReq;
                numTokensPending += nTokens;
                return pendingReq;
            }

            // Cancels all pending requests, and clears the CID mapping for the user identity, and returns the
            // CIDs of the requests that have been cleared.
            public IList<CorrelationID> DeRegisterPendingRequests()
            {
                // Empties the pending map and count but keeps numTokensCloned; the caller cancels
                // the returned cids.
                var pendingCids = new List<CorrelationID>(pendingTokenRequestMap.Keys);
                pendingTokenRequestMap.Clear();
                numTokensPending = 0;
                return pendingCids;
            }

            /// <summary>
            /// Moves a request's tokens from pending to cloned; an unknown cid changes nothing.
            /// </summary>
            private void MarkRequestComplete(CorrelationID cloneRequestCid)
            {
                PendingTokenRequest cloneReq;
                if (pendingTokenRequestMap.TryGetValue(cloneRequestCid, out cloneReq))
                {
                    pendingTokenRequestMap.Remove(cloneRequestCid);
                    numTokensPending -= cloneReq.NumTokens;
                    numTokensCloned += cloneReq.NumTokens;
                }
            }

            /// <summary>
            /// Drops a request's tokens from the pending count without counting them as cloned.
            /// </summary>
            private void MarkRequestCanceled(CorrelationID cloneRequestCid)
            {
                PendingTokenRequest cloneReq;
                if (pendingTokenRequestMap.TryGetValue(cloneRequestCid, out cloneReq))
                {
                    pendingTokenRequestMap.Remove(cloneRequestCid);
                    numTokensPending -= cloneReq.NumTokens;
                }
            }

            /// <summary>
            /// Callback target for one clone request; it knows how many tokens it asked for and
            /// which user request triggered it.
            /// </summary>
            internal class PendingTokenRequest : ICloneHandler
            {
                private readonly CorrelationID cloneRequestCid;
                private readonly int numTokens;
                private readonly CorrelationID authRequestCid;

                private readonly AuthorizationManager authMgrInstance;
                private readonly CloneTokenRegistry registryInstance;

                public PendingTokenRequest(
                    CorrelationID cloneRequestCid,
                    int numTokens,
                    CorrelationID authRequestCid,
                    AuthorizationManager authManager,
                    CloneTokenRegistry tokenRegistry)
                {
                    this.cloneRequestCid = cloneRequestCid;
                    this.numTokens = numTokens;
                    this.authRequestCid = authRequestCid;

                    authMgrInstance = authManager;
                    registryInstance = tokenRegistry;
                }


                public int NumTokens
                {
                    get { return numTokens; }
                }

                // Sends a list of authorizations once the bulk of tokens is received. If an error is received, no
                // token requests are sent.
                public void OnTokensCloned(
                    CorrelationID cloneRequestCid,
                    RequestGuid requestGuid,
                    IList<String> tokens)
                {
                    // The token count is checked before taking the lock; a mismatch ignores the
                    // reply and leaves its tokens counted as pending. Under mutex, a valid reply
                    // moves the tokens to cloned and builds one request per token from the
                    // identity's current active request, then hands them to
                    // SendMultiAuthorizationRequests.
                    Precondition.ParameterNotNull(requestGuid, "requestGuid");

                    int nTokensActual = tokens.Count;
                    authMgrInstance.logger.Verbose(
                        "Cloned {0} tokens for auth request with CID {1}, RequestId: {2}",
                        nTokensActual, authRequestCid, requestGuid);
                    if (nTokensActual != numTokens)
                    {
                        authMgrInstance.logger.Error(
                            "Token cloning returned {0} tokens, but expected {1} tokens ; response ignored",
                            nTokensActual, numTokens);
                        return;
                    }

                    lock (authMgrInstance.mutex)
                    {
                        if (!ValidateResponse(cloneRequestCid, requestGuid))
                        {
                            return;
                        }

                        registryInstance.MarkRequestComplete(this.cloneRequestCid);
                        AuthRequestContext userRequestContext =
                            registryInstance.userAuthRequests.ActiveRequestContext;
                        CorrelationID authCid = userRequestContext.Cid;
                        // The active request may have changed since the clone was requested, for
                        // example after a cancel; the tokens are then used for the current one.
                        if (authCid != authRequestCid)
                        {
                            authMgrInstance.logger.Info(
                                "Auth request {0} that triggered the clone token request {1} is no longer pending; using the current active request {2} instead",
                                authRequestCid, this.cloneRequestCid, authCid);
                        }

                        var requestsToSend = new List<RequestImpl>(nTokensActual);
                        foreach (string token in tokens)
                        {
                            var origReq = userRequestContext.Request;
                            // Each copy carries only service, operation and its token; other
                            // elements of the original request are not copied.
                            RequestImpl cpRequest = RequestImpl.CreateRequestWithoutGuid(
                                origReq.Service, origReq.OperationImpl);
                            cpRequest.Set(NameToken, token);
                            requestsToSend.Add(cpRequest);
                        }

                        authMgrInstance.SendMultiAuthorizationRequests(
                            requestsToSend, registryInstance.userAuthRequests.Identity,
                                authCid, userRequestContext.EventQueue);
                    }
                }

                /// <summary>
                /// Under mutex, a valid error drops the pending tokens, builds a status event
                /// naming the triggering request's correlation ID, fails the active user request
                /// and finds the next one. With the lock released, the event goes to the failed
                /// request's queue, failure callbacks run, the identity is cleared and the next
                /// request is resubmitted through the public SendAuthorizationRequest, which
                /// validates it again.
                /// </summary>
                public void OnError(CorrelationID cloneRequestCid, RequestGuid requestGuid, int errorCode,
                                    string errorMessage, string errorSource,
                                    string category, string subcategory)
                {
                    authMgrInstance.logger.Warning(
                        "Error response while cloning tokens for auth request with CID {0}, Guid {1}: {2}",
                        authRequestCid, requestGuid, errorMessage);

                    AuthRequestContext toFail = null;
                    AuthRequestContext nextInLine = null;
                    EventImpl errorEvent;
                    UserHandleImpl identityOfTheFailures =
                        registryInstance.userAuthRequests.Identity;
                    List<AuthRequestContext> failedCids;
                    lock (authMgrInstance.mutex)
                    {
                        if (!ValidateResponse(cloneRequestCid, requestGuid))
                        {
                            return;
                        }

                        registryInstance.MarkRequestCanceled(this.cloneRequestCid);

                        toFail = registryInstance.userAuthRequests.ActiveRequestContext;
                        Event.EventType eventType = identityOfTheFailures.UseAuthStatusEvents
                            ? Event.EventType.AUTHORIZATION_STATUS
                            : Event.EventType.REQUEST_STATUS;

                        errorEvent = AdminEventsUtil.CreateRequestStatusEvent(
                            GetAdminSchema(), Names.RequestFailure, eventType, errorSource,
                            errorCode, category, "Error getting additional tokens for session: " + errorMessage,
                            subcategory, new List<CorrelationID> { authRequestCid }, new List<RequestGuid> { requestGuid });
                        // FailUserAuthorization also cancels the identity's handlers and, when no
                        // requests remain, removes the whole clone registry.
                        failedCids = authMgrInstance.FailUserAuthorization(toFail.Cid);
                        nextInLine = authMgrInstance.userRequestRegistry.NextUserRequest(
                            identityOfTheFailures);
                    }
                    authMgrInstance.logger.Verbose("Publishing event: {0}", errorEvent);
                    authMgrInstance.ProcessEvent(errorEvent, toFail.EventQueue);
                    CallFailureCallbacks(failedCids, identityOfTheFailures, requestGuid);
                    identityOfTheFailures.Clear();
                    if (nextInLine != null)
                    {
                        authMgrInstance.SendAuthorizationRequest(nextInLine.Request,
                                                                 identityOfTheFailures,
                                                                 nextInLine.Cid,
                                                                 nextInLine.SuccessCallback,
                                                                 nextInLine.FailureCallback,
                                                                 nextInLine.EventQueue);
                    }
                }

                private bool ValidateResponse(CorrelationID cloneRequestCid, RequestGuid requestGuid)
                {
                    // Accepts a reply only for this handler's clone cid, while that clone is still
                    // pending and the identity has an active request; otherwise the reply is
                    // logged and ignored.
                    if (cloneRequestCid != this.cloneRequestCid)
                    {
                        authMgrInstance.logger.Warning(
                            "Token response with CID: {0}, RequestId: {1} being delivered to handler for CID {2}; response " +
                            "ignored.", cloneRequestCid, requestGuid, this.cloneRequestCid);
                        return false;
                    }
                    if (!registryInstance.pendingTokenRequestMap.ContainsKey(this.cloneRequestCid))
                    {
                        // No pending request.
                        authMgrInstance.logger.Warning(
                            "No pending clone request with CID: {0}, RequestId: {1}; response ignored.", this.cloneRequestCid, requestGuid);
                        return false;
                    }
                    if (registryInstance.userAuthRequests.ActiveRequestContext == null)
                    {
                        authMgrInstance.logger.Warning(
                            "No authorization request is active for the identity for clone request with CID: {0}, RequestId: {1}; response ignored.", this.cloneRequestCid, requestGuid);
                        return false;
                    }
                    return true;
                }
            }
        }
    }
}
