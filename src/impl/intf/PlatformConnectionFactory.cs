/*
 * Declares one factory method that builds an IPlatformConnection from connection settings, a
 * platform id, an event dispatcher and session-level parameters.
 */
using System;

using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.nuboros;

namespace Talrotrolp.Bravelor.impl.intf
{
    interface PlatformConnectionFactory
    {
        /// <summary>
        /// The request limits arrive as two separate counts, one for pending requests and one for
        /// outstanding requests. Out-of-band messages are passed to the supplied callback, and the
        /// session id is a plain int.
        /// </summary>
        IPlatformConnection create(ConnectionConfig connectionConfig,
                                                        ConnectionContext.PlatformId platformId,
                                                        IEventDispatcher eventDispatcher,
                                                        ProductType productType,
                                                        String feature,
                                                        SessionOptions.ClientModeType clientMode,
                                                        int maxPendingRequests,
                                                        int maxOutstandingRequests,
                                                        PlatformProxy.OutOfBandMsgCallback outOfBandMsgCallback,
                                                        int sessionId);
    }
}
