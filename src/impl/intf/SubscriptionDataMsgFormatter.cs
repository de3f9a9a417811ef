/*
 * Builds one subscription data message in a single output stream: a header of two ints (sequence
 * number, then event count) followed by the appended events. The constructor reserves the header
 * as zeros behind a marker. Each appendEvent streams one event into the buffer and bumps the
 * count. data() then writes d_seqno and d_numEvents into the reserved space and hands back the
 * buffers, so d_seqno must be set before data() is called.
 */
namespace Talrotrolp.Bravelor.impl.intf {
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using BerEncodedValue = Talrotrolp.Bravelor.impl.infr.io.ByteBuffer;

using SubscriptionDataEventHeaderExtended2 = Talrotrolp.Bravelor.impl.infr.msg.SubscriptionDataEvent.SubscriptionDataEventHeaderExtended2;

internal class SubscriptionDataMsgFormatter {
    /// <summary>
    /// Matches the two int placeholders written by appendMsgHeaderPlaceHolder.
    /// </summary>
    public const int HEADER_SIZE = 8;

    /** Stream for formatting data msg. */
    ByteBufferOutputStream d_bbos;

    // space for sending self-desc-event
    SelfDescribingEventFormatter d_selfDescEventFormatter;

    // space for sending encodable
    SchemaBasedEventFormatter d_schemaBasedEventFormatter;

    // context for building data msg
    public int d_seqno;
    public int d_numEvents;

    public SubscriptionDataMsgFormatter() {
        d_bbos = new ByteBufferOutputStream();
        // The marker must be set before the placeholders are written, so that insertMsgHeader can
        // later overwrite them in place.
        d_bbos.setMarker(HEADER_SIZE);

        d_selfDescEventFormatter = new SelfDescribingEventFormatter();
        d_schemaBasedEventFormatter = new SchemaBasedEventFormatter();

        appendMsgHeaderPlaceHolder();
    }

    public void appendMsgHeaderPlaceHolder() {
        // space for seqno
        d_bbos.writeInt(0);
        // space for numEvents
        d_bbos.writeInt(0);
    }

    /// <summary>
    /// Values go in the same order as the placeholders: sequence number first, then event count.
    /// </summary>
    public void insertMsgHeader() {
        d_bbos.writeIntAtMarker(d_seqno);
        d_bbos.writeIntAtMarker(d_numEvents);
        d_bbos.clearMarker();
    }

    public int numEvents() {
        return d_numEvents;
    }

    public BerEncodedValue[] data() {
        insertMsgHeader();
        return d_bbos.reset();
    }

    /// <summary>
    /// Flat element types are written as self-describing events. Any other element is cast to
    /// Encodeable and written through the schema-based, BER-encoded overload; that cast throws if
    /// the element object does not implement Encodeable.
    /// </summary>
    public void appendEvent(int sourceId, int streamId, int eventTime, int eventId,
                SubscriptionDataEventHeaderExtended2 extended2, ElementImpl field) {
        if (field.typeImpl().IsFlat) {
            d_selfDescEventFormatter.createEvent(
                    sourceId, streamId, eventTime, eventId, extended2, field);
            d_selfDescEventFormatter.streamOut(d_bbos);
            ++d_numEvents;
        }
        else {
            appendEvent(sourceId, streamId, eventTime, eventId, extended2, (Encodeable)(object)field);
        }
    }

    public void appendEvent(int sourceId, int streamId, int eventTime, int eventId,
            SubscriptionDataEventHeaderExtended2 extended2, Encodeable encodeable) {
        d_schemaBasedEventFormatter.createEvent(
               sourceId, streamId, eventTime, eventId,
               Encoding.BER, extended2, encodeable);
        d_schemaBasedEventFormatter.streamOut(d_bbos);
        ++d_numEvents;

    }

    /// <summary>
    /// The size includes the header placeholder, so a message with no events still reports the
    /// header's bytes.
    /// </summary>
    public int getMessageSize() {
        return d_bbos.size();
    }
}
}
