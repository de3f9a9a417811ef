/*
 * Declares one factory that builds a service-availability event for a service name from an admin
 * schema and a list of server addresses.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Interfaces;

namespace Talrotrolp.Bravelor.Internal.ServiceManagement
{
    internal interface IServiceManagerMessageFactory
    {
        EventImpl CreateServiceAvailabilityInfoMessage( SchemaImpl adminSchema, ServiceName serviceName,
            List<string> serverAddresses );
    }
}
