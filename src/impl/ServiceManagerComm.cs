/*
 * Sends service registration and deregistration requests over one ConnectionContext under a user
 * identity. The four register methods differ in how they name the service. The subscription ones
 * take a ServiceImpl with registration options. The resolve one takes a single int. The request
 * one takes a ServiceImpl plus a list of int codes. Each returns an int and reports its outcome
 * through a ServiceManagerCommCallback, which carries both a coarse ResultTypes value and a
 * DetailedResult. Deregistration names services by int codes only and takes no callback.
 */
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.impl
{
    interface ServiceManagerComm
    {
        int registerSubscriptionService(ServiceImpl service,
                                        UserHandleImpl identity,
                                        ServiceRegistrationOptionsImpl registrationOptions,
                                        ServiceManagerCommCallback callback,
                                        ConnectionContext connectionContext);

        int registerSubscriptionRequestService(ServiceImpl service,
                                               UserHandleImpl identity,
                                               ServiceRegistrationOptionsImpl registrationOptions,
                                               ServiceManagerCommCallback callback,
                                               ConnectionContext connectionContext);

        int registerResolveService(int subscriberResolutionService,
                                   UserHandleImpl identity,
                                   ServiceManagerCommCallback callback,
                                   ConnectionContext connectionContext);

        int registerRequestService(IList<int> serviceCodes,
                                   ServiceImpl service,
                                   UserHandleImpl identity,
                                   ServiceManagerCommCallback callback,
                                   ConnectionContext connectionContext);

        void deregisterService(IList<int> serviceCodes,
                               UserHandleImpl identity,
                               ConnectionContext connectionContext);
    }

    /// <summary>
    /// Both arguments come in one call, so a handler can branch on the coarse ResultTypes value and
    /// still read the DetailedResult.
    /// </summary>
    internal delegate void ServiceManagerCommCallback(ServiceManagerComm_Type.ResultTypes commResult,
        DetailedResult result);
    
    public struct ServiceManagerComm_Type
    {
        /// <summary>
        /// With default enum numbering SUCCESS is 0 and the other members follow in declared order
        /// as 1 through 4, so a zeroed value reads as SUCCESS.
        /// </summary>
        public enum ResultTypes {
            SUCCESS,
            FAILED_TO_SEND,
            REQUEST_FAILED,
            INVALID_RESPONSE_TYPE,
            DECODING_FAILED
        };  
    }
}
