/*
 * Event arguments that give subscribers a read-only set of endpoint selector handles. The set
 * passed to the constructor is stored and returned as is.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Routing;

namespace Talrotrolp.Bravelor.Internal.Routing
{
    internal class WakeupEventArgs : EventArgs
    {
        private readonly IReadOnlySet<IEndpointSelectorHandle> handles;

        public WakeupEventArgs(IReadOnlySet<IEndpointSelectorHandle> handles)
        {
            this.handles = handles;
        }

        public IReadOnlySet<IEndpointSelectorHandle> Handles
        {
            get { return handles; }
        }
    }
}
