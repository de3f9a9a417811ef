/*
 * Completes a read with its status, its completion status and the data buffer.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  internal delegate void ReadCallback(ReadStatus readStatus, ReadCompletionStatus completionStatus, ByteBuffer data);
}
