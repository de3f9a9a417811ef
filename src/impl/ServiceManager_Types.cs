/*
 * Groups two nested interfaces. One is the callback that receives a DetailedResult with the
 * ServiceImpl it concerns. The other is a factory that builds a service availability EventImpl
 * from the admin schema, a service name and a list of server address strings.
 */
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.intf;
using Talrotrolp.Bravelor.impl.infr.nio.intf;
using Talrotrolp.Bravelor.impl.infr.msg.options;

namespace Talrotrolp.Bravelor.impl
{
    struct ServiceManager_Types
    {
        public interface CompletionCallback
        {
            void onComplete(DetailedResult result, ServiceImpl service);
        }
        public interface ServiceManagerMsgFactory
        {

            EventImpl createServiceAvailabilityInfoMessage(SchemaImpl adminSchema,
                            ServiceName serviceName, List<string> serverAddresses);
        }
    }
}
