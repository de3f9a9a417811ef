using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
	/// <summary>Content for an unsubscription part</summary>
	internal class UnsubscriptionRequestContent : IEquatable<UnsubscriptionRequestContent>
	{
		/// <summary>Initialize a new instance of <see cref="UnsubscriptionRequestContent"/>.</summary>
		/// <param name="subscriptionHandle">Subscription handle.</param>
		public UnsubscriptionRequestContent(long subscriptionHandle) =>
			SubscriptionHandle = subscriptionHandle;

		/// <summary>Gets the subscription handle.</summary>
		public long SubscriptionHandle { get; }

		/// <inheritdoc />
		public override bool Equals(object obj) =>
			ObjectEx.EqualsClass(this, obj);

		/// <inheritdoc />
		public bool Equals(UnsubscriptionRequestContent other)
		{
			if (other == null)
			{
				return false;
			}
			// Only the handle defines identity. Two unsubscriptions for the same handle are equal
			// and hash alike, so a hash set keeps just one of them.
			return SubscriptionHandle == other.SubscriptionHandle;
		}

		/// <inheritdoc />
		public override int GetHashCode() => HashCode<UnsubscriptionRequestContent>.Hash(SubscriptionHandle);
	}
}
