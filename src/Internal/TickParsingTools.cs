/*
 * Turns one tick from a subscription data message into values on an element, choosing the parser
 * from the tick header's format code. Simple and classic-hybrid ticks fill fixed time, price and
 * size fields whose ids combine the tick id with a small field number, and hybrid ticks then add
 * self-describing fields. Schema-based ticks decode a BER section into the element before any
 * self-describing fields. Each self-describing field is converted by its wire data type:
 * enumeration elements are mapped to a constant, and per-field failures are logged and swallowed
 * so one bad field does not abort the tick. CreateSubscriptionDataElement builds the element and
 * runs this parsing, returning null when parsing fails.
 */
using System;
using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Datatype = Talrotrolp.Bravelor.Schema.Datatype;
using Talrotrolp.Bravelor.Internal.Events.SelfDescribing;
using static Talrotrolp.Bravelor.Internal.Events.SelfDescribing.SelfDescribingUtils;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Stateless; every member is static and they share only the logger.
    /// </summary>
    internal class TickParsingTools
    {
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped("TickParsingTools");
        /// <summary>
        /// Field numbers for the three fixed classic fields, combined into ids as (tickId &lt;&lt;
        /// EVENTID_SHIFT) | number.
        /// </summary>
        private const int CLASSIC_PRICE_FIELDID = 0;
        private const int CLASSIC_SIZE_FIELDID = 1;
        private const int CLASSIC_TIME_FIELDID = 2;
        /// <summary>
        /// The tick id fills bits 16 and up of a classic field id, leaving the low 16 bits for the
        /// field number.
        /// </summary>
        private const int EVENTID_SHIFT = 16;
        /// <summary>
        /// Threshold for DATETIME values: an integer below it is taken as a time of day, and one at
        /// or above it is taken as a date.
        /// </summary>
        private const int SECONDS_PER_DAY = 86400;
        /// <summary>
        /// Data length of an HP_TIME field that carries whole seconds only; any other length is
        /// read as a 64-bit picosecond value.
        /// </summary>
        private const int HPTIME_WITHOUT_FRACSECOND_LENGTH = 4;

        // Parses the tick data specified in "tickIterator" and attaches to "element" the subfields.
        public static bool parseTick(ElementImpl subscriptionDataField,
            SubscriptionDataMsgIterator tickIterator)
        {
            // Only IOException is caught and turned into false; other exceptions, such as
            // NotSupportedException from parseSchemaBasedTick, reach the caller. An unknown format
            // code also returns false, with nothing parsed.
            SubscriptionDataTickHeader tickHeader = tickIterator.tickHeader();
            try
            {
                switch (tickHeader.formatCode())
                {
                    case TickDataFormat.SIMPLE_FIELDS:
                        parseSimpleFields(subscriptionDataField, tickHeader.tickId(), tickIterator);
                        break;

                    case TickDataFormat.CLASSIC_HYBRID_FIELDS:
                        parseClassicHybridFields(subscriptionDataField, tickHeader.tickId(), tickIterator);
                        break;

                    case TickDataFormat.SCHEMA_BASED_TICK:
                        parseSchemaBasedTick(subscriptionDataField, tickIterator.getTickDataStream(),
                            tickHeader.tickId(), tickHeader.dataLength());
                        break;

                    default:
                        Logger.Verbose("Unsupported tick format: {0}", tickHeader.formatCode());
                        return false;
                }
            }
            catch (IOException e)
            {
                Logger.Verbose("Error processing tick", e);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Consumes the iterator to its end. Each field is looked up on element by its wire field
        /// id and filled; a field missing from the definition, or one that fails to convert, is
        /// logged and skipped.
        /// </summary>
        private static void parseSelfDescribingFields(ElementImpl element, int tickId,
            SelfDescribingTickFieldIterator fieldsIter)
        {
            while (fieldsIter.IsValid)
            {
                SelfDescribingTickFieldHeader fieldHeader = fieldsIter.FieldHeader;
                try
                {
                    // With the WithoutException lookup, a field id absent from the definition
                    // comes back as null and is logged without an exception.
                    ElementImpl field = element.elementImplWithoutException(fieldHeader.fieldId());
                    if (field != null)
                    {
                        fillElementFromField(field, fieldsIter, tickId);
                    }
                    else
                    {
                        Logger.Verbose("Failed to create field for " +
                           $"tickid: {tickId} " + $"fieldId: {fieldHeader.fieldId()} " + $"wire datatype: {fieldHeader.dataType()}");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Verbose("Failed to create field for " +
                       $"tickid: {tickId} " + $"fieldId: {fieldHeader.fieldId()} " + $"wire datatype: {fieldHeader.dataType()}", ex);
                }
                // Advances outside the try, so a field that throws does not stop the remaining
                // fields from being read.
                fieldsIter.GetNext();
            }
        }

        private static void parseSimpleFields(ElementImpl element, int tickId,
            SubscriptionDataMsgIterator tickIterator)
        {
            // Time Field
            int fieldId = (tickId << EVENTID_SHIFT) | CLASSIC_TIME_FIELDID;
            // With tickId 3, the time field id is (3 << 16) | 2 = 196610; the price and size
            // fields use 196608 and 196609.
            ElementImpl field = element.elementImplWithoutException(fieldId);
            if (field != null)
            {
                // The header's event time is converted to a time of day. A missing time field is
                // only logged, and price and size are still set.
                handleTimeField(ConvertToTime(tickIterator.tickHeader().eventTime()), field, tickId, fieldId);
            }
            else
            {
                Logger.Verbose("Failed to create field for " +
                   $"Time - fieldId: {fieldId}. " + "Not found in definition");
            }

            // Price Field
            fieldId = (tickId << EVENTID_SHIFT) | CLASSIC_PRICE_FIELDID;
            // Price and size use elementImpl inside a try, so any exception from the lookup or the
            // set is logged and parsing moves on to the next field.
            try
            {
                element.elementImpl(fieldId).setValueImpl(tickIterator.price(), 0);
            }
            catch (Exception e)
            {
                Logger.Verbose("Failed to create field for " +
                   $"tickid: {tickId} field: price fieldId: {fieldId}", e);
            }
            // Size Field
            fieldId = (tickId << EVENTID_SHIFT) | CLASSIC_SIZE_FIELDID;
            try
            {
                element.elementImpl(fieldId).setValueImpl(tickIterator.size(), 0);
            }
            catch (Exception e)
            {
                Logger.Verbose("Failed to create field for " +
                   $"tickid: {tickId} field: size fieldId: {fieldId}", e);
            }
        }

        /// <summary>
        /// Classic hybrid ticks carry the three fixed fields followed by self-describing fields,
        /// read in that order.
        /// </summary>
        private static void parseClassicHybridFields(ElementImpl element, int tickId,
            SubscriptionDataMsgIterator tickIterator)
        {
            parseSimpleFields(element, tickId, tickIterator);
            parseSelfDescribingFields(element,
                                      tickId,
                                      tickIterator.selfDescribingFieldsIterator());
        }

        /// <summary>
        /// The BER section is decoded only when the encoding is BER and its length is positive, and
        /// only into elements that implement IEncodable. Self-describing fields are parsed
        /// afterwards whatever the encoding.
        /// </summary>
        public static void parseSchemaBasedTick(ElementImpl subscriptionDataField, ByteBufferInputStream bbis,
            int tickId, int dataLength)
        {
            // The parser is given the tick's declared data length from the header along with the
            // stream.
            SchemaBasedTickParser tickParser = new SchemaBasedTickParser(bbis, dataLength);
            if (tickParser.encoding() == Encoding.BER)
            {
                if (tickParser.schemaEncodedBytesLength() > 0)
                {
                    // The as cast yields null for a non-encodable element, which is then reported
                    // with its runtime type name in a NotSupportedException that parseTick does
                    // not catch.
                    IEncodable encodable = subscriptionDataField as IEncodable;
                    if (encodable == null)
                    {
                        throw new NotSupportedException("Unable to decode root elements of the '" + subscriptionDataField.GetType().Name + "' type.");
                    }
                    BerDecoderUtil.Decode(tickParser.resetSchemaBasedTickData(), encodable);
                }
            }
            if (tickParser.hasSelfDescribingFields())
            {
                parseSelfDescribingFields(subscriptionDataField, tickId, tickParser.selfDescribingFieldsIterator());
            }
        }

        /// <summary>
        /// Sets element from the iterator's current field according to its wire data type. A field
        /// flagged as null data leaves the element untouched, and so does an unsupported type,
        /// which is only logged.
        /// </summary>
        public static void fillElementFromField(ElementImpl element,
             SelfDescribingTickFieldIterator fieldsIter, int tickId)
        {
            SelfDescribingTickFieldHeader fieldHeader = fieldsIter.FieldHeader;
            if (!fieldHeader.isNullData())
            {
                Byte value = fieldHeader.dataType();
                switch (value)
                {
                    case WireDataTypes.CHAR:
                        {
                            char charValue = fieldsIter.FieldValueAsChar();
                            // Enumeration elements get the matching constant instead of the raw
                            // value; most numeric cases below repeat this check.
                            if (element.isEnumerationType())
                            {
                                setEnumerationFieldValue(element, charValue);
                            }
                            else
                            {
                                element.setValueImpl(charValue, 0);
                            }
                            return;
                        }

                    case WireDataTypes.BYTE:
                    {
                        // Byte arrays are set as byte[]; a single byte is read as a char and
                        // handled like CHAR.
                        if (fieldHeader.IsArray)
                        {
                            byte[] byteArrayValue = fieldsIter.FieldValueAsByteArray();
                            element.setValueImpl(byteArrayValue, 0);
                            return;
                        }
                        else
                        {
                            char charValue = fieldsIter.FieldValueAsChar();
                            if (element.isEnumerationType())
                            {
                                setEnumerationFieldValue(element, charValue);
                            }
                            else
                            {
                                element.setValueImpl(charValue, 0);
                            }
                            return;
                        }
                    }

                    case WireDataTypes.SHORT:
                    case WireDataTypes.UNSIGNEDINTEGER16:
                        {
                            // Signed and unsigned 16-bit wire values are both read as Int16; the
                            // same pairing holds for the 32-bit and 64-bit cases.
                            Int16 shortValue = fieldsIter.FieldValueAsShort();
                            if (element.isEnumerationType())
                            {
                                setEnumerationFieldValue(element, shortValue);
                            }
                            else
                            {
                                element.setValueImpl(shortValue, 0);
                            }
                            return;
                        }

                    case WireDataTypes.INT32:
                    case WireDataTypes.UNSIGNEDINTEGER32:
                        {
                            Int32 intValue = fieldsIter.FieldValueAsInt();
                            if (element.isEnumerationType())
                            {
                                setEnumerationFieldValue(element, intValue);
                            }
                            else
                            {
                                element.setValueImpl(intValue, 0);
                            }
                            return;
                        }
                    case WireDataTypes.INT64:
                    case WireDataTypes.UNSIGNEDINTEGER64:
                        {
                            Int64 longValue = fieldsIter.FieldValueAsLong();
                            if (element.isEnumerationType())
                            {
                                setEnumerationFieldValue(element, longValue);
                            }
                            else
                            {
                                element.setValueImpl(longValue, 0);
                            }
                            return;
                        }

                    case WireDataTypes.FLOAT:
                        {
                            float floatValue = fieldsIter.FieldValueAsFloat();
                            if (element.isEnumerationType())
                            {
                                setEnumerationFieldValue(element, floatValue);
                            }
                            else
                            {
                                element.setValueImpl(floatValue, 0);
                            }
                            return;
                        }

                    case WireDataTypes.DOUBLE:
                        {
                            double doubleValue = fieldsIter.FieldValueAsDouble();
                            if (element.isEnumerationType())
                            {
                                setEnumerationFieldValue(element, doubleValue);
                            }
                            else
                            {
                                element.setValueImpl(doubleValue, 0);
                            }
                            return;
                        }

                    case WireDataTypes.TIME:
                        {
                            // TIME and DATE values arrive already converted to Datetime and go
                            // through the logging setters.
                            Datetime time = fieldsIter.FieldValueAsTime();
                            handleTimeField(time, element, tickId, fieldHeader.fieldId());
                            return;
                        }

                    case WireDataTypes.CHAR_ARRAY:
                        {
                            string stringValue = fieldsIter.FieldValueAsString();
                            // Strings and booleans are set directly, with no enumeration check.
                            element.setValueImpl(stringValue, 0);
                            return;
                        }

                    case WireDataTypes.BOOL:
                        {
                            bool boolValue = fieldsIter.FieldValueAsBoolean();
                            element.setValueImpl(boolValue, 0);
                            return;
                        }

                    case WireDataTypes.DATE:
                        {
                            Datetime date = fieldsIter.FieldValueAsDate();
                            handleDateField(date, element, tickId, fieldHeader.fieldId());
                            return;
                        }

                    case WireDataTypes.DATETIME:
                        {
                            Int32 intValue = fieldsIter.FieldValueAsInt();
                            // One integer holds either a time or a date: 3600 is below 86400 and
                            // becomes a time of day, while 86400 or more is converted as a date.
                            if (intValue < SECONDS_PER_DAY)
                            {
                                Datetime time = ConvertToTime(intValue);
                                handleTimeField(time, element, tickId, fieldHeader.fieldId());
                            }
                            else
                            {
                                Datetime date = ConvertToDate(intValue);
                                handleDateField(date, element, tickId, fieldHeader.fieldId());
                            }
                            return;
                        }

                    case WireDataTypes.DATETIME_TZ:
                        {
                            Datetime datetimeTz = fieldsIter.FieldValueAsDatetimeTz();
                            handleDatetimeTzField(datetimeTz, element, tickId, fieldHeader.fieldId());
                            return;
                        }

                    case WireDataTypes.HP_TIME:
                        {
                            if (HPTIME_WITHOUT_FRACSECOND_LENGTH == fieldHeader.dataLength())
                            {
                                // Whole seconds are scaled by 10^12 here and sent to the same
                                // handler that receives the picosecond value from the other
                                // branch.
                                long timeNanoSeconds = (long)(fieldsIter.FieldValueAsInt()) * 1000L * 1000L * 1000L * 1000L;
                                handleHPTimeField(timeNanoSeconds, element, tickId, fieldHeader.fieldId());
                            }
                            else
                            {
                            // Any other length is read as a 64-bit picosecond count and passed on
                            // unscaled.
                            long hpTimePico = fieldsIter.FieldValueAsLong();
                            handleHPTimeField(hpTimePico, element, tickId, fieldHeader.fieldId());
                            }
                            return;
                        }

                    default:
                        // Unsupported wire types are logged, and the element is not set.
                        Logger.Verbose("unsupported field " +
                           $"format: {fieldHeader.dataType()} " + $"tickid: {tickId} fieldId: {fieldHeader.fieldId()} ");
                        break;
                }
            }
        }

        /// <summary>
        /// Self-describing ticks are wrapped in a SelfDescribingEventElementImpl built from the
        /// field iterator and payload, with no parsing here. Other ticks get a new field from the
        /// definition and are parsed by parseTick, and a false result from parseTick yields null.
        /// </summary>
        public static ElementImpl CreateSubscriptionDataElement(SchemaElementDefinitionImpl def,
            SubscriptionDataMsgIterator tickIterator, ByteBuffer payload)
        {
            ElementImpl subscriptionDataField;
            if (tickIterator.tickHeader().IsSelfDescribing)
            {
                subscriptionDataField = new SelfDescribingEventElementImpl(def, 
                    tickIterator.selfDescribingFieldsIterator(), payload);
            }
            else
            {
                subscriptionDataField = ElementImplFactory.createField(def, true);
                if (!parseTick(subscriptionDataField, tickIterator))
                {
                    // Logged at Warning, unlike the per-field Verbose logs, because the whole tick
                    // is dropped.
                    Logger.Warning("Failed to parse tick data");
                    return null;
                }
            }
            return subscriptionDataField;
        }

        /// <summary>
        /// The time, date, datetime-tz and HP-time handlers share setDatetimeFieldValue and differ
        /// only in their log text; each catches every exception, so one bad field is just logged.
        /// </summary>
        private static void handleTimeField(Datetime time, ElementImpl element, int tickId, int fieldId)
        {
            try
            {
                setDatetimeFieldValue(element, time);
            }
            catch (Exception ex)
            {
                Logger.Verbose("Failed to create field for " +
                   $"tickid: {tickId} " + $"Time - fieldId: {fieldId} ", ex);
            }
        }

        private static void handleDateField(Datetime date, ElementImpl element, int tickId, int fieldId)
        {
            try
            {
                setDatetimeFieldValue(element, date);
            }
            catch (Exception ex)
            {
                Logger.Verbose("Failed to create field for " +
                   $"tickid: {tickId} " + $"Date - fieldId: {fieldId}", ex);
            }
        }

        /// <summary>
        /// The picosecond-to-Datetime conversion runs inside the try, so conversion failures are
        /// logged as well.
        /// </summary>
        private static void handleHPTimeField(long timePico, ElementImpl element,
                                              int tickId, int fieldId)
        {
            try
            {
                Datetime datetime = HpTimeToDatetime(timePico);
                setDatetimeFieldValue(element, datetime);
            }
            catch (Exception ex)
            {
                Logger.Verbose("Failed to create High Precision time field for " +
                   $"tickid: {tickId} " + $"HpTime - fieldId: {fieldId}", ex);
            }
        }

        private static void handleDatetimeTzField(Datetime datetimeTz,
                                                  ElementImpl element,
                                                  int tickId,
                                                  int fieldId)
        {
            try
            {
                setDatetimeFieldValue(element, datetimeTz);
            }
            catch (Exception ex)
            {
                Logger.Verbose("Failed to create field for " +
                   $"tickid: {tickId} " + $"DatetimeTz - fieldId: {fieldId}", ex);
            }
        }

        /// <summary>
        /// A null element is ignored; enumeration elements receive the matching constant instead of
        /// the datetime.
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
        /// For string-typed enumerations, the value is used as an index into the constant list;
        /// otherwise the constant is found by its primitive value. If no constant results, the miss
        /// is logged and the element is left unset.
        /// </summary>
        private static void setEnumerationFieldValue(ElementImpl element, object value)
        {
            ConstantsListImpl enumerationDefinition = element.definitionImpl().enumerators();

            ConstantImpl enumeration;

            if (enumerationDefinition.Datatype == Datatype.STRING)
            {
                int index = -1;
                try
                {
                    // Unboxing succeeds only when value is a boxed int; a boxed char, short, long,
                    // float, double or Datetime throws InvalidCastException, and index stays -1.
                    index = (int)value;
                }
                catch (InvalidCastException)
                {
                }
                enumeration = (ConstantImpl)enumerationDefinition[index];
            }
            else
            {
                enumeration = enumerationDefinition.findConstantByPrimitiveValue(value);
            }

            if (enumeration == null)
            {
                Logger.Verbose("Failed to find enum constant for value: {0} while processing {1}", value, element.definitionImpl().Name);
                return;
            }
            element.setValueImpl(enumeration, 0);
        }
    }
}
