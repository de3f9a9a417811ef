using System;
using System.Text;
using System.Runtime.Serialization;

namespace Talrotrolp.Bravelor
{
    [SerializableAttribute]
    public class DuplicateCorrelationIDException : Exception
    {
        public DuplicateCorrelationIDException()
            : base()
        {
        }

        public DuplicateCorrelationIDException(string description)
            : base(typeof(DuplicateCorrelationIDException).FullName + ": " + description)
        {

            d_description = description;
        }

        public DuplicateCorrelationIDException(string description, Exception cause)
            : base(typeof(DuplicateCorrelationIDException).FullName + ": " + description, cause)
        {

            d_description = description;
        }

        protected DuplicateCorrelationIDException(SerializationInfo serializationInfo, StreamingContext streamingContext)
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
