using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates
{
    /// <summary>
    /// Callback to complete after connection task is complete
    /// </summary>
    /// <param name="ctx">Connection context</param>
    /// <param name="guid">Unique request identifier</param>
    /// <seealso cref="IServiceManager.SetRegistrationAnnouncementCb"/>
    internal delegate void ConnectionCompletionCallback( DetailedResult result, ServiceImpl service, ConnectionContext ctx, RequestGuid guid );
}
