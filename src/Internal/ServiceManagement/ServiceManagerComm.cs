using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.ServiceManagement
{
    /// <summary>
    /// Sends service registration messages over a given connection.
    /// </summary>
    internal interface ServiceManagerComm
    {
        /// <summary>
        /// Registration proceeds in parts; the callback reports which parts are registering.
        /// </summary>
        int RegisterService( ServiceImpl service, AbstractIdentity identity,
            ServiceRegistrationOptionsImpl registrationOptions, ServiceManagerCommCallback callback,
            ConnectionContext connectionContext );

        void sendSubServiceCodeStatus( uint serviceCode, SubServiceCodeUpdate sscUpdate, ConnectionContext ctx );

        /// <summary>
        /// registrationParts picks which registered parts to remove.
        /// </summary>
        void DeregisterService( ServiceImpl service, AbstractIdentity identity, int registrationParts,
            ConnectionContext connectionContext );
    }

    /// <summary>
    /// Callback to be completed after service manager comm progresses
    /// </summary>
    /// <param name="commResult">Communication result</param>
    /// <param name="result">Detailed result</param>
    /// <param name="registeringParts">Registration part </param>
    /// <param name="guid">Unique request identifier</param>
    internal delegate void ServiceManagerCommCallback(
        ServiceManagerComm_Type.ResultTypes commResult, DetailedResult result, int registeringParts, RequestGuid guid );

    /// <summary>
    /// Holds the result codes used by ServiceManagerCommCallback.
    /// </summary>
    internal struct ServiceManagerComm_Type
    {
        public enum ResultTypes
        {
            /// <summary>
            /// Only SUCCESS means every part registered.
            /// </summary>
            SUCCESS,

            /// <summary>
            /// The request could not be sent.
            /// </summary>
            FAILED_TO_SEND,

            /// <summary>
            /// The request was sent but failed on the server side.
            /// </summary>
            REQUEST_FAILED,

            /// <summary>
            /// The reply had an unexpected message type.
            /// </summary>
            INVALID_RESPONSE_TYPE,

            /// <summary>
            /// The reply could not be decoded.
            /// </summary>
            DECODING_FAILED,

            /// <summary>
            /// A part succeeded where multiple parts where provide for registration and at least one part failed.
            /// </summary>
            PARTIAL_SUCCESS
        }
    }
}
