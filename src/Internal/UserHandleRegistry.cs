using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;

namespace Talrotrolp.Bravelor.Internal
{
    // Authorization identity registrar
    // 
    // Each live identity is associated, by the Service Directory, with an identifier
    // that is later used when routing events to the process on which the identity
    // lives.
    //
    // This module maintains the association between identifiers and (temporary)
    // in-memory representations.
    internal class UserHandleRegistry
    {
        private readonly object mutex = new object();
        private Dictionary<int, UserHandleImpl> d_identities;
        int d_nextIdentityId;

        public UserHandleRegistry()
        {
            d_identities = new Dictionary<int, UserHandleImpl>();
            d_nextIdentityId = 0; // This number need never be serialized
        }

        public UserHandleImpl createIdentity()
        {
            lock (mutex)
            {
                // Ids start at 1 and are never reused within this registry, even after removal.
                UserHandleImpl entry = new UserHandleImpl(++d_nextIdentityId);
                d_identities[entry.ServerIdentity] = entry;
                return entry;
            }
        }

        public UserHandleImpl findIdentity(int identityId)
        {
            lock (mutex)
            {
                UserHandleImpl entry = null;
                d_identities.TryGetValue(identityId, out entry);
                return entry;
            }
        }

        public void removeIdentity(UserHandleImpl identity)
        {
            lock (mutex)
            {
                // The identity only becomes invalid for isValid and findIdentity; the object
                // itself stays usable for whoever holds it.
                d_identities.Remove(identity.ServerIdentity);
            }
        }

        public bool isValid(UserHandleImpl identity)
        {
            lock (mutex)
            {
                return d_identities.ContainsKey(identity.ServerIdentity);
            }
        }

        public List<UserHandleImpl> getIdentities()
        {
            lock (mutex)
            {
                // A copy is returned, so callers may iterate over it without holding the lock.
                return new List<UserHandleImpl>(d_identities.Values);
            }
        }
    }
}
