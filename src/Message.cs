using System;
using System.Collections.Generic;
using System.IO;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// One message of an <see cref="Event"/>: a root element of a schema type, with the
    /// correlation ids, topic and service it belongs to.
    /// </summary>
    public abstract class Message
    {
        /// <summary>
        /// Whether the message is a recap, and if so whether it was asked for.
        /// </summary>
        public enum Recap
        {
            NONE,
            SOLICITED,
            UNSOLICITED
        }

        /// <summary>
        /// The place of the message in a sequence of fragments; NONE for a message that is not
        /// fragmented.
        /// </summary>
        public enum Fragment
        {
            NONE,
            START,
            INTERMEDIATE,
            END
        }

        /// <summary>
        /// The first correlation id of this message.
        /// </summary>
        public abstract CorrelationID CorrelationID { get; }

        /// <summary>
        /// The correlation id at the given position, 0 being CorrelationID.
        /// </summary>
        public abstract CorrelationID GetCorrelationID(int position);

        public abstract int NumCorrelationIDs { get; }

        public abstract IEnumerable<CorrelationID> CorrelationIDs { get; }

        /// <summary>
        /// The name of the schema type of the root element.
        /// </summary>
        public abstract Name MessageType { get; }

        public abstract Service Service { get; }

        public abstract string TopicName { get; }

        /// <summary>
        /// The id of the request this message answers or reports on; null when it has none.
        /// </summary>
        public abstract string RequestId { get; }

        public abstract Fragment FragmentType { get; }

        public abstract bool IsValid { get; }

        /// <summary>
        /// The root element of this message.
        /// </summary>
        public abstract Element AsElement { get; }

        public abstract bool HasElement(Name name);
        public abstract bool HasElement(Name name, bool excludeNullElements);
        [Obsolete("Deprecated, use HasElement(Name) instead.")]
        public abstract bool HasElement(string name);
        [Obsolete("Deprecated, use HasElement(Name, bool) instead.")]
        public abstract bool HasElement(string name, bool excludeNullElements);

        public abstract Element GetElement(Name name);
        [Obsolete("Deprecated, use GetElement(Name) instead.")]
        public abstract Element GetElement(string name);

        public abstract bool GetElementAsBool(Name name);
        [Obsolete("Deprecated, use GetElementAsBool(Name) instead.")]
        public abstract bool GetElementAsBool(string name);
        public abstract char GetElementAsChar(Name name);
        [Obsolete("Deprecated, use GetElementAsChar(Name) instead.")]
        public abstract char GetElementAsChar(string name);
        public abstract int GetElementAsInt32(Name name);
        [Obsolete("Deprecated, use GetElementAsInt32(Name) instead.")]
        public abstract int GetElementAsInt32(string name);
        public abstract long GetElementAsInt64(Name name);
        [Obsolete("Deprecated, use GetElementAsInt64(Name) instead.")]
        public abstract long GetElementAsInt64(string name);
        public abstract float GetElementAsFloat32(Name name);
        [Obsolete("Deprecated, use GetElementAsFloat32(Name) instead.")]
        public abstract float GetElementAsFloat32(string name);
        public abstract double GetElementAsFloat64(Name name);
        [Obsolete("Deprecated, use GetElementAsFloat64(Name) instead.")]
        public abstract double GetElementAsFloat64(string name);
        public abstract string GetElementAsString(Name name);
        [Obsolete("Deprecated, use GetElementAsString(Name) instead.")]
        public abstract string GetElementAsString(string name);
        public abstract byte[] GetElementAsBytes(Name name);
        [Obsolete("Deprecated, use GetElementAsBytes(Name) instead.")]
        public abstract byte[] GetElementAsBytes(string name);
        public abstract Datetime GetElementAsDatetime(Name name);
        [Obsolete("Deprecated, use GetElementAsDatetime(Name) instead.")]
        public abstract Datetime GetElementAsDatetime(string name);
        public abstract Datetime GetElementAsDate(Name name);
        [Obsolete("Deprecated, use GetElementAsDate(Name) instead.")]
        public abstract Datetime GetElementAsDate(string name);
        public abstract Datetime GetElementAsTime(Name name);
        [Obsolete("Deprecated, use GetElementAsTime(Name) instead.")]
        public abstract Datetime GetElementAsTime(string name);
        public abstract Name GetElementAsName(Name name);
        [Obsolete("Deprecated, use GetElementAsName(Name) instead.")]
        public abstract Name GetElementAsName(string name);

        /// <summary>
        /// Format this message in a human readable format and write to the specified .NET <c>System.IO.Stream</c>.
        /// </summary>
        public abstract void Print(Stream output);

        /// <summary>
        /// Format this message in a human readable format and write to the specified .NET <c>System.IO.TextWriter</c>.
        /// </summary>
        public abstract void Print(TextWriter writer);
    }
}
