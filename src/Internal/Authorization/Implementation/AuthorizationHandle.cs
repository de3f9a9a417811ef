/*
 * Builds everything needed to send one authorization request on behalf of an identity. The
 * constructor BER-encodes the request and wraps the bytes in an AUTHORIZATION_REQUEST prolog that
 * carries an address stack, an optional timeout and common options. Connection, RequestId and
 * State are left settable so the handle can be updated while it is in flight. A retry strategy can
 * be attached later; Dispose and ResetRetryStrategy release it.
 */
using System;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal class AuthorizationHandle : IDisposable
    {
        public AuthorizationHandle(RequestImpl request,
                                   UserHandleImpl identity,
                                   CorrelationID userReqCid,
                                   IEventQueueImpl eventQueue,
                                   Logger logger)
        {
            Request = request;
            Identity = identity;
            UserRequestCid = userReqCid;
            // A fresh correlation ID is created for the internal request and kept apart from the
            // caller's UserRequestCid.
            Cid = new CorrelationID();
            EventQueue = eventQueue;
            State = AuthHandleState.NewRequest;
            Operation = Request.OperationImpl;
            Service = (ServiceImpl)(Request.Service);
            // No retry strategy at creation; one is attached only when a retry is needed.
            RetryStrategy = null;

            var byteBufferOutputStream = new ByteBufferOutputStream();
            try
            {
                BerEncoderUtil.Encode(byteBufferOutputStream, request.EncodingRootElement);
            }
            catch (Exception e)
            {
                // An encoding failure is logged with the service and operation names and rethrown
                // as EncodingErrorException, so no half-built handle is returned.
                string msg = "Error encoding request for service '" + Service.Name + "' " +
                    string.Format("operation '{0}'", Operation.Name);
                logger.Error(msg, e);

                throw new EncodingErrorException(msg, e);
            }
            // The byte count is read before Reset, and the resulting buffers become the payload
            // whose size the prolog reports.
            int payloadNumBytes = byteBufferOutputStream.Size;
            Payload = byteBufferOutputStream.Reset();
            Prolog = new MessageProlog(MessageType.AUTHORIZATION_REQUEST, Operation.ServiceId())
            {
                PayloadEncoding = Encoding.BER,
                BuildAddressStackFlag = true,
                PayloadNumBytes = payloadNumBytes
            };

            var addressStack = new MessageOptionAddressStack(5);
            // Slot 0 of the address stack holds the identity's server identity combined by
            // MakeLong with 0.
            addressStack.push(0, AuthorizationManager.MakeLong(identity.ServerIdentity, 0));
            Prolog.AppendOption(addressStack);

            int timeout = Operation.Timeout();
            // A timeout of 0 adds no timeout option to the prolog.
            if (timeout != 0)
            {
                Prolog.AppendOption(new MessageOptionTimeout(timeout));
            }

            foreach (var messageOption in OptionsHelper.getOptions(null))
            {
                Prolog.AppendOption(messageOption);
            }
        }

        public MessageProlog Prolog { get; }
        public ByteBuffer[] Payload { get; }
        public RequestImpl Request { get; }
        public UserHandleImpl Identity { get; }
        public CorrelationID Cid { get; }
        public CorrelationID UserRequestCid { get; }
        public IEventQueueImpl EventQueue { get; }
        public OperationImpl Operation { get; }
        public ServiceImpl Service { get; }
        /// <summary>
        /// Set after construction, once the request is assigned to a connection and given an ID.
        /// </summary>
        public ConnectionContext Connection { get; set; }
        public RequestId RequestId { get; set; }
        public AuthHandleState State { get; set; }

        public IAuthRetryStrategy RetryStrategy { get; set; }

        public void Dispose()
        {
            ResetRetryStrategy();
        }

        public void ResetRetryStrategy()
        {
            // Disposes the strategy's timer and clears the reference, so a second call, or Dispose
            // after it, does nothing.
            if (RetryStrategy != null)
            {
                RetryStrategy.Dispose();
                RetryStrategy = null;
            }
        }
    }
}
