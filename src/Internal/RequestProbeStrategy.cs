/*
 * Chooses which connection each service code should use after the service goes down on a
 * connection or a connection is lost, by sending echo probes over the other active connections one
 * at a time. The entry points and callbacks never send, notify or start timers themselves; they
 * append work to the ProbeStrategyState lists ToSend, ToNotify, ToFailover and ToRegisterTimer for
 * the caller to carry out. Per service code the strategy keeps a ProbeContext, the connections the
 * service was reported down on, and whether a SERVICE_DOWN is outstanding. Every SERVICE_UP path
 * checks that last record, so SERVICE_UP follows only an earlier SERVICE_DOWN.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;
using static Talrotrolp.Bravelor.Internal.Interfaces.ProbeStrategy;

namespace Talrotrolp.Bravelor.Internal
{
    internal class RequestProbeStrategy : ProbeStrategy
    {
        /// <summary>
        /// Seconds before TimerCallback starts another round over connections that were all tried
        /// without a winner.
        /// </summary>
        private const int RETRY_CONNECTION_TIMEOUT_S = 1;
        /// <summary>
        /// Placeholder value for the SortedLists in ProbeContext, which serve as ordered sets; only
        /// their keys matter.
        /// </summary>
        private static readonly Object dummyObject = new Object();
        /// <summary>
        /// Per service code, the connections on which the service was reported down and has not
        /// come back. SetupProbe skips these. Entries leave when the service is added again on that
        /// connection or the connection is removed, and an emptied set is removed together with its
        /// key.
        /// </summary>
        private readonly SortedDictionary<uint, SortedSet<ConnectionContext>>
                d_echoRequestOutstandingMap;

        private readonly Logger d_logger;

        /// <summary>
        /// Holds at most one probe per service code, since AddToProbeMap asserts on a duplicate. A
        /// probe leaves the map once a connection is settled for its service.
        /// </summary>
        private readonly SortedDictionary<uint, ProbeContext> d_probeMap;
        private readonly IRequestProvider d_requestProvider;
        private readonly IServiceConnectionView d_serviceConnectionView;

        /// <summary>
        /// Service codes for which a SERVICE_DOWN has been queued. Each SERVICE_UP is queued only
        /// if the code is here, and the code is removed at the same time.
        /// </summary>
        private readonly SortedSet<uint> d_serviceDownGenerated;

        public RequestProbeStrategy(IServiceConnectionView view,
                                    IRequestProvider requestProvider,
                                    int sessionId)
        {
            d_serviceConnectionView = view;
            d_requestProvider = requestProvider;
            d_probeMap = new SortedDictionary<uint, ProbeContext>();
            d_echoRequestOutstandingMap =
                new SortedDictionary<uint, SortedSet<ConnectionContext>>();
            d_serviceDownGenerated = new SortedSet<uint>();
            d_logger = Logger.getLogger(
                "bravelor.session.RequestProbeStrategy." +
                sessionId);
        }

        /// <summary>
        /// Handles the reply to an echo probe. Another message type counts as a failed probe, but
        /// only from the connection being probed, and moves on to the next connection. The first
        /// ECHO_RESPONSE wins: the service switches to that connection, failover is requested,
        /// SERVICE_UP is queued if needed and the probe ends.
        /// </summary>
        private void HandleRequestProviderProbeCb(
             ProbeStrategyState state,
             MessageProlog prolog,
             [ItemCanBeNull] ByteBuffer payload,
             [NotNull] RequestId probeRequestId,
             uint serviceCode,
             [CanBeNull] ConnectionContext ctx,
             [CanBeNull] RequestGuid requestGuid)
        {
            ProbeContext probeContext;
            // A reply can arrive after its probe was finished and removed, for example by
            // AddServiceCodeOnConnection; it is logged and dropped.
            if (!d_probeMap.TryGetValue(serviceCode, out probeContext)) {
                    d_logger.info(() =>
                        "Received Probe response for non outstanding probe " +
                        $"serviceCode: {prolog.ServiceCode}, " +
                        $"contextId: {probeRequestId}, " +
                        $"requestId: {requestGuid}");

                return;
            }

            if (MessageType.ECHO_RESPONSE != prolog.MessageType) {
                d_logger.verbose(() =>
                    $"Response of type {prolog.MessageType} " +
                    $"for contextId: {probeRequestId}, " +
                    $"requestId: {requestGuid}");

                // A reply from a connection that is no longer being probed is stale, for example
                // after RemoveConnection already moved on, and is ignored.
                if (null == probeContext.CurrentConnection
                    || !Equals(probeContext.CurrentConnection, ctx)) {
                    return;
                }

                // Clearing the current connection first lets SetupProbe choose a new one. A true
                // result means no request was pending and the chosen connection was already marked
                // good, so the probe can end.
                probeContext.CurrentConnection = null;
                if (SendNextRequestIfPossible(state, probeContext,
                        serviceCode)) {
                    if (d_serviceDownGenerated.Contains(serviceCode)) {
                        state.ToNotify.Add(new NotificationContext(
                            NotificationStates.SERVICE_UP,
                            serviceCode,
                            d_serviceConnectionView.GetConnection(serviceCode)));
                        d_serviceDownGenerated.Remove(serviceCode);
                    }
                    d_probeMap.Remove(serviceCode);
                }
                return;
            }

            // ActivityOccured stops a second echo reply from winning the same probe. A later reply
            // from a different connection is dropped here, and one from the same connection is
            // ignored just below.
            if (probeContext.ActivityOccured
                && !Equals(ctx, probeContext.CurrentConnection)) {
                d_logger.info(() =>
                    "Activity has already occurred on another " +
                    $"connection ({ctx}), dropping message with contextId " +
                    $"{probeRequestId} on this connection " +
                    $"({probeContext.CurrentConnection}), " +
                    $"requestId: {requestGuid}");

                return;
            }

            if (probeContext.ActivityOccured) {
                return;
            }

            probeContext.ActivityOccured = true;

            state.ToFailover.Add(serviceCode);

            d_logger.info(() => $"Updating connection for serviceCode: " +
                $"{serviceCode} with Ctx: {ctx}, " +
                $"contextId: {probeRequestId}");

            d_serviceConnectionView.UpdateConnection(ctx, serviceCode);

            if (d_serviceDownGenerated.Contains(serviceCode)) {
                state.ToNotify.Add(new NotificationContext(
                    NotificationStates.SERVICE_UP,
                    serviceCode,
                    ctx));
                d_serviceDownGenerated.Remove(serviceCode);
            }

            d_probeMap.Remove(serviceCode);
        }

        /// <summary>
        /// Takes the last key of NotTriedConnections, in the inverted comparer's order, and moves
        /// it to TriedConnections. It returns that key unless the service was reported down on it.
        /// Blacklisted connections still go to the tried list, so they stay skipped until
        /// TimerCallback resets the lists. Returns null when nothing usable is left, and sets
        /// CurrentConnection only on success.
        /// </summary>
        private ConnectionContext SetupProbe(ProbeContext probeContext)
        {
            if (0 == probeContext.NotTriedConnections.Count) {
                return (null);
            }

            SortedSet<ConnectionContext> blackListedCtx;
            d_echoRequestOutstandingMap.TryGetValue(probeContext.ServiceCode,
                out blackListedCtx);

            // On connection down message, the gateway (BBGW) keeps the
            // connection around in linger state for a configurable gw.linger
            // time. During the linger time incoming requests can be rejected,
            // hence we will be busy doing a probe sequence while the client
            // is connected.
            while (0 != probeContext.NotTriedConnections.Count) {
                var lastIdx = probeContext.NotTriedConnections.Count - 1;
                var tmp = probeContext.NotTriedConnections.Keys[lastIdx];
                probeContext.NotTriedConnections.RemoveAt(lastIdx);
                probeContext.TriedConnections.Add(tmp, dummyObject);
                if (null == blackListedCtx || !blackListedCtx.Contains(tmp))
                {
                    probeContext.CurrentConnection = tmp;
                    return (tmp);
                }
            }

            return (null);
        }

        /// <summary>
        /// An echo request carries no payload; only the service code and message type are set.
        /// </summary>
        private static void CreateProbeRequest(MessageProlog prolog,
                uint serviceCode)
        {
            prolog.ServiceCode = serviceCode;
            prolog.MessageType = MessageType.ECHO_REQUEST;
            prolog.PayloadNumBytes = 0;
        }

        private void markConnectionGood(ProbeStrategyState state,
                uint serviceCode, ConnectionContext ctx)
        {
            d_serviceConnectionView.UpdateConnection(ctx, serviceCode);
            state.ToFailover.Add(serviceCode);
        }

        /// <summary>
        /// Returns -1 when the request provider has no pending request for the service: there is
        /// nothing to probe with, so the connection is marked good instead. Otherwise it queues an
        /// echo on toSendCtx under the pending request's user handle and returns 0. The reply is
        /// routed to HandleRequestProviderProbeCb with the captured service code.
        /// </summary>
        private int PrepareNextProbeRequest(ProbeStrategyState state,
            uint serviceCode, ConnectionContext toSendCtx)
        {
            var tmp = new SendContext
            {
                Ctx = toSendCtx
            };
            if (!d_requestProvider.IsRequestPending(out var userHandle,
                    serviceCode)) {
                d_logger.info("No outstanding request. ServiceCode: " +
                    serviceCode + ". Updating ConnectionView with Ctx: " +
                    toSendCtx);

                markConnectionGood(state, serviceCode, toSendCtx);

                return -1;
            }

            tmp.UserHandle = userHandle;

            tmp.Prolog = new MessageProlog();
            CreateProbeRequest(tmp.Prolog, serviceCode);

            tmp.Callback = (newState, prolog, payload, probeRequestId, ctx,
                            requestGuid) =>
            {
                HandleRequestProviderProbeCb(newState, prolog, payload, probeRequestId,
                    serviceCode, ctx, requestGuid);
            };

            state.ToSend.Add(tmp);

            return 0;
        }

        /// <summary>
        /// Lets a new connection join every probe in progress. If exactly one connection is active,
        /// there is nothing to compare, so each probed service switches to the new connection at
        /// once. Otherwise the connection joins the untried list, and an idle probe starts right
        /// away; a probe is idle when it has no current connection, such as while waiting for a
        /// timer or for any connection.
        /// </summary>
        public override void AddConnection(ProbeStrategyState state,
                IEnumerable<ConnectionContext> activeConnections,
                ConnectionContext ctx)
        {
            // Finished probes are collected and removed after the loop because a SortedDictionary
            // cannot change while it is enumerated.
            var toRemove = new List<uint>();
            var activeConnectionList =
                new List<ConnectionContext>(activeConnections);

            foreach (var item in d_probeMap) {
                d_logger.info("Adding connection for an existing probe. Ctx: "
                    + ctx + " Servicecode: " + item.Key);

                var probeContext = item.Value;
                if (1 == activeConnectionList.Count) {
                    markConnectionGood(state, probeContext.ServiceCode, ctx);
                    toRemove.Add(item.Key);
                    continue;
                }

                probeContext.NotTriedConnections.Add(ctx, dummyObject);
                if (null == probeContext.CurrentConnection) {
                    ConnectionContext connCtx =
                        SetupProbe(probeContext);

                    if (-1 ==
                            PrepareNextProbeRequest(state, item.Key, connCtx)) {
                        toRemove.Add(item.Key);
                    }
                }
            }

            foreach (var item in toRemove) {
                if (d_serviceDownGenerated.Contains(item)) {
                    state.ToNotify.Add(new NotificationContext(
                        NotificationStates.SERVICE_UP,
                        item,
                        ctx));
                    d_serviceDownGenerated.Remove(item);
                }
                d_probeMap.Remove(item);
            }
        }

        /// <summary>
        /// Fires after every connection was tried without a winner. It puts all tried connections
        /// back into the untried list and starts a new round. It does nothing if the probe has
        /// already ended or an echo is still outstanding.
        /// </summary>
        private void TimerCallback(ProbeStrategyState state, uint serviceCode)
        {
            d_logger.verbose("In timercb");
            ProbeContext probeContext;
            if (!d_probeMap.TryGetValue(serviceCode, out probeContext)) {
                d_logger.info("No probe pending. ServiceCode: " + serviceCode);
                return;
            }

            if (null != probeContext.CurrentConnection) {
                d_logger.info("timerCb: probe request already in progress " +
                    "ServiceCode: " + serviceCode);
                return;
            }

            foreach (var item in probeContext.TriedConnections.Keys) {
                probeContext.NotTriedConnections.Add(item, dummyObject);
            }

            probeContext.TriedConnections.Clear();

            if (!SendNextRequestIfPossible(state, probeContext, serviceCode)) {
                return;
            }

            if (d_serviceDownGenerated.Contains(serviceCode)) {
                ConnectionContext ctx =
                   d_serviceConnectionView.GetConnection(serviceCode);

                state.ToNotify.Add(new NotificationContext(
                    NotificationStates.SERVICE_UP,
                    serviceCode,
                    ctx));
                d_serviceDownGenerated.Remove(serviceCode);
            }

            d_probeMap.Remove(serviceCode);
        }

        /// <summary>
        /// Returns true only when the probe is finished: no request was pending, so the chosen
        /// connection was marked good. Callers then remove the probe and queue SERVICE_UP if
        /// needed. False means one of three cases: there are no connections (wait for
        /// AddConnection), every untried connection is used up or blacklisted (a retry timer is
        /// registered), or an echo was queued.
        /// </summary>
        private bool SendNextRequestIfPossible(ProbeStrategyState state,
                ProbeContext probeContext, uint serviceCode)
        {
            if ((0 == probeContext.NotTriedConnections.Count
                 && 0 == probeContext.TriedConnections.Count)) {
                d_logger.info(" No active connections, will retry when a " +
                    "connection comes up. ServiceCode: " + serviceCode);
                return false;
            }

            // Example: untried {A, B} and the service reported down on A. SetupProbe returns B,
            // moving A to tried as well if it reaches A first. With a request pending, an echo is
            // queued on B and false is returned. If B answers with another message type, the next
            // call finds nothing usable, so it registers the retry timer.
            ConnectionContext toSendCtx =
                SetupProbe(probeContext);

            if (null == toSendCtx) {
                d_logger.info(" No connections to try. Scheduling a timer. " +
                    "ServiceCode: " + serviceCode);

                TimerContext timerContext = new TimerContext {
                    TimeoutSecs = RETRY_CONNECTION_TIMEOUT_S,
                    Callback = (newState) =>
                    {
                        TimerCallback(newState, serviceCode);
                    }
                };

                state.ToRegisterTimer.Add(timerContext);
                return false;
            }

            if (-1 == PrepareNextProbeRequest(
                    state, serviceCode, toSendCtx)) {
                d_logger.info($"No probe requests found. Marking the " +
                    $"current connection good.  ServiceCode: {serviceCode} " +
                    $"Ctx: {toSendCtx}");

                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the probe with every given connection untried; callers remove the connection the
        /// service went down on themselves.
        /// </summary>
        private ProbeContext AddToProbeMap(
                IEnumerable<ConnectionContext> activeConnectionList,
                uint serviceCode)
        {
            d_logger.info("Adding a new probe for ServicCode: " + serviceCode);

            var tmp = new ProbeContext();

            foreach (var item in activeConnectionList) {
                tmp.NotTriedConnections.Add(item, dummyObject);
            }

            tmp.ServiceCode = serviceCode;
            if (d_probeMap.ContainsKey(serviceCode)) {
                JaltetraAssert.Fail();
            }
            d_probeMap[serviceCode] = tmp;

            return tmp;
        }

        /// <summary>
        /// Handles a lost connection in three passes. It drops the connection from every blacklist,
        /// then from every probe, advancing any probe that was waiting on it. Finally it rehomes
        /// each service that the connection view had on it.
        /// </summary>
        public override void RemoveConnection(ProbeStrategyState state,
                 IEnumerable<ConnectionContext> activeConnections,
                 ConnectionContext ctx)
        {
            var toRemove = new List<uint>();

            foreach (var item in d_echoRequestOutstandingMap) {
                item.Value.Remove(ctx);
                if (0 == item.Value.Count) {
                    toRemove.Add(item.Key);
                }
            }

            foreach (var key in toRemove) {
                d_echoRequestOutstandingMap.Remove(key);
            }
            toRemove.Clear();

            foreach (var item in d_probeMap) {
                d_logger.info("Removing connection for an existing probe. " +
                    "Ctx: " + ctx + " ServiceCode: " + item.Key);

                ProbeContext probeContext = item.Value;
                probeContext.NotTriedConnections.Remove(ctx);
                probeContext.TriedConnections.Remove(ctx);

                if (null != probeContext.CurrentConnection &&
                    Equals(probeContext.CurrentConnection, ctx)) {
                    probeContext.CurrentConnection = null;
                    if (SendNextRequestIfPossible(state, item.Value, item.Key))
                    {
                        toRemove.Add(item.Key);
                    }
                }
            }

            foreach (var key in toRemove) {
                if (d_serviceDownGenerated.Contains(key)) {
                    state.ToNotify.Add(new NotificationContext(
                        NotificationStates.SERVICE_UP,
                        key,
                        d_serviceConnectionView.GetConnection(key)));
                    d_serviceDownGenerated.Remove(key);
                }
                d_probeMap.Remove(key);
            }

            var serviceCodeList =
                d_serviceConnectionView.GetAllServiceCodes(ctx);
            var activeConnectionList =
                  new List<ConnectionContext>(activeConnections);

            // Each service that used the lost connection moves to the first active connection at
            // once. If the service was reported down on that connection, SERVICE_DOWN is queued
            // and, unless a probe exists, a probe starts over the other active connections.
            // Otherwise any probe is dropped and SERVICE_UP is queued if needed. With no active
            // connections, a probe with no connections is created and waits for AddConnection.
            foreach (var serviceCode in serviceCodeList) {
                if (0 < activeConnectionList.Count) {
                    ConnectionContext activeCtx = activeConnectionList[0];
                    markConnectionGood(state, serviceCode, activeCtx);
                    bool markServiceDown = false;
                    if (d_echoRequestOutstandingMap.TryGetValue(serviceCode,
                            out var connCtx)
                        && connCtx.Contains(activeCtx)) {
                        state.ToNotify.Add(new NotificationContext(
                            NotificationStates.SERVICE_DOWN,
                            serviceCode,
                            activeCtx));
                        d_serviceDownGenerated.Add(serviceCode);
                        markServiceDown = true;
                    }

                    ProbeContext probeCtx = null;
                    d_probeMap.TryGetValue(serviceCode, out probeCtx);

                    if (markServiceDown) {
                        if (null == probeCtx) {
                            probeCtx = AddToProbeMap(activeConnectionList,
                                serviceCode);
                            probeCtx.NotTriedConnections.Remove(activeCtx);
                            if (SendNextRequestIfPossible(state, probeCtx,
                                serviceCode))
                            {
                                d_probeMap.Remove(serviceCode);
                            }
                        }
                    } else { // !MarkServiceDown
                        d_probeMap.Remove(serviceCode);
                        if (d_serviceDownGenerated.Contains(serviceCode)) {
                            state.ToNotify.Add(new NotificationContext(
                                NotificationStates.SERVICE_UP,
                                serviceCode,
                                activeCtx));
                            d_serviceDownGenerated.Remove(serviceCode);
                        }
                    }
                } else if (!d_probeMap.ContainsKey(serviceCode)) {
                    ProbeContext tmp = AddToProbeMap(activeConnectionList,
                        serviceCode);

                    if (SendNextRequestIfPossible(state, tmp, serviceCode)) {
                        d_probeMap.Remove(serviceCode);
                    }
                }
            }
        }

        /// <summary>
        /// The service came up on ctx, so ctx leaves its blacklist. If a probe is in progress, this
        /// counts as the winning answer, like an echo reply: the view switches to ctx if it points
        /// elsewhere, and the probe ends.
        /// </summary>
        public override void AddServiceCodeOnConnection(ProbeStrategyState
                state, ConnectionContext ctx, uint serviceCode)
        {
            if (d_echoRequestOutstandingMap.TryGetValue(serviceCode,
                    out var connectionCtx)) {
                connectionCtx.Remove(ctx);
                if (0 == connectionCtx.Count) {
                    d_echoRequestOutstandingMap.Remove(serviceCode);
                }
            }

            if (!d_probeMap.TryGetValue(serviceCode, out var probeContext)) {
                    return;
            }

            d_logger.info("addServiceCodeOnConnection for an existing probe. " +
                "Ctx: " + ctx + " ServiceCode: " + serviceCode);

            probeContext.ActivityOccured = true;

            ConnectionContext cachedContext =
                d_serviceConnectionView.GetConnection(serviceCode);
            if (!Equals(ctx, cachedContext)) {
                // This is needed even if probing for another session,
                // because if the channel goes down, we have the best
                // connection (we set failover if not).
                state.ToFailover.Add(serviceCode);
                d_serviceConnectionView.UpdateConnection(ctx, serviceCode);
            }

            if (d_serviceDownGenerated.Contains(serviceCode)) {
                state.ToNotify.Add(new NotificationContext(
                    NotificationStates.SERVICE_UP,
                    serviceCode,
                    ctx));
                d_serviceDownGenerated.Remove(serviceCode);
            }

            d_probeMap.Remove(serviceCode);
        }

        /// <summary>
        /// The service went down on ctx, so ctx is blacklisted for it. A probe already in progress
        /// reacts only if ctx is the connection it is probing. Without a probe, one starts over the
        /// other active connections, and only when ctx is the connection the view uses for the
        /// service. Unless the probe finishes at once, SERVICE_DOWN is queued, at most once until
        /// the next SERVICE_UP.
        /// </summary>
        public override void RemoveServiceCodeOnConnection(
            ProbeStrategyState state,
            IEnumerable<ConnectionContext> activeConnections,
            ConnectionContext ctx, uint serviceCode)
        {
            if (!d_echoRequestOutstandingMap.TryGetValue(serviceCode,
                 out var connectionCtx)) {
                connectionCtx = new SortedSet<ConnectionContext>();
                d_echoRequestOutstandingMap[serviceCode] = connectionCtx;
            }

            connectionCtx.Add(ctx);

            ProbeContext probeContext;
            if (d_probeMap.TryGetValue(serviceCode, out probeContext)) {
                d_logger.info("removeServiceCodeOnConnection for an existing "
                              +
                              "probe. Ctx: " + ctx + " ServiceCode: " +
                              serviceCode);

                if (null != probeContext.CurrentConnection &&
                    Equals(probeContext.CurrentConnection, ctx)) {
                    probeContext.CurrentConnection = null;
                }
                else {
                    d_logger.info(
                        "Spurious ServiceDown message received, ignore. " +
                        "Received ctx: " + ctx + " Probed ctx: " +
                        (null == probeContext.CurrentConnection
                            ? "NULL"
                            : probeContext.CurrentConnection.ToString())
                        + " ServiceCode: " + serviceCode);

                    return;
                }
            }
            else {
                ConnectionContext cachedContext =
                    d_serviceConnectionView.GetConnection(serviceCode);
                if (!Equals(ctx, cachedContext)) {
                    return;
                }

                probeContext = AddToProbeMap(activeConnections, serviceCode);
                probeContext.NotTriedConnections.Remove(ctx);
            }

            // Example: active {A, B}, with the service on A and reported down on A. The probe gets
            // untried {B}, an echo is queued on B, false is returned and SERVICE_DOWN(A) is
            // queued. B's echo reply later switches the service to B and queues SERVICE_UP.
            if (SendNextRequestIfPossible(state, probeContext, serviceCode)) {
                d_probeMap.Remove(serviceCode);
            }
            else {
                if (!d_serviceDownGenerated.Contains(serviceCode)) {
                    state.ToNotify.Add(new NotificationContext(
                        NotificationStates.SERVICE_DOWN,
                        serviceCode,
                        ctx));
                    d_serviceDownGenerated.Add(serviceCode);
                }
            }
        }

        /// <summary>
        /// Starts a probe with no connections, so the service is assigned once AddConnection
        /// supplies one.
        /// </summary>
        public override void AddServiceCodeNoActiveConnection(uint serviceCode)
        {
            AddToProbeMap(new SortedSet<ConnectionContext>(), serviceCode);
        }

        public override void ContinueFailoverIfNeeded(ProbeStrategyState state,
            IEnumerable<ConnectionContext> activeConnections,
            uint serviceCode)
        {
        }

        /// <summary>
        /// Probe state for one service code. CurrentConnection is the connection with an
        /// outstanding echo, or null when none is outstanding. ActivityOccured is set once a
        /// winning connection has answered.
        /// </summary>
        public class ProbeContext
        {
            public ProbeContext()
            {
                // Both lists use InvertedConnectionContextComparer, which fixes the order in which
                // SetupProbe takes connections from the end of NotTriedConnections.
                TriedConnections = new SortedList<ConnectionContext, object>(
                    new ConnectionContext.InvertedConnectionContextComparer());
                NotTriedConnections = new SortedList<ConnectionContext, object>
                (new ConnectionContext.InvertedConnectionContextComparer());
                ActivityOccured = false;
            }

            public ConnectionContext CurrentConnection { get; set; }

            public SortedList<ConnectionContext, object> TriedConnections
            {
                get; set;
            }

            public SortedList<ConnectionContext, object>
            NotTriedConnections { get; set; }

            public bool ActivityOccured { get; set; }

            public uint ServiceCode { get; set; }
        }
    }
}
