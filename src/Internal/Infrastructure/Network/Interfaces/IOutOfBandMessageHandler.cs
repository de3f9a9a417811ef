/*
 * Handles a message given its prolog, its payload buffer and the connection context, and returns a
 * bool result to the caller.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  internal interface IOutOfBandMessageHandler
  {
    bool HandleOutOfBandMessage(MessageProlog prolog, ByteBuffer payload,
                                ConnectionContext context);
  }
}
