/*
 * Tracks which connections registered each service, split into groups keyed by a
 * registration-parts bitmask. Connections are added and looked up by exact name and parts, or
 * gathered from every group whose bits overlap a requested mask. A service can be removed whole,
 * or one connection can be removed from every group. Sets that become empty are kept, so their
 * parts still show up in GetAllRegisteredParts.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.ServiceManagement.Implementation.Components
{
    internal class ServicePartRegistry
    {
        /// <summary>
        /// The outer key is the service name and the inner key the parts bitmask. Each value is a
        /// set, so a connection appears at most once per group.
        /// </summary>
        private readonly NestedDictionary<ServiceName, int, HashSet<ConnectionContext>> connections
            = new NestedDictionary<ServiceName, int, HashSet<ConnectionContext>>();

        private readonly Logger logger;

        public ServicePartRegistry(LoggerCreator loggerCreator)
        {
            logger = loggerCreator.Create("ServicePartRegistry");
        }

        public bool Contains(NameOptionPair nameOptionPair)
        {
            return connections.Contains(nameOptionPair.ServiceName, nameOptionPair.RegistrationParts);
        }

        /// <summary>
        /// Creates the group on first use. The out value is the stored set itself, holding every
        /// connection for the pair, the new one included. Adding a connection that is already
        /// present changes nothing.
        /// </summary>
        public void AddConnectionContext(NameOptionPair nameOptionPair, ConnectionContext context,
            out HashSet<ConnectionContext> registeredConnections)
        {
            if (!connections.TryGetValue(nameOptionPair.ServiceName, nameOptionPair.RegistrationParts,
                out registeredConnections))
            {
                registeredConnections = new HashSet<ConnectionContext>();
                connections.Add(nameOptionPair.ServiceName, nameOptionPair.RegistrationParts, registeredConnections);
            }

            registeredConnections.Add(context);
        }

        public bool TryGetConnections(NameOptionPair nameOptionPair,
            out HashSet<ConnectionContext> registeredConnections)
        {
            return connections.TryGetValue(nameOptionPair.ServiceName, nameOptionPair.RegistrationParts,
                out registeredConnections);
        }

        /// <summary>
        /// Hands back the removed service's part groups. Returns false when the service has no
        /// entry.
        /// </summary>
        public bool Remove(ServiceName serviceName,
            out Dictionary<int, HashSet<ConnectionContext>> serviceConnections)
        {
            if (!connections.TryGetValue(serviceName, out serviceConnections))
            {
                return false;
            }
            return connections.Remove(serviceName);
        }

        /// <summary>
        /// Always returns a new set, which is empty for an unknown service or a zero mask. Example:
        /// a request of 0b011 against groups 0b001 {A}, 0b100 {B} and 0b010 {A, C} gives {A, C}.
        /// </summary>
        public void GetAllServiceConnections(ServiceName serviceName, int serviceRegisteredParts,
            out HashSet<ConnectionContext> foundConnections)
        {
            foundConnections = new HashSet<ConnectionContext>();
            Dictionary<int, HashSet<ConnectionContext>> registeredParts;
            if (!connections.TryGetValue(serviceName, out registeredParts))
            {
                return;
            }

            foreach (KeyValuePair<int, HashSet<ConnectionContext>> keyValuePair in registeredParts)
            {
                int registrationParts = keyValuePair.Key;
                HashSet<ConnectionContext> registeredConnections = keyValuePair.Value;
                // Using bitmask for intersection of registrations
                if ((registrationParts & serviceRegisteredParts) != 0)
                {
                    foundConnections.UnionWith(registeredConnections);
                }
            }
        }

        /// <summary>
        /// One pair for every name and parts combination, including groups left empty by
        /// RemoveConnection.
        /// </summary>
        public LinkedList<NameOptionPair> GetAllRegisteredParts()
        {
            var nameOptionPairs = new LinkedList<NameOptionPair>();
            foreach (KeyValuePair<ServiceName, Dictionary<int, HashSet<ConnectionContext>>> serviceEntry in connections)
            {
                ServiceName serviceName = serviceEntry.Key;
                foreach (int registeredParts in serviceEntry.Value.Keys)
                {
                    nameOptionPairs.AddLast(new NameOptionPair(serviceName, registeredParts));
                }
            }

            return nameOptionPairs;
        }

        /// <summary>
        /// Removes the connection from every group and returns one tuple per group it was in. Each
        /// tuple holds the stored set after removal, possibly empty. Only the inner sets change, so
        /// the dictionary enumeration stays valid.
        /// </summary>
        public LinkedList<Tuple<ServiceName, int, HashSet<ConnectionContext>>> RemoveConnection(
            ConnectionContext connectionContext)
        {
            var result =
                new LinkedList<Tuple<ServiceName, int, HashSet<ConnectionContext>>>();

            foreach (KeyValuePair<ServiceName, Dictionary<int, HashSet<ConnectionContext>>> serviceEntry in connections)
            {
                ServiceName serviceName = serviceEntry.Key;
                foreach (KeyValuePair<int, HashSet<ConnectionContext>> optionsEntry in serviceEntry.Value)
                {
                    int registrationParts = optionsEntry.Key;
                    HashSet<ConnectionContext> registeredConnections = optionsEntry.Value;

                    if (registeredConnections.Remove(connectionContext))
                    {
                        logger.Verbose(
                            "Connection {0} removed for service {1}, registrationParts = {2}",
                            connectionContext, serviceName, registrationParts);
                        result.AddLast(Tuple.Create(serviceName, registrationParts, registeredConnections));
                    }
                    else
                    {
                        logger.Verbose(
                            "Connection {0} was not found for service {1}, registrationParts = {2}",
                            connectionContext, serviceName, registrationParts);
                    }
                }
            }

            return result;
        }
    }
}
