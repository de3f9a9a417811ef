/*
 * Manages a session's authorization requests. Each request is encoded once and bound to a live
 * connection. Platform replies, permission replies and later authorization updates become events
 * for the caller's queue or the session publisher. Requests run through one of two protocol
 * handlers: a stateless one for the auth service, and a connection-bound one that follows a good
 * reply with a permission request. Both are tracked by AuthorizationRequestPool, which keeps at
 * most one handler per identity on each connection and puts handlers back in a waiting list as
 * connections come and go. One lock, d_mutex, guards all pool and handle state. Several paths
 * release it briefly around callbacks and event delivery, so the methods that do this must be
 * entered with it held.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Talrotrolp.Bravelor.impl;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.exception;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.authorization;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.intf;
using apiperm = Talrotrolp.Bravelor.impl.infr.msg.apiperm;
using permsvc = Talrotrolp.Bravelor.impl.infr.msg.permsvc;

namespace Talrotrolp.Bravelor.impl {

    /// <summary>
    /// Every public entry point takes d_mutex before it touches the pool or any handle. The nested
    /// classes reach the lock, logger, proxy and pool through their AuthorizationManager reference.
    /// </summary>
    internal class AuthorizationManager {

        /// <summary>
        /// Gives each request of a token bundle its own correlation key. A CidWrap holds the
        /// caller's CorrelationID plus a sequence number and is placed inside a new CorrelationID,
        /// so the pool can map every bundle member separately. Callbacks and events unwrap it back
        /// to the caller's ID. Two wraps are equal only when both the sequence number and the
        /// wrapped ID match; cancelAuthorizationRequest builds a wrap with sequence number 0 to
        /// look up a bundle's first member.
        /// </summary>
        private class CidWrap {
            /// <summary>
            /// Position within the bundle, assigned from 0 upward in list order by
            /// sendAuthorizationRequest.
            /// </summary>
            private int d_seqNum;
            private CorrelationID d_cid;

            public CidWrap(CorrelationID cid, int seqNum) {
                d_cid = cid;
                d_seqNum = seqNum;
            }

            public CorrelationID Cid {
                get { return d_cid; }
            }

            public override bool Equals(Object obj) {
                if (this == obj) {
                    return true;
                }
                if (obj is AuthorizationManager.CidWrap) {
                    CidWrap c = (CidWrap)obj;
                    if (d_seqNum == c.d_seqNum &&
                        d_cid.Equals(c.d_cid)) {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Sums the wrapped ID's hash and the sequence number, so equal wraps hash alike. For
            /// example, members 0 and 1 of one bundle differ by exactly 1 in hash.
            /// </summary>
            public override int GetHashCode() {
                return d_cid.GetHashCode() + d_seqNum;
            }

            public override String ToString() {
                return String.Format(
                         "[cid = {0} seqNum = {1}]",
                         d_cid.ToString(),
                         d_seqNum);
            }
        }

        /// <summary>
        /// State of one authorization request. The readonly part (encoded prolog and payload,
        /// caller's queue, completion callback, identity, service and operation) is fixed at
        /// construction, so the same bytes can be sent again on any connection. The mutable fields
        /// track which connection the request is bound to and how far it has got, and are read and
        /// written under d_mutex.
        /// </summary>
        private class AuthorizationHandle {
            public readonly MessageProlog d_prolog;
            public readonly ByteBuffer[] d_payload;

            public readonly RequestImpl d_request;
            public readonly UserHandleImpl d_identity;
            public readonly CorrelationID d_cid;
            public readonly IEventQueue d_eventQueue;
            public readonly RequestCompletionCallback d_completionCb;
            public readonly OperationImpl d_operation;
            public readonly ServiceImpl d_service;

            /// <summary>
            /// Connection the request is bound to, or null while it waits in its identity's
            /// available list. Only AuthorizationRequestPool sets or clears it.
            /// </summary>
            public ConnectionContext d_connection;
            /// <summary>
            /// Set by markRequestSuccessful and markBundledRequestsSuccessful. shouldNotifyUp reads
            /// it so that a request re-sent at a later connection up does not deliver a second
            /// event.
            /// </summary>
            public bool d_successEventSent;
            /// <summary>
            /// True between a VC send and its response; cleared when the request succeeds or is
            /// moved back to the available list. The stateless handler never sets it.
            /// </summary>
            public bool d_isPending;
            /// <summary>
            /// Set by the private cancelAuthorizationRequest. Both response paths and both
            /// permission handlers return early when they see it, so a late reply for a cancelled
            /// request produces no event.
            /// </summary>
            public bool d_cancelled;

            /// <summary>
            /// Id returned by the proxy for the latest send. cancelAuthRequest uses it to cancel
            /// the request in flight.
            /// </summary>
            public RequestProvider.RequestId d_requestId;

            /// <summary>
            /// Encodes the request once and builds the outgoing prolog. An encoding failure is
            /// logged and rethrown as EncodingErrorException, so a request that cannot be encoded
            /// is never registered in the pool.
            /// </summary>
            public AuthorizationHandle(RequestImpl request, UserHandleImpl identity,
                    CorrelationID cid, IEventQueue eventQueue,
                    RequestCompletionCallback completionCb, Logger logger) {
                d_request = request;
                d_identity = identity;
                d_cid = cid;
                d_eventQueue = eventQueue;
                d_completionCb = completionCb;
                d_successEventSent = false;
                d_isPending = false;
                d_operation = d_request.operationImpl();
                d_service = (ServiceImpl)d_request.service();

                ByteBufferOutputStream encodingStream =
                    new ByteBufferOutputStream();
                try {
                    BerEncoderUtil.encode(
                            encodingStream, (Encodeable)d_request.encodingRootElement());
                }
                catch (Exception e) {
                    String error = String.Format(
                        "Error encoding request for service '{0}' operation '{1}'",
                        d_service.Name,
                        d_operation.Name);

                    logger.log(TraceLevel.Error, error, e);

                    throw new EncodingErrorException(error, e);
                }

                // Captures the encoded length for setPayloadNumBytes. reset() then supplies the
                // buffers that are kept and rewound before each send.
                int payloadSize = encodingStream.size();
                d_payload = encodingStream.reset();

                // Message type 1227 is addressed to the operation's service id. Options are
                // appended in this order: address stack, optional timeout, then the defaults from
                // OptionsHelper.getOptions(null).
                d_prolog = new MessageProlog(1227,
                    d_operation.serviceId());

                d_prolog.setPayloadEncoding(Encoding.BER);
                d_prolog.setBuildAddressStackFlag(true);
                d_prolog.setPayloadNumBytes(payloadSize);

                // The address stack carries the identity id in the high half of a long with a zero
                // low half (see makeLong). handleStatelessAuthorizationUpdate splits a packed
                // address the same way with highWord and lowWord.
                MessageOptionAddressStack addrsMsgOpt = new MessageOptionAddressStack(5);
                addrsMsgOpt.push(0, makeLong(identity.identityId(), 0));
                d_prolog.appendOption(addrsMsgOpt);

                // An operation timeout of 0 means no timeout option is added.
                int reqTimeOut = d_operation.timeout();
                if (reqTimeOut != 0) {
                    d_prolog.appendOption(new MessageOptionTimeout(reqTimeOut));
                }

                List<MessageOption> options = OptionsHelper.getOptions(null);
                foreach (MessageOption opt in options) {
                    d_prolog.appendOption(opt);
                }
            }

            /// <summary>
            /// Tells the caller's completion callback that the correlation is finished, passing the
            /// caller's own ID: a CidWrap is unwrapped and any other ID is passed as is. Does
            /// nothing when no callback was given. When isLocked is true the caller holds mutex; it
            /// is released for the callback and re-entered afterwards even if the callback throws,
            /// so the callback can call back into this manager.
            /// </summary>
            public void removeCorrelationCancellor(bool isLocked, Object mutex) {
                if (d_completionCb == null) {
                    return;
                }
                if (isLocked) {
                    Monitor.Exit(mutex);
                }
                try {
                    CorrelationID cid = d_cid.IsObject ? (d_cid.Object is CidWrap) ?
                        ((CidWrap)d_cid.Object).Cid : d_cid : d_cid;
                    d_completionCb.onCompletion(cid);
                }
                finally {
                    if (isLocked) {
                        Monitor.Enter(mutex);
                    }
                }
            }
        }

        /// <summary>
        /// Bookkeeping for every registered handler, kept under d_mutex. It holds lookup by
        /// correlation ID, identity by numeric id, active connections with the handlers still to
        /// finish on each, per-identity available and used handlers, and token bundles. A handler
        /// is either in its identity's available list with no connection, or in the used map under
        /// exactly the connection stored in its handle's d_connection.
        /// </summary>
        private class AuthorizationRequestPool {
            /// <summary>
            /// Per-identity split of handlers. d_availableRequests wait for a connection and are
            /// taken from the front. d_usedRequests is keyed by connection, so an identity has at
            /// most one handler on each connection.
            /// </summary>
            public class Requests {
                public readonly LinkedList<IAuthorizationProtocolHandler> d_availableRequests;
                public readonly Dictionary<ConnectionContext, IAuthorizationProtocolHandler> d_usedRequests;

                public Requests() {
                    d_availableRequests = new LinkedList<IAuthorizationProtocolHandler>();
                    d_usedRequests = new Dictionary<ConnectionContext, IAuthorizationProtocolHandler>();
                }
            }

            /// <summary>
            /// Orders connections by connectionId(), so d_activeConnections enumerates in ascending
            /// id order. This is why addRequest binds a new request to the lowest-id connection the
            /// identity does not use yet.
            /// </summary>
            private class ConnectionContextComparer : IComparer<ConnectionContext> {
                public int Compare(ConnectionContext x, ConnectionContext y) {
                    return x.connectionId() - y.connectionId();
                }
            }

            /// <summary>
            /// Per-connection record created by addConnection: the handlers bound when the
            /// connection came up, and the callback to run once that list drains.
            /// </summary>
            public class ConnectionInfo {
                public readonly IList<IAuthorizationProtocolHandler> d_connectionUpHandlers;
                public readonly CompletionCallback d_connectionUpCompletionCB;

                public ConnectionInfo(CompletionCallback completionCB) {
                    d_connectionUpCompletionCB = completionCB;
                    d_connectionUpHandlers = new List<IAuthorizationProtocolHandler>();
                }

                /// <summary>
                /// Removes handler from the connection-up list. The removal that empties the list
                /// runs the connection-up callback with mutex released, so the callback fires at
                /// most once per connection up. Example: two handlers are bound at connection up;
                /// the first success leaves one, and the second empties the list and fires the
                /// callback. Removing an absent handler returns false and fires nothing. The caller
                /// must hold mutex, or Monitor.Exit throws SynchronizationLockException.
                /// </summary>
                public bool removeRequestHandler(IAuthorizationProtocolHandler handler, 
                                                 Object mutex) {
                    bool result = d_connectionUpHandlers.Remove(handler);
                    if (result && d_connectionUpHandlers.Count == 0) {
                        Monitor.Exit(mutex);
                        try {
                            d_connectionUpCompletionCB.onCompletion();
                        }
                        finally {
                            Monitor.Enter(mutex);
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Maps a correlation ID (wrapped for bundle members) to its handler. checkResponse
            /// treats membership here as the sign that a request is still live.
            /// </summary>
            private readonly Dictionary<CorrelationID, IAuthorizationProtocolHandler> d_cidHandlerMap;
            /// <summary>
            /// Maps an identity id to its identity, so updates carrying only the numeric id can
            /// reach that identity's Requests. An entry is removed when the identity's last handler
            /// is removed.
            /// </summary>
            private readonly Dictionary<int, UserHandleImpl> d_authorizationMap;
            /// <summary>
            /// Connections reported up and not yet down, each with its connection-up record.
            /// </summary>
            private readonly SortedDictionary<ConnectionContext, ConnectionInfo> d_activeConnections;
            private readonly Dictionary<UserHandleImpl, Requests> d_requestPool;
            /// <summary>
            /// Each bundle member maps to the same shared list of all members, itself included.
            /// Entries are dropped one at a time in removeRequest; the list itself is not changed.
            /// </summary>
            private readonly Dictionary<IAuthorizationProtocolHandler, List<IAuthorizationProtocolHandler>> d_bundledRequests;
            private readonly AuthorizationManager d_instance;

            public AuthorizationRequestPool(AuthorizationManager instance) {
                d_cidHandlerMap = new Dictionary<CorrelationID, IAuthorizationProtocolHandler>();
                d_authorizationMap = new Dictionary<int, UserHandleImpl>();
                d_activeConnections = new SortedDictionary<ConnectionContext, ConnectionInfo>(
                        new ConnectionContextComparer());
                d_requestPool = new Dictionary<UserHandleImpl, Requests>();
                d_bundledRequests = new Dictionary<IAuthorizationProtocolHandler, List<IAuthorizationProtocolHandler>>();
                d_instance = instance;
            }

            /// <summary>
            /// Registers every member of a token bundle, each pointing at the shared list.
            /// Dictionary.Add throws ArgumentException if a handler is already registered as a
            /// bundle member.
            /// </summary>
            public void addBundledRequests(List<IAuthorizationProtocolHandler> requests) {
                foreach (IAuthorizationProtocolHandler handler in requests) {
                    d_bundledRequests.Add(handler, requests);
                    addRequest(handler);
                }
            }

            /// <summary>
            /// Returns null when the handler is not part of a bundle.
            /// </summary>
            public List<IAuthorizationProtocolHandler> getBundledRequests(
                    IAuthorizationProtocolHandler request) {
                List<IAuthorizationProtocolHandler> requests;
                d_bundledRequests.TryGetValue(request, out requests);
                return requests;
            }

            /// <summary>
            /// Indexes the handler by correlation ID and by identity. It then binds the handler to
            /// the first active connection, in ascending connection id, that this identity has no
            /// handler on. If no such connection exists, the handler goes to the front of the
            /// available list and waits for addConnection. Example: connections 3 and 7 are active
            /// and the identity is already used on 3, so the handler is bound to 7; a third handler
            /// for that identity would wait. A token bundle is spread this way, one member per
            /// connection.
            /// </summary>
            public void addRequest(IAuthorizationProtocolHandler handler) {
                AuthorizationHandle request = handler.getRequest();
                d_cidHandlerMap[request.d_cid] = handler;
                d_authorizationMap[request.d_identity.identityId()] = request.d_identity;

                Requests requestSet = null;
                if (!d_requestPool.TryGetValue(request.d_identity, out requestSet)) {
                    requestSet = new Requests();
                    d_requestPool[request.d_identity] = requestSet;
                }

                foreach (ConnectionContext ctx in d_activeConnections.Keys) {
                    if (!requestSet.d_usedRequests.ContainsKey(ctx)) {
                        requestSet.d_usedRequests[ctx] = handler;
                        request.d_connection = ctx;
                        return;
                    }
                }

                requestSet.d_availableRequests.AddFirst(handler);
            }

            /// <summary>
            /// Unregisters a request and returns the connection it was bound to. Returns null when
            /// the request is not registered, its identity has no entry, or it was still in the
            /// available list. A bound handler also leaves that connection's up-list, which may
            /// fire the connection-up callback with d_mutex briefly released.
            /// </summary>
            public ConnectionContext removeRequest(AuthorizationHandle request) {
                IAuthorizationProtocolHandler handler = null;
                if (d_cidHandlerMap.TryGetValue(request.d_cid, out handler)) {
                    d_cidHandlerMap.Remove(request.d_cid);
                }

                if (handler == null) {
                    return null;
                }
                // The bundle entry is removed here, which is why removeFailAuthorization reads the
                // bundle list before calling removeRequest.
                d_bundledRequests.Remove(handler);

                Requests requestSet = null;
                if (!d_requestPool.TryGetValue(request.d_identity, out requestSet)) {
                    return null;
                }

                ConnectionContext ctx = request.d_connection;
                request.d_connection = null;
                if (ctx != null) {
                    d_activeConnections[ctx].removeRequestHandler(handler, d_instance.d_mutex);
                    if (requestSet.d_usedRequests.TryGetValue(ctx, out handler)) {
                        requestSet.d_usedRequests.Remove(ctx);
                    }
                }
                else {
                    requestSet.d_availableRequests.Remove(handler);
                }

                // Example: an identity with one handler bound on connection 3 and none waiting
                // drops out of d_requestPool and d_authorizationMap here, so later updates for
                // that id find no request.
                if (requestSet.d_availableRequests.Count == 0 &&
                    requestSet.d_usedRequests.Count == 0) {
                    d_requestPool.Remove(request.d_identity);
                    d_authorizationMap.Remove(request.d_identity.identityId());
                }

                return ctx;
            }

            /// <summary>
            /// Records ctx as active and binds to it the front waiting handler of each identity
            /// that has one, at most one per identity. The returned list is the ConnectionInfo's
            /// own list: connectionUp iterates it to send, and it later shrinks as handlers succeed
            /// or are removed. Example: identity A has two waiting handlers and B has none, so only
            /// A's first handler is bound and the list has one entry.
            /// </summary>
            public IList<IAuthorizationProtocolHandler> addConnection(ConnectionContext ctx, CompletionCallback completionCB) {
                ConnectionInfo connectionInfo = new ConnectionInfo(completionCB);
                d_activeConnections[ctx] = connectionInfo;
                foreach (Requests requestSet in d_requestPool.Values) {
                    if (requestSet.d_availableRequests.Count == 0) {
                        continue;
                    }
                    IAuthorizationProtocolHandler request = requestSet.d_availableRequests.First.Value;
                    requestSet.d_availableRequests.RemoveFirst();
                    requestSet.d_usedRequests[ctx] = request;
                    request.getRequest().d_connection = ctx;
                    connectionInfo.d_connectionUpHandlers.Add(request);
                }

                return connectionInfo.d_connectionUpHandlers;
            }

            /// <summary>
            /// Forgets ctx. For every identity bound to it, the request in flight is cancelled and
            /// the handler goes back to the front of the available list, unbound and not pending,
            /// so the next addConnection sends it again. The connection's ConnectionInfo is
            /// discarded without running its callback.
            /// </summary>
            public void removeConnection(ConnectionContext ctx) {
                d_activeConnections.Remove(ctx);
                IAuthorizationProtocolHandler handler;
                foreach (Requests requestSet in d_requestPool.Values) {
                    handler = null;
                    if (requestSet.d_usedRequests.TryGetValue(ctx, out handler)) {
                        requestSet.d_usedRequests.Remove(ctx);
                        handler.cancelAuthRequest(ctx);
                        requestSet.d_availableRequests.AddFirst(handler);
                        handler.getRequest().d_isPending = false;
                        handler.getRequest().d_connection = null;
                    }
                }
            }

            /// <summary>
            /// Called by checkResponse on IO_ERROR. Moves the handler from the used map back to the
            /// front of the available list so the next connection up sends it again. Does nothing
            /// if the identity is unknown or no handler is registered on the handle's connection.
            /// The assertion checks that the handler found on that connection holds this very
            /// request.
            /// </summary>
            public void setRequestAvailable(AuthorizationHandle request) {
                Requests requestSet = null;
                if (!d_requestPool.TryGetValue(request.d_identity, out requestSet)) {
                    return;
                }

                IAuthorizationProtocolHandler handler = null;
                if (requestSet.d_usedRequests.TryGetValue(request.d_connection, out handler)) {
                    requestSet.d_usedRequests.Remove(request.d_connection);
                    Trace.Assert(handler.getRequest() == request);
                    requestSet.d_availableRequests.AddFirst(handler);
                    request.d_isPending = false;
                    request.d_connection = null;
                }
            }

            /// <summary>
            /// Only sets the flag. The VC sendAuthRequest calls this under d_mutex before sending.
            /// </summary>
            public void setRequestPending(AuthorizationHandle request) {
                request.d_isPending = true;
            }

            /// <summary>
            /// Decides whether a response should produce an event for the caller. A bundle member
            /// returns false while any other member is pending, so members that answer while
            /// siblings are still in flight stay silent. Otherwise it notifies when its connection
            /// is active and it was not bound at connection up, or when no success event has been
            /// sent yet. Example: a handler bound at connection up whose request had already
            /// succeeded earlier returns false.
            /// </summary>
            public bool shouldNotifyUp(IAuthorizationProtocolHandler handler) {
                if (d_bundledRequests.ContainsKey(handler)) {
                    List<IAuthorizationProtocolHandler> bundledRequests
                        = d_bundledRequests[handler];
                    foreach (IAuthorizationProtocolHandler bundledHandler in bundledRequests) {
                        if (bundledHandler != handler &&
                            bundledHandler.getRequest().d_isPending) {
                            return false;
                        }
                    }
                }

                ConnectionContext ctx = handler.getRequest().d_connection;
                ConnectionInfo info = null;
                if (d_activeConnections.TryGetValue(ctx, out info) &&
                    !info.d_connectionUpHandlers.Contains(handler)) {
                    return true;
                }

                if (!handler.getRequest().d_successEventSent) {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Takes the handler off its connection's up-list, which may fire the connection-up
            /// callback with d_mutex released, and then records the success. Callers evaluate
            /// shouldNotifyUp before this call, because this changes both things that check reads.
            /// </summary>
            public void markRequestSuccessful(IAuthorizationProtocolHandler handler) {
                AuthorizationHandle request = handler.getRequest();
                ConnectionInfo connectionInfo;
                if (d_activeConnections.TryGetValue(request.d_connection, out connectionInfo)) {
                    connectionInfo.removeRequestHandler(handler, d_instance.d_mutex);
                }

                request.d_successEventSent = true;
                request.d_isPending = false;
            }

            /// <summary>
            /// Marks every bundle member, this one included, as having had its success event sent,
            /// so a member re-sent at a later connection up stays silent.
            /// </summary>
            public void markBundledRequestsSuccessful(IAuthorizationProtocolHandler handler) {
                List<IAuthorizationProtocolHandler> bundledRequests
                    = getBundledRequests(handler);
                if (bundledRequests != null) {
                    foreach (IAuthorizationProtocolHandler bundledHandler in bundledRequests) {
                        bundledHandler.getRequest().d_successEventSent = true;
                    }
                }
            }

            /// <summary>
            /// Finds the handle bound on ctx for the identity with this numeric id. Returns null
            /// when the id or its Requests are unknown.
            /// </summary>
            public AuthorizationHandle getRequest(int id, ConnectionContext ctx) {
                UserHandleImpl identity = null;
                if (!d_authorizationMap.TryGetValue(id, out identity)) {
                    return null;
                }

                Requests requestSet = null;
                if (!d_requestPool.TryGetValue(identity, out requestSet)) {
                    return null;
                }

                return requestSet.d_usedRequests[ctx].getRequest();
            }

            /// <summary>
            /// Returns null for an unknown ID. Bundle members are keyed by their wrapped ID.
            /// </summary>
            public IAuthorizationProtocolHandler getRequestHandler(CorrelationID cid) {
                IAuthorizationProtocolHandler handler = null;
                if (d_cidHandlerMap.TryGetValue(cid, out handler)) {
                    return handler;
                }
                return null;
            }

            /// <summary>
            /// True when ctx is not an active connection, or when every handler bound at its
            /// connection up has finished.
            /// </summary>
            public Boolean isAuthorizationDone(ConnectionContext ctx) {
                ConnectionInfo connectionInfo;
                return (!d_activeConnections.TryGetValue(ctx, out connectionInfo) ||
                        connectionInfo.d_connectionUpHandlers.Count == 0);
            }
        }

        /// <summary>
        /// Common surface of the two protocols: send on the handle's bound connection, cancel what
        /// was sent on a given connection, and expose the handle the pool indexes.
        /// </summary>
        private interface IAuthorizationProtocolHandler {
            void sendAuthRequest();
            void cancelAuthRequest(ConnectionContext ctx);
            AuthorizationHandle getRequest();
        }

        /// <summary>
        /// Protocol used when the operation belongs to the auth service: one request, one multipart
        /// response. On success the identity's authorization is set as a whole rather than per
        /// connection.
        /// </summary>
        private class AuthorizationProtocolStateless
            : IAuthorizationProtocolHandler {
            private AuthorizationHandle d_request;
            private AuthorizationManager d_instance;
            public AuthorizationProtocolStateless(
                    AuthorizationHandle request, AuthorizationManager instance) {
                d_request = request;
                d_instance = instance;
            }

            /// <summary>
            /// Rewinds every payload buffer first, because the handle's buffers are reused on each
            /// send, including re-sends after connection up or IO_ERROR. The returned request id
            /// replaces the previous one, so cancelAuthRequest targets the latest send.
            /// </summary>
            public void sendAuthRequest() {
                d_instance.d_logger.verbose("Sending V2 authorization protocol request");

                for (int i = 0; i < d_request.d_payload.Length; ++i) {
                    d_request.d_payload[i].rewind();
                }

                d_request.d_requestId = d_instance.d_platformProxy.sendForceRequest(
                    d_request.d_prolog, d_request.d_payload, null,
                    onResponse, true, d_request.d_connection);
            }

            /// <summary>
            /// Handles the response under d_mutex, then builds and delivers the event outside it.
            /// If cancelled, it is ignored. If checkResponse fails, the request is removed and the
            /// caller's correlation released. On IO_ERROR it is left for a re-send. On a parse
            /// failure the parser has already posted a failure event, and the request is removed.
            /// Error code 0 stores the authorization on the identity; a non-zero code removes the
            /// request and still delivers an event. Returns true on every path.
            /// </summary>
            public bool onResponse(PlatformProxy.RequestResult result,
                                   MessageProlog prolog,
                                   ByteBuffer payload,
                                   RequestProvider.RequestId requestId) {
                Boolean notifyEventUp = false;
                Logger logger = d_instance.d_logger;
                logger.log(TraceLevel.Info,
                    String.Format("{0} --> response AUTHv2 result: {1} correlationid: {2}",
                    d_request.d_connection, result.ToString(),
                    d_request.d_cid));

                ByteBuffer userResponse = null;
                Monitor.Enter(d_instance.d_mutex);
                try {
                    if (d_request.d_cancelled) {
                        return true;
                    }
                    // Evaluated first, before markRequestSuccessful changes the up-list and the
                    // success flag it reads.
                    notifyEventUp = d_instance.d_authorizationRequests.shouldNotifyUp(this);

                    if (!d_instance.checkResponse(result, prolog, d_request)) {
                        d_instance.removeFailAuthorization(this);
                        return true;
                    }

                    if (result == PlatformProxy.RequestResult.IO_ERROR) {
                        return true;
                    }

                    AuthorizationResponseControl tokenData =
                        new AuthorizationResponseControl();
                    AuthorizationResponsePrivileges privilegeInfo =
                        new AuthorizationResponsePrivileges();
                    // userResponse stays an empty buffer unless part 3 was found; it becomes the
                    // body of the response event.
                    if (!parseAuthorizationResponse(prolog, payload,
                                                    tokenData, privilegeInfo, out userResponse)) {
                        logger.verbose("Failed to parse V2 authorization response");
                        d_instance.removeFailAuthorization(this);
                        return true;
                    }

                    // Error code 0 means success: the identity gets the token and privilege data.
                    // Any other code removes the request but forces notification, so the caller
                    // receives the user data with the outcome.
                    if (tokenData.errorCode() == 0) {
                        d_instance.d_authorizationRequests.markRequestSuccessful(this);
                        d_request.d_identity.setAuthorization(tokenData, privilegeInfo);
                    }
                    else {
                        d_instance.removeFailAuthorization(this);
                        notifyEventUp = true;
                    }
                }
                finally {
                    Monitor.Exit(d_instance.d_mutex);
                }

                // Built and secure-logged even when notifyEventUp is false, but delivered only
                // when it is true. The caller's correlation is released first, with the lock
                // already let go.
                EventImpl eventObj = EventFactory.createBerResponseEvent(
                    Event.EventType.RESPONSE, d_request.d_cid,
                    d_request.d_service, userResponse,
                    d_request.d_operation);

                SecureLoggingHelper.logEvent(
                    d_request.d_service.secureLogger(), eventObj);

                if (notifyEventUp) {
                    d_request.removeCorrelationCancellor(false, d_instance.d_mutex);
                    d_instance.processEvent(eventObj, d_request.d_eventQueue);
                }
                return true;
            }

            /// <summary>
            /// Called with d_mutex held and returns with it held; both failure branches release it
            /// only around logging and posting the failure event. Parts are read by id: 1 is
            /// decoded into tokenData, 2 into privilegeInfo, 3 is kept as the raw user response,
            /// and others are logged and skipped. An IOException while iterating ends the loop, and
            /// the found flags alone decide. Example: parts 1 and 3 with a non-zero error code give
            /// true, since privileges are required only when the error code is 0.
            /// </summary>
            private bool parseAuthorizationResponse(MessageProlog prolog,
                                                    ByteBuffer payload,
                                                    AuthorizationResponseControl tokenData,
                                                    AuthorizationResponsePrivileges privilegeInfo,
                                                    out ByteBuffer userResponseData) {

                userResponseData = ByteBuffer.allocate(0);
                // A payload that is not multipart is rejected with error code 1000 before any part
                // is read.
                if (prolog.payloadEncoding() != Encoding.MULTIPART) {
                    Monitor.Exit(d_instance.d_mutex);
                    try {
                        d_instance.d_logger.warning("Bad encoding for authorization response");
                        d_instance.processRequestFailure(
                            d_request,
                            1000,
                            "Failed to decode AuthorizationResponse",
                            "UNCLASSIFIED",
                            null);
                        return false;
                    }
                    finally {
                        Monitor.Enter(d_instance.d_mutex);
                    }
                }

                Boolean foundToken = false;
                Boolean foundPrivileges = false;
                Boolean foundUserResponse = false;
                ByteBufferInputStream ins = 
                    new ByteBufferInputStream(payload);

                MultipartMsgIterator it = 
                    new MultipartMsgIterator(ins, (int)prolog.payloadNumBytes());
                try {
                    while (it.isValid()) {
                        ByteBuffer partData = it.partData();
                        switch (it.partId()) {
                        case 1:
                            ins = new ByteBufferInputStream(partData);
                            BerDecoderUtil.decode(ins, tokenData);
                            foundToken = true;
                            break;
                        case 2:
                            ins = new ByteBufferInputStream(partData);
                            BerDecoderUtil.decode(ins, privilegeInfo);
                            foundPrivileges = true;
                            break;
                        case 3:
                            userResponseData = partData.duplicate();
                            foundUserResponse = true;
                            break;
                        default:
                            d_instance.d_logger.log(TraceLevel.Warning, "Unknow authorization part label: " +
                                                                it.partId());
                            break;
                        }
                        it.next();
                    }
                }
                catch (IOException) {}

                // Checked in order, so only the first missing item is reported. It is sent with
                // SessionUtil.ERR_SCHEMA_ERROR.
                String errorString = null;
                if (!foundToken) {
                    errorString = "Failed to parse token data;";
                }
                else if (tokenData.errorCode() == 0 && !foundPrivileges) {
                    errorString = "Failed to parse user privileges;";
                }
                else if (!foundUserResponse) {
                    errorString = "No user response available;";
                }

                if (errorString != null) {
                    Monitor.Exit(d_instance.d_mutex);
                    try {
                        d_instance.d_logger.warning(errorString);
                        d_instance.processRequestFailure(
                            d_request, SessionUtil.ERR_SCHEMA_ERROR, errorString,
                            "UNCLASSIFIED", null);
                    }
                    finally {
                        Monitor.Enter(d_instance.d_mutex);
                    }
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Cancels the request in flight; an IOException from the proxy is ignored. Only while
            /// the identity is still authorized, it then sends message type 1236 carrying a
            /// NodeStatus of false on ctx, addressed to the identity the same way as the request,
            /// with no response handler.
            /// </summary>
            public void cancelAuthRequest(ConnectionContext ctx) {
                try {
                    d_instance.d_platformProxy.cancelRequest(d_request.d_requestId);
                }
                catch (IOException) {}

                if (!d_request.d_identity.isAuthorized()) {
                    return;
                }

                NodeStatus nsMsg = new NodeStatus();
                nsMsg.setNodeStatus(false);

                ByteBufferOutputStream encodingStream =
                    new ByteBufferOutputStream();
                try {
                    BerEncoderUtil.encode(encodingStream, nsMsg);
                }
                catch (Exception) {
                }

                int payloadSize = encodingStream.size();
                ByteBuffer[] payload = encodingStream.reset();
                MessageProlog header = new MessageProlog(
                    1236,
                    d_request.d_operation.serviceId());

                header.setPayloadEncoding(Encoding.BER);
                header.setBuildAddressStackFlag(true);
                header.setPayloadNumBytes(payloadSize);

                MessageOptionAddressStack addrsMsgOpt = new MessageOptionAddressStack(5);
                addrsMsgOpt.push(0, makeLong(d_request.d_identity.identityId(), 0));
                header.appendOption(addrsMsgOpt);
                d_instance.d_platformProxy.sendForceRequest(header, payload, null,
                                                         null, false, ctx);
            }

            public AuthorizationHandle getRequest() {
                return d_request;
            }
        }

        /// <summary>
        /// Second step of the VC protocol, chosen by the proxy's protocol mode: request permissions
        /// for the bpuid on the connection that was just authorized.
        /// </summary>
        private interface IPermissionHandler {
            void sendPermissionRequest(Bpuid bpuid, ConnectionContext ctx);
        }

        /// <summary>
        /// Connection-bound protocol. A response of type 1058 authorizes the identity on that one
        /// connection and triggers a permission request, whose reply delivers the held event. A
        /// response of type 1228 is delivered at once and ends the request. Cancellation only
        /// cancels the proxy request; the caller handles the identity's per-connection state.
        /// </summary>
        private class AuthorizationProtocolVC
               : IAuthorizationProtocolHandler {
            /// <summary>
            /// Permission step for PROTOCOL_V2. It asks the API permission service using the bpuid
            /// string, and on reply stores the single returned permission set on the identity
            /// before delivering the event held from the authorization response.
            /// </summary>
            private class PermissionHandlerPlatformV2
                : IPermissionHandler,
                  RequestProvider.ResponseHandler {
                private EventImpl d_event;
                private AuthorizationProtocolVC d_enclosingInstance;
                private AuthorizationManager d_instance;
                public PermissionHandlerPlatformV2(
                        EventImpl eventObj,
                        AuthorizationProtocolVC enclosingInstance,
                        AuthorizationManager instance) {
                    d_event = eventObj;
                    d_enclosingInstance = enclosingInstance;
                    d_instance = instance;
                }

                /// <summary>
                /// Sent as message type 1214 with a fresh CorrelationID through the request
                /// provider, on the connection that carried the authorization.
                /// </summary>
                public void sendPermissionRequest(Bpuid bpuid, ConnectionContext ctx) {
                    apiperm.Request reqMsg = new apiperm.Request();
                    reqMsg.makePermissionRequest();
                    reqMsg.permissionRequest().setBpuid(bpuid.ToString());

                    Logger logger = d_instance.d_logger;
                    if (Logger.isLoggable(TraceLevel.Info)) {
                        logger.log(TraceLevel.Info,
                            String.Format("{0} <-- V2 PermissionRequest: {1}",
                            d_enclosingInstance.d_request.d_connection,
                            PlainTextEncoderUtil.encodeToString(reqMsg)));
                    }

                    d_instance.d_requestProvider.sendForceRequest(
                        this, d_enclosingInstance.d_request.d_identity,
                        reqMsg, new CorrelationID(), null, null,
                        1214,
                        (long)AdminServiceUtil.DbServiceId.API_PERM_SERVICE, ctx);
                }

                /// <summary>
                /// Runs under d_mutex. A cancelled request, or an identity that is no longer
                /// authorized, ends here without an event. A failed result or a decode failure only
                /// skips the permission update: the held event is still secure-logged, delivered if
                /// shouldNotifyUp allows, and the request is marked successful. Selection 2 carries
                /// permissions, 1 is accepted without action, and 0 logs the result code.
                /// </summary>
                public void onResponse(PlatformProxy.RequestResult result,
                                       MessageProlog prolog, ByteBuffer payload) {
                    Boolean hasError = false;
                    Logger logger = d_instance.d_logger;
                    Monitor.Enter(d_instance.d_mutex);
                    try {
                        if (d_enclosingInstance.d_request.d_cancelled) {
                            return;
                        }

                        if (!d_enclosingInstance.d_request.d_identity.isAuthorized()) {
                            logger.info("Authorization is revoked, ignoring permission response");
                            return;
                        }

                        if (result != PlatformProxy.RequestResult.SUCCESS &&
                            result != PlatformProxy.RequestResult.PARTIAL_RESPONSE) {
                            logger.log(TraceLevel.Error, "Permission request failed. Response type = " + result);
                            hasError = true;
                        }

                        apiperm.Response rspMsg = new apiperm.Response();
                        ByteBufferInputStream input = new ByteBufferInputStream(payload);
                        try {
                            BerDecoderUtil.decode(input, rspMsg);
                        }
                        catch (IOException ex) {
                            logger.log(TraceLevel.Info, "Failed to decode permission response!", ex);
                            hasError = true;
                        }

                        if (!hasError) {
                            if (Logger.isLoggable(TraceLevel.Info)) {
                                logger.log(TraceLevel.Info,
                                    String.Format("{0} --> V2 Permission Response: {1}",
                                    d_enclosingInstance.d_request.d_connection,
                                    PlainTextEncoderUtil.encodeToString(rspMsg)));
                            }
                            switch (rspMsg.selectionId()) {
                            case 1:
                                break;
                            case 0:
                                logger.log(TraceLevel.Warning, "Permission Response Result Code: " + rspMsg.resultCode().resultCode());
                                break;
                            case 2:
                                // expect only one response for one request
                                apiperm.PermissionResponse presp = rspMsg.permissionResponse();
                                apiperm.Permission p = presp.permission();
                                d_enclosingInstance.d_request.d_identity.setPermissions(
                                    p.consumeServices(), p.consumeEids(),
                                    p.publishServices(), p.publishEids());
                                break;
                            default:
                                logger.log(TraceLevel.Warning, "Wrong permission response! selection = " + rspMsg.selectionId());
                                break;
                            }
                        }

                        SecureLoggingHelper.logEvent(
                            d_enclosingInstance.d_request.d_service.secureLogger(), d_event);

                        // The whole bundle is marked as notified before d_mutex is released for
                        // delivery. The lock is taken again before this request is marked
                        // successful, which may in turn fire the connection-up callback.
                        if (d_instance.d_authorizationRequests.shouldNotifyUp(d_enclosingInstance)) {
                            d_instance.d_authorizationRequests.markBundledRequestsSuccessful(d_enclosingInstance);
                            Monitor.Exit(d_instance.d_mutex);
                            try {
                                d_instance.processEvent(
                                    d_event,
                                    d_enclosingInstance.d_request.d_eventQueue);
                            }
                            finally {
                                Monitor.Enter(d_instance.d_mutex);
                            }
                        }
                        d_instance.d_authorizationRequests.markRequestSuccessful(d_enclosingInstance);
                    }
                    finally {
                        Monitor.Exit(d_instance.d_mutex);
                    }
                }
            }
            /// <summary>
            /// Same flow as the V2 handler, for PROTOCOL_V3. The request carries the user and app
            /// name from the bpuid, and the selection ids differ: 0 carries permissions, 1 is
            /// accepted, and 2 carries error information. Runtime exceptions from decoding also
            /// count as a decode failure.
            /// </summary>
            private class PermissionHandlerPlatformV3
                : IPermissionHandler,
                  RequestProvider.ResponseHandler {
                private EventImpl d_event;
                private AuthorizationProtocolVC d_enclosingInstance;
                private AuthorizationManager d_instance;
                public PermissionHandlerPlatformV3(
                        EventImpl eventObj,
                        AuthorizationProtocolVC enclosingInstance,
                        AuthorizationManager instance) {
                    d_event = eventObj;
                    d_enclosingInstance = enclosingInstance;
                    d_instance = instance;
                }

                public void sendPermissionRequest(Bpuid bpuid, ConnectionContext ctx) {
                    permsvc.Request reqMsg = new permsvc.Request();
                    reqMsg.makePermissionRequest();
                    permsvc.PermissionRequest pReqMsg = reqMsg.permissionRequest();
                    pReqMsg.setUserName(bpuid.userName());
                    pReqMsg.setAppName(bpuid.appName());

                    Logger logger = d_instance.d_logger;
                    if (Logger.isLoggable(TraceLevel.Info)) {
                        logger.log(TraceLevel.Info,
                            String.Format("{0} <-- V3 PermissionRequest: {1}",
                            d_enclosingInstance.d_request.d_connection,
                            PlainTextEncoderUtil.encodeToString(reqMsg)));
                    }

                    d_instance.d_requestProvider.sendForceRequest(
                        this, d_enclosingInstance.d_request.d_identity,
                        reqMsg, new CorrelationID(), null, null,
                        1214,
                        (long)AdminServiceUtil.DbServiceId.PERMISSION_SERVICE, ctx);
                }

                public void onResponse(PlatformProxy.RequestResult result, MessageProlog prolog, ByteBuffer payload) {
                    Boolean hasError = false;
                    Logger logger = d_instance.d_logger;
                    Monitor.Enter(d_instance.d_mutex);
                    try {
                        if (d_enclosingInstance.d_request.d_cancelled) {
                            return;
                        }

                        if (!d_enclosingInstance.d_request.d_identity.isAuthorized()) {
                            logger.verbose("Authorization is revoked, ignoring permission response");
                            return;
                        }

                        if (result != PlatformProxy.RequestResult.SUCCESS &&
                            result != PlatformProxy.RequestResult.PARTIAL_RESPONSE) {
                            logger.log(TraceLevel.Error, "Permission request failed. Response type = " + result);
                            hasError = true;
                        }

                        permsvc.Response rspMsg = new permsvc.Response();
                        ByteBufferInputStream input = new ByteBufferInputStream(payload);
                        try {
                            BerDecoderUtil.decode(input, rspMsg);
                        }
                        catch (IOException ex) {
                            logger.log(TraceLevel.Verbose, "Failed to decode permission response (IOE)!", ex);
                            hasError = true;
                        }
                        catch (SystemException ex) {
                            logger.log(TraceLevel.Verbose, "Failed to decode permission response (RTE)!", ex);
                            hasError = true;
                        }

                        if (!hasError) {
                            if (Logger.isLoggable(TraceLevel.Info)) {
                                logger.log(TraceLevel.Info,
                                    String.Format("{0} --> V3 Permission Response: {1}",
                                    d_enclosingInstance.d_request.d_connection,
                                    PlainTextEncoderUtil.encodeToString(rspMsg)));
                            }
                            switch (rspMsg.selectionId()) {
                            case 1:
                                break;
                            case 2:
                                logger.log(TraceLevel.Warning, "Permission Response error information: " + rspMsg.errorInfo());
                                break;
                            case 0:
                                // expect only one response for one request
                                permsvc.PermissionResponse presp = rspMsg.permissionResponse();
                                // Only the first entry of the permission list is applied; the
                                // request above names a single user and app.
                                IList<permsvc.UserPermissions> l = presp.permissions();
                                d_enclosingInstance.d_request.d_identity.setPermissions(
                                    l[0].consumeServices(), l[0].consumeEids(),
                                    l[0].publishServices(), l[0].publishEids());
                                break;
                            default:
                                logger.log(TraceLevel.Warning, "Wrong permission response! selection = " + rspMsg.selectionId());
                                break;
                            }
                        }

                        SecureLoggingHelper.logEvent(
                            d_enclosingInstance.d_request.d_service.secureLogger(), d_event);

                        if (d_instance.d_authorizationRequests.shouldNotifyUp(d_enclosingInstance)) {
                            d_instance.d_authorizationRequests.markBundledRequestsSuccessful(d_enclosingInstance);
                            Monitor.Exit(d_instance.d_mutex);
                            try {
                                d_instance.processEvent(
                                    d_event,
                                    d_enclosingInstance.d_request.d_eventQueue);
                            }
                            finally {
                                Monitor.Enter(d_instance.d_mutex);
                            }
                        }
                        d_instance.d_authorizationRequests.markRequestSuccessful(d_enclosingInstance);
                    }
                    finally {
                        Monitor.Exit(d_instance.d_mutex);
                    }
                }
            }

            private readonly AuthorizationHandle d_request;
            private AuthorizationManager d_instance;
            public AuthorizationProtocolVC(
                    AuthorizationHandle request, AuthorizationManager instance) {
                d_request = request;
                d_instance = instance;
            }

            /// <summary>
            /// Marks the request pending under d_mutex, so bundle siblings that answer meanwhile
            /// stay silent in shouldNotifyUp. Monitor is reentrant, so this nests when connectionUp
            /// or sendAuthorizationRequest already hold the lock. It then rewinds and sends the
            /// shared payload on the bound connection.
            /// </summary>
            public void sendAuthRequest() {
                d_instance.d_logger.verbose("Sending platform AS (V3) authorization protocol request");
                Monitor.Enter(d_instance.d_mutex);
                try {
                    d_instance.d_authorizationRequests.setRequestPending(d_request);
                }
                finally {
                    Monitor.Exit(d_instance.d_mutex);
                }

                for (int i = 0; i < d_request.d_payload.Length; ++i) {
                    d_request.d_payload[i].rewind();
                }

                d_request.d_requestId = d_instance.d_platformProxy.sendForceRequest(
                    d_request.d_prolog, d_request.d_payload, null,
                    onResponse, true, d_request.d_connection);
            }

            /// <summary>
            /// Runs under d_mutex and returns true on every path. After the common checks, only
            /// SUCCESS or PARTIAL_RESPONSE results of message type 1228 or 1058 are handled; other
            /// results and types are dropped. Type 1228 becomes an event delivered at once, then
            /// the request goes through removeFailAuthorization, which fails the identity on that
            /// connection. Type 1058 records the connection authorization from option 13 and reads
            /// the seat type from the bpuid. It then hands the event to a permission handler chosen
            /// by protocol mode, which delivers it later.
            /// </summary>
            public bool onResponse(PlatformProxy.RequestResult result,
                                   MessageProlog prolog,
                                   ByteBuffer payload,
                                   RequestProvider.RequestId requestId) {
                Logger logger = d_instance.d_logger;
                logger.log(TraceLevel.Info,
                    String.Format("{0} --> response Auth VC result: {1} correlationid: {2}",
                    d_request.d_connection, result, d_request.d_cid.ToString()));

                Monitor.Enter(d_instance.d_mutex);
                try {
                    if (d_request.d_cancelled) {
                        return true;
                    }

                    if (!d_instance.checkResponse(result, prolog, d_request)) {
                        d_instance.removeFailAuthorization(this);
                        return true;
                    }

                    if (result != PlatformProxy.RequestResult.SUCCESS &&
                        result != PlatformProxy.RequestResult.PARTIAL_RESPONSE) {
                        return true;
                    }

                    if (prolog.messageType() != 1228 &&
                        prolog.messageType() != 1058) {
                        logger.log(TraceLevel.Info,
                            String.Format(
                                "Wrong message type ({0}) for authorization response for V3",
                                 prolog.messageType()));
                        return true;
                    }

                    // Example: type 1228 gives RESPONSE; type 1058 gives PARTIAL_RESPONSE, or
                    // RESPONSE when the manager was built with isCompat33x.
                    Event.EventType tp =
                        prolog.messageType() == 1228 ?
                        Event.EventType.RESPONSE : d_instance.d_isCompat33x ?
                        Event.EventType.RESPONSE : Event.EventType.PARTIAL_RESPONSE;
                    // A bundle member's wrapped ID is unwrapped, so the event carries the caller's
                    // own correlation ID.
                    CorrelationID cid = d_request.d_cid;
                    if (cid.IsObject) {
                        cid = (cid.Object is CidWrap) ? ((CidWrap)cid.Object).Cid : cid;
                    }
                    EventImpl eventObj = EventFactory.createBerResponseEvent(
                        tp, cid,
                        d_request.d_service, payload,
                        d_request.d_operation);

                    // The lock is released while the event is secure-logged and delivered, and
                    // taken again before removeFailAuthorization, which needs it held.
                    if (prolog.messageType() == 1228) {
                        Monitor.Exit(d_instance.d_mutex);
                        try {
                            SecureLoggingHelper.logEvent(
                                d_request.d_service.secureLogger(), eventObj);
                            d_instance.processEvent(
                                eventObj, d_request.d_eventQueue);
                        }
                        finally {
                            Monitor.Enter(d_instance.d_mutex);
                        }
                        d_instance.removeFailAuthorization(this);
                    }
                    else {
                        // successful auth request, however, we need to check for permission as well
                        RawOption bupidOption = prolog.findOption(13);
                        // The raw option 13 data is recorded as this connection's authorization;
                        // Bpuid.load then parses the same option.
                        d_request.d_identity.setConnectionAuthorization(
                            d_request.d_connection, bupidOption.data());
                        // A null bpuid posts a RequestFailure event with code 1000, with the lock
                        // released, and ends handling without a permission request.
                        Bpuid bpuid = Bpuid.load(bupidOption);
                        if (bpuid != null) {
                            int seatType = bpuid.seatType();
                            d_request.d_identity.setSeatTypeVC(seatType);
                        }
                        else {
                            Monitor.Exit(d_instance.d_mutex);
                            try {
                                d_instance.d_logger.warning("Failed to decode bpuid");
                                d_instance.processRequestFailure(
                                    d_request,
                                    1000,
                                    "Failed to decode bpuid",
                                    "UNCLASSIFIED",
                                    null);
                                return true;
                            }
                            finally {
                                Monitor.Enter(d_instance.d_mutex);
                            }
                        }

                        // PROTOCOL_V2 asks the API permission service and PROTOCOL_V3 the
                        // permission service. The handler keeps eventObj, so the caller's event
                        // arrives only after permissions are set.
                        IPermissionHandler permHandler = null;
                        if (d_instance.d_platformProxy.protocolMode() ==
                                PlatformProxy.ProtocolMode.PROTOCOL_V2) {
                            permHandler = new PermissionHandlerPlatformV2(
                                eventObj, this, d_instance);
                        }
                        else if (d_instance.d_platformProxy.protocolMode() ==
                                        PlatformProxy.ProtocolMode.PROTOCOL_V3) {
                            permHandler = new PermissionHandlerPlatformV3(
                                eventObj, this, d_instance);
                        }
                        permHandler.sendPermissionRequest(bpuid, d_request.d_connection);
                    }
                }
                finally {
                    Monitor.Exit(d_instance.d_mutex);
                }
                return true;
            }

            public void cancelAuthRequest(ConnectionContext ctx) {
                try {
                    d_instance.d_platformProxy.cancelRequest(d_request.d_requestId);
                }
                catch (IOException) { }
            }

            public AuthorizationHandle getRequest() {
                return d_request;
            }
        }
        /// <summary>
        /// Name of the admin RequestFailure event built by processRequestFailure.
        /// </summary>
        private static readonly Name REQUEST_FAILURE = Name.GetName("RequestFailure");
        /// <summary>
        /// Request element whose value generateMultipleRequests splits into several tokens.
        /// </summary>
        private static readonly Name NAME_token = Name.GetName("token");
        private static readonly String s_source = "AuthorizationManager";

        private readonly PlatformProxy d_platformProxy;
        private readonly IRequestProvider d_requestProvider;
        private readonly TokenGeneratorIntf d_tokenGenerator;
        private readonly EventPublisher d_eventPublisher;
        private readonly UserHandleRegistry d_identityRegistry;
        private AuthorizationRequestPool d_authorizationRequests;
        /// <summary>
        /// Makes a VC type-1058 response surface as RESPONSE instead of PARTIAL_RESPONSE.
        /// </summary>
        private readonly Boolean d_isCompat33x;
        /// <summary>
        /// The single lock for the pool and every handle's flags. The code relies on Monitor being
        /// reentrant wherever a method that already holds it calls one that takes it again.
        /// </summary>
        private readonly Object d_mutex;

        private Logger d_logger;

        /// <summary>
        /// The logger name includes sessionId, so each session logs under its own category. No
        /// connection is active until connectionUp is called.
        /// </summary>
        public AuthorizationManager(PlatformProxy platformProxy,
                                    UserHandleRegistry identityRegistry,
                                    IRequestProvider requestProvider,
                                    TokenGeneratorIntf tokenGenerator,
                                    EventPublisher eventPublisher,
                                    bool isCompat33x,
                                    int sessionId) {
            d_logger = Logger.getLogger(
                    "bravelor.Session.AuthorizationManager." + sessionId);
            d_platformProxy = platformProxy;
            d_requestProvider = requestProvider;
            d_tokenGenerator = tokenGenerator;
            d_eventPublisher = eventPublisher;
            d_identityRegistry = identityRegistry;
            d_authorizationRequests = new AuthorizationRequestPool(this);
            d_isCompat33x = isCompat33x;
            d_mutex = new Object();
        }

        /// <summary>
        /// Validates the request, builds its handle and protocol handlers, registers them in the
        /// pool, and sends each one that is already bound to a connection; the rest are sent by a
        /// later connectionUp. The whole method runs under d_mutex, including encoding and sending.
        /// </summary>
        public void sendAuthorizationRequest(
                RequestImpl request,
                UserHandleImpl identity,
                CorrelationID correlationId,
                IEventQueue eventQueue,
                RequestCompletionCallback completionCb) {
            ServiceImpl s = (ServiceImpl)request.service();

            Logger logger = d_logger;
            if (Logger.isLoggable(TraceLevel.Info)) {
                logger.info("Sending authorization request to: " +
                            request.service().Name);
            }

            Monitor.Enter(d_mutex);
            try {
                OperationImpl o = request.operationImpl();
                // Each rejection calls completionCb with the caller's ID before throwing
                // ArgumentException, so the caller's correlation is released. Nothing has been
                // registered yet, so no pool cleanup is needed.
                if (o == null) {
                    completionCb.onCompletion(correlationId);
                    throw new ArgumentException(
                            "Attempt to send an invalid request");
                }

                if (!o.isAuthorizationRequest()) {
                    completionCb.onCompletion(correlationId);
                    throw new ArgumentException(String.Format(
                        "Attempt to send authorization request for non " +
                        "authorization operation '{0}' on service '{1}'",
                        o.Name,
                        s.Name));
                }

                if (identity == null || !d_identityRegistry.isValid(identity)) {
                    completionCb.onCompletion(correlationId);
                    throw new ArgumentException("Attempt to send authorization request " +
                                                "with an invalid Identity");
                }

                AuthorizationHandle authRequest = new AuthorizationHandle(
                    request, identity, correlationId, eventQueue,
                    completionCb, logger);

                // Any service other than the auth service uses the connection-bound VC protocol.
                // The identity records which protocol was chosen, and checkResponse reads it back
                // through isV3().
                bool v3 = o.serviceId() != (long)AdminServiceUtil.DbServiceId.AUTH_SERVICE;
				identity.setV3(v3);

                List<IAuthorizationProtocolHandler> authHandlers
                    = new List<IAuthorizationProtocolHandler>();
                if (v3) {
                    List<RequestImpl> multipleRequests = null;
                    // Only directory-service requests are split. generateMultipleRequests returns
                    // null when there is no token element or the generator returns null, and the
                    // single-handler path is then used.
                    if ((long)AdminServiceUtil.DbServiceId.DIR_SERVICE ==
                            o.serviceId()) {
                        // if multiple tokens generate multiple requests
                        multipleRequests = generateMultipleRequests(request);
                    }

                    if (multipleRequests != null) {
                        // Members get IDs that wrap correlationId with 0, 1, 2 and so on in list
                        // order, so member 0 carries the request that was passed in. Example:
                        // three tokens give three handles with sequence numbers 0, 1 and 2, all
                        // sharing the identity, queue and callback.
                        int cidCount = 0;
                        foreach (RequestImpl req in multipleRequests) {
                            AuthorizationManager.AuthorizationHandle handle =
                                new AuthorizationManager.AuthorizationHandle(
                                        req, identity,
                                        new CorrelationID(
                                            new CidWrap(correlationId,
                                                        cidCount++)),
                                        eventQueue,
                                        completionCb,
                                        logger);
                            authHandlers.Add(new AuthorizationProtocolVC(
                                        handle, this));
                        }

                        d_authorizationRequests.addBundledRequests(authHandlers);
                    }
                    else {
                        IAuthorizationProtocolHandler handler =
                            new AuthorizationProtocolVC(authRequest, this);
                        d_authorizationRequests.addRequest(handler);
                        authHandlers.Add(handler);
                    }
                }
                else {
                    IAuthorizationProtocolHandler handler =
                        new AuthorizationProtocolStateless(authRequest, this);
                    d_authorizationRequests.addRequest(handler);
                    authHandlers.Add(handler);
                }

                // A handler with no connection was put in the available list by addRequest and
                // will be sent by the next connectionUp.
                foreach (IAuthorizationProtocolHandler handler in authHandlers) {
                    if (handler.getRequest().d_connection == null) {
                        d_logger.verbose("No connection is available for this authorization request." +
                            " It may be because there are no connections or all connections are authorized for this identity.");
                    }
                    else {
                        if (Logger.isLoggable(TraceLevel.Info)) {
                            logger.log(TraceLevel.Info,
                                       String.Format("{0} <-- request {1} correlationid: {2}",
                                           authRequest.d_connection,
                                           o.Name,
                                           correlationId));
                        }
                        handler.sendAuthRequest();
                        SecureLoggingHelper.logCorrelationID(
                            authRequest.d_service.secureLogger(), correlationId,
                            "send authorization request");
                    }
                }
            }
            finally {
                Monitor.Exit(d_mutex);
            }
        }

        /// <summary>
        /// Splits the request's token through the token generator. The passed request is reused as
        /// the first entry with its own token. Entries 1 onward are new requests on the same
        /// service and operation, with only the token at that index set here. Example: tokens [t0,
        /// t1, t2] give [passed request, new request with t1, new request with t2].
        /// </summary>
        private List<RequestImpl> generateMultipleRequests(
                RequestImpl request) {
            if (!request.AsElement.HasElement(NAME_token, true)) {
                return null;
            }
            string token = request.AsElement.GetElementAsString(NAME_token);
            IList<string> arrayOfTokens = d_tokenGenerator.getTokens(token);
            if (arrayOfTokens == null) {
                return null;
            }
            List<RequestImpl> multipleRequests
                = new List<RequestImpl>(arrayOfTokens.Count);
            multipleRequests.Add(request);
            for (int i = 1; i < arrayOfTokens.Count; ++i) {
                RequestImpl copiedRequest = new RequestImpl(
                        request.service(), request.operationImpl());
                copiedRequest.Set(NAME_token, arrayOfTokens[i]);
                multipleRequests.Add(copiedRequest);
            }
            return multipleRequests;
        }

        /// <summary>
        /// Locked wrapper over the pool check: true when ctx is unknown or all its connection-up
        /// handlers have finished.
        /// </summary>
        public Boolean isAuthorizaitonDone(ConnectionContext ctx) {
            Monitor.Enter(d_mutex);
            try {
                return d_authorizationRequests.isAuthorizationDone(ctx);
            }
            finally {
                Monitor.Exit(d_mutex);
            }
        }

        /// <summary>
        /// Looks up the handler by the caller's ID, falling back to the wrap with sequence number 0
        /// that a token bundle's first member uses. When the handler belongs to a bundle, every
        /// member is cancelled; otherwise only that one. An unknown ID is ignored.
        /// </summary>
        public void cancelAuthorizationRequest(CorrelationID cid) {
            Monitor.Enter(d_mutex);
            try {
                AuthorizationManager.IAuthorizationProtocolHandler handler
                    = d_authorizationRequests.getRequestHandler(cid);
                if (handler == null) {
                    handler = d_authorizationRequests.getRequestHandler(
                        new CorrelationID(new CidWrap(cid, 0)));
                    if (handler == null) {
                        return;
                    }
                }

                // removeRequest drops dictionary entries, not list items, so iterating the shared
                // bundle list here is unaffected.
                List<IAuthorizationProtocolHandler> requests
                    = d_authorizationRequests.getBundledRequests(handler);
                if (requests != null) {
                    foreach (IAuthorizationProtocolHandler request in requests) {
                        cancelAuthorizationRequest(request.getRequest(), request);
                    }
                }
                else {
                    cancelAuthorizationRequest(handler.getRequest(), handler);
                }
            }
            finally {
                Monitor.Exit(d_mutex);
            }
        }

        /// <summary>
        /// Binds waiting handlers to ctx and sends each one while holding d_mutex. With nothing to
        /// send, completeCB runs at once, still under the lock; otherwise it runs when the last
        /// bound handler succeeds or is removed.
        /// </summary>
        public void connectionUp(ConnectionContext ctx, CompletionCallback completeCB) {
            d_logger.log(TraceLevel.Info, "AuthorizationManager connectionUp " + ctx);
            Monitor.Enter(d_mutex);
            try {
                IList<IAuthorizationProtocolHandler> authorizationList =
                    d_authorizationRequests.addConnection(ctx, completeCB);

                if (authorizationList.Count == 0) {
                    d_logger.info("Nothing to authorize. No pre-loaded authorization requests.");
                    completeCB.onCompletion();
                    return;
                }
                Logger logger = d_logger;
                foreach (IAuthorizationProtocolHandler handler in authorizationList) {
                    if (Logger.isLoggable(TraceLevel.Info)) {
                        logger.log(TraceLevel.Info,
                            String.Format("{0} --> request on connection up. CorrelationId: {1}",
                            ctx,
                            handler.getRequest().d_cid));
                    }
                    handler.sendAuthRequest();
                }
            }
            finally {
                Monitor.Exit(d_mutex);
            }
        }

        /// <summary>
        /// Cancels every handler bound to ctx and returns it to the waiting list (see
        /// removeConnection); they are sent again on the next connectionUp.
        /// </summary>
        public void connectionDown(ConnectionContext ctx) {
            d_logger.log(TraceLevel.Info, "AuthorizationManager connectionDown " + ctx);
            Monitor.Enter(d_mutex);
            try {
                d_authorizationRequests.removeConnection(ctx);
            }
            finally {
                Monitor.Exit(d_mutex);
            }
        }

        /// <summary>
        /// Unregisters a request. Only when it was bound to a connection does it cancel it there,
        /// update the identity and set d_cancelled so a late response is ignored. A stateless
        /// request clears the whole authorization; a VC request fails only that connection. The
        /// public overload and removeFailAuthorization call this while already holding d_mutex,
        /// which Monitor allows.
        /// </summary>
        private void cancelAuthorizationRequest(
            AuthorizationHandle request,
            IAuthorizationProtocolHandler handler) {
            ConnectionContext ctx;
            Monitor.Enter(d_mutex);
            try {
                ctx = d_authorizationRequests.removeRequest(request);
                if (ctx == null) {
                   return;
                }
                handler.cancelAuthRequest(ctx);
                if (handler is AuthorizationProtocolStateless) {
                    request.d_identity.clearAuthorization();
                }
                else {
                    request.d_identity.failConnectionAuthorization(ctx);
                }
                request.d_cancelled = true;
            }
            finally {
                Monitor.Exit(d_mutex);
            }
        }

        // helper to check the response from platform
        private bool checkResponse(PlatformProxy.RequestResult result, MessageProlog prolog,
                                   AuthorizationHandle request) {
            // Shared first step of both response handlers, called with d_mutex held. Returns false
            // when the request is no longer registered. It also returns false on FAILED, after
            // posting a RequestFailure event with code 1000 with the lock released, and when a
            // non-V3 response is not message type 1228. IO_ERROR returns true after dropping the
            // connection's authorization and requeuing the request, leaving the caller to stop
            // without removing it.
            if (d_authorizationRequests.getRequestHandler(request.d_cid) == null) {
                d_logger.verbose("Response on non-existing authorization");
                return false;
            }

            if (result == PlatformProxy.RequestResult.IO_ERROR) {
                d_logger.verbose("Authorization failed with IO_ERROR, put it back in available list.");
                if (request.d_connection != null) {
                    request.d_identity.removeConnectionAuthorization(request.d_connection);
                }
                d_authorizationRequests.setRequestAvailable(request);
                return true;
            }

            if (result == PlatformProxy.RequestResult.FAILED) {
                d_logger.verbose("Authorization failed (mostly due to backend timeout)");
                Monitor.Exit(d_mutex);
                try {
                    processRequestFailure(
                        request, 1000,
                        "Fail to send authorization request", "UNCLASSIFIED", null); 
                }
                finally {
                    Monitor.Enter(d_mutex);
                }
                return false;
            }

            if (!request.d_identity.isV3() &&
                prolog.messageType() != 1228) {
                d_logger.log(TraceLevel.Error, string.Format(
                    "Wrong message type ({0}) for authorization response",
                    prolog.messageType()));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes a failed request and clears or fails the identity's authorization. It then
        /// releases the caller's correlation with d_mutex let go for the callback, and cancels the
        /// other bundle members. Needs d_mutex held. The bundle list is read before removeRequest,
        /// which deletes this handler's bundle entry.
        /// </summary>
        private void removeFailAuthorization(
            IAuthorizationProtocolHandler handler) {
            List<IAuthorizationProtocolHandler> handlers =
                d_authorizationRequests.getBundledRequests(handler);
            AuthorizationHandle request = handler.getRequest();
            ConnectionContext ctx = d_authorizationRequests.removeRequest(request);
            // Unlike the private cancelAuthorizationRequest, a VC request that was not bound still
            // has its correlation released; only the connection failure is skipped.
            if (handler is AuthorizationProtocolStateless) {
                request.d_identity.clearAuthorization();
            }
            else if (ctx != null) {
                request.d_identity.failConnectionAuthorization(ctx);
            }
            request.removeCorrelationCancellor(true, d_mutex);
            if (handlers != null) {
                foreach (IAuthorizationProtocolHandler h in handlers) {
                    if (h != handler) {
                        cancelAuthorizationRequest(h.getRequest(), h);
                    }
                }
            }
        }

        /// <summary>
        /// A request-specific queue takes the event; without one, it goes to the session's
        /// publisher.
        /// </summary>
        private void processEvent(EventImpl eventObj, IEventQueue reqEventQueue) {
            if (reqEventQueue != null) {
                reqEventQueue.PutEvent(eventObj);
                return;
            }
            d_eventPublisher.publishEvent(eventObj);
        }

        /// <summary>
        /// Builds an admin RequestFailure status event from the admin schema for the request's
        /// correlation ID and routes it like a response. Every caller releases d_mutex around this
        /// call.
        /// </summary>
        private void processRequestFailure(AuthorizationHandle reqHandle,
                                           int errorCode,
                                           string errorMsg,
                                           string category,
                                           string subcategory) {
            EventImpl eventObj = AdminEventsUtil.createRequestStatusEvent(
                    getAdminSchema(), REQUEST_FAILURE, s_source, errorCode,
                    category, errorMsg, subcategory, reqHandle.d_cid, null);
            Trace.Assert(eventObj != null);
            processEvent(eventObj, reqHandle.d_eventQueue);
        }

        /// <summary>
        /// Packs param1 into the high bits and param2 into the low bits; the uint cast keeps a
        /// negative param2 from sign-extending over the high half. Example with a 32-bit
        /// INTEGER_NUM_BITS: makeLong(5, 0) is 0x0000000500000000, and highWord of it gives 5 while
        /// lowWord gives 0.
        /// </summary>
        private static long makeLong(int param1, int param2) {
            return (((long)param1 << Limits.INTEGER_NUM_BITS) | (uint)param2);
        }

        /// <summary>
        /// Inverse of makeLong's high half; the mask drops the sign bits that the arithmetic right
        /// shift of a long copies in.
        /// </summary>
        private static int highWord(long param) {
            return (int)((param >> Limits.INTEGER_NUM_BITS) & 0xffffffffL);
        }

        /// <summary>
        /// Low half as an int, so a stored 0xFFFFFFFF comes back as -1.
        /// </summary>
        private static int lowWord(long param) {
            return (int)(param & 0xffffffffL);
        }

        private SchemaImpl getAdminSchema() {
            return AdminEventsUtil.adminServiceDefinition().Schema();
        }

        /// <summary>
        /// Applies an unsolicited update for a stateless authorization. The identity id comes from
        /// the high half of the address in option 6. The identity must be registered and
        /// authorized, with a request bound on ctx. Revocation (selection 0) clears the
        /// authorization, removes the request and releases the caller's correlation. A permission
        /// change (selection 1) updates privileges. Any other selection ends without an event. When
        /// the payload has a user part, an AUTHORIZATION_STATUS event goes to the session
        /// publisher, not the request's own queue.
        /// </summary>
        public void handleStatelessAuthorizationUpdate(
                MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx) {
            if (Logger.isLoggable(TraceLevel.Verbose)) {
                d_logger.verbose("Received Authorization update for requestId: " +
                            prolog.contextIdAsLong());
            }

            if (prolog.payloadEncoding() != Encoding.MULTIPART) {
                d_logger.warning("Bad encoding for authorization update");
                return;
            }

            // Parsing touches only the payload and runs before d_mutex is taken.
            AuthorizationUpdate authUpdate = new AuthorizationUpdate();
            ByteBuffer userUpdate =
                parseAuthorizationUpdate(payload, (int)prolog.payloadNumBytes(), authUpdate);
            bool hasUserUpdate = (userUpdate != null);

            Monitor.Enter(d_mutex);
            try {
                long identityNAuthId = getIdentityNAuthorizationId(prolog);
                if (identityNAuthId < 0) {
                    d_logger.error("Error in getting identity and authId");
                    return;
                }

                // authId is used only in log messages.
                int id = highWord(identityNAuthId);
                int authId = lowWord(identityNAuthId);
                UserHandleImpl identity = d_identityRegistry.findIdentity(id);
                if (identity == null) {
                    d_logger.warning(
                        "Failed to find identity or auth info for identity: " + id +
                        " authId: " + authId);
                    return;
                }

                // Updates for an identity that is not authorized are ignored, revocations
                // included.
                if (!identity.isAuthorized()) {
                    return;
                }

                AuthorizationHandle authReq = d_authorizationRequests.getRequest(id, ctx);
                if (authReq == null) {
                    d_logger.warning(
                        "Failed to find identity or auth info for identity: " + id +
                        " ctx: " + ctx);
                    return;
                }

                ServiceImpl service = authReq.d_service;
                AuthorizationUpdateInfo authUpdateInfo = authUpdate.authorizationUpdateInfo();
                switch (authUpdateInfo.selectionId()) {
                    case 0: {
                        AuthorizationRevokedValue authReqValue = authUpdateInfo.revokedValue();
                        if (authReqValue != null) {
                            d_logger.info("Authorization revoked code: " + authReqValue.reason() +
                                        " bupid: " + authReqValue.bpuid());
                        }

                        // Order matters here: the authorization is cleared, then the request is
                        // unregistered, which may fire a connection-up callback. Then the caller's
                        // correlation is released with d_mutex let go for the callback.
                        identity.clearAuthorization();
                        d_authorizationRequests.removeRequest(authReq);
                        authReq.removeCorrelationCancellor(true, d_mutex);
                        break;
                    }
                    case 1: {
                        PermissionsChangedValue permValue = authUpdateInfo.permissionChangedValue();
                        if (permValue != null) {
                            identity.updatePrivileges(permValue.removeAll(), permValue.consumeEids(),
                                                    permValue.consumeSvcs());
                        }
                        else {
                            d_logger.warning("Bad privilege update received");
                        }
                        break;
                    }
                    default:
                        d_logger.warning("Unhandled authorization update");
                        return;
                }

                if (hasUserUpdate) {
                    EventImpl eventObj = EventFactory.createBerEvent(
                        Event.EventType.AUTHORIZATION_STATUS,
                        authReq.d_cid,
                        service,
                        userUpdate,
                        authUpdate.eventId()
                        );
                    d_eventPublisher.publishEvent(eventObj);
                }
                else {
                    d_logger.verbose("Authorization update with no user update data");
                }
            }
            finally {
                Monitor.Exit(d_mutex);
            }
        }

        /// <summary>
        /// Decodes part 1 into authorizationUpdate and returns part 3's raw data, or null when
        /// there is none; other parts are skipped. A decode error in part 1 is logged and scanning
        /// continues, and a missing update part is only logged.
        /// </summary>
        private ByteBuffer parseAuthorizationUpdate(
                ByteBuffer payload, int payloadSize,
                AuthorizationUpdate authorizationUpdate) {
            ByteBufferInputStream ins = 
                new ByteBufferInputStream(payload);
            MultipartMsgIterator it = 
                new MultipartMsgIterator(ins, payloadSize);

            Boolean foundUpdate = false;
            ByteBuffer userUpdate = null;
            while (it.isValid()) {
                if (it.partId() == 1) {
                    try {
                        ByteBuffer partData = it.partData();
                        ins = new ByteBufferInputStream(partData);
                        BerDecoderUtil.decode(ins, authorizationUpdate);
                        foundUpdate = true;
                    }
                    catch (IOException ex) {
                        d_logger.log(TraceLevel.Warning, "Failed to decode authorization update", ex);
                    }
                }
                else if (it.partId() == 3) {
                    userUpdate = it.partData();
                }
                it.next();
            }

            if (!foundUpdate) {
                d_logger.warning("Invalid authorization update");
            }
            return userUpdate;
        }

        /// <summary>
        /// Reads the top address from the destination address stack in option 6. Each failure
        /// returns its own negative code: -1 for no option, -2 for an unreadable stack, -3 for an
        /// empty stack, -4 for a negative address. The caller treats any negative value the same
        /// way. Example: an address packed as makeLong(42, 7) is returned as is and splits into
        /// identity 42 and authId 7.
        /// </summary>
        private long getIdentityNAuthorizationId(MessageProlog prolog) {
            RawOption addrsOpt = prolog.findOption(6);
            if (addrsOpt == null) {
                d_logger.warning("Failed to find destination address option");
                return -1;
            }

            MessageOptionAddressStack addrs = null;
            try {
                addrs = new MessageOptionAddressStack(addrsOpt);
            }
            catch (IOException) {
                d_logger.warning("Failed to stream in dest address");
                return -2;
            }

            MessageOptionAddressStack.Address addr = addrs.pop();
            if (addr == null) {
                d_logger.warning("Failed to get application address");
                return -3;
            }

            long result = addr.addressAsLong();
            if (result < 0) {
                d_logger.warning("Bad identity and authorization ids");
                return -4;
            }

            return result;
        }
    }
}
