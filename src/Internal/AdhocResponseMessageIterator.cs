/*
 * Builds at most one message from a reply that carries its own schema, and does all the work in
 * the constructor. The constructor reads a response header and then parses a schema from the same
 * stream. It resolves the header's top-level name to a type in that schema, creates an element of
 * that type and BER-decodes the rest of the stream into it. IsValid, Next and Value only report
 * that outcome: Value gives the message until the first Next, and after that both Value and
 * IsValid show nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Reads a response that carries its own schema: a header naming the top-level element, the
    /// schema, then the BER-encoded value, yielded as the only message.
    /// </summary>
    internal class AdhocResponseMessageIterator : IMessageIterator
    {
        private static readonly Logger s_logger = LoggerCreator.CreateUnscoped(nameof(AdhocResponseMessageIterator));

        /// <summary>
        /// True only once every step of the constructor has succeeded; Next clears it, and both
        /// Value and IsValid read it.
        /// </summary>
        private bool d_isValid;
        private ByteBufferInputStream d_bbis;
        private SchemaImpl d_ddImpl;
        private SchemaTypeDefinitionImpl d_fieldTypeImpl;
        private ElementImpl d_value;

        private CorrelationID d_correlationId;
        private ServiceImpl d_service;
        private RequestGuid d_requestGuid;

        public AdhocResponseMessageIterator(CorrelationID correlationId,
            ServiceImpl service, ByteBuffer data, RequestGuid requestGuid)
        {
            // Any parse or decode failure below returns early with d_isValid false, so the
            // iterator then reports no messages and Value() returns null.
            d_isValid = false;
            // Header, schema and value are read in that order from this one stream, so each step
            // starts where the previous one stopped reading.
            d_bbis = new ByteBufferInputStream(data);
            d_correlationId = correlationId;
            d_service = service;
            d_requestGuid = requestGuid;

            ResponseMessageHeader header = new ResponseMessageHeader();

            try {
                // Only IOException is caught here and in the decode step; other exception types
                // propagate out of the constructor.
                header.streamIn(d_bbis);
            }
            catch (IOException e) {
                s_logger.Warning("Failed to parse response header", e);
                return;
            }

            try {
                d_ddImpl = ServiceDefinitionParser.parseSchema(d_bbis);
            }
            catch (Exception e) {
                s_logger.Warning("Failed to parse response schema", e);
                return;
            }

            try {
                // The name is looked up in the schema just parsed from this reply, not in the
                // service's own schema.
                d_fieldTypeImpl = d_ddImpl.getTypeDefinitionImpl(Name.GetName(header.topLevelElementName()));
            }
            catch (NotFoundException e) {
                if (Logger.IsLoggable(TraceLevel.Warning)) {
                    s_logger.Warning("Failed to lookup root field: " + header.topLevelElementName(), e);
                }
                return;
            }

            SchemaElementDefinitionImpl selemdef = new SchemaElementDefinitionImpl(d_fieldTypeImpl);

            d_value = ElementImplFactory.createField(selemdef, true);

            // Only a complex (encodable) element can be BER-decoded from the stream; anything
            // else marks the reply as bad.
            if (!(d_value is IEncodable)) {
                s_logger.Warning("Bad adhoc response for Correlator: "
                        + d_correlationId
                        + " toplevel field not a complex type");
                return;
            }

            try {
                // Decoding fills d_value in place; it is the element that Value later wraps.
                BerDecoderUtil.Decode(d_bbis, (IEncodable)d_value);
            }
            catch (IOException e) {
                s_logger.Warning("Failed to decode response", e);
                return;
            }

            d_isValid = true;
        }

        public bool IsValid
        {
            get { return d_isValid; }
        }

        public bool Next()
        {
            // The assignment expression yields false, so Next never reports a further message and
            // also makes Value return null from then on; callers must read Value before the first
            // Next.
            return d_isValid = false;
        }

        public MessageImpl Value()
        {
            if (!d_isValid) {
                return null;
            }

            // A null request GUID is passed on as a null string.
            return new MessageImpl(d_value, d_correlationId, d_requestGuid?.ToString(), null, d_service);
        }
    }
}
