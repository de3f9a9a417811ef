/*
 * Holds the two selector handles used for resolving and for connectivity and releases them
 * together. They can be two distinct handles, or a single handle that fills both roles.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Routing;

namespace Talrotrolp.Bravelor.Internal.Routing
{
    internal class EndpointSelectorHandles
    {
        public EndpointSelectorHandles(IEndpointSelectorHandle resolveHandle, IEndpointSelectorHandle connectivityHandle)
        {
            Precondition.ParameterNotNull(resolveHandle, nameof(resolveHandle));
            Precondition.ParameterNotNull(connectivityHandle, nameof(connectivityHandle));

            ResolveHandle = resolveHandle;
            ConnectivityHandle = connectivityHandle;
        }

        public EndpointSelectorHandles(IEndpointSelectorHandle handle)
        {
            Precondition.ParameterNotNull(handle, nameof(handle));

            ResolveHandle = handle;
            ConnectivityHandle = handle;
        }

        public IEndpointSelectorHandle ResolveHandle { get; }

        public IEndpointSelectorHandle ConnectivityHandle { get; }

        /// <summary>
        /// With the single-handle constructor both properties refer to the same object, so that
        /// object receives both Dispose calls, resolve first.
        /// </summary>
        public void ReleaseHandles()
        {
            ResolveHandle.Dispose();
            ConnectivityHandle.Dispose();
        }
    }
}
