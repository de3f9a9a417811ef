/*
 * Creates an IConnectionAuthorizer for one ConnectionContext and RdpIdentity. It is given a
 * back-off retry factory and callbacks for success and failure, and is returned inside a
 * DisposableInstance wrapper.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.RdpAuthorization.Implementation;

namespace Talrotrolp.Bravelor.Internal.Aik
{
    internal interface IConnectionAuthorizerFactory
    {
        DisposableInstance<IConnectionAuthorizer> CreateInstance(
            ConnectionContext connection,
            IBackOffRetryFactory backoffRetryFactory,
            RdpIdentity rdpIdentity,
            ConnectionAuthorizerSuccessCallback successCallback,
            ConnectionAuthorizerFailureCallback failureCallback);
    }
}
