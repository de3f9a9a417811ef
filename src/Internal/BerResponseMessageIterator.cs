/*
 * Wraps the response buffer in an input stream and decodes it during construction into an element
 * created from the schema definition, then records success in one flag. IsValid, Next and Value
 * all read that flag: Value builds a message only while it is set, and the first Next call clears
 * it, so at most one message comes out. IO and not-found decode errors, a null decoded value and a
 * non-encodable element type are logged as warnings and leave the flag false instead of throwing.
 */
using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Decodes one BER-encoded response against its element definition and yields it as the only
    /// message.
    /// </summary>
    internal class BerResponseMessageIterator : IMessageIterator
    {
        private static readonly Logger s_logger = LoggerCreator.CreateUnscoped(nameof(BerResponseMessageIterator));

        /// <summary>
        /// Set only at the end of a successful decode and cleared by Next; every public member
        /// reads it.
        /// </summary>
        private bool d_isValid;
        private ByteBufferInputStream d_bbis;
        private ElementImpl d_value;
        private CorrelationID d_correlationId;
        private ServiceImpl d_service;
        private RequestGuid d_requestGuid;

        public BerResponseMessageIterator(
                CorrelationID correlationId,
                ServiceImpl service,
                ByteBuffer data,
                SchemaElementDefinitionImpl elementDef,
                bool useSelection,
                RequestGuid requestGuid)
        {
            d_bbis = new ByteBufferInputStream(data);

            d_correlationId = correlationId;
            d_service = service;
            d_requestGuid = requestGuid;

            // A null definition leaves the iterator invalid without logging anything, though the
            // correlation id, service and request guid are already stored.
            if (elementDef == null) {
                return;
            }
            ElementImpl encodedValue = ElementImplFactory.createField(elementDef, true);
            // Only an element that implements IEncodable can be filled by the BER decoder; any
            // other type is logged as a bad schema and stays invalid.
            if (encodedValue is IEncodable) {
                try {
                    BerDecoderUtil.Decode(d_bbis, (IEncodable)encodedValue);

                    // With useSelection the message body is the decoded element's first
                    // sub-element at index 0; otherwise the whole decoded element is the body.
                    d_value = useSelection ? encodedValue.elementImplAt(0) : encodedValue;

                    // A missing or null-valued body counts as a failed decode even though the
                    // decoder returned normally.
                    if (d_value == null || d_value.IsNull) {
                        s_logger.Warning("Invalid decoded response");
                        return;
                    }
                }
                catch (IOException e) {
                    s_logger.Warning("Failed to decode response", e);
                    return;
                }
                catch (NotFoundException e) {
                    s_logger.Warning("Failed to decode response", e);
                    return;
                }
                // Reached only when decoding finished and produced a non-null body.
                d_isValid = true;
            }
            else {
                s_logger.Warning("Bad schema. Correlator: " + d_correlationId + " failed to decode response");
            }
        }

        public bool IsValid
        {
            get { return d_isValid; }
        }

        public bool Next()
        {
            // Assigns false and returns it, so the message is readable before the first Next call
            // and Next never reports a further one.
            return d_isValid = false;
        }

        public MessageImpl Value()
        {
            if (!d_isValid) {
                return null;
            }
            // Builds a new message on each call; the request guid goes in as text, or as null when
            // there is none.
            return new MessageImpl(d_value, d_correlationId, d_requestGuid?.ToString(), null, d_service);
        }
    }
}
