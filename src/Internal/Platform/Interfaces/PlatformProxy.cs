/*
 * Declares the abstract contract for the layer that manages server connections: adding and
 * starting platforms by identifier, sending requests and one-way messages, cancelling requests and
 * querying connection state. Requests take a RequestId, which GenerateRequestId can supply, and
 * report their outcome through a ResponseCallback carrying a RequestResult, while messages that
 * match no request go to an OutOfBandMsgCallback. The nested enums, the Config settings and the
 * integer codes give implementations and callers a shared vocabulary.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Platform.Interfaces
{
    internal abstract class PlatformProxy
    {
        public abstract ConnectionContext.PlatformIdentifier AddPlatform(ConnectionConfig connConfig);

        public abstract int Start();
        public abstract int Stop();

        public abstract RequestId GenerateRequestId();

        /// <summary>
        /// The only concrete member: it checks ctx and resolves the address through the platform-id
        /// overload, so implementations need only provide that one.
        /// </summary>
        public virtual ServerAddressImpl GetServerAddress(ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(ctx, "ctx");
            return GetServerAddress(ctx.PlatformId);
        }

        /// <summary>
        /// Two overloads: one takes an AbstractIdentity and a ConnectionContext naming the target
        /// connection, the other takes a UserHandleImpl and no context, which leaves the choice of
        /// connection to the implementation.
        /// </summary>
        public abstract void SendRequest(
            RequestId requestId,
            MessageProlog prolog,
            ByteBuffer[] payload,
            AbstractIdentity identity,
            ResponseCallback responseCallback,
            RequestRegistrationOptions registerRequest,
            RequestBufferingOptions forceBuffering,
            ConnectionContext ctx);

        public abstract void SendRequest(
            RequestId requestId,
            MessageProlog prolog,
            ByteBuffer[] payload,
            UserHandleImpl identity,
            ResponseCallback responseCallback,
            RequestRegistrationOptions registerRequest,
            RequestBufferingOptions forceBuffering);

        /// <summary>
        /// The force variants mirror SendRequest but take no buffering option.
        /// </summary>
        public abstract void SendForceRequest(
            RequestId requestId,
            MessageProlog prolog,
            ByteBuffer[] payload,
            AbstractIdentity identity,
            ResponseCallback responseCallback,
            RequestRegistrationOptions registerRequest,
            ConnectionContext ctx);

        public abstract void SendForceRequest(
            RequestId requestId,
            MessageProlog prolog,
            ByteBuffer[] payload,
            UserHandleImpl identity,
            ResponseCallback responseCallback,
            RequestRegistrationOptions registerRequest);

        public abstract void CancelRequest(RequestId requestId, ConnectionContext ctx);

        /// <summary>
        /// SendMessage sends without a RequestId or callback; the overload without a context leaves
        /// the choice of connection to the implementation.
        /// </summary>
        public abstract void SendMessage(MessageProlog prolog, ByteBuffer[] payload);
        public abstract void SendMessage(MessageProlog prolog, ByteBuffer[] payload, ConnectionContext ctx);

        public abstract IList<ConnectionContext.PlatformIdentifier> GetPlatformIds();
        public abstract IList<string> GetActiveEndpoints();

        public abstract void SetPrimary(ConnectionContext ctx);

        public abstract int StartPlatform(
            ConnectionContext.PlatformIdentifier platId,
            PlatformConnection.ConnectionEventHandler eventHandler,
            int connectionTimeout);
        public abstract void StopPlatform(ConnectionContext.PlatformIdentifier platId);
        public abstract void ForceStopPlatform(ConnectionContext.PlatformIdentifier pId);

        public enum EventType
        {
            IDLE, FAILED, STARTED, DISCONNECTED, RECONNECTED
        }

        /// <summary>
        /// SUCCESS is the first member and so has the value 0, which makes a default
        /// ConnectionResult equal to SUCCESS.
        /// </summary>
        public enum ConnectionResult
        {
            SUCCESS,
            STARTING_FAILURE,
            CONNECTION_FAILURE,
            CONNECTION_TIMEOUT,
            START_NEGOTIATION_FAILURE,
            NEGOTIATION_FAILURE,
            SESSION_TERMINATED,
            SESSION_IO_ERROR
        }

        /// <summary>
        /// Members without an initializer number from 0, so FINAL_RESPONSE is 0 and CANCELLED is 7.
        /// </summary>
        public enum RequestResult
        {
            FINAL_RESPONSE,
            PARTIAL_RESPONSE,
            TIMEOUT,
            IO_ERROR,
            ERROR_COMM,
            AUTH_FAILURE,
            SEND_FAILURE,
            CANCELLED,

            // The same outcomes under the names some callers use.
            SUCCESS = FINAL_RESPONSE,
            /// <summary>
            /// Because OK and SUCCESS share FINAL_RESPONSE's value, a switch can hold a case for
            /// only one of them, and ToString on that value may give any of the three names.
            /// </summary>
            OK = FINAL_RESPONSE,
            PARTIAL_DATA = PARTIAL_RESPONSE
        }

        /// <summary>
        /// Plain settings with no validation; an unset int is zero and an unset string is null.
        /// </summary>
        public class Config
        {
            public int MaxOutstandingRequests { get; set; }
            public SessionOptions.ClientModeType ClientMode { get; set; }
            public string Features { get; set; }
            public int DefaultKeepAliveSendIntervalSecs { get; set; }
            public int DefaultKeepAliveRecvIntervalSecs { get; set; }
            public int MaxPendingRequests { get; set; }
            public ProductType ProductType { get; set; }
        }

        public abstract ConnectionContext GetConnectionContext(
            ConnectionContext.PlatformIdentifier platId);
        public abstract SessionInfo GetConnectionSessionInfo(ConnectionContext ctx);

        public abstract ServerAddressImpl GetServerAddress(ConnectionContext.PlatformIdentifier platformId);
        public abstract IPEndPoint GetLocalAddress(ConnectionContext ctx);

        public abstract bool IsConnectionUp(ConnectionContext ctx);

        public abstract int GetConnectionCount();
        public abstract Tuple<int, int> GetConnectedConnectionCount();

        public abstract PointOfPresenceId GetConnectionPopId(ConnectionContext ctx);

        public abstract void UpdateServerAddress(
            ConnectionContext.PlatformIdentifier platformId,
            ServerAddressImpl serverAddress);

        /// <summary>
        /// The result, prolog, payload and request ids arrive together, so one callback can serve
        /// many requests and tell them apart by RequestId.
        /// </summary>
        public delegate bool ResponseCallback(RequestResult result,
            MessageProlog prolog,
            ByteBuffer payload,
            RequestId requestId,
            RequestGuid guid);

        /// <summary>
        /// Called for a message that no request is waiting for.
        /// </summary>
        /// <returns>true if the event was successfully handled, false otherwise</returns>
        public delegate bool OutOfBandMsgCallback(MessageProlog prolog, ByteBuffer payload, ConnectionContext context);

        /// <summary>
        /// Integer status codes shared by implementations and callers; each value is distinct, so
        /// they can be compared directly.
        /// </summary>
        public const int InternalError = 1000;
        public const int IllegalArg = 1001;
        public const int InvalidState = 1002;
        public const int IoError = 1005;
        public const int RequestQueueOverflow = 1012;
        public const int InvalidSession = 1015;
    }
}
