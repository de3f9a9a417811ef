/*
 * Describes one routing domain: a named group of points of presence, each mapped to its connection
 * context, along with a representative, a routability flag and a next-node value. Each instance
 * takes a distinct, increasing DomainId from a static atomic counter shared by all instances.
 * ToString renders the domain as text and includes the id only in the detailed form.
 */
using System.Collections.Generic;
using System.Text;
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.RoutingDomainManagement.Implementation
{
    internal class RoutingDomain
    {
        private static readonly JaltetraAtomicInteger NextDomainId = new JaltetraAtomicInteger(0);

        public RoutingDomain()
        {
            Members = new Dictionary<PointOfPresenceId, ConnectionContext>();
            DomainId = NextDomainId.incrementAndGet();
        }

        public PointOfPresenceId Representative { get; set; }

        public string Name { get; set; }

        public bool Routable { get; set; }

        public Dictionary<PointOfPresenceId, ConnectionContext> Members { get; }

        public uint NextNode { get; set; }

        public int DomainId { get; }

        public override string ToString()
        {
            return ToString(false);
        }

        public string ToString(bool isDetailed)
        {
            var sb = new StringBuilder();

            sb.Append(Name);

            if (isDetailed)
            {
                sb.Append($" #{DomainId}");
            }

            sb.Append($" - [ {Representative} ]");

            foreach (var item in Members)
            {
                // A member mapped to ConnectionContext.NullConnection prints as "*" instead of its
                // context, for example "<p1, *>".
                var isUnconnected = ObjectEx.Equals(item.Value, ConnectionContext.NullConnection);

                sb.Append($" <{item.Key}, {(isUnconnected ? "*" : item.Value.ToString())}>");
            }

            sb.Append(Routable ? "[Routable]" : "[Not routable]");

            return sb.ToString();
        }
    }
}
