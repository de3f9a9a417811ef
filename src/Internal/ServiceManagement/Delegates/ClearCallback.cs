using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates
{
    /// <summary>
    ///     Callback to be invoked when clearing existing service
    /// </summary>
    /// <param name="service">Service to be cleared </param>
    /// <seealso cref="IServiceManager.DeregisterService" />
    internal delegate void ClearCallback( ServiceImpl service );
}
