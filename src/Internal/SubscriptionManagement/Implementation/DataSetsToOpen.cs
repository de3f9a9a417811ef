/*
 * Three nested dictionary types group data set contexts to open: by identity and user option, then
 * by service, then by connection, ending in a list.
 */
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation {
    internal class DataSetsToOpen : Dictionary<IdentityUserOptionPair, DataSetsToOpenPerService> {
    }

    internal class
        DataSetsToOpenPerService : Dictionary<Talrotrolp.Bravelor.Internal.ServiceImplementation.ServiceImpl, DataSetsToOpenPerConnection> {
    }

    internal class DataSetsToOpenPerConnection : Dictionary<ConnectionContext, List<DataSetContext>> {
    }
}
