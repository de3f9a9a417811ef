/*
 * Nested lookup of subscription lists, keyed first by identity-and-option pair and then by
 * service.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class ResubscriptionMap : Dictionary<IdentityUserOptionPair, Dictionary<ServiceImpl, List<SubscriptionInfo>>>
    {
    }
}
