/*
 * Declares an XML message decoder and a factory that builds one from an IMessageFormatter and a
 * message schema definition. Decode takes the XML text and returns nothing, so the decoder is
 * bound at creation to the formatter and schema it works with.
 */
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Test;

namespace Talrotrolp.Bravelor.Internal.Test
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface IMessageXmlDecoder
    {
        void Decode(string xmlMessage);
    }

    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface IXmlDecoderFactory
    {
        IMessageXmlDecoder Create(IMessageFormatter messageFormatter, SchemaElementDefinitionImpl messageSchema);
    }
}
