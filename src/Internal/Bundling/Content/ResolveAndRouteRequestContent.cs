using System;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
	/// <summary>Content for a resolve and route request part</summary>
	internal class ResolveAndRouteRequestContent : IEquatable<ResolveAndRouteRequestContent>, IRequestPartContent
	{
		/// <summary>Initializes a new instance of <see cref="ResolveAndRouteRequestContent"/>.</summary>
		/// <param name="topic">The topic that is used for routing.</param>
		/// <param name="connectivity">The connectivity on which the stream shoulb be routed.</param>
		public ResolveAndRouteRequestContent(
			string topic,
			IReadOnlyList<string> connectivity)
		{
			// A null topic or connectivity throws. An empty connectivity list is accepted.
			Topic = topic ?? throw new ArgumentNullException(nameof(topic));
			// The list is stored as given, not copied. Equality and hashing therefore reflect its
			// current contents.
			Connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
		}

		/// <summary>Gets the topic used for routing.</summary>
		public string Topic { get; }

		/// <summary>Gets the connectivity that shall be used for routing.</summary>
		public IReadOnlyList<string> Connectivity { get; }

		/// <summary>Gets the routable domain from the topic information in the request part.</summary>
		string IRequestPartContent.Value => Topic; // Request part value by protocol. The topic is the value in case of sResolveAndRoute.

		/// <inheritdoc/>
		public override bool Equals(object obj) => ObjectEx.EqualsClass(this, obj);

		/// <inheritdoc/>
		public bool Equals(ResolveAndRouteRequestContent other)
		{
			if (other == null)
			{
				return false;
			}
			// Connectivity is compared element by element and in order, so ["a","b"] and ["b","a"]
			// are unequal. GetHashCode hashes the same ordered sequence.
			return (Topic == other.Topic)
				   && Connectivity.SequenceEqual(other.Connectivity);
		}

		/// <inheritdoc/>
		public override int GetHashCode() =>
			HashCode<ResolveAndRouteRequestContent>.Hash(Topic).HashEnumerable(Connectivity);
	}
}
