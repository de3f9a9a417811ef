/*
 * Declares a contract that accepts parameterless jobs for a service name and connection, and takes
 * registration results, connection loss and per-service job removal.
 */
namespace Talrotrolp.Bravelor.Internal
{
    internal interface DeferredRequestManager
    {
        void ExecuteOnRegistration(DeferredRequestManager_Types.DeferredRequestJob request, 
            ServiceName serviceName, 
            ConnectionContext connectionContext);
        
        void RegisterationComplete(DetailedResult result, ServiceImplementation.ServiceImpl service, ConnectionContext ctx, Requests.RequestGuid guid);
        
        void ConnectionDown(ConnectionContext connectionContext);
        
        void RemoveJobs(ServiceName serviceName);
    }

    internal struct DeferredRequestManager_Types
    {
        /// <summary>
        /// Jobs have no parameters or result, so each one captures its own data.
        /// </summary>
        public delegate void DeferredRequestJob();
    };
}
