/*
 * Maps service names to ServiceDefinitionId values in a Hashtable. Every lookup, insert and
 * removal runs under a lock on the instance, so callers on different threads share one consistent
 * map.
 */
using System.Collections.Generic;
using System.Collections;
using Talrotrolp.Bravelor.Internal;
namespace Talrotrolp.Bravelor.impl {
internal class ServiceDefinitionResolveCache {
    private Hashtable d_svcDefinitionNameCache;

    public ServiceDefinitionResolveCache() {
        d_svcDefinitionNameCache = new Hashtable();
    }

    public ServiceDefinitionId getSvcDefinitionId(string serviceName) {
        ServiceDefinitionId result;
        lock (this) {
            // A name that is not in the table makes the Hashtable indexer return null.
            result = (ServiceDefinitionId)d_svcDefinitionNameCache[serviceName];
        }
        return result;
    }

    public void addSvcDefinitionId(string serviceName,
                                          ServiceDefinitionId svcDefinitionId) {
        lock (this) {
            // Assigning through the indexer replaces an existing entry for the same name instead
            // of throwing as Hashtable.Add would.
            d_svcDefinitionNameCache[serviceName] = svcDefinitionId;
        }
    }

    public void removeSvcDefinitionId(string serviceName) {
        lock (this) {
            d_svcDefinitionNameCache.Remove(serviceName);
        }
    }
}
}
