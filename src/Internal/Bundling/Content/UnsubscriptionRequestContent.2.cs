/*
 * Identifies an unsubscription request by its subscription handle alone.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
    internal class UnsubscriptionRequestContent : IEquatable<UnsubscriptionRequestContent>
    {
        public UnsubscriptionRequestContent(long subscriptionHandle)
        {
            SubscriptionHandle = subscriptionHandle;
        }

        public long SubscriptionHandle { get; }

        public override bool Equals(object obj) => ObjectEx.EqualsClass(this, obj);

        public bool Equals(UnsubscriptionRequestContent other)
        {
            if (other == null)
            {
                return false;
            }

            // Equality and hashing both rest on the handle only, so any two instances with the
            // same handle are interchangeable.
            return SubscriptionHandle == other.SubscriptionHandle;
        }

        public override int GetHashCode() =>
            HashCode<UnsubscriptionRequestContent>.Hash(SubscriptionHandle);
    }
}
