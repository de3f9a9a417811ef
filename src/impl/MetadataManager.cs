/*
 * Requests metadata for a service name under a caller-chosen request ID, reporting through a
 * callback; cancelRequest names the same ID.
 */
using Talrotrolp.Bravelor.impl.intf;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl
{
    interface MetadataManager
    {
        int requestMetadata(string serviceName, int requestId, MetadataManagerCallback completionCallback);
        int cancelRequest(int requestId);
    }
}
