using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates
{
    /// <summary>
    /// Invoke callback after service operation is complete
    /// </summary>
    /// <param name="result">Result of the request</param>
    /// <param name="service">Service being started</param>
    /// <param name="guid">Unique request identifier</param>
    internal delegate void ServiceOperationCallback(DetailedResult result, ServiceImpl service, [CanBeNull] RequestGuid guid );
}
