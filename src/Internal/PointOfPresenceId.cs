/*
 * Wraps an identifier string so it can be compared and hashed by value. Equality is an ordinal
 * comparison of the strings, and the hash comes from the same string, so equal ids land in the
 * same dictionary bucket, as PointOfPresenceIdMap needs.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal
{
    internal class PointOfPresenceId : IEquatable<PointOfPresenceId>
    {
        private readonly String pointOfPresenceId;

        public PointOfPresenceId(String pointOfPresenceId)
        {
            this.pointOfPresenceId = pointOfPresenceId;
        }

        public String PointOfPresenceIdentifier => pointOfPresenceId;

        public override String ToString()
        {
            return pointOfPresenceId;
        }

        public override bool Equals(Object obj)
        {
            // Any object that is not a PointOfPresenceId, including null, is unequal.
            var other = obj as PointOfPresenceId;
            return other != null && Equals(other);
        }

        public bool Equals(PointOfPresenceId other)
        {
            if (other == null) return false;
            return pointOfPresenceId.EqualsOrdinal(other.pointOfPresenceId);
        }

        public override int GetHashCode()
        {
            return (int)HashCode<PointOfPresenceId>.Hash(pointOfPresenceId);
        }
    }
}
