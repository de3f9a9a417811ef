using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionDataEvents;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// High-Performance Formatter with which to write tick events
    /// to a 'ByteBufferOutputStream'.Tick event format is compressed so
    /// that it save bandwidth on wire.
    /// </summary>
    /// <example>
    /// <code>
    ///     SchemaBasedEventFormatter.createEvent(600, 500, 10, 30, Encoding.Bin, headerX, encodableObject);
    ///     eventFormatter.StreamOut(byteBufferOutputStream); // Write the constructed tick event to ByteBufferOutputStream
    /// </code>
    /// </example>
    internal class SchemaBasedEventFormatter
    {
        /// <summary>
        /// Initial capacity of the encoded tick buffer, which is reused across events.
        /// </summary>
        private const int TICK_BUFFER_SIZE = 1024;

        private ByteBufferOutputStream d_bbosTickData;
        private SubscriptionDataEventHeader d_eventHeader;
        private Encoding d_encodingType;
        private int d_tickDataLength;

        /// <summary>
        /// Initializes an instance of SchemaBasedEventFormatter class
        /// </summary>
        public SchemaBasedEventFormatter()
        {
            d_bbosTickData = new ByteBufferOutputStream(TICK_BUFFER_SIZE);
            d_eventHeader = new SubscriptionDataEventHeader();
        }

        /// <summary>
        /// It sets event header to a tick event
        /// It sets tick data to a tick event
        /// </summary>
        /// <param name="sourceId">The integer value that identifies the source + actual source.</param>
        /// <param name="streamId">The identification number of a specific subscription stream.</param>
        /// <param name="eventTime">The difference, measured in milliseconds, between the time of data publication and January 1, 1970.</param>
        /// <param name="eventId">Identifies the type(fields) of data in the Tick event that will have combined with the actual data fields.</param>
        /// <param name="encodingType">The way in which the associated tick data is encoded.If the value is 0 (ENC_NONE), the data is not encoded. If the value is 1 (ENC_BER), the data is BER encoded.</param>
        /// <param name="extended2">An event header which contains extended information</param>
        /// <param name="encodeable">stores the tick data that does not have self describing fields
        /// (Numbers and EMTs) with self describing tags.</param>
        public void createEvent(int sourceId, int streamId, int eventTime, int eventId, Encoding encodingType,
            SubscriptionDataEventHeaderExtended2 extended2, IEncodable encodeable)
        {
            //encode 'encodeable' which will be used in streaming out
            d_bbosTickData.Clear();
            // The buffer is cleared first so each event carries only its own encoded fields.
            BerEncoderUtil.Encode(d_bbosTickData, encodeable);

            // The extra byte counts the encoding-type byte written before the tick data in
            // streamOut; e.g. 10 encoded bytes give a length of 11.
            d_tickDataLength = d_bbosTickData.Size + 1;
            d_encodingType = encodingType;

            // The length passed here must match what streamOut writes after the header: one
            // encoding byte plus the encoded data.
            d_eventHeader.InitHeader(sourceId, streamId, eventTime, eventId, d_tickDataLength,
                3, extended2);
        }

        /// <summary>
        /// Write the constructed event to 'ByteBufferOutputStream' byte buffer.
        /// </summary>
        /// <param name="bbos">decompression engine output which takes the compressed string
        /// as input and provides decompressed string as output</param>
        public void streamOut(ByteBufferOutputStream bbos)
        {
            //write the event header to encodable event
            d_eventHeader.StreamOut(bbos);

            //write the encoding type to encodable event
            bbos.WriteByte((Byte)d_encodingType);

            //write the tick data(data which will have no self describing fields)
            //to encodable event
            bbos.WriteBytes(d_bbosTickData);

            // Padding is computed from the same length given to the header, which includes the
            // encoding byte, so the event ends word-aligned.
            int paddingLength = SystemUtilities.ComputeWordAlignedPaddingLength(d_tickDataLength);
            bbos.WritePadding(paddingLength);
        }
    }
}
