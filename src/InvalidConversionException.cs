/*
 * An exception for a value that cannot be converted. It keeps the caller's description apart from
 * the message and carries it through serialization under the key "Description".
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Talrotrolp.Bravelor
{
    [SerializableAttribute]
    public class InvalidConversionException : Exception
    {
        public InvalidConversionException()
            : base()
        {
        }

        /// <summary>
        /// The message gets the full type name as a prefix. For example, description "bad value"
        /// gives "Talrotrolp.Bravelor.InvalidConversionException: bad value", while Description()
        /// returns "bad value" alone.
        /// </summary>
        public InvalidConversionException(string description)
            : base(typeof(InvalidConversionException).FullName + ": " + description)
        {

            d_description = description;
        }

        public InvalidConversionException(string description, Exception cause)
            : base(typeof(InvalidConversionException).FullName + ": " + description, cause)
        {

            d_description = description;
        }

        protected InvalidConversionException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            d_description = serializationInfo.GetString("Description");
        }

        public string Description()
        {
            return d_description;
        }

        /// <summary>
        /// Writes the description next to the base data so that the protected constructor can read
        /// it back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Description", d_description);
        }

        private string d_description;
    }
}
