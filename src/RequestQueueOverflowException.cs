/*
 * An exception for an overflowing request queue. Its message prefixes the description with the
 * full type name. The unprefixed description is exposed as a read-only property and serialized
 * under "Description".
 */
namespace Talrotrolp.Bravelor
{
    using System;
    using System.Runtime.Serialization;
    [SerializableAttribute]
    public class RequestQueueOverflowException : Exception
    {
        public RequestQueueOverflowException()
            : base()
        {
        }

        public RequestQueueOverflowException(string description)
            : base(typeof(RequestQueueOverflowException).FullName + ": " + description)
        {
            Description = description;
        }

        public RequestQueueOverflowException(string description, Exception cause)
            : base(typeof(RequestQueueOverflowException).FullName + ": " + description, cause)
        {
            Description = description;
        }

        protected RequestQueueOverflowException(SerializationInfo serialiationInfo, StreamingContext streamingContext)
            : base(serialiationInfo, streamingContext)
        {
            // Reads the key written by GetObjectData; if the entry is absent, GetString throws a
            // SerializationException.
            Description = serialiationInfo.GetString("Description");
        }

        public string Description
        {
            get;
            // The setter is private, so only the constructors set the description; the
            // parameterless one leaves it null.
            private set;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Description", Description);
        }
    }
}
