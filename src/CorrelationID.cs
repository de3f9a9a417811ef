using System;
using System.Threading;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// Identifies a request, subscription or other operation. The default constructor gives a new
    /// value that no other id made in this process holds; the object form wraps a caller's object.
    /// Two ids are equal when they hold the same value, or the same object.
    /// </summary>
    public sealed class CorrelationID : IEquatable<CorrelationID>
    {
        private static long s_lastValue;

        private readonly long d_value;
        private readonly object d_object;
        private readonly bool d_isObject;

        public CorrelationID()
        {
            d_value = Interlocked.Increment(ref s_lastValue);
        }

        public CorrelationID(long value)
        {
            d_value = value;
        }

        public CorrelationID(object value)
        {
            d_object = value;
            d_isObject = true;
        }

        public bool IsObject
        {
            get { return d_isObject; }
        }

        public long Value
        {
            get { return d_value; }
        }

        public object Object
        {
            get { return d_object; }
        }

        public bool Equals(CorrelationID other)
        {
            if (ReferenceEquals(other, null) || d_isObject != other.d_isObject) {
                return false;
            }
            return d_isObject ? Equals(d_object, other.d_object) : d_value == other.d_value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CorrelationID);
        }

        public override int GetHashCode()
        {
            return d_isObject ? (d_object == null ? 0 : d_object.GetHashCode()) : d_value.GetHashCode();
        }

        public override string ToString()
        {
            return d_isObject ? "[ obj: " + d_object + " ]" : "[ value: " + d_value + " ]";
        }

        public static bool operator ==(CorrelationID left, CorrelationID right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(CorrelationID left, CorrelationID right)
        {
            return !(left == right);
        }
    }
}
