/*
 * Marks a failure to turn XML into an object; XmlDeserializer wraps every error in it. The public
 * constructors follow the usual empty, message and message-with-inner forms.
 */
using System;
using System.Runtime.Serialization;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Xml
{
    /// <summary>
    /// Represents a failure to deserialize a type.
    /// </summary>
    [Serializable]
    internal class XmlDeserializationException : Exception
    {
        public XmlDeserializationException()
        {
        }

        public XmlDeserializationException(string message)
            : base(message)
        {
        }

        public XmlDeserializationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Used by runtime serialization to rebuild the exception from SerializationInfo.
        /// </summary>
        private XmlDeserializationException(SerializationInfo info,
                                            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
