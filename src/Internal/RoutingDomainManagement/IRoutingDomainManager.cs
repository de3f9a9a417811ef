using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Platform;

namespace Talrotrolp.Bravelor.Internal.RoutingDomainManagement
{
    /// <summary>
    /// Groups endpoints into routing domains per cluster, each with at most one representative
    /// endpoint carrying the connection.
    /// </summary>
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface IRoutingDomainManager
    {
        /// <summary>
        /// Given a list of endpoints <i>endpoints</i> and a cluster name <i>clusterName</i>, this method undertakes the
        /// <ul>
        /// <li> Startup of a new domain given the cluster name and such endpoints, or</li>
        /// <li> Replacement of the set of endpoints of a currently active cluster given the cluster name and such endpoints,
        /// depending on whether the given cluster name matches existing domains.</li>
        /// </ul>
        /// </summary>
        /// <param name="clusterName">name of cluster</param>
        /// <param name="endpoints">list of endpoints <see cref="EndPointConfig" /></param>
        /// <param name="updater">interface implemented by PlatformProxy to allow updating the endpoints</param>
        /// <returns>
        /// PointOfPresenceIds to stage in upon successful completion of the method
        /// </returns>
        /// <remarks>
        /// The definition of equality between two endpoints and the task of re-initiating connections to endpoints that
        /// failed to connect is the responsibility of the connection management. Therefore, not seen to be part of the
        /// specification of this interface.
        /// Returns a list of PointOfPresenceIds to stage in upon successful completion of the method.
        /// </remarks>
        List<PointOfPresenceId> SetEndpoints( string clusterName, List<EndPointConfig> endpoints, DomainEndpoint updater );

        /// <summary>
        /// Given a list of endpoints <i>endpoints</i> and a cluster name <i>clusterName</i>, this method undertakes the
        ///  replacement of the set of endpoints of a currently active cluster given the cluster name and such
        /// endpoints, depending on whether the given cluster name matches existing domains.
        /// </summary>
        /// <param name="clusterName">name of cluster</param>
        /// <param name="endpoints">list of endpoints <see cref="EndPointConfig" /></param>
        /// <remarks>
        /// The definition of equality between two endpoints and the task of re-initiating connections to endpoints that
        /// failed to connect is the responsibility of the connection management. Therefore, not seen to be part of the
        /// specification of this interface.
        /// </remarks>
        void AddEndpoints( string clusterName, List<EndPointConfig> endpoints );

        /// <summary>
        /// Removes the pops with the given poPIds from the routing domains and returns the representative
        /// endpoint whose connection req had to be dropped.
        /// Shuts down that endpoint.
        /// If no endpoint is representative, null is returned.
        /// </summary>
        DomainEndpoint RemoveEndpoints( string clusterName, List<PointOfPresenceId> popIds );


        /// <summary>
        /// Tells the routing domain corresponding to the endpoint <paramref name="upEndpoint"/>,
        ///  a connection to this endpoint the connection management has successfully established.
        /// </summary>
        /// <param name="upEndpoint">The endpoint with which the connection has been established.</param>
        void ConnectionUp( DomainEndpoint upEndpoint, out bool domainHasRepresentative );

        /// <summary>
        /// Tells the routing domain corresponding to the endpoint <paramref name="upEndpoint"/>,
        ///  a connection to this endpoint the connection management has successfully established.
        /// </summary>
        /// <param name="upEndpoint">The endpoint with which the connection has been established.</param>
        void ConnectionUp( DomainEndpoint upEndpoint, int priority, out bool domainHasRepresentative );

        /// <summary>
        /// Tells the routing domain management that the connection to the endpoint with <paramref name="popId"/> failed to establish a connection to the api/bpipe
        /// or has become unusable later.
        /// </summary>
        /// <param name="popId">the popid of the representative node to go down</param>
        void ConnectionDown( PointOfPresenceId popId );

        /// <summary>
        /// When connecting with a particular PointOfPresence fails or the connection becomes unusable, this function is called to select
        /// a new representative.
        /// </summary>
        /// <param name="badPopId">the PointOfPresenceId of the endpoint that was registered as the representative for a domain
        /// and is no longer useful</param>
        DomainEndpoint SelectNewRepresentative( PointOfPresenceId badPopId );

        /// <summary>
        /// Sets representative
        /// </summary>
        /// <param name="popId">the connection to this PointOfPresence should have priority</param>
        void UsePointOfPresence( PointOfPresenceId popId );

        /// <summary>
        /// Returns a sorted collection of Domains that have at most one DomainEndpoint that is up.  Domains with more than one domain endpoint up are
        /// omitted  (logged as pathological case)
        /// </summary>
        IReadOnlyList<Domain> GetPrioritizedRoutingDomains( out bool hope );

        /// <summary>
        /// Returns <code>true</code> if the given <code>DomainEndpoint</code> is the representative for its domain and <code>false</code> otherwise
        /// </summary>
        bool IsRepresentative( DomainEndpoint domainEndpoint );
    }
}
