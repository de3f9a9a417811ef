using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates
{
    /// <summary>
    /// Callback to complete after service manager I/O progress
    /// </summary>
    internal delegate void ServiceOperationCompletionCallback( DetailedResult result, ServiceImpl service );
}
