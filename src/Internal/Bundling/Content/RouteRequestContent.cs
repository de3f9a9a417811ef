using System;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
	/// <summary>Content for a route request part</summary>
	internal class RouteRequestContent : IEquatable<RouteRequestContent>, IRequestPartContent
	{
		/// <summary>Initializes a new instance of <see cref="RouteRequestContent"/>.</summary>
		/// <param name="uts">The Universal Topic Syntax (UTS) that is used for routing.</param>
		/// <param name="connectivity">The connectivity on which the stream shoulb be routed.</param>
		public RouteRequestContent(
			string uts,
			IReadOnlyList<string> connectivity)
		{
			// A null UTS or connectivity throws. An empty connectivity list is accepted.
			Uts = uts ?? throw new ArgumentNullException(nameof(uts));
			// The list is stored as given, not copied. Equality and hashing therefore reflect its
			// current contents.
			Connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
		}

		/// <summary>Gets the Universal Topic Syntax (UTS)</summary>
		public string Uts { get; }

		/// <summary>Gets the connectivity that shall be used for routing.</summary>
		public IReadOnlyList<string> Connectivity { get; }

		/// <summary>Gets the routable domain from the topic information in the request part.</summary>
		string IRequestPartContent.Value => Uts; // Request part value by protocol. The UTS is the value in case of sRoute.

		/// <inheritdoc/>
		public override bool Equals(object obj) => ObjectEx.EqualsClass(this, obj);

		/// <inheritdoc/>
		public bool Equals(RouteRequestContent other)
		{
			if (other == null)
			{
				return false;
			}
			// Connectivity is compared element by element and in order, so ["a","b"] and ["b","a"]
			// are unequal. GetHashCode hashes the same ordered sequence.
			return (Uts == other.Uts)
					 && Connectivity.SequenceEqual(other.Connectivity);
		}

		/// <inheritdoc/>
		public override int GetHashCode() =>
			HashCode<RouteRequestContent>.Hash(Uts).HashEnumerable(Connectivity);
	}
}
