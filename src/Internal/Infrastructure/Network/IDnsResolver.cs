/*
 * Resolves a host name string to a single IPAddress.
 */
using System.Net;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network
{
  internal interface IDnsResolver
  {
    IPAddress Resolve(string host);
  }
}
