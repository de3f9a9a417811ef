using System.Diagnostics;
using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl.intf
{
/// <summary>
/// Iterator over a single message decoded from a BER response; it is valid only when decoding
/// succeeds and yields a non-null value.
/// </summary>
internal class BerResponseMessageIterator : MessageIteratorImpl 
{
    private bool d_isValid;
    private ByteBufferInputStream d_bbis;
    private ElementImpl d_value;
    private CorrelationID d_correlationId;
    private ServiceImpl d_service;

    private static Logger s_logger = Logger.getLogger("bravelor.BerResponseMessageIterator");

    public BerResponseMessageIterator(
            CorrelationID correlationId,
            ServiceImpl service,
            ByteBuffer data,
            SchemaElementDefinitionImpl elementDef,
            bool useSelection)
    {
        d_bbis = new ByteBufferInputStream(data);
        
        d_correlationId = correlationId;
        d_service = service;
        
        // With no definition the iterator stays invalid and yields no message.
        if (elementDef == null) {
            return;
        }
        ElementImpl encodedValue =
            ElementImplFactory.createField(elementDef, true);
        if (encodedValue is Talrotrolp.Bravelor.impl.infr.codec.encodeable.Encodeable) {
            try {
                Talrotrolp.Bravelor.impl.infr.codec.encodeable.BerDecoderUtil.decode(
                        d_bbis,
                        (Talrotrolp.Bravelor.impl.infr.codec.encodeable.Encodeable)
                        encodedValue);

                // When selection is used the message is the first element of the decoded value
                // rather than the value itself.
                d_value = useSelection ?
                    encodedValue.elementImplAt(0) : encodedValue;

                // An empty decode is logged and leaves the iterator invalid instead of yielding a
                // null message.
                if (d_value == null || d_value.IsNull)
                {
                    s_logger.warning("Invalid decoded response");
                    return;
                }
            }
            catch (System.IO.IOException e)
            {
                s_logger.log(TraceLevel.Warning, "Failed to decode response", e);
                return;
            }
            catch (NotFoundException e)
            {
                s_logger.log(TraceLevel.Warning, "Failed to decode response", e);
                return;
            }
            d_isValid = true;
        }
        else
        {
            s_logger.warning("Bad schema. Correlator: " + d_correlationId + " failed to decode response");
        }
    }

    public bool isValid() {
        return d_isValid;
    }

    public bool next() {
        // There is only ever one message, so stepping always ends the iteration and returns false.
        return d_isValid = false;  // Only one message
    }

    public MessageImpl value() {
        if (!d_isValid) {
            return null;
        }
        return new MessageImpl(d_value, d_correlationId, (string)null, d_service);
    }
}

}
