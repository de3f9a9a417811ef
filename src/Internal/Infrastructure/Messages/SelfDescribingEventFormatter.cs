using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionDataEvents;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// High-Performance Formatter with which to write tick events
    /// to a 'ByteBufferOutputStream'.Tick event format is compressed so
    /// that it save bandwidth on wire.
    /// </summary>
    /// <example>
    /// <code>
    ///     SelfDescribingEventFormatter.createEvent(600, 500, 10, 30,  headerX, elementObject);
    ///     eventFormatter.StreamOut(byteBufferOutputStream); // Write the constructed tick event to ByteBufferOutputStream
    /// </code>
    /// </example>
    internal class SelfDescribingEventFormatter
    {
        private SelfDescribingTickFieldFormatter d_selfDescFieldFormatter;
        private SubscriptionDataEventHeader d_eventHeader;

        /// <summary>
        /// Initializes an instance of SelfDescribingEventFormatter class
        /// </summary>
        public SelfDescribingEventFormatter()
        {
            // One field formatter is reused for every event; createEvent clears it before
            // appending.
            d_selfDescFieldFormatter = new SelfDescribingTickFieldFormatter();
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
        /// <param name="extended2">An event header which contains extended information</param>
        /// <param name="field">includes the tick data fields with self describing tags.</param>
        public void createEvent(int sourceId, int streamId, int eventTime, int eventId,
            SubscriptionDataEventHeaderExtended2 extended2, ElementImpl field)
        {
            d_selfDescFieldFormatter.Clear();
            // A complex field contributes each of its sub-elements as a separate top-level field;
            // anything else is written as one field.
            if (field.IsComplexType)
            {
                for (int i = 0; i < field.NumElements; ++i)
                {
                    var element = (ElementImpl)field.GetElement(i);
                    d_selfDescFieldFormatter.AppendField(element);
                }
            }
            else
            {
                d_selfDescFieldFormatter.AppendField(field);
            }
            // The header length is the total of all field bytes, each including its own header and
            // padding, so nothing is added here.
            d_eventHeader.InitHeader(sourceId, streamId, eventTime, eventId, d_selfDescFieldFormatter.FieldSize(),
                0, extended2);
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

            //write the tick data(data which will have self describing fields)
            //to encodable event
            bbos.WriteBytes(d_selfDescFieldFormatter.Data());
        }
    }
}
