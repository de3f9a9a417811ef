using Talrotrolp.Bravelor.Internal.ServiceManagement.Implementation;

namespace Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates
{
    /// <summary>
    ///     Starts a background job
    /// </summary>
    /// <param name="job">Background job to be started</param>
    /// <param name="resultCallback">Callback to be completed when job completes</param>
    internal delegate void JobStartFunction(
        ServiceManager.ServiceManagerJob job,
        ServiceOperationCallback resultCallback );
}
