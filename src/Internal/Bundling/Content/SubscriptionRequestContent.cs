using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
	/// <summary>Content for a subscription part</summary>
	internal class SubscriptionRequestContent : IEquatable<SubscriptionRequestContent>
	{
		/// <summary>Initialize a new instance of <see cref="SubscriptionRequestContent"/>.</summary>
		public SubscriptionRequestContent()
		{
			// Topic and Service are left null, and only resolution is switched on.
			ResolveRequired = true;
		}

		/// <summary>Initialize a new instance of <see cref="SubscriptionRequestContent"/>.</summary>
		/// <param name="topic">Subscription topic.</param>
		/// <param name="service">Service.</param>
		/// <param name="resolveRequired">True if resolution is required.</param>
		public SubscriptionRequestContent(
			string topic,
			ServiceImpl service,
			bool resolveRequired)
		{
			// Unlike the resubscription content, topic and service are not null-checked here, so
			// either may be null.
			Topic = topic;
			Service = service;
			ResolveRequired = resolveRequired;
		}

		/// <summary>Gets the subscription topic.</summary>
		public string Topic { get; }

		/// <summary>Gets the service.</summary>
		public ServiceImpl Service { get; }

		/// <summary>Gets a value indicating whether resolution is required.</summary>
		public bool ResolveRequired { get; }

		/// <inheritdoc />
		public override bool Equals(object obj) =>
			ObjectEx.EqualsClass(this, obj);

		/// <inheritdoc />
		public bool Equals(SubscriptionRequestContent other)
		{
			if (other == null)
			{
				return false;
			}
			// Two parts with null topics compare equal on Topic. Equality then rests on Service
			// and ResolveRequired.
			return Topic == other.Topic &&
				Service == other.Service &&
				ResolveRequired == other.ResolveRequired;
		}

		/// <inheritdoc />
		public override int GetHashCode() => HashCode<SubscriptionRequestContent>.Hash(Topic)
			.Hash(Service)
			.Hash(ResolveRequired);
	}
}
