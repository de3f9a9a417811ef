/*
 * Holds service definitions in one process-wide instance reached through getInstance. Two
 * Hashtables sit under a single lock: one maps each ServiceDefinitionId to its definition, the
 * other maps a definition name to the id with the highest version added so far. A lookup by name
 * alone therefore yields the newest definition, while older versions stay reachable through their
 * full id.
 */
using System.Collections;
using System.Diagnostics;

using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal;

internal sealed class ServiceDefinitionManager
{
    private static readonly Logger Logger = LoggerCreator.CreateUnscoped(nameof(ServiceDefinitionManager));
    private readonly object mutex = new(); // Guards all members

    private readonly Hashtable d_mapIdToServiceDefinition;

    // Map from the service name to the id with the highest version
    private readonly Hashtable d_mapNameToServiceDefinitionId;

    /// <summary>
    /// Created once with the type. Every getInstance call returns this same instance, and the
    /// private constructor prevents any other.
    /// </summary>
    private static readonly ServiceDefinitionManager s_serviceDefinitionManager = new();

    private ServiceDefinitionManager()
    {
        d_mapIdToServiceDefinition = new Hashtable();
        d_mapNameToServiceDefinitionId = new Hashtable();
    }

    public static ServiceDefinitionManager getInstance()
    {
        return s_serviceDefinitionManager;
    }

    //-------------------------------------------------------------------------
    public ServiceDefinition getServiceDefinition(
        ServiceDefinitionId svcDefinitionId)
    {
        lock (mutex)
        {
            return (ServiceDefinition)d_mapIdToServiceDefinition[
                svcDefinitionId
            ];
        }
    }

    //-------------------------------------------------------------------------
    public ServiceDefinition getServiceDefinition(
        string serviceDefinitionName)
    {
        lock (mutex)
        {
            // A name lookup goes through the id map in two steps under one lock, and returns null
            // if the name has no id yet.
            var svcDefId = (ServiceDefinitionId)d_mapNameToServiceDefinitionId[
                serviceDefinitionName
            ];

            if (svcDefId != null)
            {
                return (ServiceDefinition)d_mapIdToServiceDefinition[svcDefId];
            }
        }

        return null;
    }

    //-------------------------------------------------------------------------
    public void addServiceDefinition(
        ServiceDefinitionId serviceDefinitionId,
        ServiceDefinition serviceDefinition)
    {
        Logger.Info("Add service def: {0}", serviceDefinitionId, null);
        lock (mutex)
        {
            // The id map is written first and unconditionally, replacing any definition stored
            // under an equal id. If compareVersion below throws, for example on a non-numeric
            // version, the definition stays reachable by id but the name mapping is left
            // unchanged.
            d_mapIdToServiceDefinition[serviceDefinitionId] = serviceDefinition;

            var existingMapping = (ServiceDefinitionId)d_mapNameToServiceDefinitionId[
                                    serviceDefinitionId.svcDefinitionName()];

            // only update the name to highest version if our new version
            // is greater than the existing mapping
            if((existingMapping == null) ||
                serviceDefinitionId.compareVersion(existingMapping) >= 0)
            {
                // The check skips building the two id strings when Info logging is off.
                if (Logger.IsLoggable(TraceLevel.Info))
                {
                    var previousDefinition = existingMapping != null ?
                        existingMapping.ToString() :
                        "None";

                    Logger.Info(
                        $"Updating service definition from: {previousDefinition} " +
                        $"to: {serviceDefinitionId}",
                        null);
                }

                d_mapNameToServiceDefinitionId[
                    serviceDefinitionId.svcDefinitionName()] =
                    serviceDefinitionId;
            }
        }
    }
}
