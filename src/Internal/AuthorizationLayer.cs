namespace Talrotrolp.Bravelor.Internal
{
    using System.Collections.Generic;
    using Infrastructure.Collections;
    using Authorization;
    using Logging;
    using RoutingDomainManagement;

    /// <summary>
    /// Narrows the routing domains to the connections an identity may use. With no identity the
    /// domains of the routing domain manager are returned as they are. Otherwise an endpoint is
    /// kept only if the identity is authorized on its connection (or is not authorized anywhere
    /// yet), and a domain left with no endpoint is dropped.
    /// </summary>
    internal class AuthorizationLayer : IAuthorizationLayer
    {
        private readonly IRoutingDomainManager routingDomainManager;
        private readonly Logger logger;

        public AuthorizationLayer(IRoutingDomainManager routingDomainManager, LoggerCreator loggerCreator)
        {
            this.routingDomainManager = routingDomainManager;
            this.logger = loggerCreator.Create(nameof(AuthorizationLayer));
        }

        /// <summary>
        /// hope is the routing domain manager's, and is also set when an endpoint was left out
        /// because the identity is not authorized on it yet.
        /// </summary>
        public IReadOnlyList<Domain> GetPrioritizedRoutingDomains(AbstractIdentity identity, out bool hope)
        {
            var domains = routingDomainManager.GetPrioritizedRoutingDomains(out hope);
            if (identity == null)
            {
                return domains;
            }

            var result = new List<Domain>();
            foreach (Domain domain in domains)
            {
                var authorizedEndpoints = new HashSetList<DomainEndpoint>();
                foreach (DomainEndpoint endpoint in domain.Members)
                {
                    if (AbstractIdentity.IsAuthorizedOnConnection(identity, endpoint.ConnectionContext))
                    {
                        authorizedEndpoints.Add(endpoint);
                    }
                    else
                    {
                        hope = true;
                    }
                }

                if (authorizedEndpoints.Count != 0)
                {
                    result.Add(new Domain(domain.Name, authorizedEndpoints, domain.Routable));
                }
                else
                {
                    logger.Verbose("Identity {0} is not authorized on any endpoint of routing domain {1}", identity.IdentityId, domain.Name);
                }
            }
            return result;
        }
    }
}
