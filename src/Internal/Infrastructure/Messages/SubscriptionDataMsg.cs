/*
 * Builds and reads subscription data messages made of an 8-byte header (a sequence number and an
 * event count) followed by encoded events. The formatter writes zero placeholders for the header
 * at construction, appends each event through the self-describing or schema-based formatter while
 * counting them, and fills the header in data() just before handing back the buffers. The iterator
 * reads the header, optionally jumps to a saved offset, then walks tick by tick. It uses each tick
 * header's length to find the next tick and its format code to decide whether to read price and
 * size, set up a self-describing field iterator, or both.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages {
using System.Diagnostics.CodeAnalysis;

using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

/// <summary>
/// Class SubscriptionDataMsgFormatter
/// </summary>
internal class SubscriptionDataMsgFormatter {

    public const int HEADER_SIZE = 8;   // 2 4-byte ints

    private ByteBufferOutputStream d_bbos;
    private SelfDescribingEventFormatter d_selfDescEventFormatter;
    private SchemaBasedEventFormatter d_schemaBasedEventFormatter;
    /// <summary>
    /// Public and only read by insertMsgHeader. Nothing in this class assigns d_seqno, so the
    /// header carries 0 unless a caller sets it.
    /// </summary>
    public int d_seqno;
    public int d_numEvents;

    public SubscriptionDataMsgFormatter() {
        d_bbos = new ByteBufferOutputStream();

        // The marker is set before the placeholders are written, so insertMsgHeader can later
        // overwrite those zeros through WriteIntAtMarker.
        d_bbos.SetMarker(HEADER_SIZE);
        d_selfDescEventFormatter = new SelfDescribingEventFormatter();
        d_schemaBasedEventFormatter = new SchemaBasedEventFormatter();

        appendMsgHeaderPlaceHolder();
    }

    public void appendMsgHeaderPlaceHolder() {
        d_bbos.WriteInt(0); // seqno;
        d_bbos.WriteInt(0); // numticks;
    }

    public void insertMsgHeader() {
        // The writes go in the same order as the placeholders: sequence number first, then event
        // count.
        d_bbos.WriteIntAtMarker(d_seqno);
        d_bbos.WriteIntAtMarker(d_numEvents);
        d_bbos.ClearMarker();
    }

    public int numEvents() {
        return d_numEvents;
    }

    public ByteBuffer[] data() {
        // The header is filled at this point, so it reflects every event appended before the call.
        insertMsgHeader();
        return d_bbos.Reset();
    }

    public void appendEvent(int sourceId,
                            int streamId,
                            int eventTime,
                            int eventId,
                            Messages.SubscriptionDataEvents.SubscriptionDataEventHeaderExtended2 extended2,
                            ElementImpl field) {
        // Flat types go through the self-describing formatter. Anything else is encoded as BER by
        // the schema-based path, and the cast through object compiles for any ElementImpl but
        // throws InvalidCastException at runtime if the element is not an IEncodable.
        if (field.typeImpl().IsFlat) {
            d_selfDescEventFormatter.createEvent(
                sourceId, streamId, eventTime, eventId, extended2, field);
            d_selfDescEventFormatter.streamOut(d_bbos);
            // Incremented only after streamOut returns, so an exception while streaming leaves the
            // count unchanged.
            ++d_numEvents;
        }
        else {
            appendEvent(sourceId, streamId, eventTime, eventId, extended2, (IEncodable)(object)field);
        }
    }

    public void appendEvent(int sourceId,
                            int streamId,
                            int eventTime,
                            int eventId,
                            Messages.SubscriptionDataEvents.SubscriptionDataEventHeaderExtended2 extended2, 
                            IEncodable encodeable) {
                    
        d_schemaBasedEventFormatter.createEvent(sourceId,
                                                streamId,
                                                eventTime,
                                                eventId,
                                                Encoding.BER,
                                                extended2,
                                                encodeable);
        d_schemaBasedEventFormatter.streamOut(d_bbos);
        ++d_numEvents;
    }

    public int getMessageSize() {
        // Includes the 8 placeholder header bytes written by the constructor.
        return d_bbos.Size;
    }
}

/// <summary>
/// Class SubscriptionDataMsgIterator
/// </summary>
internal class SubscriptionDataMsgIterator {

    private ByteBufferInputStream d_bbis;

    /// <summary>
    /// Read from the stream as 4-byte ints but stored as long.
    /// </summary>
    private long d_seqNo;
    private long d_numTicks;

    private bool d_isValid;

    private int d_currTickNum;
    private int d_currTickStartPosition;
    private SubscriptionDataTickHeader d_currTickHeader;


    private float d_price;
    private int d_size;

    private SelfDescribingTickFieldIterator
        d_selfDescribingFieldsIterator;
    private bool d_isSelfDescribingFieldsValid;

    private bool d_isStreamIdOnly;

    public SubscriptionDataMsgIterator(ByteBufferInputStream bbis)
        : this(bbis, false) {
    }

    public SubscriptionDataMsgIterator(ByteBufferInputStream bbis,
          bool streamIdOnly)
        : this(bbis, streamIdOnly, 0) {
    }

    public SubscriptionDataMsgIterator(
         ByteBufferInputStream bbis,
         bool streamIdOnly,
         long apiEventOffset
    ) {
        d_isStreamIdOnly = streamIdOnly;
        d_bbis = bbis;

        try {
            // If either header int cannot be read, the iterator is invalid and no tick header is
            // allocated.
            d_seqNo = d_bbis.ReadInt();
            d_numTicks = d_bbis.ReadInt();
        }
        catch (System.IO.IOException) {
            d_isValid = false;
            return;
        }

        d_currTickNum = 0;

        // d_currTickNum is 0 here, so this is true for any non-negative tick count. With 0 ticks,
        // advance() is still attempted and decides validity by whether a tick header can be read.
        d_isValid = d_currTickNum <= d_numTicks;

        if (d_isValid) {
            d_currTickHeader =
                new SubscriptionDataTickHeader();

            if (apiEventOffset > 0) {

                try {
                    // Skip takes a start position and a length, as in advance(), so this moves to
                    // apiEventOffset counted from position 0. A value saved from
                    // currentEventOffset() fits this.
                    d_bbis.Skip(0, apiEventOffset);
                }
                catch (System.IO.IOException) {
                    d_isValid = false;
                    return;
                }
            }

            d_currTickStartPosition = d_bbis.Position;
            d_isValid = advance();
        }
    }

    public virtual long numTicks() { return d_numTicks; }
    public virtual long seqNo() { return d_seqNo; }
    public bool isValid() { return d_isValid; }

    public virtual SubscriptionDataTickHeader tickHeader() {
        if (!isValid()) {
            return null;
        }
        return d_currTickHeader;
    }
    public virtual float price() {
        return d_price;
    }
    public virtual int size() {
        return d_size;
    }
    public virtual SelfDescribingTickFieldIterator
         selfDescribingFieldsIterator() {
        if (isValid()) {
            if (d_isSelfDescribingFieldsValid) {
                return d_selfDescribingFieldsIterator;
            }
        }

        return null;
    }

    public virtual bool next() {
        // The counter is incremented before the check. With 3 ticks, the constructor yields tick
        // 0, the first two next() calls yield ticks 1 and 2, and the third call reaches 3 >= 3 and
        // returns false.
        ++d_currTickNum;

        if (d_currTickNum >= d_numTicks) {
            d_isValid = false;
        }
        if (d_isValid) {
            // A failed advance stores false, so every later next() also returns false.
            return d_isValid = advance();
        }

        return false;
    }

    public ByteBufferInputStream getTickDataStream() {	    	
        return d_bbis;
    }
		
    private bool advance() {
        try {
            // Skipping from the recorded start of the previous tick by its length lands on the
            // next tick regardless of how much of that tick callers read, including through
            // getTickDataStream().
            d_bbis.Skip(d_currTickStartPosition, d_currTickHeader.length());
            d_currTickStartPosition = d_bbis.Position;

            // Clears the last tick's price, size and field-iterator flag before parsing, so values
            // never carry over; -1 marks price and size as not present.
            resetCurrentTick();
            if (!d_currTickHeader.streamIn(d_bbis)) {
                return false;
            }
            // Rejects a tick whose declared data is longer than what remains in the stream.
            if (d_currTickHeader.dataLength() >
                 d_bbis.Available()) {
                return false;
            }

            // In stream-id-only mode only the header is parsed; price and size stay -1 and
            // selfDescribingFieldsIterator() returns null.
            if (d_isStreamIdOnly) {
                // Stop here.
                return true;
            }

            // Code 1 carries only price and size, code 2 has price and size followed by
            // self-describing fields, and code 0 has only self-describing fields. Any other code
            // is still accepted, with no fields exposed.
            switch (d_currTickHeader.formatCode()) {
                case 1:
                    readSimpleFields();
                    break;
                case 2:
                    readSimpleFields();
                    initSelfDescribingFields();
                    d_isSelfDescribingFieldsValid = true;
                    break;
                case 0:
                    initSelfDescribingFields();
                    d_isSelfDescribingFieldsValid = true;
                    break;
                default:
                    break;
            }

            return true;
        }
        catch (System.IO.IOException) {
            return false;
        }
    }

    private void readSimpleFields() {
        d_price = d_bbis.ReadFloat();
        d_size = d_bbis.ReadInt();
    }

    private void initSelfDescribingFields() {
        // The end position is the end of the current tick, the same place advance() skips to,
        // whether or not price and size have been read first.
        int endPosition =
            d_currTickStartPosition + d_currTickHeader.length();

        // One field iterator is created and then re-pointed for later ticks, so the object handed
        // out earlier changes when next() moves on.
        if (null == d_selfDescribingFieldsIterator) {
            d_selfDescribingFieldsIterator =
                new SelfDescribingTickFieldIterator(d_bbis, endPosition);
        }
        else {
            d_selfDescribingFieldsIterator.SetStream(d_bbis, endPosition);
        }
    }

    private void resetCurrentTick() {
        d_currTickHeader.Reset();
        d_price = -1.0f;
        d_size = -1;
        d_isSelfDescribingFieldsValid = false;
    }

    public long currentEventOffset() {
        return d_currTickStartPosition;
    }
}
}
