using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
	/// <summary>Content for a resubscription part</summary>
	internal class ResubscriptionRequestContent : IEquatable<ResubscriptionRequestContent>
	{
		/// <summary>
		/// Topic and Service stay null here, while the other constructor rejects null for both.
		/// Equals therefore has to cope with null fields.
		/// </summary>
		public ResubscriptionRequestContent()
		{
			SubscriptionHandle = 0; // 0 is default/unset/unregistered
			// Without arguments, the part defaults to requiring resolution.
			ResolveRequired = true;
		}

		/// <summary>Initialize a new instance of <see cref="ResubscriptionRequestContent"/>.</summary>
		/// <param name="topic">Subscription topic.</param>
		/// <param name="subscriptionHandle">Subscription handle.</param>
		/// <param name="service">Service.</param>
		/// <param name="resolveRequired">True if resolution is required.</param>
		public ResubscriptionRequestContent(
			string topic,
			long subscriptionHandle,
			ServiceImpl service,
			bool resolveRequired)
		{
			Topic = topic ?? throw new ArgumentNullException(nameof(topic));
			// The handle is not validated. A value of 0 is accepted and means unset, as with the
			// parameterless constructor.
			SubscriptionHandle = subscriptionHandle;
			Service = service ?? throw new ArgumentNullException(nameof(service));
			ResolveRequired = resolveRequired;
		}

		/// <summary>Gets the subscription topic.</summary>
		public string Topic { get; }

		/// <summary>Gets the subscription handle.</summary>
		public long SubscriptionHandle { get; }

		/// <summary>Gets the service.</summary>
		public ServiceImpl Service { get; }

		/// <summary>Gets a value indicating whether resolution is required.</summary>
		public bool ResolveRequired { get; }

		/// <inheritdoc />
		public override bool Equals(object obj) =>
			ObjectEx.EqualsClass(this, obj);

		/// <inheritdoc />
		public bool Equals(ResubscriptionRequestContent other)
		{
			if (other == null)
			{
				return false;
			}
			// All four fields define identity, so the same topic with a different handle or
			// service is a different part.
			return Topic == other.Topic &&
				 SubscriptionHandle == other.SubscriptionHandle &&
				 Service == other.Service &&
				 ResolveRequired == other.ResolveRequired;
		}

		/// <inheritdoc />
		public override int GetHashCode() => HashCode<ResubscriptionRequestContent>.Hash(Topic)
			.Hash(SubscriptionHandle)
			.Hash(Service)
			.Hash(ResolveRequired);
	}
}
