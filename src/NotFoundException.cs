/*
 * An exception for a lookup that found nothing. Its message is the full type name, a colon and the
 * description. The bare description is kept apart and carried through serialization under the key
 * "Description".
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Talrotrolp.Bravelor
{
    [SerializableAttribute]
    public class NotFoundException : Exception
    {
        public NotFoundException()
            : base()
        {
        }

        public NotFoundException(string description)
            : base(typeof(NotFoundException).FullName + ": " + description)
        {

            // Stored without the type-name prefix so Description() returns only the caller's text;
            // the parameterless constructor leaves it null.
            d_description = description;
        }

        public NotFoundException(string description, Exception cause)
            : base(typeof(NotFoundException).FullName + ": " + description, cause)
        {

            d_description = description;
        }

        protected NotFoundException(SerializationInfo serializationInfo, StreamingContext streamingContext)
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
            // This key must match the one read by the serialization constructor, or a round trip
            // loses the description.
            info.AddValue("Description", d_description);
        }

        private string d_description;
    }
}
