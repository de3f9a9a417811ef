using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.RoutingDomainManagement.Implementation {
    internal class RoutingDomain {
        public RoutingDomain() {
        }

        /// <summary>
        /// Shared across all instances in the process, so DomainId values are distinct per domain
        /// created, starting at 1.
        /// </summary>
        private static readonly JaltetraAtomicInteger NextDomainId =
            new JaltetraAtomicInteger(0);

        public PointOfPresenceId Representative { get; set; }
        /// <summary>
        /// Keyed by point of presence, so each point holds at most one context.
        /// ConnectionContext.NullConnection marks a point without an established connection.
        /// </summary>
        public Dictionary<PointOfPresenceId, ConnectionContext> Members { get; } =
            new Dictionary<PointOfPresenceId, ConnectionContext>();
        public int DomainId { get; } = NextDomainId.incrementAndGet();
        public string Name { get; set; }
        public bool Routable { get; set; }
        /// <summary>
        /// Rotation offset for the member order; set and advanced by RoutingDomainManager.
        /// </summary>
        public uint NextNode { get; set; }

        /// <summary>
        /// Return a string representation of this domain.
        /// </summary>
        /// <returns>string representation of this domain.</returns>
        public override string ToString() {
            return ToString(false);
        }

        /// <summary>
        /// Return a string representation of this domain. Appends the string representation of each connection context
        /// if isDetailed is true.
        /// </summary>
        /// <returns>string representation of this domain.</returns>
        public string ToString(bool isDetailed) {
            StringBuilder builder = new StringBuilder();
            builder.Append(Name);
            if (isDetailed) {
                builder.Append($" #{DomainId}");
            }
            builder.Append($" - [ {Representative} ]");
            foreach (KeyValuePair<PointOfPresenceId, ConnectionContext> value in Members) {
                // Entries equal to NullConnection are shown as "*" instead of calling ToString on
                // that context.
                bool isNotEstablished = ObjectEx.Equals(value.Value, ConnectionContext.NullConnection);
                builder.Append($" <{value.Key}, {(isNotEstablished ? "*" : value.Value.ToString())}>");
            }
            builder.Append(Routable ? "[Routable]" : "[Not routable]");
            return builder.ToString();
        }
    }
}
