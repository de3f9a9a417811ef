/*
 * Holds a message prolog, payload buffers, a user handle and a primary service code for one send.
 * The fields are internal and assigned directly, and the class applies no checks or defaults.
 */
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;

using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Interfaces
{
    internal class SubscriptionProbeSendContext
    {
        internal MessageProlog Prolog;

        internal ByteBuffer[] Payload;

        internal UserHandleImpl UserHandle;

        internal uint PrimaryServiceCode;
    }
}
