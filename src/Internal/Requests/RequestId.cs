using System;
using System.Globalization;
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Requests
{
    /// <summary>
    /// class represents request identifier
    /// </summary>
    internal struct RequestId : IEquatable<RequestId>, IComparable<RequestId>
    {
        /// <summary>
        /// Shared across all threads and instances; starting at 1 and stepping by 2 makes every
        /// generated id odd.
        /// </summary>
        private static readonly JaltetraAtomicLong NextReqId = new JaltetraAtomicLong(1);

        /// <summary>
        /// Initializes request identifier with value
        /// </summary>
        /// <param name="value">reqId value</param>
        public RequestId(long value)
        {
            Value = value;
        }

        /// <summary>
        /// generates a next request identifier
        /// </summary>
        /// <returns>initialized RequestId</returns>
        public static RequestId GetNextRequestId()
        {
            // Returns the value before the add: first calls give 1, 3, 5. Ids made with the public
            // constructor are not drawn from this sequence.
            return new RequestId(NextReqId.getAndAdd(2));
        }

        /// <summary>
        /// gets the value
        /// </summary>
        public long Value { get; }

        /// <summary>
        /// checks object equality
        /// </summary>
        /// <param name="left">first object to check</param>
        /// <param name="right">second object to check</param>
        /// <returns>true if objects are equal, false otherwise</returns>
        public static bool operator ==(RequestId left, RequestId right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// checks object equality
        /// </summary>
        /// <param name="left">first object to check</param>
        /// <param name="right">second object to check</param>
        /// <returns>true if objects are not equal, false otherwise</returns>
        public static bool operator !=(RequestId left, RequestId right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// determines equality between this and passed objects
        /// </summary>
        /// <param name="obj">object to compare</param>
        /// <returns>true if objects are equal, false otherwise</returns>
        public override bool Equals(object obj)
        {
            return ObjectEx.EqualsStruct(this, obj);
        }

        /// <summary>
        /// determines equality between this and passed objects
        /// </summary>
        /// <param name="other">object to compare</param>
        /// <returns>true if objects are equal, false otherwise</returns>
        public bool Equals(RequestId other)
        {
            return Value == other.Value;
        }

        /// <summary>
        /// generates a hash-code for an object
        /// </summary>
        /// <returns>hash-code</returns>
        public override int GetHashCode()
        {
            // Hash depends only on Value, matching Equals.
            return (int) HashCode<RequestId>.Hash(Value);
        }

        /// <summary>
        /// compares with the specified RequestId object
        /// </summary>
        /// <param name="other">The object to compare with current</param>
        /// <returns>
        ///   <b>-1</b> if current object is less than passed object
        ///   <b> 0</b> if current object is equal to passed object
        ///   <b> 1</b> if current object is greater than passed object
        /// </returns>
        public int CompareTo(RequestId other)
        {
            return Value.CompareTo(other.Value);
        }

        /// <summary>
        /// Returns string representation of the Request Identifier
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Invariant culture keeps the text identical regardless of machine locale.
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
