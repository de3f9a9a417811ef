using System;
using System.Collections.Concurrent;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// An immutable string identifier. Names made by GetName are interned, so one string gives one
    /// instance; a Name made with the constructor equals the interned one of the same string.
    /// </summary>
    public sealed class Name : IEquatable<Name>
    {
        private static readonly ConcurrentDictionary<string, Name> s_names =
            new ConcurrentDictionary<string, Name>(StringComparer.Ordinal);

        public static readonly Name NullName = new Name(string.Empty);

        private readonly string d_name;

        public Name(string name)
        {
            d_name = name ?? throw new ArgumentNullException(nameof(name));
        }

        /// <summary>
        /// Returns the interned Name for the string, creating it on first use. A null string (an
        /// anonymous schema type has one) gives NullName.
        /// </summary>
        public static Name GetName(string name)
        {
            if (name == null) {
                return NullName;
            }
            return s_names.GetOrAdd(name, s => new Name(s));
        }

        /// <summary>
        /// Returns the interned Name for the string, or null where none was made.
        /// </summary>
        public static Name FindName(string name)
        {
            Name result;
            return name != null && s_names.TryGetValue(name, out result) ? result : null;
        }

        public static bool HasName(string name)
        {
            return name != null && s_names.ContainsKey(name);
        }

        public bool Equals(Name other)
        {
            return !ReferenceEquals(other, null)
                && (ReferenceEquals(this, other) || string.Equals(d_name, other.d_name, StringComparison.Ordinal));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Name);
        }

        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(d_name);
        }

        public override string ToString()
        {
            return d_name;
        }

        public static bool operator ==(Name left, Name right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(Name left, Name right)
        {
            return !(left == right);
        }
    }
}
