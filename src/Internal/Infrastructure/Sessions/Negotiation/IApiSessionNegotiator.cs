/*
 * Negotiation that can be started, with Start returning an int, and cancelled with a parameterless
 * Cancel.
 */
using System.Net.Security;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions.Negotiation
{
  internal interface IApiSessionNegotiator
  {
    int Start();

    void Cancel();
  }
}
