/*
 * Tracks which point-of-presence endpoints belong to which routing domain (cluster), which member
 * represents each domain, and the order in which domains and their members are offered for
 * routing. Cluster updates (SetEndpoints, AddEndpoints, RemoveEndpoints) and connection events
 * (ConnectionUp, ConnectionDown) reshape the shared maps: clusterMap by name, memberMap by
 * endpoint, priorityMap by priority and instancesRemovedMap for endpoints removed from a cluster
 * whose connection is kept for reuse. GetPrioritizedRoutingDomains reads priorityMap in ascending
 * key order and lists each domain's connected members, rotated by the domain's NextNode counter,
 * which UsePointOfPresence advances. Every public method that touches the maps takes the single
 * @lock, and each method ending in "Locked", plus AddRoutingDomain and AddEndpointToDomain,
 * assumes the caller already holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform;

namespace Talrotrolp.Bravelor.Internal.RoutingDomainManagement.Implementation
{
    /// <summary>
    /// Keeps track of routing domains an individual uses.  This class
    /// is thread safe.
    /// </summary>
    internal class RoutingDomainManager : IRoutingDomainManager
    {
        /// <summary>
        /// Shared by every instance and seeded from the clock, so managers built at different
        /// moments draw different start nodes.
        /// </summary>
        private static readonly Random RandomGenerator = new Random((int) DateTime.Now.Ticks);

        private readonly Logger logger;

        // mapping from cluster name to clusters
        private readonly Dictionary<string, RoutingDomain> clusterMap = new Dictionary<string, RoutingDomain>();

        // mapping from point of representativePopId to cluster
        private readonly Dictionary<PointOfPresenceId, RoutingDomain> memberMap = new Dictionary<PointOfPresenceId, RoutingDomain>();

        // mapping from priority to cluster
        private readonly SortedDictionary<int, RoutingDomain> priorityMap = new SortedDictionary<int, RoutingDomain>();

        // mapping from point of representative id to cluster, used for removing instances
        private readonly Dictionary<PointOfPresenceId, RoutingDomain> instancesRemovedMap =
            new Dictionary<PointOfPresenceId, RoutingDomain>();

        /// <summary>
        /// Guards all four maps and every RoutingDomain reachable from them.
        /// </summary>
        private readonly object @lock = new object();

        public RoutingDomainManager(LoggerCreator loggerCreator)
        {
            // Each new domain copies this value into NextNode, so rotation of members starts at a
            // random offset per manager instead of always at the first member.
            StartNode = (uint) RandomGenerator.Next();
            logger = loggerCreator.Create("RoutingDomainManager");
        }

        public uint StartNode { get; }

        public List<PointOfPresenceId> SetEndpoints(
            string clusterName,
            List<EndPointConfig> endpoints,
            DomainEndpoint updater
            )
        {
            // Runs in three steps that depend on each other: find or create the updater's domain,
            // make sure clusterName is registered in clusterMap, then reconcile the member list
            // against the given endpoints. GetEndpointsToRemoveLocked indexes
            // clusterMap[clusterName] directly and relies on the second step having put the name
            // there.
            lock (@lock)
            {
                // get cluster for updater
                if (!memberMap.TryGetValue(updater.PointOfPresenceId, out var cluster))
                {
                    // This case can be encountered if the update was received and
                    // processed before the service provider is up and for which we
                    // have a negotiated connection context
                    logger.Warning("Received cluster update from unknown endpoint: '{0}'", updater);

                    // The new domain has the updater as its only member and representative, and is
                    // registered under the updater's popId only; clusterMap is handled by the next
                    // step.
                    cluster = CreateRoutingDomain(clusterName, updater);
                    memberMap[updater.PointOfPresenceId] = cluster;
                }

                if (!clusterMap.TryGetValue(clusterName, out var newCluster))
                {
                    // The name is not yet known, so the updater's own domain is renamed and
                    // registered under it. If the name was already known, the updater's domain and
                    // the named domain can differ; AddEndpointsLocked merges them when the
                    // updater's popId appears in endpoints.
                    newCluster = cluster;
                    newCluster.Name = clusterName;

                    clusterMap[clusterName] = newCluster;
                }

                // The sender of the update always becomes the representative of the named domain,
                // replacing any earlier one.
                newCluster.Representative = updater.PointOfPresenceId;

                // add or update endpoints
                AddEndpointsLocked(clusterName, endpoints);

                // remove missing endpoints
                var popIdsToRemove = GetEndpointsToRemoveLocked(clusterName, EndPointConfig.ToPopIds(endpoints));

                // Any member of the named domain whose popId is absent from endpoints is removed.
                // Example: members {A, B, C} and endpoints {A, C} give [B].
                if (!popIdsToRemove.IsNullOrEmpty())
                {
                    RemoveEndpointsLocked(clusterName, popIdsToRemove);
                }
                // The caller gets the removed popIds even when empty; a representative chosen
                // during removal is not returned here.
                return popIdsToRemove;
            }
        }

        public void AddEndpoints(string clusterName, List<EndPointConfig> endpoints)
        {
            lock (@lock)
            {
                AddEndpointsLocked(clusterName, endpoints);
            }
        }

        public DomainEndpoint RemoveEndpoints(string clusterName, List<PointOfPresenceId> popIds)
        {
            lock (@lock)
            {
                return RemoveEndpointsLocked(clusterName, popIds);
            }
        }

        /// <summary>
        /// Records the connection without touching priorityMap, so a domain reached only through
        /// this overload is not listed by GetPrioritizedRoutingDomains unless it already holds a
        /// priority.
        /// </summary>
        public void ConnectionUp(DomainEndpoint upEndpoint, out bool domainHasRepresentative)
        {
            logger.Verbose("connectionUp for connection: {0} point of presence id: {1}",
                upEndpoint.ConnectionContext,
                upEndpoint.PointOfPresenceId);

            lock (@lock)
            {
                ConnectionUpLocked(upEndpoint, out domainHasRepresentative);
            }
        }

        public void ConnectionUp(DomainEndpoint upEndpoint, int priority, out bool domainHasRepresentative)
        {
            logger.Verbose("connectionUp for connection: {0} point of presence id: {1} priority: {2}",
                upEndpoint.ConnectionContext,
                upEndpoint.PointOfPresenceId,
                priority);

            lock (@lock)
            {
                var domain = ConnectionUpLocked(upEndpoint, out domainHasRepresentative);

                // Gives the domain this priority; a domain already listed under a smaller priority
                // keeps that one instead.
                AddDomainWithPriorityLocked(priority, domain);
            }
        }

        /// <summary>
        /// Keeps the endpoint as a member but marks it with the NullConnection sentinel, so it
        /// stays in its domain and is skipped by routing and representative selection until
        /// ConnectionUp stores a real connection again.
        /// </summary>
        public void ConnectionDown(PointOfPresenceId popId)
        {
            logger.Verbose("connectionDown for {0}", popId);

            lock (@lock)
            {
                if (memberMap.TryGetValue(popId, out var cluster))
                {
                    cluster.Members[popId] = ConnectionContext.NullConnection;

                    if (popId.Equals(cluster.Representative))
                    {
                        cluster.Representative = null;
                    }
                }

                // A saved removed instance holds the old connection; dropping it here stops
                // AddEndpointToDomain from restoring a connection that is now down.
                instancesRemovedMap.Remove(popId);
            }
        }

        /// <summary>
        /// Returns null when badPopId has no domain, or when the domain still has a representative
        /// other than badPopId. Otherwise it picks the first member, in the dictionary's
        /// enumeration order, that has a real connection and is not badPopId.
        /// </summary>
        public DomainEndpoint SelectNewRepresentative(PointOfPresenceId badPopId)
        {
            Precondition.ParameterNotNull(badPopId, nameof(badPopId));

            logger.Verbose("Replacing domain representative {0}", badPopId);

            lock (@lock)
            {
                if (!memberMap.TryGetValue(badPopId, out var cluster) || cluster == null)
                {
                    return null;
                }

                if (cluster.Representative != null && cluster.Representative.Equals(badPopId))
                {
                    cluster.Representative = null;
                }

                if (cluster.Representative != null)
                {
                    return null;
                }

                foreach (var entry in cluster.Members)
                {
                    var popId = entry.Key;
                    var conn = entry.Value;

                    if (!conn.Equals(ConnectionContext.NullConnection) && !popId.Equals(badPopId))
                    {
                        cluster.Representative = popId;
                        return new DomainEndpoint(popId, conn);
                    }
                }
            }
            return null;
        }

        public void UsePointOfPresence(PointOfPresenceId popId)
        {
            lock (@lock)
            {
                if (!memberMap.TryGetValue(popId, out var cluster))
                {
                    return;
                }
                // Shifts the rotation used by AddRoutingDomain by one on the next call to
                // GetPrioritizedRoutingDomains.
                cluster.NextNode++;
            }
        }

        public IReadOnlyList<Domain> GetPrioritizedRoutingDomains(out bool hope)
        {
            List<Domain> routingDomains = new List<Domain>();

            // The out flag is set to true on every call, whatever the maps contain.
            hope = true;
            lock (@lock)
            {
                // SortedDictionary enumerates by ascending key, so the smallest priority number
                // comes first in the result.
                foreach (var c in priorityMap)
                {
                    AddRoutingDomain(routingDomains, c.Value);
                }
            }

            return routingDomains;
        }

        public override string ToString()
        {
            return ToString(false);
        }

        public string ToString(bool isDetailed)
        {
            lock (@lock)
            {
                return ToStringLocked(isDetailed);
            }
        }

        public bool IsRepresentative(DomainEndpoint domainEndpoint)
        {
            Precondition.ParameterNotNull(domainEndpoint, nameof(domainEndpoint));

            var popId = domainEndpoint.PointOfPresenceId;

            lock (@lock)
            {
                // False for an endpoint with no domain as well as for a member that is not the
                // representative.
                return memberMap.TryGetValue(popId, out var cluster) && popId.Equals(cluster.Representative);
            }
        }
        internal string ToStringLocked(bool isDetailed)
        {
            var builder = new StringBuilder();

            builder.AppendLine(Environment.NewLine + "Prioritised domain list:");

            // generate domain list
            foreach (var entry in priorityMap)
            {
                var prioDomain = entry.Value;
                builder.AppendLine(string.Format("{0}: {1}", entry.Key, prioDomain.ToString(isDetailed)));
            }

            // generate remove instances list
            if (instancesRemovedMap.Count > 0)
            {
                builder.AppendLine(Environment.NewLine + "Instances Removed:");

                foreach (var entry in instancesRemovedMap)
                {
                    builder.AppendLine(string.Format("{0}: {1}", entry.Key, entry.Value.ToString(isDetailed)));
                }
            }

            if (isDetailed)
            {
                // generate membership listing
                builder.AppendLine(Environment.NewLine + "Members:");

                foreach (var entry in memberMap)
                {
                    var cluster = entry.Value;

                    builder.AppendLine(string.Format("{0}: {1} #{2}", entry.Key, cluster.Name, cluster.DomainId));
                }

                // generate cluster listing
                builder.AppendLine(Environment.NewLine + "Clusters:");

                foreach (var cluster in clusterMap.Values)
                {
                    builder.AppendLine(string.Format("{0} #{1}", cluster.Name, cluster.DomainId));
                }
            }
            return builder.ToString();
        }

        // EXPOSED to for testing only, must holds lock
        internal IReadOnlyDictionary<PointOfPresenceId, RoutingDomain> GetMembers()
        {
            return memberMap;
        }

        /// <summary>
        /// locks: must hold member lock
        /// </summary>
        /// <param name="routingDomains"></param>
        /// <param name="domain"></param>
        private static void AddRoutingDomain(IList<Domain> routingDomains, RoutingDomain domain)
        {
            // Only members with a real connection are copied; a domain whose members are all down
            // is still added, with an empty member list.
            var members = new HashSetList<DomainEndpoint>();

            foreach (var entry in domain.Members)
            {
                if (IsConnected(entry.Value))
                {
                    members.Add(new DomainEndpoint(entry.Key, entry.Value));
                }
            }

            var routingDomain = new Domain(domain.Name, members, domain.Routable);

            if (routingDomain.Members.Count > 0)
            {
                if (routingDomain.Members.Count > 1)
                {
                    // Example: NextNode 7 with 3 connected members rotates the list by 7 % 3 = 1.
                    // Lists of one member are left alone because rotating them changes nothing.
                    var rotateLength = (int) domain.NextNode % routingDomain.Members.Count;
                    members.Rotate(rotateLength);
                }
            }

            routingDomains.Add(routingDomain);
        }

        /// <summary>
        /// locks: must acquired
        /// </summary>
        /// <param name="priority"></param>
        /// <param name="domain"></param>
        private void AddDomainWithPriorityLocked(int priority, RoutingDomain domain)
        {
            // remove misc domain with same priority and add domain
            priorityMap[priority] = domain;

            // remove duplicates
            var foundPriorities = new List<int>();

            // After the assignment above the domain appears at least once, so foundPriorities is
            // never empty and the RemoveAt(0) below cannot fail. The assignment also displaces
            // whatever domain previously held this priority.
            foreach (var entry in priorityMap)
            {
                if (entry.Value == domain)
                {
                    foundPriorities.Add(entry.Key);
                }
            }

            // remove first added priority, which is what we want
            foundPriorities.RemoveAt(0);

            // Sorted enumeration puts the smallest key first, so only the smallest priority for
            // this domain is kept. Example: domain at 2, then ConnectionUp with 5: entries [2, 5],
            // 5 is removed and the domain stays at 2.
            foreach (var p in foundPriorities)
            {
                priorityMap.Remove(p);
            }
        }

        /// <summary>
        /// locks: must acquired
        /// </summary>
        /// <param name="upEndpoint"></param>
        /// <param name="domainHasRepresentative"></param>
        /// <returns></returns>
        private RoutingDomain ConnectionUpLocked(DomainEndpoint upEndpoint, out bool domainHasRepresentative)
        {
            // Stays false for an unknown endpoint, because it becomes the sole member and
            // representative of its own new domain.
            domainHasRepresentative = false;

            var popId = upEndpoint.PointOfPresenceId;

            if (!memberMap.TryGetValue(popId, out var cluster))
            {
                // unknown endpoint: create cluster for it
                memberMap[popId] = cluster = CreateRoutingDomain(GenerateClusterName(), upEndpoint);
            }
            else
            {
                // A known endpoint gets its connection stored and takes over as representative
                // only if the domain had none.
                cluster.Members[popId] = upEndpoint.ConnectionContext;

                if (cluster.Representative == null)
                {
                    cluster.Representative = popId;
                }
                else
                {
                    domainHasRepresentative = true;
                }
            }
            return cluster;
        }

        /// <summary>
        /// Every domain created here starts with exactly one member, which is also its
        /// representative, and with NextNode set to this manager's StartNode.
        /// </summary>
        private RoutingDomain CreateRoutingDomain(string clusterName, DomainEndpoint updater, bool routable = true)
        {
            var cluster = new RoutingDomain
            {
                Name = clusterName,
                Routable = routable,
                Representative = updater.PointOfPresenceId,
                Members =
                {
                    {updater.PointOfPresenceId, updater.ConnectionContext}
                },
                NextNode   = StartNode
            };

            return cluster;
        }
        /// <summary>
        /// locks: must acquired
        /// </summary>
        private void AddEndpointToDomain(RoutingDomain domain, PointOfPresenceId popId)
        {
            // A popId found here was removed by RemoveEndpointsLocked, which saved its connection
            // in a one-member domain; that connection is copied back and the saved entry
            // discarded.
            if (instancesRemovedMap.TryGetValue(popId, out var removedInstanceDomain))
            {
                // instance was removed: connections should exist and we should move it back
                domain.Members[popId] = removedInstanceDomain.Members[popId];
                instancesRemovedMap.Remove(popId);
            }
            else
            {
                // initialize connection to null - we don't know anything about it yet
                domain.Members[popId] = ConnectionContext.NullConnection;
            }
        }

        /// <summary>
        /// locks: must holds lock
        /// </summary>
        /// <param name="keepCluster"></param>
        /// <param name="removeCluster"></param>
        /// <returns></returns>
        private bool MergeRoutingDomainsLocked(RoutingDomain keepCluster, RoutingDomain removeCluster)
        {
            // Every member of removeCluster, connection included, is moved into keepCluster and
            // memberMap is repointed, so later lookups by these popIds reach keepCluster.
            foreach (var entry in removeCluster.Members)
            {
                keepCluster.Members[entry.Key] = entry.Value;
                memberMap[entry.Key] = keepCluster;
            }

            // remove duplicate domains from priority list
            var removedDomains = new List<int>();

            // Collects every priority held by either domain, in ascending order.
            foreach (var entry in priorityMap)
            {
                if (entry.Value == keepCluster
                    || entry.Value == removeCluster)
                {
                    removedDomains.Add(entry.Key);
                }
            }

            // update priority map - replace first domain with the end result
            if (removedDomains.Count > 0)
            {
                // The smallest of those priorities is reassigned to keepCluster and the rest are
                // dropped. Example: keepCluster at 3 and removeCluster at 1 leave keepCluster
                // alone at 1.
                priorityMap[removedDomains[0]] = keepCluster;
                removedDomains.RemoveAt(0);

                foreach (int p in removedDomains)
                {
                    priorityMap.Remove(p);
                }
            }

            // Always returns true; callers do not use the value.
            return true;
        }

        /// <summary>
        /// locks: must hold lock
        /// </summary>
        /// <param name="clusterName"></param>
        /// <param name="endpoints"></param>
        private void AddEndpointsLocked(
            string clusterName, List<EndPointConfig> endpoints)
        {
            // An unknown cluster name leaves the maps unchanged; only a warning is logged.
            if (!clusterMap.TryGetValue(clusterName, out var newCluster))
            {
                logger.Warning("Add endpoints into an unknown cluster {0}", clusterName);
                return;
            }

            foreach (EndPointConfig endpoint in endpoints)
            {
                logger.Verbose("addEndpoint {0} to {1}", endpoint, clusterName);
                var popId = new PointOfPresenceId(endpoint.Id);

                if (memberMap.TryGetValue(popId, out var cluster))
                {
                    // An endpoint already listed under another domain pulls that whole domain into
                    // this one rather than moving only itself.
                    if (cluster != newCluster)
                    {
                        // endpoint was already belong to another cluster
                        MergeRoutingDomainsLocked(newCluster, cluster);
                    }
                }
                else
                {
                    // new instance: we must reinstate it
                    AddEndpointToDomain(newCluster, popId);
                    // The endpoint joins with its saved connection if it had been removed,
                    // otherwise with NullConnection until ConnectionUp reports it.
                    memberMap[popId] = newCluster;
                }
            }
        }
        /// <summary>
        /// locks: must hold lock
        /// </summary>
        /// <param name="clusterName"></param>
        /// <param name="popIdsToRemove"></param>
        private DomainEndpoint RemoveEndpointsLocked(string clusterName, List<PointOfPresenceId> popIdsToRemove)
        {
            // Only the first domain that loses a member is remembered here, and only that domain
            // gets a new representative below.
            RoutingDomain clusterWithRemovedInstances = null;

            // Remove entries from member map
            foreach (var popId in popIdsToRemove)
            {
                logger.Verbose("removeEndpoint {0} from {1}", popId, clusterName);

                // Unknown popIds, including ones already removed, are logged and skipped, so a
                // repeated removal does nothing further.
                if (memberMap.TryGetValue(popId, out var cluster))
                {
                    if (cluster == null)
                    {
                        // we may receive a duplicate removal of an endpoint -
                        // in this case it could have already been removed
                        logger.Warning("removeEndpoint {0} from {1}: endpoint is not known",
                            popId, clusterName);
                    }
                    else
                    {
                        if (clusterWithRemovedInstances == null)
                        {
                            clusterWithRemovedInstances = cluster;
                        }

                        // remove from cluster member map, remove so we don't pick it up,
                        // also save cluster for those instances - it has information we need to restore
                        // them
                        instancesRemovedMap[popId] = CreateRoutingDomain(
                            GenerateClusterName(),
                            new DomainEndpoint(popId, cluster.Members[popId]));

                        // remove from cluster member map
                        cluster.Members.Remove(popId);
                        // The popId leaves both the domain and memberMap; only instancesRemovedMap
                        // still remembers its connection.
                        memberMap.Remove(popId);

                        if (popId.Equals(cluster.Representative))
                        {
                            cluster.Representative = null;
                        }
                    }
                }
                else
                {
                    logger.Warning("removeEndpoint {0} from {1}: endpoint is not known",
                        popId, clusterName);
                }
            }

            // When the removal cleared the representative, the first member with a real connection
            // takes over and is returned to the caller; null is returned when none qualifies or
            // the representative survived.
            if (clusterWithRemovedInstances != null
                && clusterWithRemovedInstances.Representative == null)
            {
                // deduce new representative automatically
                foreach (var entry in clusterWithRemovedInstances.Members)
                {
                    if (!entry.Value.Equals(ConnectionContext.NullConnection))
                    {
                        clusterWithRemovedInstances.Representative = entry.Key;
                        return new DomainEndpoint(entry.Key, entry.Value);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// locks: must hold lock
        /// </summary>
        /// <param name="clusterName"></param>
        /// <param name="popIdsToKeep"></param>
        /// <returns></returns>
        private List<PointOfPresenceId> GetEndpointsToRemoveLocked(
            string clusterName,
            List<PointOfPresenceId> popIdsToKeep)
        {
            // Set difference over the domain's current member keys. Throws if clusterName is not
            // in clusterMap, which SetEndpoints prevents by registering the name first.
            return clusterMap[clusterName].Members.Keys.Except(popIdsToKeep).ToList();
        }

        /// <summary>
        /// Generates a unique cluster name
        /// </summary>
        /// <returns></returns>
        private static string GenerateClusterName()
        {
            // Each call yields a new name from ClusterIdGenerator.GetNext, so domains created for
            // unknown or removed endpoints are named with the "Cluster_" prefix.
            return "Cluster_" + ClusterIdGenerator.GetNext();
        }

        private static bool IsConnected(ConnectionContext ctx)
        {
            // The NullConnection sentinel is the only value treated as disconnected; every other
            // context counts as connected.
            return !ObjectEx.Equals<ConnectionContext>(ctx, ConnectionContext.NullConnection);
        }
    }
}
