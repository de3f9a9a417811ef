/*
 * Builds the body of a subscription data event from the child elements of one element and writes
 * it out. createEvent clears the reused SelfDescribingTickFieldFormatter, appends each child in
 * order, then initializes the reused header with the ids, time and formatted field size. streamOut
 * writes that header followed by the formatted bytes. createEvent must run before streamOut, and
 * each call replaces the previous event's content.
 */
using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.impl;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.schema;
using Talrotrolp.Bravelor.impl.infr.exception;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
internal class SelfDescribingEventFormatter
{
    SelfDescribingTickFieldFormatter d_selfDescFieldFormatter;
    SubscriptionDataEvent.SubscriptionDataEventHeader d_eventHeader;

    public SelfDescribingEventFormatter()
    {
        d_selfDescFieldFormatter = new  SelfDescribingTickFieldFormatter();
        d_eventHeader = new SubscriptionDataEvent.SubscriptionDataEventHeader();
    }

    public void createEvent(
            int sourceId,
            int streamId,
            int eventTime,
            int eventId,
            SubscriptionDataEvent.SubscriptionDataEventHeaderExtended2 extended2,
            ElementImpl field)
    {
        d_selfDescFieldFormatter.clear();

        for (int i = 0; i < field.NumElements; i++) {
            Element element = field.GetElement(i);
            d_selfDescFieldFormatter.appendField(element);
        }

        // The header is filled after all fields are appended, so fieldSize() counts every element.
        d_eventHeader.initHeader(
            sourceId,
            streamId,
            eventTime,
            eventId,
            d_selfDescFieldFormatter.fieldSize(),
            0,
            extended2);
    }
    public void streamOut(ByteBufferOutputStream bbos)
    {
        d_eventHeader.streamOut(bbos);
        bbos.writeBytes(d_selfDescFieldFormatter.data());
    }
}
}
