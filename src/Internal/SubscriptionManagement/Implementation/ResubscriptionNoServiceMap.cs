/*
 * Nested lookup keyed first by a string, then by identity-and-option pair, ending in lists of
 * subscriptions.
 */
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class ResubscriptionNoServiceMap : Dictionary<string, Dictionary<IdentityUserOptionPair, List<SubscriptionInfo>>>
    {
    }
}
