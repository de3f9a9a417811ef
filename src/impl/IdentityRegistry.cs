/*
 * Hands out identity handles with sequential ids and keeps them in a table keyed by id for lookup,
 * removal and membership checks; every method locks the registry instance, so the counter and the
 * table change together across threads.
 */
using System.Collections;

namespace Talrotrolp.Bravelor.impl
{
    class IdentityRegistry
    {
        public IdentityRegistry()
        {
            d_identities = new Hashtable();
            d_nextIdentityId = 0;
        }

        public UserHandleImpl createIdentity()
        {
            lock (this)
            {
                // Pre-increment makes the first id 1, so 0 is never handed out.
                UserHandleImpl rc = new UserHandleImpl(++d_nextIdentityId);
                d_identities[rc.identityId()] = rc;
                return rc;
            }
        }

        public UserHandleImpl findIdentity(int identityId)
        {
            lock (this)
            {
                // A missing id yields null from the Hashtable indexer.
                UserHandleImpl rc = (UserHandleImpl)d_identities[identityId];
                return rc;
            }
        }

        public void removeIdentity(UserHandleImpl identity)
        {
            lock (this)
            {
                d_identities.Remove(identity.identityId());
            }
        }

        public bool isValid(UserHandleImpl identity) {
            lock (this){
                return (d_identities.ContainsKey(identity.identityId()));
            }
        }
        
        private Hashtable d_identities; // identityId -> handle
        private int d_nextIdentityId;
    }
}
