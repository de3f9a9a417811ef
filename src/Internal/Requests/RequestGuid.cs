using System;
using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Requests
{
    /// <summary>
    /// class represents guid of the request
    /// </summary>
    internal class RequestGuid : IEquatable<RequestGuid>
    {
        private readonly Guid guid;
        private readonly string toString;

        /// <summary>
        /// initializes guid from array of bytes
        /// </summary>
        /// <param name="bytes">bytes to initialize guid</param>
        public RequestGuid([NotNull] byte[] bytes)
        {
            Precondition.ParameterNotNull(bytes, nameof(bytes));

            // Copied first so the caller's array is not reordered; the Guid constructor needs
            // exactly 16 bytes.
            byte[] newBytes = new byte[bytes.Length];
            bytes.CopyTo(newBytes, 0);
            ReverseBytes(newBytes);
            guid = new Guid(newBytes);
            // Cached because the guid never changes and the string may be requested often.
            toString = guid.ToString();
        }

        /// <summary>
        /// initializes with specified guid
        /// </summary>
        /// <param name="guid"></param>
        private RequestGuid(Guid guid)
        {
            this.guid = guid;
            toString = this.guid.ToString();
        }

        /// <summary>
        /// Creates new request guid
        /// </summary>
        /// <returns>new request guid</returns>
        public static RequestGuid NewRequestGuid()
        {
            return new RequestGuid(Guid.NewGuid());
        }

        /// <summary>
        /// serializes guid as array of bytes
        /// </summary>
        /// <returns>array of bytes</returns>
        public byte[] ToBytes()
        {
            byte[] bytes = guid.ToByteArray();
            ReverseBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// returns string representation of the guid
        /// </summary>
        /// <returns>string representation of the guid</returns>
        public override string ToString()
        {
            return toString;
        }

        /// <summary>
        /// determines if passed request guid to compare is equal to this one
        /// </summary>
        /// <param name="other">guid to compare</param>
        /// <returns>true if objects are equal, false otherwise</returns>
        public bool Equals(RequestGuid other)
        {
            return other != null && guid.Equals(other.guid);
        }

        /// <summary>
        /// determines if passed request guid to compare is equal to this one
        /// </summary>
        /// <param name="obj">guid to compare</param>
        /// <returns>true if objects are equal, false otherwise</returns>
        public override bool Equals(object obj)
        {
            return ObjectEx.EqualsClass(this, obj);
        }

        /// <summary>
        /// generates a hash-code for an object
        /// </summary>
        /// <returns>hash-code</returns>
        public override int GetHashCode()
        {
            return guid.GetHashCode();
        }

        /// <summary>
        /// Reverses array of bytes
        /// </summary>
        /// <param name="bytes">array of bytes to reverse</param>
        private static void ReverseBytes([NotNull] byte[] bytes)
        {
            // Swapping the first 4, next 2 and next 2 bytes reverses the first three Guid fields,
            // which System.Guid stores in little-endian order; the last 8 bytes stay as they are.
            Precondition.ParameterNotNull(bytes, nameof(bytes));

            Swap(bytes, 0, 3);
            Swap(bytes, 1, 2);
            Swap(bytes, 4, 5);
            Swap(bytes, 6, 7);
        }

        private static void Swap(byte[] bytes, int p1, int p2)
        {
            byte temp = bytes[p1];
            bytes[p1] = bytes[p2];
            bytes[p2] = temp;
        }

        /// <summary>
        /// checks object equality
        /// </summary>
        /// <param name="a">first object to check</param>
        /// <param name="b">second object to check</param>
        /// <returns>true if objects are equal, false otherwise</returns>
        public static bool operator ==(RequestGuid a, RequestGuid b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }

            // a.Equals(b) handles a null b by returning false.
            return ReferenceEquals(a, b) || a.Equals(b);
        }

        /// <summary>
        /// checks object equality
        /// </summary>
        /// <param name="a">first object to check</param>
        /// <param name="b">second object to check</param>
        /// <returns>true if objects are not equal, false otherwise</returns>
        public static bool operator !=(RequestGuid a, RequestGuid b)
        {
            return !(a == b);
        }
    }
}
