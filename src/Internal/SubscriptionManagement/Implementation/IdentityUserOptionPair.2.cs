/*
 * Key pairing an identity with a user option, compared and hashed on both parts so equal pairs
 * collide as dictionary keys, as in DataSetsToOpen.
 */
using System;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation {
    internal class IdentityUserOptionPair : IEquatable<IdentityUserOptionPair> {
        private readonly AbstractIdentity identity;
        private readonly string userOption;

        public IdentityUserOptionPair(AbstractIdentity identity, string userOption) {
            this.identity = identity;
            this.userOption = userOption;
        }

        public AbstractIdentity Identity {
            get { return identity; }
        }

        public string UserOption {
            get { return userOption; }
        }

        /// <summary>
        /// Both fields feed the hash, so two pairs that are equal by Equals also get the same hash
        /// code.
        /// </summary>
        public override int GetHashCode() {
            return
                (int)HashCode<IdentityUserOptionPair>
                    .Hash(identity)
                    .Hash(userOption);
        }

        public override bool Equals(object obj) {
            return this.EqualsClass(obj);
        }

        public bool Equals(IdentityUserOptionPair other) {
            if (other == null) {
                return false;
            }

            // The static object.Equals treats two null fields as equal, so pairs with a null
            // identity or null option can still match.
            return Equals(identity, other.identity) && Equals(userOption, other.userOption);
        }
    }
}
