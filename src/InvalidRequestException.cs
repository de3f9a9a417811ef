/*
 * An exception for a request that is not valid. It keeps the caller's description apart from the
 * message and carries it through serialization under the key "Description".
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Talrotrolp.Bravelor
{
    [SerializableAttribute]
    public class InvalidRequestException : Exception
    {
        public InvalidRequestException()
            : base()
        {
        }

        /// <summary>
        /// The message gets the full type name as a prefix. For example, description "no fields"
        /// gives "Talrotrolp.Bravelor.InvalidRequestException: no fields", while Description()
        /// returns "no fields" alone.
        /// </summary>
        public InvalidRequestException(string description)
            : base(typeof(InvalidRequestException).FullName + ": " + description)
        {

            d_description = description;
        }

        public InvalidRequestException(string description, Exception cause)
            : base(typeof(InvalidRequestException).FullName + ": " + description, cause)
        {

            d_description = description;
        }

        /// <summary>
        /// Reads back the "Description" entry that GetObjectData writes, so the key must be spelled
        /// the same in both places.
        /// </summary>
        protected InvalidRequestException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            d_description = serializationInfo.GetString("Description");
        }

        public string Description()
        {
            return d_description;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Description", d_description);
        }

        private string d_description;
    }
}
