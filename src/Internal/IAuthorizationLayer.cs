/*
 * Returns routing domains in priority order for an identity, plus a hope flag through an out
 * parameter.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface IAuthorizationLayer
    {
        IReadOnlyList<Domain> GetPrioritizedRoutingDomains(AbstractIdentity identity, out bool hope);
    }
}
