/*
 * Session contract with int-returning start and stop, and access to its channel.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions
{
  internal interface Session
  {
    int start();
    int stop();

    ICbChannel channel();
  }
}
