/*
 * Takes actions keyed by service name and connection through ExecuteOnRegistration, to be tied to
 * the result that RegisterationComplete reports. ConnectionDown and RemoveJobs act per connection
 * or per service.
 */
using System;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface IDeferredRequestManager
    {
        void ExecuteOnRegistration(Action request, ServiceName serviceName, ConnectionContext connectionContext);
        void RegisterationComplete(DetailedResult result, ServiceImpl service, ConnectionContext ctx, RequestGuid guid);
        void ConnectionDown(ConnectionContext connectionContext);
        void RemoveJobs(ServiceName serviceName);
    }
}
