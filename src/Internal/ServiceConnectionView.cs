/*
 * Records which connection currently serves each service in two independent maps, one keyed by
 * subscription service object and one keyed by numeric service code. An update overwrites any
 * earlier connection for its key, and lookups return null for an unknown key. The reverse queries
 * scan every entry for values equal to a given connection. A single lock guards both maps, so no
 * reader sees a map while it is being changed.
 */
namespace Talrotrolp.Bravelor.Internal
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics;
    using Talrotrolp.Bravelor.Internal.Interfaces;
    using Logging;
    using Talrotrolp.Bravelor.Internal.ServiceImplementation;

    internal class ServiceConnectionView : IServiceConnectionView
    {
        /// <summary>
        /// Keyed by the service object itself, so lookups depend on ServiceImpl's equality.
        /// </summary>
        private readonly Dictionary<ServiceImpl, ConnectionContext> d_subConnectionServiceCodeMap;
        private readonly Dictionary<uint, ConnectionContext> d_connectionServiceCodeMap;
        private readonly object d_lock = new object();
        private readonly Logger logger;

        public ServiceConnectionView(LoggerCreator loggerCreator)
        {
            d_subConnectionServiceCodeMap = new Dictionary<ServiceImpl, ConnectionContext>();
            d_connectionServiceCodeMap = new Dictionary<uint, ConnectionContext>();
            logger = loggerCreator.Create(nameof(ServiceConnectionView));
        }

        public void UpdateSubConnection(ConnectionContext ctx, ServiceImpl service)
        {
            lock (d_lock)
            {
                logger.Debug("Updating subscription service {0} to connection {1}", service.Name, ctx);
                d_subConnectionServiceCodeMap[service] = ctx;
            }
        }

        public ConnectionContext GetSubConnection(ServiceImpl service)
        {
            lock (d_lock)
            {
                return d_subConnectionServiceCodeMap.TryGetValue(service, out ConnectionContext ctx)
                    ? ctx
                    : null;
            }
        }

        /// <summary>
        /// Collects matching services and their IDs under the lock, then builds the ID string
        /// outside it, and only when verbose logging is enabled. The result is a new list, empty
        /// when nothing maps to ctx.
        /// </summary>
        public List<ServiceImpl> GetAllSubServiceCodes(ConnectionContext ctx)
        {
            List<ServiceImpl> serviceNames = new List<ServiceImpl>();
            List<uint> serviceIds = new List<uint>();
            lock (d_lock)
            {
                foreach (var serviceToConnectionToken in d_subConnectionServiceCodeMap)
                {
                    if (object.Equals(serviceToConnectionToken.Value, ctx))
                    {
                        serviceNames.Add(serviceToConnectionToken.Key);
                        serviceIds.Add(serviceToConnectionToken.Key.GetServiceId());
                    }
                }
            }
            if (Logger.IsLoggable(TraceLevel.Verbose))
            {
                logger.Verbose($"Returning all sub service codes for {ctx}: {string.Join(" ", serviceIds)}");
            }

            return serviceNames;
        }

        public void UpdateConnection(ConnectionContext ctx, uint serviceCode)
        {
            lock (d_lock)
            {
                logger.Debug("Updating service code {0} to connection {1}", serviceCode, ctx);
                d_connectionServiceCodeMap[serviceCode] = ctx;
            }
        }

        public ConnectionContext GetConnection(uint serviceCode)
        {
            lock (d_lock)
            {
                return d_connectionServiceCodeMap.TryGetValue(serviceCode, out ConnectionContext ctx)
                    ? ctx
                    : null;
            }
        }

        /// <summary>
        /// Scans every code in turn and returns a new list, which is empty when no code maps to
        /// ctx.
        /// </summary>
        public List<uint> GetAllServiceCodes(ConnectionContext ctx)
        {
            lock (d_lock)
            {
                return d_connectionServiceCodeMap.Where(x => object.Equals(x.Value, ctx)).Select(x => x.Key).ToList();
            }
        }
    }
}
