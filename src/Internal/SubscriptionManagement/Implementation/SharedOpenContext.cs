/*
 * Reference-counted context shared by the open results of one request, holding one endpoint
 * selector handle, the operation type and the service.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Routing;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class SharedOpenContext : ManualReferenceCounter
    {
        public SharedOpenContext(IEndpointSelectorHandle serviceHandle, OpType opType, ServiceImpl service)
        {
            this.ServiceHandle = serviceHandle;
            this.OpType = opType;
            this.Service = service;
        }

        public IEndpointSelectorHandle ServiceHandle { get; }

        public OpType OpType { get; }

        public ServiceImpl Service { get; }

        protected override void OnAllReferencesExhausted()
        {
            // Disposes the handle once every reference has been released. A null handle is
            // skipped.
            this.ServiceHandle?.Dispose();
        }
    }
}
