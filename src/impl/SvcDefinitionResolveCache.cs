using System.Collections;

namespace Talrotrolp.Bravelor.impl {

    internal class SvcDefinitionResolveCache {
	private Hashtable d_svcDefinitionNameCache;

	public SvcDefinitionResolveCache() {
	    d_svcDefinitionNameCache = new Hashtable();
	}
	
	// Return the SvcDefinitionId previously added for the
	// 'serviceName' or null if none exists
	public SvcDefinitionId getSvcDefinitionId(string serviceName)
	{
	    // Stays null when the name has no mapping, because a Hashtable lookup of a missing key
	    // yields null.
	    SvcDefinitionId svcDefinitionId = null;
	    // Reads and writes lock on this instance, so a lookup never sees a half-applied add.
	    lock (this)
	    {
		svcDefinitionId
		    = (SvcDefinitionId)d_svcDefinitionNameCache[serviceName];
	    }
	    return svcDefinitionId;
	}

	// Add a new mapping from 'serviceName' to 'svcDefinitionId'. All
	// previous mappings are overwritten.
	public void addSvcDefinitionId(string serviceName,
				 SvcDefinitionId svcDefinitionId) {
	    // Indexer assignment replaces any existing mapping instead of throwing on a duplicate key
	    // as Add would.
	    lock (this) {
		d_svcDefinitionNameCache[serviceName] = svcDefinitionId;
	    }
	}

    }
}
