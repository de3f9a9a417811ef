/*
 * Holds the Uts string and disabled flag of an open request as a value object: instances are equal
 * when both fields match, and the hash combines the same two fields so equal instances hash alike.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
    internal class OpenRequestContent : IEquatable<OpenRequestContent>
    {
        public OpenRequestContent(string uts, bool isDisabled)
        {
            // Null is rejected up front, so every instance carries a Uts string to compare and
            // hash.
            Uts = uts ?? throw new ArgumentNullException(nameof(uts));
            IsDisabled = isDisabled;
        }

        public string Uts { get; }

        public bool IsDisabled { get; }

        public override bool Equals(object obj)
        {
            return this.EqualsClass(obj);
        }

        public bool Equals(OpenRequestContent other)
        {
            if (other == null)
            {
                return false;
            }

            return Uts == other.Uts && IsDisabled == other.IsDisabled;
        }

        public override int GetHashCode()
        {
            return (int) HashCode<OpenRequestContent>.Hash(Uts)
                                                      .Hash(IsDisabled);
        }
    }
}
