/*
 * Declares the contract for sending an encoded request together with a response handler, the user
 * identity and a correlation id, for triggering failover, and for obtaining a correlation
 * canceler. The send overloads differ in whether a service and operation are passed. They also
 * differ in whether the addressing, options, registration, failover and timeout settings are given
 * one by one or replaced by a connection context. The message type and service code are always
 * passed explicitly.
 */
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.nuboros;

namespace Talrotrolp.Bravelor.impl.intf
{
    interface IRequestProvider
    {
        /// <summary>
        /// The only sendRequest overload, and the one with the fullest parameter set: service,
        /// operation, source and destination address stacks, user options, registration and
        /// failover flags, and a timeout in milliseconds.
        /// </summary>
        void sendRequest(RequestProvider.ResponseHandler responseHandler, UserHandleImpl identity, Encodeable request, CorrelationID cid, 
            ServiceImpl service, OperationImpl operation, short msgType, long serviceCode, 
            MessageOptionAddressStack srcAddress, MessageOptionAddressStack destAddress,
            IList<MessageOption> userOptionsList, bool registerRequest, bool needFailover,
            long timeoutMillis);

        /// <summary>
        /// Same settings as the full form but without a service or operation.
        /// </summary>
        void sendForceRequest(RequestProvider.ResponseHandler responseHandler, UserHandleImpl identity, Encodeable request, CorrelationID cid,
            short msgType, long serviceCode,
            MessageOptionAddressStack srcAddress, MessageOptionAddressStack destAddress,
            IList<MessageOption> userOptionsList, bool registerRequest, bool needFailover,
            long timeoutMillis);

        void sendForceRequest(RequestProvider.ResponseHandler responseHandler, UserHandleImpl identity, Encodeable request, CorrelationID cid, 
            ServiceImpl service, OperationImpl operation, short msgType, long serviceCode, 
            MessageOptionAddressStack srcAddress, MessageOptionAddressStack destAddress,
            IList<MessageOption> userOptionsList, bool registerRequest, bool needFailover,
            long timeoutMillis);

        /// <summary>
        /// Takes a ConnectionContext instead of the address stacks, option list, flags and timeout.
        /// </summary>
        void sendForceRequest(RequestProvider.ResponseHandler responseHandler, UserHandleImpl identity, Encodeable request, CorrelationID cid, 
            ServiceImpl service, OperationImpl operation, short msgType, long serviceCode, 
            ConnectionContext ctx);

        /// <summary>
        /// Omits registerRequest, needFailover and timeoutMillis, so their values are left to the
        /// implementation.
        /// </summary>
        void sendForceRequest(RequestProvider.ResponseHandler responseHandler, UserHandleImpl identity, Encodeable request, CorrelationID cid,
            short msgType, long serviceCode,
            MessageOptionAddressStack srcAddress, MessageOptionAddressStack destAddress,
            IList<MessageOption> userOptionsList);

        void sendForceRequest(RequestProvider.ResponseHandler responseHandler, UserHandleImpl identity, Encodeable request, CorrelationID cid, 
            ServiceImpl service, OperationImpl operation, short msgType, long serviceCode, 
            MessageOptionAddressStack srcAddress, MessageOptionAddressStack destAddress,
            IList<MessageOption> userOptionsList);


        /// <summary>
        /// Takes no arguments and reports nothing back to the caller.
        /// </summary>
        void failover();

        CorrelationCanceler correlationCanceler();
    }

}
