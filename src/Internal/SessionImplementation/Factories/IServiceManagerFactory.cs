/*
 * Declares a factory that creates an IServiceManager from a ServiceManagerConfig and a
 * ServiceCodeUpdateFn, the delegate the new manager is given.
 */
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates;

namespace Talrotrolp.Bravelor.Internal.SessionImplementation.Factories
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface IServiceManagerFactory
    {
        IServiceManager CreateServiceManager( ServiceCodeUpdateFn serviceCodeUpdateFn, ServiceManagerConfig serviceManagerConfig );
    }
}
