/*
 * Holds one typed constant value as a choice among ten alternatives: a boolean, a byte char, three
 * date/time kinds, two floating-point kinds, two integer kinds and a string. Every property setter
 * first calls Reset, which runs Init to null all ten fields, and then records its own selection
 * id, so assigning one alternative discards whichever was set before. The codec reaches the value
 * through the IEncodableChoice members: selectionId reports the active alternative, makeSelection
 * picks one and seeds a default, and accessSelection and manipulateSelection hand the active value
 * with its AttributeInfo to a visitor or manipulator. SelectionInfoArray supplies each
 * alternative's name and formatting, indexed by selection id.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;

    internal class ConstantValue : IEncodableChoice
    {
        /// <summary>
        /// Count of alternatives; it matches the length of SelectionInfoArray and the ids 0 through
        /// 9 below.
        /// </summary>
        public const int NumSelections = 10;

        /// <summary>
        /// Marks that no alternative has been chosen. Init sets it, and while it holds
        /// accessSelection and manipulateSelection return -1 without calling out.
        /// </summary>
        private const int SelectionIdUndefined = -1;

        /// <summary>
        /// These ids double as indexes into SelectionInfoArray, so they must stay contiguous from 0
        /// and in the same order as the array entries.
        /// </summary>
        private const int SelectionIdBoolean = 0;
        private const int SelectionIdChar = 1;
        private const int SelectionIdDate = 2;
        private const int SelectionIdDatetime = 3;
        private const int SelectionIdFloat32 = 4;
        private const int SelectionIdFloat64 = 5;
        private const int SelectionIdInt32 = 6;
        private const int SelectionIdInt64 = 7;
        private const int SelectionIdString = 8;
        private const int SelectionIdTime = 9;

        /// <summary>
        /// Entry order must match the selection ids, because every lookup indexes this array
        /// directly by id. Date, Datetime and Time share the Datetime property type and differ here
        /// only in the DateTimeType given to their entries. String uses TEXT formatting, DEC is
        /// given to the boolean, char and numeric entries, and the three date/time entries use
        /// DEFAULT.
        /// </summary>
        public static readonly AttributeInfo[] SelectionInfoArray = {
            new AttributeInfo(SelectionIdBoolean, FormattingMode.DEC,
                              "Boolean"),
            new AttributeInfo(SelectionIdChar, FormattingMode.DEC,
                              "Char"),
            new AttributeInfo(SelectionIdDate, FormattingMode.DEFAULT,
                              "Date", false, null, null, DateTimeType.DATE),
            new AttributeInfo(SelectionIdDatetime, FormattingMode.DEFAULT,
                              "Datetime", false, null, null, DateTimeType.DATE_TIME),
            new AttributeInfo(SelectionIdFloat32, FormattingMode.DEC,
                              "Float32"),
            new AttributeInfo(SelectionIdFloat64, FormattingMode.DEC,
                              "Float64"),
            new AttributeInfo(SelectionIdInt32, FormattingMode.DEC,
                              "Int32"),
            new AttributeInfo(SelectionIdInt64, FormattingMode.DEC,
                              "Int64"),
            new AttributeInfo(SelectionIdString, FormattingMode.TEXT,
                              "String"),
            new AttributeInfo(SelectionIdTime, FormattingMode.DEFAULT,
                              "Time", false, null, null, DateTimeType.TIME)
        };

        /// <summary>
        /// Starts with no selection and every field null.
        /// </summary>
        public ConstantValue() { Init(); }

        [CodecXmlElement("Boolean")]
        public bool? Boolean
        {
            get { return boolean; }

            // Reset runs before the id is recorded so the previous alternative is cleared first.
            // Assigning null still marks Boolean as the selection, leaving it selected with a null
            // value.
            set {
                ((IEncodable)this).Reset();
                selectionId = ConstantValue.SelectionIdBoolean;
                boolean = value;
            }
        }

        [CodecXmlElement("Char")]
        public byte? Char
        {
            get { return @char; }

            // The same pattern is used by every setter here: clear everything, then select this
            // alternative and store the value.
            set {
                ((IEncodable)this).Reset();
                selectionId = ConstantValue.SelectionIdChar;
                @char = value;
            }
        }

        [CodecXmlElement("Date")]
        public Datetime Date
        {
            get { return date; }

            set {
                ((IEncodable)this).Reset();
                selectionId = ConstantValue.SelectionIdDate;
                date = value;
            }
        }

        [CodecXmlElement("Datetime")]
        public Datetime Datetime
        {
            get { return datetime; }

            set {
                ((IEncodable)this).Reset();
                selectionId = ConstantValue.SelectionIdDatetime;
                datetime = value;
            }
        }

        /// <summary>
        /// Exposed as double? although named for a 32-bit float, so values pass through this class
        /// without narrowing.
        /// </summary>
        [CodecXmlElement("Float32")]
        public double? Float32
        {
            get { return float32; }

            set {
                ((IEncodable)this).Reset();
                selectionId = ConstantValue.SelectionIdFloat32;
                float32 = value;
            }
        }

        [CodecXmlElement("Float64")]
        public double? Float64
        {
            get { return float64; }

            set {
                ((IEncodable)this).Reset();
                selectionId = ConstantValue.SelectionIdFloat64;
                float64 = value;
            }
        }

        /// <summary>
        /// Typed long?, like Int64, so this class applies no 32-bit range check; a value such as
        /// 5000000000 is kept as it is.
        /// </summary>
        [CodecXmlElement("Int32")]
        public long? Int32
        {
            get { return int32; }

            set {
                ((IEncodable)this).Reset();
                selectionId = ConstantValue.SelectionIdInt32;
                int32 = value;
            }
        }

        [CodecXmlElement("Int64")]
        public long? Int64
        {
            get { return int64; }

            set {
                ((IEncodable)this).Reset();
                selectionId = ConstantValue.SelectionIdInt64;
                int64 = value;
            }
        }

        [CodecXmlElement("String")]
        public string String
        {
            get { return @string; }

            set {
                ((IEncodable)this).Reset();
                selectionId = ConstantValue.SelectionIdString;
                @string = value;
            }
        }

        [CodecXmlElement("Time")]
        public Datetime Time
        {
            get { return time; }

            set {
                ((IEncodable)this).Reset();
                selectionId = ConstantValue.SelectionIdTime;
                time = value;
            }
        }

        /// <summary>
        /// Gives the codec a fresh instance with no selection and all fields null.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new ConstantValue();
        }

        /// <summary>
        /// Every setter calls this before recording its selection, so a reset here also discards
        /// the currently active alternative.
        /// </summary>
        void IEncodable.Reset()
        {
            Init();
        }

        AttributeInfo IEncodableChoice.lookupSelectionInfo(int selectionId)
        {
            // The switch serves as the range check: ids 0 to 9 return the matching array entry,
            // and anything else, including -1, throws ArgumentOutOfRangeException.
            switch (selectionId) {
            case ConstantValue.SelectionIdBoolean: return ConstantValue.SelectionInfoArray[ConstantValue.SelectionIdBoolean];
            case ConstantValue.SelectionIdChar: return ConstantValue.SelectionInfoArray[ConstantValue.SelectionIdChar];
            case ConstantValue.SelectionIdDate: return ConstantValue.SelectionInfoArray[ConstantValue.SelectionIdDate];
            case ConstantValue.SelectionIdDatetime: return ConstantValue.SelectionInfoArray[ConstantValue.SelectionIdDatetime];
            case ConstantValue.SelectionIdFloat32: return ConstantValue.SelectionInfoArray[ConstantValue.SelectionIdFloat32];
            case ConstantValue.SelectionIdFloat64: return ConstantValue.SelectionInfoArray[ConstantValue.SelectionIdFloat64];
            case ConstantValue.SelectionIdInt32: return ConstantValue.SelectionInfoArray[ConstantValue.SelectionIdInt32];
            case ConstantValue.SelectionIdInt64: return ConstantValue.SelectionInfoArray[ConstantValue.SelectionIdInt64];
            case ConstantValue.SelectionIdString: return ConstantValue.SelectionInfoArray[ConstantValue.SelectionIdString];
            case ConstantValue.SelectionIdTime: return ConstantValue.SelectionInfoArray[ConstantValue.SelectionIdTime];
            default: throw new ArgumentOutOfRangeException(String.Format("Unknown selectionId:{0}", selectionId));		}
        }

        int IEncodableChoice.selectionId()
        {
            // Returns the recorded id when a setter or makeSelection has already set one.
            if (selectionId != ConstantValue.SelectionIdUndefined) {
                return selectionId;
            }
            // Otherwise the alternatives are scanned in declaration order and the first non-null
            // one is cached into selectionId, so this getter can change state. For example, with
            // both Char and Time non-null, Char wins. If every alternative is null the result
            // stays -1.
            if (Boolean != null) {
                selectionId = ConstantValue.SelectionIdBoolean;
            }
            else if (Char != null) {
                selectionId = ConstantValue.SelectionIdChar;
            }
            else if (Date != null) {
                selectionId = ConstantValue.SelectionIdDate;
            }
            else if (Datetime != null) {
                selectionId = ConstantValue.SelectionIdDatetime;
            }
            else if (Float32 != null) {
                selectionId = ConstantValue.SelectionIdFloat32;
            }
            else if (Float64 != null) {
                selectionId = ConstantValue.SelectionIdFloat64;
            }
            else if (Int32 != null) {
                selectionId = ConstantValue.SelectionIdInt32;
            }
            else if (Int64 != null) {
                selectionId = ConstantValue.SelectionIdInt64;
            }
            else if (String != null) {
                selectionId = ConstantValue.SelectionIdString;
            }
            else if (Time != null) {
                selectionId = ConstantValue.SelectionIdTime;
            }
            return selectionId;
        }

        int IEncodableChoice.makeSelection(int selectionId)
        {
            // Chooses an alternative by assigning a default through its setter, which also clears
            // the others: false, 0, 0.0, a new Datetime or the empty string. Each default is
            // non-null, so the chosen alternative is never left null.
            switch (selectionId) {
            case ConstantValue.SelectionIdBoolean: {
                Boolean = false;
                }
            break;
            case ConstantValue.SelectionIdChar: {
                Char = (byte)0;
                }
            break;
            case ConstantValue.SelectionIdDate: {
                Date = new Datetime();
                }
            break;
            case ConstantValue.SelectionIdDatetime: {
                Datetime = new Datetime();
                }
            break;
            case ConstantValue.SelectionIdFloat32: {
                Float32 = 0.0;
                }
            break;
            case ConstantValue.SelectionIdFloat64: {
                Float64 = 0.0;
                }
            break;
            case ConstantValue.SelectionIdInt32: {
                Int32 = 0;
                }
            break;
            case ConstantValue.SelectionIdInt64: {
                Int64 = 0;
                }
            break;
            case ConstantValue.SelectionIdString: {
                String = string.Empty;
                }
            break;
            case ConstantValue.SelectionIdTime: {
                Time = new Datetime();
                }
            break;
            // An unknown id throws before any state changes; every valid id falls through to
            // return 0.
            default: throw new ArgumentOutOfRangeException(String.Format("Unknown selectionId:{0}", selectionId));		}
            return 0;
        }

        int IEncodableChoice.accessSelection(AttributeVisitor visitor)
        {
            // Only the active alternative is passed, together with its SelectionInfoArray entry.
            // The method returns 0 after a visit, or -1 with no visitor call when no selection is
            // recorded.
            switch (selectionId) {
            case ConstantValue.SelectionIdBoolean: {
                   visitor.visitAttribute(Boolean,
                                          SelectionInfoArray[SelectionIdBoolean]);
                }
            break;
            case ConstantValue.SelectionIdChar: {
                   visitor.visitAttribute(Char,
                                          SelectionInfoArray[SelectionIdChar]);
                }
            break;
            case ConstantValue.SelectionIdDate: {
                   visitor.visitAttribute(Date,
                                          SelectionInfoArray[SelectionIdDate]);
                }
            break;
            case ConstantValue.SelectionIdDatetime: {
                   visitor.visitAttribute(Datetime,
                                          SelectionInfoArray[SelectionIdDatetime]);
                }
            break;
            case ConstantValue.SelectionIdFloat32: {
                   visitor.visitAttribute(Float32,
                                          SelectionInfoArray[SelectionIdFloat32]);
                }
            break;
            case ConstantValue.SelectionIdFloat64: {
                   visitor.visitAttribute(Float64,
                                          SelectionInfoArray[SelectionIdFloat64]);
                }
            break;
            case ConstantValue.SelectionIdInt32: {
                   visitor.visitAttribute(Int32,
                                          SelectionInfoArray[SelectionIdInt32]);
                }
            break;
            case ConstantValue.SelectionIdInt64: {
                   visitor.visitAttribute(Int64,
                                          SelectionInfoArray[SelectionIdInt64]);
                }
            break;
            case ConstantValue.SelectionIdString: {
                   visitor.visitAttribute(String,
                                          SelectionInfoArray[SelectionIdString]);
                }
            break;
            case ConstantValue.SelectionIdTime: {
                   visitor.visitAttribute(Time,
                                          SelectionInfoArray[SelectionIdTime]);
                }
            break;
            default:
                return -1;
            }
            return 0;
        }

        int IEncodableChoice.manipulateSelection(
            AttributeManipulator manipulator)
        {
            // The manipulator's result is stored back through the matching setter, which resets
            // the object and reselects the same id with the new value.
            switch (selectionId) {
            case ConstantValue.SelectionIdBoolean: {
                    Boolean = manipulator.manipulateAttribute(
                        Boolean,
                        SelectionInfoArray[SelectionIdBoolean]);
                }
            break;
            case ConstantValue.SelectionIdChar: {
                    Char = manipulator.manipulateAttribute(
                        Char,
                        SelectionInfoArray[SelectionIdChar]);
                }
            break;
            case ConstantValue.SelectionIdDate: {
                    // Date, Datetime and Time are passed without assigning a result, so only
                    // changes the manipulator makes to the passed Datetime object persist.
                    manipulator.manipulateAttribute(
                        Date,
                        SelectionInfoArray[SelectionIdDate]);
                }
            break;
            case ConstantValue.SelectionIdDatetime: {
                    manipulator.manipulateAttribute(
                        Datetime,
                        SelectionInfoArray[SelectionIdDatetime]);
                }
            break;
            case ConstantValue.SelectionIdFloat32: {
                    Float32 = manipulator.manipulateAttribute(
                        Float32,
                        SelectionInfoArray[SelectionIdFloat32]);
                }
            break;
            case ConstantValue.SelectionIdFloat64: {
                    Float64 = manipulator.manipulateAttribute(
                        Float64,
                        SelectionInfoArray[SelectionIdFloat64]);
                }
            break;
            case ConstantValue.SelectionIdInt32: {
                    Int32 = manipulator.manipulateAttribute(
                        Int32,
                        SelectionInfoArray[SelectionIdInt32]);
                }
            break;
            case ConstantValue.SelectionIdInt64: {
                    Int64 = manipulator.manipulateAttribute(
                        Int64,
                        SelectionInfoArray[SelectionIdInt64]);
                }
            break;
            case ConstantValue.SelectionIdString: {
                    String = manipulator.manipulateAttribute(
                        String,
                        SelectionInfoArray[SelectionIdString]);
                }
            break;
            case ConstantValue.SelectionIdTime: {
                    manipulator.manipulateAttribute(
                        Time,
                        SelectionInfoArray[SelectionIdTime]);
                }
            break;
            // Nothing is selected, so the manipulator is not called.
            default:
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Lists every alternative, not just the selected one. Unset alternatives print as empty
        /// because null format arguments and null string concatenation both produce empty text.
        /// </summary>
        public override string ToString()
        {
                StringBuilder sb = new StringBuilder();
                sb.Append("ConstantValue = {");
                    sb.Append(String.Format("Boolean: {0}, ", Boolean));
                    sb.Append(String.Format("Char: {0}, ", Char));
                    sb.Append(String.Format("Date: {0}, ", Date));
                    sb.Append(String.Format("Datetime: {0}, ", Datetime));
                    sb.Append(String.Format("Float32: {0}, ", Float32));
                    sb.Append(String.Format("Float64: {0}, ", Float64));
                    sb.Append(String.Format("Int32: {0}, ", Int32));
                    sb.Append(String.Format("Int64: {0}, ", Int64));
                    sb.Append("String: " + String + ", ");
                    sb.Append(String.Format("Time: {0}", Time));

                sb.Append("}");
                return sb.ToString();
        }

        /// <summary>
        /// Clears the selection to undefined and nulls all ten fields; both the constructor and
        /// Reset rely on it.
        /// </summary>
        private void Init()
        {
                selectionId = SelectionIdUndefined;
                boolean = null;
                @char = null;
                date = null;
                datetime = null;
                float32 = null;
                float64 = null;
                int32 = null;
                int64 = null;
                @string = null;
                time = null;
        }

        // Private members

        private Nullable<bool> boolean;

        private Nullable<byte> @char;

        private Datetime date;

        private Datetime datetime;

        private Nullable<double> float32;

        private Nullable<double> float64;

        private Nullable<long> int32;

        private Nullable<long> int64;

        private string @string;

        private Datetime time;
        /// <summary>
        /// Id of the active alternative, or SelectionIdUndefined. It is written by each setter, by
        /// Init, and lazily by the selectionId method.
        /// </summary>
        private int selectionId;

    } // ConstantValue

} // Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
