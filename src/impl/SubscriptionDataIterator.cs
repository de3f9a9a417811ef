/*
 * Turns a subscription data payload into a sequence of messages, one tick at a time. A tick
 * iterator walks the payload, and for each tick the registry supplies the entries on the tick's
 * stream and terminated subscriptions are dropped. The service's event definition is then looked
 * up and the tick's fields are decoded into a new composite according to the format code: simple,
 * self-describing, hybrid or schema-based. A tick is skipped silently if it has no usable entry,
 * handle, definition or format, or if decoding throws an IOException. With correlator folding, one
 * message carries the whole entry list; without it, next() first returns further messages for the
 * same tick, one per remaining active entry and sharing the decoded root element, before it moves
 * to the next tick.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;

using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl
{
    /***
     * SubscriptionDataIterator - processes tick data received on all
     * subscription streams.
     * Package Interface (not Public)
     ***/
    internal sealed class SubscriptionDataIterator : intf.MessageIteratorImpl
    {
        /// <summary>
        /// Low 16 bits of a classic field id; the tick id fills the bits above EVENTID_SHIFT, so
        /// the price field of tick 3 is 0x30000.
        /// </summary>
        private const int CLASSIC_PRICE_FIELDID = 0;
        private const int CLASSIC_SIZE_FIELDID = 1;
        private const int CLASSIC_TIME_FIELDID = 2;

        /// <summary>
        /// Bit position of the tick id inside a composite field id; handleSimpleFields combines it
        /// with the CLASSIC_*_FIELDID values by shift and OR.
        /// </summary>
        private const int EVENTID_SHIFT = 16;

        /// <summary>
        /// True while value() has a message to return; once it turns false, every later next()
        /// returns false.
        /// </summary>
        private bool d_isValid;
        /// <summary>
        /// Set once in the constructor: true builds one message per tick carrying all active
        /// entries, false builds one message per active entry.
        /// </summary>
        private bool d_foldCorrelators;
        private SubscriptionRegistry d_subscriptionRegistry;
        private MessageImpl d_currMessageImpl;
        /// <summary>
        /// The list that processTick clears and fills; with folding it alternates between the two
        /// lists below, otherwise it stays d_subRegEntriesInst.
        /// </summary>
        private List<SubscriptionRegistry.SubscriptionRegEntry> d_subscriptionRegEntries;
        private List<SubscriptionRegistry.SubscriptionRegEntry> d_subRegEntriesInst;
        /// <summary>
        /// Second buffer, allocated only when folding; createMessage switches to it after passing
        /// the current list to a message.
        /// </summary>
        private List<SubscriptionRegistry.SubscriptionRegEntry> d_subRegEntriesInstAlt;
        /// <summary>
        /// Shared cursor over the payload's ticks; processTick and nextCorrelator read the header
        /// of whichever tick it is on.
        /// </summary>
        private SubscriptionDataMsgIterator d_tickIterator;
        /// <summary>
        /// Created on the first schema-format tick and re-pointed at each later one.
        /// </summary>
        private SchemaBasedTickParser d_schemaBasedTickParser;
        /// <summary>
        /// When set, ticks whose service does not need secure logging are skipped.
        /// </summary>
        private bool d_forSecureLog;
        /// <summary>
        /// Makes event definitions come from the service's admin service, with msgTypeMapping
        /// remapping applied.
        /// </summary>
        private bool d_isAdminData;

        /// <summary>
        /// Property name read from admin event definitions to find a message type for a second
        /// lookup.
        /// </summary>
        private static readonly Name MSG_TYPE_MAPPING =
             Name.GetName("msgTypeMapping");
        private static readonly Logger s_logger = Logger.getLogger("bravelor.SubscriptionDataIterator");

        /// <summary>
        /// Positions the iterator on the first tick that yields a message; if the payload is not a
        /// valid tick stream, no list is allocated and isValid() is false from the start.
        /// </summary>
        public SubscriptionDataIterator(bool forSecureLog, ByteBuffer payload,
            SubscriptionRegistry subscriptionRegistry, bool foldCorrelators, 
            bool isAdminData)
        {
            d_forSecureLog = forSecureLog;
            d_foldCorrelators = foldCorrelators;
            d_subscriptionRegistry = subscriptionRegistry;
            d_isAdminData = isAdminData;
            d_tickIterator = new SubscriptionDataMsgIterator(new ByteBufferInputStream(payload));
            if (d_tickIterator.isValid())
            {
                d_subRegEntriesInst = new List<SubscriptionRegistry.SubscriptionRegEntry>();
                if (d_foldCorrelators)
                {
                    d_subRegEntriesInstAlt =
                        new List<SubscriptionRegistry.SubscriptionRegEntry>();
                }
                // Starts on the primary list; with folding, createMessage alternates from here.
                d_subscriptionRegEntries = d_subRegEntriesInst;
                // The tick iterator already sits on the first tick, and advanceToNextTick
                // processes that tick before it steps.
                d_isValid = advanceToNextTick();
            }
            else
            {
                d_isValid = false;
            } 
        }

        public bool isValid()
        {
            return d_isValid;
        }

        /// <summary>
        /// Without folding, the remaining active entries of the current tick are returned first,
        /// each as its own message; the tick iterator moves only when none is left.
        /// </summary>
        public bool next()
        {
            if (!d_isValid)
            {
                return false;
            }

            if (!d_foldCorrelators && nextCorrelator())
            {
                return true;
            }
            // Short-circuit: once the tick iterator is exhausted, advanceToNextTick is not called,
            // because it starts by processing whatever tick the iterator is on.
            d_isValid = d_tickIterator.next() && advanceToNextTick();
            // Invariant: a valid iterator always has a message to return.
            Trace.Assert(!d_isValid || d_currMessageImpl != null);
            return d_isValid;
        }

        public MessageImpl value()
        {
            if (!d_isValid)
            {
                return null;
            }
            return d_currMessageImpl;
        }

        /// <summary>
        /// Tries the current tick before stepping, so callers must first move the tick iterator
        /// onto an unprocessed tick. It returns false when all remaining ticks were skipped,
        /// leaving the tick iterator exhausted.
        /// </summary>
        private bool advanceToNextTick()
        {
            do
            {
                if (processTick())
                {
                    return true;
                }
            } while (d_tickIterator.next());

            return false;
        }

        /// <summary>
        /// Builds d_currMessageImpl from the current tick and returns true, or returns false so the
        /// tick is skipped. The message is created around subscriptionDataField before field
        /// decoding writes into that composite.
        /// </summary>
        private bool processTick()
        {
            SubscriptionDataTickHeader tickHeader = d_tickIterator.tickHeader();

            // The list is reused for every tick, so it must be emptied before the registry appends
            // this stream's entries.
            d_subscriptionRegEntries.Clear();
            d_subscriptionRegistry.findSubscriptionEntries(d_subscriptionRegEntries,
                    tickHeader.streamId());

            SubscriptionRegistry.SubscriptionRegEntry entry = null;
            if (d_foldCorrelators)
            {
                // Folding keeps all live entries in the list for the message, so terminated ones
                // are removed in place and the first survivor supplies the handle, topic and
                // service.
                removeInActiveSubscriptionEntries();
                entry = peekSubscriptionEntry();
            }
            else
            {
                // Removes and returns the last active entry; the others stay in the list for
                // nextCorrelator.
                entry = popNextActiveSubscriptionEntry();
            }
            // handle special cases
            if (entry == null)
            {
                // No active subscriber on this stream, so the tick is skipped.
                return false;
            }

            SubscriptionHandle handle = getSubscriptionHandle(entry);
            if (handle == null)
            {
                return false;
            }

            if (d_forSecureLog && !handle.serviceImpl().needSecureLogging())
            {
                return false;
            }

            // Falls back to event 0 inside getEventFieldDefinition; it is null when there is no
            // service or no definition.
            SchemaElementDefinitionImpl subscriptionDataFieldDef = 
                    getEventFieldDefinition(handle.serviceImpl(), tickHeader.tickId());
            if (subscriptionDataFieldDef == null)
            {
                return false;
            }

            if (Logger.isLoggable(TraceLevel.Verbose))
            {
                s_logger.verbose("Processing tick: " + tickHeader.tickId() + 
                        " format: " + tickHeader.formatCode());
            }

            // Create subscription data top level element: common for all
            // formats
            ElementImplComposite subscriptionDataField =
                (ElementImplComposite)ElementImplFactory.createField(
                        subscriptionDataFieldDef, true);
            // With folding this also switches d_subscriptionRegEntries, so the next processTick
            // call clears the other list, not the one just passed to this message.
            d_currMessageImpl = createMessage(subscriptionDataField, entry, handle);
            // The sub type comes from the tick header; nextCorrelator copies it again for each
            // extra message of the same tick.
            d_currMessageImpl.setEventSubType(tickHeader.eventSubType());

            try
            {
                // handle the fields
                switch (tickHeader.formatCode())
                {
                    case EventFormat.FORMAT_SELFDESCRIBING:
                        handleSelfDescribingFields(subscriptionDataField,
                            tickHeader.tickId(), 
                            d_tickIterator.selfDescribingFieldsIterator());
                        break;
                    // Classic layout: price and size come from the tick iterator and the time
                    // comes from the header.
                    case EventFormat.FORMAT_SIMPLE:
                        handleSimpleFields(subscriptionDataField,
                            tickHeader.tickId());
                        break;
                    // Classic fields are set first, then the self-describing list.
                    case EventFormat.FORMAT_CLASSIC_HYBRID_SELFDESCRIBING:
                        handleClassicHybridFields(subscriptionDataField,
                            tickHeader.tickId(),
                            d_tickIterator.selfDescribingFieldsIterator());
                        break;
                    case EventFormat.FORMAT_SCHEMA:
                        // Passes the raw tick stream and its length; the parser splits it into an
                        // encoded block and optional self-describing fields.
                        handleSchemaBasedTick(subscriptionDataField, d_tickIterator.getTickDataStream(), tickHeader.tickId(), tickHeader.dataLength());
                        break;

                    // An unknown format code skips the tick, and advanceToNextTick then tries the
                    // next one.
                    default:
                        if (Logger.isLoggable(TraceLevel.Verbose))
                        {
                            s_logger.log(TraceLevel.Verbose,
                                "Unsupported tick format: " + tickHeader.formatCode());
                        }
                        return false;
                }
            }
            catch (IOException e)
            {
                // An IOException skips the whole tick; field-level errors are caught further down
                // and do not reach this handler.
                s_logger.log(TraceLevel.Verbose, "Error processing tick", e);
                return false;
            }
            // Returns true even if individual fields failed, because those failures are only
            // logged.
            return true;
        }

        /// <summary>
        /// Walks from the end and removes every entry it looks at, dropping any whose handle has
        /// the wrong type or is terminated. Example: [A, B, C] with B terminated returns C, then A
        /// on the next call, then null.
        /// </summary>
        private SubscriptionRegistry.SubscriptionRegEntry popNextActiveSubscriptionEntry()
        {
            for (int i = d_subscriptionRegEntries.Count; i > 0; i-- )
            {
                SubscriptionRegistry.SubscriptionRegEntry entry =
                    d_subscriptionRegEntries[i - 1];
                d_subscriptionRegEntries.RemoveAt(i - 1);
                SubscriptionHandle handle = null;
                try
                {
                    handle = (SubscriptionHandle)entry.subscriptionHandle();
                }
                catch (InvalidCastException t)
                {
                    s_logger.log(TraceLevel.Warning, "Internal error", t);
                    continue;
                }

                if (handle.subscriptionStatus() != SubscriptionHandle.TERMINATED)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Filters the list in place, walking backwards so each RemoveAt shifts only items already
        /// visited. Unlike popNextActiveSubscriptionEntry, it keeps the active entries and their
        /// order.
        /// </summary>
        private void removeInActiveSubscriptionEntries()
        {
            for (int i = d_subscriptionRegEntries.Count - 1; i >=0 ; i-- )
            {
                SubscriptionRegistry.SubscriptionRegEntry entry =
                    d_subscriptionRegEntries[i];

                SubscriptionHandle handle = null;
                try
                {
                    handle = (SubscriptionHandle)entry.subscriptionHandle();
                }
                catch (InvalidCastException t)
                {
                    s_logger.log(TraceLevel.Warning, "Internal error: bad saved data for subscription", t);
                    d_subscriptionRegEntries.RemoveAt(i);
                    continue;
                }

                if (handle.subscriptionStatus() == SubscriptionHandle.TERMINATED)
                {
                    // Remove this SubscriptionHandle from the list.
                    d_subscriptionRegEntries.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Reads without removing, so the folded message still holds the full list.
        /// </summary>
        private SubscriptionRegistry.SubscriptionRegEntry peekSubscriptionEntry()
        {
            if (d_subscriptionRegEntries.Count > 0)
            {
                return (SubscriptionRegistry.SubscriptionRegEntry)d_subscriptionRegEntries[0];
            }
            return null;
        }

        /// <summary>
        /// Each of the three classic fields is handled on its own, so a missing or failing field
        /// does not stop the others.
        /// </summary>
        private void handleSimpleFields(ElementImplComposite composite, int tickId)
        {
            // Example: tickId 3 gives (3 << 16) | 2 = 0x30002, since shift binds tighter than OR.
            int fieldId = tickId << EVENTID_SHIFT | CLASSIC_TIME_FIELDID;
            // The non-throwing lookup returns null for an id absent from the definition, and that
            // case is only logged.
            ElementImpl element = composite.elementImplWithoutException(fieldId);
            if (element != null)
            {
                handleTimeField(d_tickIterator.tickHeader().eventTime(), element,
                    d_tickIterator.tickHeader().tickId(), fieldId);
            }
            else if (Logger.isLoggable(TraceLevel.Verbose))
            {
                s_logger.log(TraceLevel.Verbose, "Failed to create field for  Time - fieldId: " + fieldId +
                    "(" + Convert.ToString(fieldId, 16) + "). Not found in defintion");
            }

            fieldId = tickId << EVENTID_SHIFT | CLASSIC_PRICE_FIELDID;
            try
            {
                // elementImpl throws for an unknown id; the catch below only logs it, at verbose
                // level.
                composite.elementImpl(fieldId).setValueImpl(d_tickIterator.price(), 0);
            }
            catch (Exception t)
            {
                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    s_logger.log(TraceLevel.Verbose, "Failed to create field for tickid: " + tickId +
                        " field: price", t);
                }
            }

            fieldId = tickId << EVENTID_SHIFT | CLASSIC_SIZE_FIELDID;
            try
            {
                composite.elementImpl(fieldId).setValueImpl(d_tickIterator.size(), 0);
            }
            catch (Exception t)
            {
                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    s_logger.log(TraceLevel.Verbose, "Failed to create field for tickid: " + tickId +
                                " field: size", t);
                }
            }
        }

        /// <summary>
        /// Writes the current field of fieldsIter into element according to its wire data type
        /// code, and leaves the element untouched for null data. Numeric values go through
        /// setEnumerationFieldValue when the element is an enumeration and are set directly
        /// otherwise; unknown codes are only logged.
        /// </summary>
        public static void fillElementFromField(ElementImpl element,
                    SelfDescribingTickFieldIterator fieldsIter, int tickId)
        {
            SelfDescribingTickFieldHeader fieldHeader = fieldsIter.fieldHeader();

            if (!fieldHeader.isNullData())
            {
                // non-null SELF_DESCRIBING data
                switch (fieldHeader.dataType())
                {
                    // Each paired code is read with the same accessor and handled the same way.
                    case 0:
                    case 1:
                        char charVal = fieldsIter.fieldValueAsChar();
                        if (element.isEnumerationType())
                        {
                            setEnumerationFieldValue(element, charVal);
                        }
                        else
                        {
                            element.setValueImpl(charVal, 0);
                        }
                        break;
                    case 2:
                    case 3:
                        short shortVal = fieldsIter.fieldValueAsShort();
                        if (element.isEnumerationType())
                        {
                            setEnumerationFieldValue(element, shortVal);
                        }
                        else
                        {
                            element.setValueImpl(shortVal, 0);
                        }
                        break;
                    case 4:
                    case 5:
                        int intVal = fieldsIter.fieldValueAsInt();
                        if (element.isEnumerationType())
                        {
                            setEnumerationFieldValue(element, intVal);
                        }
                        else
                        {
                            element.setValueImpl(intVal, 0);
                        }
                        break;
                    case 14:
                    case 15:
                    {
                        long longVal =
                            fieldsIter.fieldValueAsLong();
                        if (element.isEnumerationType())
                        {
                            setEnumerationFieldValue(element, longVal);
                        }
                        else
                        {
                            element.setValueImpl(longVal, 0);
                        }
                        break;
                    }
                    case 6:
                    {
                        float floatVal = fieldsIter.fieldValueAsFloat();
                        if (element.isEnumerationType())
                        {
                            setEnumerationFieldValue(element, floatVal);
                        }
                        else
                        {
                            element.setValueImpl(floatVal, 0);
                        }
                        break;
                    }
                    case 7:
                    {
                        double doubleVal = fieldsIter.fieldValueAsDouble();
                        if (element.isEnumerationType())
                        {
                            setEnumerationFieldValue(element, doubleVal);
                        }
                        else
                        {
                            element.setValueImpl(doubleVal, 0);
                        }
                        break;
                    }
                    // The time value is seconds since midnight, which handleTimeField splits into
                    // hour, minute and second.
                    case 9:
                        handleTimeField(fieldsIter.fieldValueAsTime(), element, tickId,
                            fieldHeader.fieldId());
                        break;
                    // Strings and booleans skip the enumeration check and are set as they are.
                    case 11:
                        string strVal = fieldsIter.fieldValueAsString();
                        element.setValueImpl(strVal, 0);
                        break;
                    case 13:
                        bool boolVal = fieldsIter.fieldValueAsBoolean();
                        element.setValueImpl(boolVal, 0);
                        break;
                    // An int packing year, month and day as decimal digits; see handleDateField.
                    case 8:
                        handleDateField(fieldsIter.fieldValueAsInt(), element, tickId,
                            fieldHeader.fieldId());
                        break;
                    case 10:
                        int dateOrTimeVal = fieldsIter.fieldValueAsInt();
                        // The boundary is inclusive: 86400 itself takes the time path and becomes
                        // hour 24.
                        if (dateOrTimeVal <= 86400) // one day's seconds
                        {
                            handleTimeField(dateOrTimeVal, element, tickId, fieldHeader.fieldId());
                        }
                        else
                        {
                            handleDateField(dateOrTimeVal, element, tickId,
                                fieldHeader.fieldId());
                        }
                        break;
                    case 16:
                        handleDatetimeTzField(fieldsIter.fieldValueAsDatetimeTz(), element, tickId,
                            fieldHeader.fieldId());
                        break;
                    default:
                        if (Logger.isLoggable(TraceLevel.Verbose))
                        {
                            int fieldId = fieldHeader.fieldId();
                            s_logger.log(TraceLevel.Verbose, "unsupported field format: " +
                              fieldHeader.dataType() + "tickid: " + tickId + " fieldId: " + fieldId +
                              "(" + Convert.ToString(fieldId, 16) + ")");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Consumes fieldsIter to its end, filling each field whose id exists in the composite.
        /// Missing ids and exceptions are logged, and the loop moves on.
        /// </summary>
        private void handleSelfDescribingFields(ElementImplComposite composite,
                                                       int tickId,
                                                       SelfDescribingTickFieldIterator fieldsIter)
        {
            while (fieldsIter.isValid())
            {
                SelfDescribingTickFieldHeader fieldHeader = fieldsIter.fieldHeader();
                ElementImpl element;
                try
                {
                    element = composite.elementImplWithoutException(fieldHeader.fieldId());
                    if (element != null)
                    {
                        fillElementFromField(element, fieldsIter, tickId);
                    }
                    else
                    {
                        if (Logger.isLoggable(TraceLevel.Verbose))
                        {
                            int fieldId = fieldHeader.fieldId();
                            s_logger.log(TraceLevel.Verbose, "Failed to create field for tickid: " + tickId +
                                " fieldId: " + fieldId + "(" + Convert.ToString(fieldId, 16) + ") wire datatype: " +
                                fieldHeader.dataType());
                        }
                    }
                }
                catch (Exception t)
                {
                    if (Logger.isLoggable(TraceLevel.Verbose))
                    {
                        int fieldId = fieldHeader.fieldId();
                        s_logger.log(TraceLevel.Verbose, "Failed to create field for tickid: " + tickId +
                            " fieldId: " + fieldId + "(" + Convert.ToString(fieldId, 16) + ") wire datatype: " +
                            fieldHeader.dataType(), t);
                    }
                }
                // Sits outside the try so the iterator advances even after a failure; otherwise a
                // bad field would repeat forever.
                fieldsIter.next();
            }
        }

        private void handleClassicHybridFields(ElementImplComposite composite,
                                              int tickId,
                                              SelfDescribingTickFieldIterator fieldsIter)
        {
            // handle the simple fields
            handleSimpleFields(composite, tickId);

            // handle the selfdescribing fields
            handleSelfDescribingFields(composite, tickId, fieldsIter);
        }

        /// <summary>
        /// The parser is created once and then re-pointed at each later schema tick's stream and
        /// length.
        /// </summary>
        internal void handleSchemaBasedTick(ElementImplComposite subscriptionDataField, ByteBufferInputStream bbis, int tickId, int dataLength)
        {
            if (this.d_schemaBasedTickParser == null)
            {
                d_schemaBasedTickParser = new SchemaBasedTickParser(bbis, dataLength);
            }
            else
            {
                d_schemaBasedTickParser.setSchemaBasedTickStream(bbis, dataLength);
            }

            // Only BER with a non-empty encoded block is decoded; with any other encoding the
            // block is ignored and only the self-describing fields below are applied.
            if (d_schemaBasedTickParser.encoding() == Encoding.BER && d_schemaBasedTickParser.schemaEncodedBytesLength() > 0)
            {
                BerDecoderUtil.decode(d_schemaBasedTickParser.resetSchemaBasedTickData(), (ElementImplComposite)(subscriptionDataField));
            }

            // Trailing self-describing fields are applied after the BER decode.
            if (d_schemaBasedTickParser.hasSelfDescribingFields())
            {
                handleSelfDescribingFields(subscriptionDataField, tickId, d_schemaBasedTickParser.selfDescribingFieldsIterator());
            }
        }

        /// <summary>
        /// Unpacks a decimal date: year = date / 10000, month = the next two digits, day = the last
        /// two, with a zero timezone offset. Any exception is logged and leaves the element unset.
        /// </summary>
        private static void handleDateField(int date, ElementImpl element, int tickId, int fieldId)
        {
            try
            {
                int year = date / 10000;
                int month = (date / 100) % 100;
                int day = date % 100;

                Datetime datetime = new Datetime(year, month, day);
                datetime.TimezoneOffsetMinutes = 0;
                setDatetimeFieldValue(element, datetime);
            }
            catch (Exception t)
            {
                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    s_logger.log(TraceLevel.Verbose,
                      "Failed to create field for tickid: " + tickId + " fieldId: " + fieldId +
                              "(" + Convert.ToString(fieldId, 16) + ")", t);
                }
            }
        }

        /// <summary>
        /// Sets an already decoded datetime as it is, keeping its own timezone offset; failures are
        /// logged.
        /// </summary>
        private static void handleDatetimeTzField(Datetime datetimeTz, ElementImpl element, int tickId, int fieldId)
        {
            try
            {
                setDatetimeFieldValue(element, datetimeTz);
            }
            catch (Exception t)
            {
                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    s_logger.log(TraceLevel.Verbose,
                      "Failed to create field for tickid: " + tickId + " fieldId: " + fieldId +
                              "(" + Convert.ToString(fieldId, 16) + ")", t);
                }
            }
        }

        /// <summary>
        /// Example: 34200 gives hour 9, remainder 1800, minute 30, second 0; the offset is set to 0
        /// and any exception is logged.
        /// </summary>
        private static void handleTimeField(Int32 time, ElementImpl element, int tickId, int fieldId)
        {
            try
            {
                short hour = (short)(time / 3600);
                time = time % 3600;
                short minute = (short)(time / 60);
                short second = (short)(time % 60);

                Datetime datetime = new Datetime(hour, minute, second, 0);
                datetime.TimezoneOffsetMinutes = 0;
                setDatetimeFieldValue(element, datetime);
            }
            catch (Exception t)
            {
                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    s_logger.log(TraceLevel.Verbose,
                      "Failed to create field for tickid: " + tickId + " fieldId: " + fieldId +
                              "(" + Convert.ToString(fieldId, 16) + ")", t);
                }
            }
        }

        /// <summary>
        /// Does nothing for a null element; for an enumeration element, the datetime is looked up
        /// as a constant.
        /// </summary>
        private static void setDatetimeFieldValue(ElementImpl element, Datetime datetime)
        {
            if (element != null)
            {
                if (element.isEnumerationType())
                {
                    setEnumerationFieldValue(element, datetime);
                }
                else
                {
                    element.setValueImpl(datetime, 0);
                }
            }
        }

        /// <summary>
        /// Maps a decoded value to one of the definition's enumerator constants. For string
        /// constants the value is used as an index; otherwise it is matched by primitive value. If
        /// there is no match, it is logged and the element is left unchanged.
        /// </summary>
        private static void setEnumerationFieldValue(ElementImpl element, object value)
        {

            ConstantsListImpl enumerators = element.definitionImpl().enumerators();
            ConstantImpl enumerator = null;
            if (enumerators.Datatype == Schema.Datatype.STRING)
            {
                Int32 index = -1;

                try
                {
                    // Unboxing needs the exact type: only a boxed int succeeds, while a boxed
                    // char, short or long throws and index stays -1.
                    index = (Int32)value;
                }
                catch (InvalidCastException) { }
                enumerator = (ConstantImpl)enumerators[index];
            }
            else
            {
                enumerator = enumerators.findConstantByPrimitiveValue(value);
            }

            if (enumerator == null)
            {
                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    s_logger.verbose("Failed to find enum constant for value: " +
                        value + " while processing" + element.definitionImpl().Name);
                }
                return;

            }

            element.setValueImpl((Constant) enumerator, 0);
        }

        /// <summary>
        /// Uses the admin service for admin data, and an unknown event id falls back to event 0.
        /// For admin data, a msgTypeMapping property triggers a second lookup by message type, and
        /// if that throws NotFoundException the first definition is kept. Returns null when there
        /// is no service, including when the admin service is null.
        /// </summary>
        private SchemaElementDefinitionImpl getEventFieldDefinition(
            ServiceImpl service,
            int eventId)
        {
            // lookup the eventFieldDefinition to be populated
            SchemaElementDefinitionImpl subscriptionDataFieldDef = null;

            if (service != null && d_isAdminData)
            {
               
                service = (ServiceImpl)service.adminService();
                
            }

            if (service != null)
            {
                subscriptionDataFieldDef = service.eventDef(eventId);
                if (subscriptionDataFieldDef == null)
                {
                    s_logger.verbose("Failed to find event definition for " 
                        + eventId + "using default event");
                    subscriptionDataFieldDef = service.eventDef(0);
                }

                if (d_isAdminData)
                {
                    string messageType = subscriptionDataFieldDef.getProperty(MSG_TYPE_MAPPING);
                    if (messageType != null)
                    {
                        try
                        {
                            //This is present for backward compatibility, where GetEventDefinitionImpl method 
                            //expects message type and we are querying through eventDef method, which expects event id.
                            subscriptionDataFieldDef = (SchemaElementDefinitionImpl)service.GetEventDefinitionImpl(messageType);
                        }
                        catch (NotFoundException e)
                        {
                            s_logger.log(TraceLevel.Verbose, "", e);
                        }
                    }
                }

            }
            return subscriptionDataFieldDef;
        }

        /// <summary>
        /// A wrongly typed stored handle is logged as a warning and gives null, which makes
        /// processTick skip the tick.
        /// </summary>
        private SubscriptionHandle getSubscriptionHandle(SubscriptionRegistry.SubscriptionRegEntry entry)
        {
            SubscriptionHandle handle =  null;
            try {
                handle = (SubscriptionHandle)entry.subscriptionHandle();
            } catch (InvalidCastException t)  {
                s_logger.log(TraceLevel.Warning, "Internal error bad saved data for subscription", t);
            }
            return handle;
        }

        /// <summary>
        /// With folding, the message receives the whole entry list; otherwise it receives only this
        /// entry's correlation id.
        /// </summary>
        private MessageImpl createMessage(ElementImplComposite subscriptionDataField,
            SubscriptionRegistry.SubscriptionRegEntry entry, SubscriptionHandle handle)
        {
            MessageImpl message;
            if (d_foldCorrelators)
            {
                message = new MessageImpl(subscriptionDataField,
                    d_subscriptionRegEntries, handle.topicString(),
                    handle.serviceImpl());

                d_subscriptionRegEntries = 
                    object.ReferenceEquals(d_subscriptionRegEntries, d_subRegEntriesInst) ?
                        d_subRegEntriesInstAlt : d_subRegEntriesInst;
            }
            else
            {
                message = new MessageImpl(subscriptionDataField,
                    entry.correlationId(), handle.topicString(),
                    handle.serviceImpl());
            }
            return message;
        }

        /// <summary>
        /// Makes another message for the current tick from the next active entry, reusing the
        /// current root element and service so the tick is not decoded again. Returns false once
        /// the tick's entries are used up, so next() moves to the next tick.
        /// </summary>
        private bool nextCorrelator()
        {
            SubscriptionRegistry.SubscriptionRegEntry entry = popNextActiveSubscriptionEntry();
            if (entry == null)
            {
                return false;
            }
            MessageImpl message =
                new MessageImpl(d_currMessageImpl.rootElement(),
                        entry.correlationId(),
                        getSubscriptionHandle(entry).topicString(),
                        d_currMessageImpl.serviceImpl());

            // The tick iterator has not moved, so the header still belongs to the same tick.
            message.setEventSubType(d_tickIterator.tickHeader().eventSubType());
            // now reset the message to this one
            d_currMessageImpl = message;
            return true;
        }
    }
}
