/*
 * An immutable value for an open-session request part: a UTS string, a disabled flag, and the
 * failover round and count. Equality and hashing use all four values.
 */
using System;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
	// Content for an open session request part
	internal class OpenRequestContent : System.IEquatable<OpenRequestContent>
	{
		/// <summary>
		/// Shorthand for a first attempt, with failover round and count both set to 1.
		/// </summary>
		public OpenRequestContent(string uts, bool isDisabled)
			: this(uts, isDisabled, 1, 1) { }

		public OpenRequestContent(string uts, bool isDisabled, int failoverRound, int failoverCount)
		{
			// Only uts is validated. The failover integers are stored as given, with no range
			// check.
			if (uts == null)
				throw new ArgumentNullException(nameof(uts));

			Uts = uts;
			IsDisabled = isDisabled;
			FailoverRound = failoverRound;
			FailoverCount = failoverCount;
		}

		public string Uts { get; }

		public bool IsDisabled { get; }

		public int FailoverRound { get; }

		public int FailoverCount { get; }

		public override bool Equals(object obj) =>
			Infrastructure.Utilities.ObjectEx.EqualsClass(this, obj);

		public bool Equals(OpenRequestContent other)
		{
			if (other == null)
			{
				return false;
			}
			// String == compares text, not references, so separately built instances with the same
			// UTS and numbers are equal.
			return Uts == other.Uts &&
				 IsDisabled == other.IsDisabled &&
				 FailoverRound == other.FailoverRound &&
				 FailoverCount == other.FailoverCount;
		}

		/// <summary>
		/// Hashes the same four fields that Equals compares, so equal instances get equal hash
		/// codes as dictionary or set keys.
		/// </summary>
		public override int GetHashCode() => Infrastructure.Utilities.HashCode<OpenRequestContent>.Hash(Uts)
				 .Hash(IsDisabled)
				 .Hash(FailoverRound)
				 .Hash(FailoverCount);
	}
}
