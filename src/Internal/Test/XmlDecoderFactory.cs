/*
 * Creates a MessageXmlDecoder bound to a formatter and a message schema;
 * MessageFormatter.FormatMessageXml calls it, and each call null-checks both arguments and returns
 * a new decoder.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Xml;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using JetBrains.Annotations;
using Talrotrolp.Bravelor.Test;

namespace Talrotrolp.Bravelor.Internal.Test {
    internal class XmlDecoderFactory : IXmlDecoderFactory {
        public IMessageXmlDecoder Create(
            [NotNull] IMessageFormatter messageFormatter, [NotNull] SchemaElementDefinitionImpl messageSchema) {
            Precondition.ParameterNotNull(messageFormatter, "messageFormatter");
            Precondition.ParameterNotNull(messageSchema, "messageSchema");

            return new MessageXmlDecoder(messageFormatter, messageSchema);
        }
    }
}
