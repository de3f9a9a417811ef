/*
 * Turns an encodeable value into a schema-based subscription data event. createEvent must be
 * called before streamOut: it BER-encodes the value into an internal buffer, records the length
 * and encoding, and fills the reusable header. streamOut then writes the header, one encoding
 * byte, the encoded bytes and zero bytes up to a 4-byte boundary. The buffer and header are reused
 * and overwritten by each createEvent.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg
{
using ByteBufferOutputStream =
    Talrotrolp.Bravelor.impl.infr.io.ByteBufferOutputStream;

using Encodeable = Talrotrolp.Bravelor.impl.infr.codec.encodeable.Encodeable;

using BerEncoderUtil = Talrotrolp.Bravelor.impl.infr.codec.encodeable.BerEncoderUtil;

internal class SchemaBasedEventFormatter
{
    private const int TICK_BUFFER_SIZE = 1024;

    // DATA
    private ByteBufferOutputStream d_bbosTickData;
    private SubscriptionDataEvent.SubscriptionDataEventHeader d_eventHeader;
    private Encoding d_encodingType;
    private int d_tickDataLength;

    public SchemaBasedEventFormatter()
    {
        this.d_bbosTickData =
            new ByteBufferOutputStream(TICK_BUFFER_SIZE);
        this.d_eventHeader =
            new SubscriptionDataEvent.SubscriptionDataEventHeader();
    }

    public void createEvent(
        int sourceId,
        int streamId,
        int eventTime,
        int eventId,
        Encoding encodingType,
        SubscriptionDataEvent.SubscriptionDataEventHeaderExtended2 extended2,
        Encodeable encodeable)
    {
        this.d_bbosTickData.clear();
        BerEncoderUtil.encode(this.d_bbosTickData, encodeable);
        // The +1 counts the encoding byte that streamOut writes ahead of the data, so 10 encoded
        // bytes give a data length of 11.
        this.d_tickDataLength = this.d_bbosTickData.size() + 1;
        this.d_encodingType = encodingType;

        // DICTIONARY_BASED has the same value as SCHEMA_BASED.
        this.d_eventHeader.initHeader(sourceId, streamId,
                                      eventTime, eventId,
                                      this.d_tickDataLength,
                                      SubscriptionDataEvent.Format.DICTIONARY_BASED,
                                      extended2);
    }

    public void streamOut(
        ByteBufferOutputStream bbos)
    {
        this.d_eventHeader.streamOut(bbos);
        bbos.writeByte((byte) this.d_encodingType);
        bbos.writeBytes(this.d_bbosTickData);
        // Pads the encoding byte plus data to a multiple of 4, matching the padding that
        // initHeader adds to the word count: a length of 11 gives (4 - 3) & 3 = 1 zero byte, and a
        // length of 12 gives none.
        int padding = (4 - (this.d_tickDataLength & 0x3)) & 0x3;
        for (int i = 0; i < padding; ++i) {
            bbos.writeByte((byte) 0);
        }
    }
}
}
