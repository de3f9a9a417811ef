using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.RdpAuthorization.Implementation;

namespace Talrotrolp.Bravelor.Internal.RdpAuthorization
{
    using RequestGuid = Requests.RequestGuid;

    /// <summary>
    /// Contract for authorizing identities over a connection; connection and route events drive it,
    /// and results come back through RdpAuthorizationCallback rather than return values.
    /// </summary>
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface IRdpAuthManager
    {
        /// <summary>
        ///     Handle a change of connection status.
        /// </summary>
        /// <param name="connection">Connection context</param>
        void ConnectionDown( ConnectionContext connection );

        /// <summary>
        ///     Handle a connection coming up.
        /// </summary>
        /// <param name="connection">Connection context</param>
        /// <param name="callback">Callback to be invoked when operation is complete</param>
        /// <remarks>
        ///     <b>Note:</b> do NOT invoke the callback directly, use <c>context.CompleteAsync</c>
        ///     <see cref="CompletionCallback" />
        /// </remarks>
        void ConnectionUp( ConnectionContext connection, CompletionCallback callback );

        /// <summary>
        ///     Handle a change in service availability.
        /// </summary>
        /// <param name="connection">Connection context</param>
        /// <param name="serviceCode">Code of service</param>
        void RouteDown( ConnectionContext connection, uint serviceCode );

        /// <summary>
        ///     Handle a change in service availability.
        /// </summary>
        /// <param name="connection">Connection context</param>
        /// <param name="serviceCode">Code of service</param>
        void RouteUp( ConnectionContext connection, uint serviceCode );

        /// <summary>
        ///     Add an identity to the RDP Gateway using the port from the connection context.
        /// </summary>
        /// <param name="identity">Identity object</param>
        /// <param name="rdpAuthorizationCallback">Callback to invoke on completion</param>
        void AddIdentity(
            Implementation.RdpIdentity identity, RdpAuthorizationCallback rdpAuthorizationCallback );

        /// <summary>
        ///     Cancel an event delivery.
        /// </summary>
        /// <param name="rdpIdentity">Identity object</param>
        void Cancel( Implementation.RdpIdentity rdpIdentity );

        /// <summary>
        /// Handle a message that has been received out-of-band.
        /// </summary>
        /// <param name="prolog">Message Prolog</param>
        /// <param name="payload">Message Payload</param>
        /// <param name="ctx">Context of the incoming message</param>
        void HandleOutOfBandEvent( MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx );

        /// <summary>
        /// Prepare for shutdown.
        /// </summary>
        void Stop( );
    }

    /// <summary>
    /// Invoked once an identity's authorization finishes; errorInfo accompanies the status and guid
    /// identifies the request that produced it.
    /// </summary>
    internal delegate void RdpAuthorizationCallback(
        RdpAuthStatus status, RequestGuid guid, ErrorInfo errorInfo );

    /// <summary>
    /// Failure signals that authorization may be retried, so callers need not treat it as final.
    /// </summary>
    internal enum RdpAuthStatus
    {
        /// <summary>
        ///     Authorization completed successfully.
        /// </summary>
        Success,
        /// <summary>
        ///     Authorization failed, retry.
        /// </summary>
        Failure
    }
}
