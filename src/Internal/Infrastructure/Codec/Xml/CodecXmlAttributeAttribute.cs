/*
 * Attaches an attribute name to a property; the name goes through a precondition check in the
 * constructor and is read back through AttributeName.
 */
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml
{
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class CodecXmlAttributeAttribute : Attribute
    {
        public CodecXmlAttributeAttribute(string attributeName)
        {
            Precondition.ParameterNotNull(attributeName, nameof(attributeName));

            AttributeName = attributeName;
        }

        public string AttributeName { get; }
    }
}
