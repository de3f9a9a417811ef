/*
 * Sends a permission request for a Bpuid over a connection.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

namespace Talrotrolp.Bravelor.Internal.Authorization
{
    internal interface IPermissionHandler
    {
        void SendPermissionRequest(Bpuid bpuid, ConnectionContext ctx);
    }
}
