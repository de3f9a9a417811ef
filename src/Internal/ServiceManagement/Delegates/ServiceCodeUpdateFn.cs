/*
 * Delegate that takes a single ServiceImpl and returns nothing.
 */
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates
{
    internal delegate void ServiceCodeUpdateFn( ServiceImpl service );
}
