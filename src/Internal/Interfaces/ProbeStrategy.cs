using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Interfaces
{
    /// <summary>
    /// Decides which connection serves each service code as connections and services come and
    /// go. A strategy does no I/O itself: each call leaves the work for the caller in the given
    /// ProbeStrategyState.
    /// </summary>
    internal abstract class ProbeStrategy
    {
        public enum NotificationStates
        {
            SERVICE_UP,
            SERVICE_DOWN
        }

        /// <summary>
        /// A service up or down notice for one service code, seen on one connection.
        /// </summary>
        public class NotificationContext
        {
            public NotificationContext(NotificationStates state, uint serviceCode, ConnectionContext ctx)
            {
                State = state;
                ServiceCode = serviceCode;
                Ctx = ctx;
            }

            public NotificationStates State { get; }

            public uint ServiceCode { get; }

            public ConnectionContext Ctx { get; }
        }

        /// <summary>
        /// Called back with the state to fill, when the timer fires.
        /// </summary>
        public class TimerContext
        {
            public int TimeoutSecs { get; set; }

            public Action<ProbeStrategyState> Callback { get; set; }
        }

        /// <summary>
        /// Called with the state to fill, and the response to the request sent.
        /// </summary>
        public delegate void ResponseCallback(ProbeStrategyState state, MessageProlog prolog, ByteBuffer payload,
            RequestId probeRequestId, ConnectionContext ctx, RequestGuid requestGuid);

        /// <summary>
        /// A request to send on Ctx for UserHandle; its response goes to Callback.
        /// </summary>
        public class SendContext
        {
            public ConnectionContext Ctx { get; set; }

            public UserHandleImpl UserHandle { get; set; }

            public MessageProlog Prolog { get; set; }

            public ResponseCallback Callback { get; set; }
        }

        /// <summary>
        /// The work a strategy call leaves for the caller: notices to publish, service codes to
        /// fail over, timers to start and requests to send.
        /// </summary>
        public class ProbeStrategyState
        {
            public List<NotificationContext> ToNotify { get; } = new List<NotificationContext>();

            public List<uint> ToFailover { get; } = new List<uint>();

            public List<TimerContext> ToRegisterTimer { get; } = new List<TimerContext>();

            public List<SendContext> ToSend { get; } = new List<SendContext>();
        }

        public abstract void AddConnection(ProbeStrategyState state,
            IEnumerable<ConnectionContext> activeConnections, ConnectionContext ctx);

        public abstract void RemoveConnection(ProbeStrategyState state,
            IEnumerable<ConnectionContext> activeConnections, ConnectionContext ctx);

        public abstract void AddServiceCodeOnConnection(ProbeStrategyState state,
            ConnectionContext ctx, uint serviceCode);

        public abstract void RemoveServiceCodeOnConnection(ProbeStrategyState state,
            IEnumerable<ConnectionContext> activeConnections, ConnectionContext ctx, uint serviceCode);

        public abstract void AddServiceCodeNoActiveConnection(uint serviceCode);

        public abstract void ContinueFailoverIfNeeded(ProbeStrategyState state,
            IEnumerable<ConnectionContext> activeConnections, uint serviceCode);
    }
}
