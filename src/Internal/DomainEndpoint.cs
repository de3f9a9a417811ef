/*
 * Identifies an endpoint by a point-of-presence id and a connection context, both required
 * non-null, and gives it value equality so that it can serve in sets and as a key.
 */
namespace Talrotrolp.Bravelor.Internal
{
    using System;

    using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

    internal class DomainEndpoint : IEquatable<DomainEndpoint>
    {
        public DomainEndpoint(PointOfPresenceId pointOfPresenceId, ConnectionContext connectionContext)
        {
            PointOfPresenceId = pointOfPresenceId ?? throw new ArgumentNullException("pointOfPresenceId");
            ConnectionContext = connectionContext ?? throw new ArgumentNullException("connectionContext");
        }

        public PointOfPresenceId PointOfPresenceId { get; }
        public ConnectionContext ConnectionContext { get; }

        public override bool Equals(object obj)
        {
            // Delegates to ObjectEx.EqualsClass, while the typed overload below compares both
            // properties.
            return ObjectEx.EqualsClass(this, obj);
        }

        public bool Equals(DomainEndpoint other)
        {
            if (other == null) return false;

            return ObjectEx.Equals(this.PointOfPresenceId, other.PointOfPresenceId) &&
                   ObjectEx.Equals(this.ConnectionContext, other.ConnectionContext);

        }

        public override int GetHashCode()
        {
            // Hashes the same two properties that equality compares, so equal endpoints get equal
            // hashes.
            return HashCode<DomainEndpoint>
                .Hash(PointOfPresenceId)
                .Hash(ConnectionContext);
        }

        public override string ToString()
        {
            return $"PopId:{PointOfPresenceId}, " + $"ConnectionContext:{ConnectionContext}";
        }
    }
}
