using System;
using System.Collections;

using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// Process-wide registry kept behind a single instance; every map access takes a lock on that
    /// instance.
    /// </summary>
    sealed class ServiceDefinitionManager
    {
        private static Logger s_logger = Logger.getLogger("bravelor.ServiceDefinitionManager");
        private static ServiceDefinitionManager s_serviceDefinitionManager = new ServiceDefinitionManager();

        /// <summary>
        /// Mapping from fully qualified service def name to service definition instance
        /// </summary>
        private Hashtable d_mapIdToServiceDefinition;

        /// <summary>
        /// mapping from short service def name to full service def name
        /// </summary>
        private Hashtable d_mapNameToServiceDefinitionId;
        private ServiceDefinitionManager()
        {
            d_mapIdToServiceDefinition = new Hashtable();
            d_mapNameToServiceDefinitionId = new Hashtable();
        }
        public static ServiceDefinitionManager getInstance()
        {
            return s_serviceDefinitionManager;
        }
        public ServiceDefinition getServiceDefinition(ServiceDefinitionId svcDefinitionId)
        {
            lock (this)
            {
                return (ServiceDefinition)d_mapIdToServiceDefinition[svcDefinitionId];
            }
        }
        /// <summary>
        /// Resolves a short name to the newest registered ID, then to its definition; returns null
        /// if the name is unknown.
        /// </summary>
        public ServiceDefinition getServiceDefinition(String serviceDefinitionName)
        {
            lock (this)
            {
                ServiceDefinitionId serviceDefinitionId =
                    (ServiceDefinitionId)d_mapNameToServiceDefinitionId[serviceDefinitionName];
                if (serviceDefinitionId != null)
                {
                    return (ServiceDefinition)
                        d_mapIdToServiceDefinition[serviceDefinitionId];
                }

                return null;
            }
        }
        /// <summary>
        /// The definition is always stored under its full ID, but the name only points to it when
        /// its version is equal to or higher than the one already there.
        /// </summary>
        public void addServiceDefinition(ServiceDefinitionId serviceDefinitionId,
                ServiceDefinition serviceDefinition)
        {
            s_logger.info(string.Format("Add service def: {0}", serviceDefinitionId.ToString()));
            lock (this)
            {
                d_mapIdToServiceDefinition[serviceDefinitionId] = serviceDefinition;
                ServiceDefinitionId existingServiceDefinitionId =
                    (ServiceDefinitionId)d_mapNameToServiceDefinitionId[
                    serviceDefinitionId.svcDefinitionName()];
                //Compare and update existing entry if needed.
                //Either same svc def names, was a single major version change,
                //or was just a minor version change.
                //Whenever minor versions are compatible, using the higher version
                //out of the existing and the new changes, works fine.
                if ((existingServiceDefinitionId == null)
                        || (serviceDefinitionId.compareVersion(existingServiceDefinitionId) >= 0)
                        )
                {
                    s_logger.info(string.Format(
                            "Updating service definition from: {0} to: {1}",
                                (existingServiceDefinitionId != null) ? existingServiceDefinitionId.ToString() : "None",
                                serviceDefinitionId));
                    // Because the check is >=, registering the same version again repoints the
                    // name to the newer call's ID.
                    d_mapNameToServiceDefinitionId[serviceDefinitionId.svcDefinitionName()] =
                        serviceDefinitionId;
                }
            }
        }
    }
}
