/*
 * Turns the WireDataType members into byte constants, so a switch on the data type byte read from
 * a field header can use them directly as case labels.
 */
namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    /// <summary>
    /// The WireDataType codes as bytes, for switching on the data type byte of a field header.
    /// </summary>
    internal static class WireDataTypes
    {
        /// <summary>
        /// Each cast of an enum member to byte is a compile-time constant, which const requires.
        /// The names here differ from the enum names, as INT32 for Long shows; use them as they
        /// stand.
        /// </summary>
        public const byte CHAR = (byte)WireDataType.Char;
        public const byte BYTE = (byte)WireDataType.UnsignedChar;
        public const byte SHORT = (byte)WireDataType.Short;
        public const byte UNSIGNEDINTEGER16 = (byte)WireDataType.UnsignedShort;
        public const byte INT32 = (byte)WireDataType.Long;
        public const byte UNSIGNEDINTEGER32 = (byte)WireDataType.ULong;
        public const byte FLOAT = (byte)WireDataType.IeeeFloat;
        public const byte DOUBLE = (byte)WireDataType.IeeeDouble;
        public const byte DATE = (byte)WireDataType.Date;
        public const byte TIME = (byte)WireDataType.Time;
        public const byte DATETIME = (byte)WireDataType.DateOrTime;
        public const byte CHAR_ARRAY = (byte)WireDataType.String;
        public const byte BOOL = (byte)WireDataType.Boolean;
        public const byte INT64 = (byte)WireDataType.Long64;
        public const byte UNSIGNEDINTEGER64 = (byte)WireDataType.ULong64;
        public const byte DATETIME_TZ = (byte)WireDataType.DateTimeTz;
        public const byte HP_TIME = (byte)WireDataType.HpTime;
    }
}
