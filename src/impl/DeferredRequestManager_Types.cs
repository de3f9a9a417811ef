/*
 * Declares a manager that is handed request jobs with a service name and connection context
 * through executeOnRegistration, runs each job through its single execute method, and also acts as
 * a service completion callback.
 */
namespace Talrotrolp.Bravelor.impl
{
    interface DeferredRequestManager : ServiceManager_Types.CompletionCallback
    {
        ServiceImpl getService(string name);
        void executeOnRegistration(
            DeferredRequestManager_Types.DeferredRequestJob request,
            ServiceName serviceName,
            ConnectionContext connectionContext);
        /// <summary>
        /// A lost connection is reported by its context alone, with no job or service name.
        /// </summary>
        void connectionDown(ConnectionContext connectionContext);
    }
    struct DeferredRequestManager_Types
    {
        internal interface DeferredRequestJob
        {
            void execute();
        }
    }
}
