using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.Requests
{
    /// <summary>
    /// Sends requests and force requests, tracks them for cancellation and reacts to connection and
    /// route changes.
    /// </summary>
    internal interface IRequestProvider
    {
        /// <summary>
        ///     Send an encodable in the appropriate message type
        /// </summary>
        /// <param name="responseHandler">Response Handler</param>
        /// <param name="identity">User Identity</param>
        /// <param name="request">Body of encodable message</param>
        /// <param name="cid">Correlation ID</param>
        /// <param name="service">Bravelor namespace</param>
        /// <param name="operation">Bravelor operation</param>
        /// <param name="msgType">Message type</param>
        /// <param name="serviceCode">Service code</param>
        /// <param name="srcAddress">Source address stack</param>
        /// <param name="destAddress">Destination address stack</param>
        /// <param name="userOptionsList">User options to include in message</param>
        /// <param name="registerRequest">(optional)</param>
        /// <param name="needFailover">(optional)</param>
        /// <param name="requestGuid">Unique request identifier</param>
        void SendRequest(
            IResponseHandler responseHandler, AbstractIdentity identity, IEncodable request,
            CorrelationID cid, ServiceImpl service, OperationImpl operation, MessageType msgType, uint serviceCode,
            MessageOptionAddressStack srcAddress, MessageOptionAddressStack destAddress,
            IList<MessageOption> userOptionsList,
            RequestRegistrationOptions registerRequest, RequestFailoverOptions needFailover, RequestGuid requestGuid );

        /// <summary>
        ///     Send a custom request.
        ///     Used only by the session object to send a custom message.
        /// </summary>
        /// <param name="responseHandler">Response Handler</param>
        /// <param name="prolog">Message Prolog</param>
        /// <param name="payload">Message Payload</param>
        /// <param name="cid">Correlation ID</param>
        /// <param name="timeoutMs">Optional value to override default requested timeout</param>
        void SendRequestWithTimeout(
            IResponseHandler responseHandler, MessageProlog prolog, ByteBufferOutputStream payload, CorrelationID cid,
            long timeoutMs );

        /// <summary>
        ///     Send a force request in the appropriate message type
        /// </summary>
        /// <param name="responseHandler">Response Handler</param>
        /// <param name="identity">User Identity</param>
        /// <param name="request">Body of the message</param>
        /// <param name="cid">Correlation ID</param>
        /// <param name="msgType">Message type</param>
        /// <param name="serviceCode">Service code</param>
        /// <param name="userOptionsList">User options to include in message</param>
        /// <param name="srcAddress">Source address stack</param>
        /// <param name="destAddress">Destination address stack</param>
        /// <param name="registerRequest">(optional)</param>
        /// <param name="needFailover">(optional)</param>
        void SendForceRequest(
            IResponseHandler responseHandler, AbstractIdentity identity, IEncodable request,
            CorrelationID cid, MessageType msgType, uint serviceCode, IList<MessageOption> userOptionsList,
            MessageOptionAddressStack srcAddress, MessageOptionAddressStack destAddress,
            RequestRegistrationOptions registerRequest = RequestRegistrationOptions.REGISTER_REQUEST,
            RequestFailoverOptions needFailover = RequestFailoverOptions.FailoverRequest );

        /// <summary>
        ///     Send a force request in the appropriate message type
        /// </summary>
        /// <param name="responseHandler">Response Handler</param>
        /// <param name="identity">User Identity</param>
        /// <param name="request">Body of the message</param>
        /// <param name="cid">Correlation ID</param>
        /// <param name="msgType">Message type</param>
        /// <param name="serviceCode">Service code</param>
        /// <param name="userOptionsList">User options to include in message</param>
        /// <param name="service">Bravelor namespace</param>
        /// <param name="operation">Bravelor operation</param>
        /// <param name="srcAddress">Source address stack</param>
        /// <param name="destAddress">Destination address stack</param>
        /// <param name="registerRequest">(optional)</param>
        /// <param name="needFailover">(optional)</param>
        void SendForceRequest(
            IResponseHandler responseHandler, AbstractIdentity identity, IEncodable request, CorrelationID cid,
            MessageType msgType, uint serviceCode, IList<MessageOption> userOptionsList,
            ServiceImpl service, OperationImpl operation,
            MessageOptionAddressStack srcAddress, MessageOptionAddressStack destAddress,
            RequestRegistrationOptions registerRequest, RequestFailoverOptions needFailover );

        /// <summary>
        ///     Send a force request in the appropriate message type with a specified connection context and a specified list of
        ///     categories
        /// </summary>
        /// <param name="responseHandler">Response Handler</param>
        /// <param name="identity">User Identity</param>
        /// <param name="request">Body of the message</param>
        /// <param name="cid">Correlation ID</param>
        /// <param name="msgType">Message type</param>
        /// <param name="serviceCode">Service code</param>
        /// <param name="userOptionsList">User options to include in message</param>
        /// <param name="service">Bravelor namespace</param>
        /// <param name="operation">Bravelor operation</param>
        /// <param name="ctx">Connection context</param>
        void SendForceRequest(
            IResponseHandler responseHandler, AbstractIdentity identity, IEncodable request, CorrelationID cid,
            MessageType msgType, uint serviceCode, IList<MessageOption> userOptionsList,
            ServiceImpl service, OperationImpl operation, ConnectionContext ctx );

        /// <summary>
        ///     Send a force request in the appropriate message type with a specified connection context
        /// </summary>
        /// <param name="responseHandler">Response Handler</param>
        /// <param name="identity">User Identity</param>
        /// <param name="request">Body of encodable message</param>
        /// <param name="cid">Correlation ID</param>
        /// <param name="msgType">Message type</param>
        /// <param name="serviceCode">Service code</param>
        /// <param name="userOptionsList">User options to include in message</param>
        /// <param name="service">Bravelor namespace</param>
        /// <param name="operation">Bravelor operation</param>
        /// <param name="srcAddress">Source address stack</param>
        /// <param name="destAddress">Destination address stack</param>
        void SendForceRequest(
            IResponseHandler responseHandler, AbstractIdentity identity, IEncodable request, CorrelationID cid,
            MessageType msgType, uint serviceCode, IList<MessageOption> userOptionsList,
            ServiceImpl service, OperationImpl operation,
            MessageOptionAddressStack srcAddress, MessageOptionAddressStack destAddress );

        /// <summary>
        ///     Send a force request in the appropriate message type with a specified connection context and a RequestFailoverFlag
        /// </summary>
        /// <param name="responseHandler">Response Handler</param>
        /// <param name="identity">User Identity</param>
        /// <param name="request">Body of encodable message</param>
        /// <param name="cid">Correlation ID</param>
        /// <param name="msgType">Message type</param>
        /// <param name="serviceCode">Service code</param>
        /// <param name="userOptionsList">User options to include in message</param>
        /// <param name="srcAddress">Source address stack</param>
        /// <param name="destAddress">Destination address stack</param>
        /// <param name="failoverOptions">Request Failover Flag</param>
        void SendForceRequest(
            IResponseHandler responseHandler, AbstractIdentity identity, IEncodable request, CorrelationID cid,
            MessageType msgType, uint serviceCode, IList<MessageOption> userOptionsList,
            MessageOptionAddressStack srcAddress, MessageOptionAddressStack destAddress,
            RequestFailoverOptions failoverOptions );

        /// <summary>
        ///     Send a force request in the appropriate message type with the specified connection context.
        /// </summary>
        /// <param name="responseHandler">Response Handler</param>
        /// <param name="prolog">Message Prolog</param>
        /// <param name="payload">Message Payload</param>
        /// <param name="cid">Correlation ID</param>
        /// <param name="ctx">Connection context</param>
        void SendForceRequest(
            IResponseHandler responseHandler, MessageProlog prolog, ByteBufferOutputStream payload, CorrelationID cid,
            ConnectionContext ctx );

        /// <summary>
        ///     Send a force request in the appropriate message type
        /// </summary>
        /// <param name="responseHandler">Response Handler</param>
        /// <param name="identity">User Identity</param>
        /// <param name="payload">Message Payload</param>
        /// <param name="cid">Correlation ID</param>
        /// <param name="msgType">Message Type</param>
        /// <param name="serviceCode">Service Code</param>
        /// <param name="userOptionsList">User options to include in message</param>
        /// <param name="service">(Optional) Service</param>
        /// <param name="operation">(Optional) Operation</param>
        /// <param name="srcAddress">(Optional) Message stack</param>
        /// <param name="destAddress">(Optional) Destination stack</param>
        /// <param name="registerRequest">(Optional) Register Request Options</param>
        /// <param name="needFailover">(Optional) Request Failover Options</param>
        /// <param name="ctx">(Optional) Connection Context</param>
        void SendForceRequest(
            IResponseHandler responseHandler, AbstractIdentity identity, ByteBufferOutputStream payload,
            CorrelationID cid, MessageType msgType, uint serviceCode, IList<MessageOption> userOptionsList,
            ServiceImpl service = null, OperationImpl operation = null,
            MessageOptionAddressStack srcAddress = null, MessageOptionAddressStack destAddress = null,
            RequestRegistrationOptions registerRequest = RequestRegistrationOptions.REGISTER_REQUEST,
            RequestFailoverOptions needFailover = RequestFailoverOptions.FailoverRequest, 
            ConnectionContext ctx = null );

        /// <summary>
        /// Gives the canceler used to drop pending requests by correlation ID.
        /// </summary>
        CorrelationCanceler CorrelationCanceler( );

        /// <summary>
        /// Stop all containers.
        /// </summary>
        void Stop( );

        /// <summary>
        ///     Cancel all requests made by identity.
        /// </summary>
        /// <param name="identity">Identity</param>
        void CancelRequestsByIdentity( AbstractIdentity identity );

        /// <summary>
        ///     Get the service codes from the platform proxy
        /// </summary>
        /// <param name="ctx">Connection context</param>
        /// <returns>Service codes</returns>
        IEnumerable<uint> GetServiceCodes( ConnectionContext ctx );

        /// <summary>
        ///     Whether a request for the service code is pending, and the identity it was sent for
        /// </summary>
        /// <param name="userHandle">Identity of the pending request</param>
        /// <param name="serviceCode">Service code</param>
        /// <returns>true if a request is pending</returns>
        bool IsRequestPending( out Authorization.Implementation.UserHandleImpl userHandle, uint serviceCode );

        /// <summary>
        ///     Connection is no longer valid.
        /// </summary>
        /// <param name="connectionContext">Connection context</param>
        void ConnectionDown( ConnectionContext connectionContext );

        /// <summary>
        ///     Connection context is now valid.
        /// </summary>
        /// <param name="connectionContext">Connection context</param>
        void ConnectionUp( ConnectionContext connectionContext );

        /// <summary>
        ///     Invoke when a service or operation route becomes unavailable.
        /// </summary>
        /// <param name="connectionContext">Connection context</param>
        /// <param name="serviceCode">The code of the service that became unavailable</param>
        void RouteDown( ConnectionContext connectionContext, uint serviceCode );

        /// <summary>
        ///     Invoke when a service or operation route becomes available.
        /// </summary>
        /// <param name="connectionContext">Connection context</param>
        /// <param name="serviceCode">The code of the service that became available</param>
        void RouteUp( ConnectionContext connectionContext, uint serviceCode );
    }

    /// <summary>
    /// FailoverRequest is the first member and so the default value of the enum; NoFailoverNeeded
    /// leaves a request to fail on connectivity problems instead of retrying elsewhere.
    /// </summary>
    internal enum RequestFailoverOptions
    {
        /// <summary>
        /// Complete request same as it would be in the regular flow including failovers 
        /// </summary>
        FailoverRequest,

        /// <summary>
        /// Don't use the failover mechanism in case of connectivity issues
        /// </summary>
        NoFailoverNeeded
    }
}
