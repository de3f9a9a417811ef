/*
 * Combines an identity and a user option string into one immutable value that compares and hashes
 * by both parts, so it can act as a dictionary key, as it does in the resubscription maps of this
 * namespace.
 */
using System;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class IdentityUserOptionPair : IEquatable<IdentityUserOptionPair>
    {
        private readonly AbstractIdentity identity;
        private readonly string userOption;

        public IdentityUserOptionPair(AbstractIdentity identity, string userOption)
        {
            this.identity = identity;
            this.userOption = userOption;
        }

        public AbstractIdentity Identity => this.identity;

        public string UserOption => this.userOption;

        public override int GetHashCode() => HashCode<IdentityUserOptionPair>.Hash(this.identity).Hash(this.userOption);

        public override bool Equals(object obj) => ObjectEx.EqualsClass(this, obj);

        public bool Equals(IdentityUserOptionPair other)
        {
            if (other == null)
            {
                return false;
            }

            // This is the static object.Equals, so two null identities or two null options count
            // as equal, and a non-null value defers to its own Equals override.
            return Equals(this.identity, other.identity)
                   && Equals(this.userOption, other.userOption);
        }
    }
}
