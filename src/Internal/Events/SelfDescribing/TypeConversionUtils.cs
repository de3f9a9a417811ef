/*
 * Base class for the TypeConversion classes, building InvalidConversionException messages that
 * name the wire data type, the value and the target datatype.
 */
using System;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal class TypeConversionUtils
    {
        public const string OutOfRange = "out of range";

        public static InvalidConversionException CreateInvalidConversion<T>(Schema.Datatype targetType, WireDataType wireType, T value, Exception cause = null)
        {
            // Placeholders 0, 1 and 2 take the wire type, the value and the target type in that
            // order, and the optional cause is passed along with the message.
            return new InvalidConversionException(string.Format("Failed to convert wire data type {0} [{1}] to {2}", wireType, value, targetType), cause);
        }

        /// <summary>
        /// Always throws despite its void return, so callers still need a return after the call for
        /// the compiler.
        /// </summary>
        public static void ThrowOutOfRange<T>(Schema.Datatype targetType, WireDataType wireType, T value)
        {
            throw new InvalidConversionException(
                    string.Format(
                            "Failed to convert wire data type {0} [{1}] to {2}, {3}",
                            wireType, value, targetType, OutOfRange));
        }

        /// <summary>
        /// Each helper below fixes the wire type for its source type: uint as ULong, long as
        /// Long64, ulong as ULong64, float as IeeeFloat and double as IeeeDouble.
        /// </summary>
        public static void ThrowOutOfRangeUInt32(Schema.Datatype targetType, uint uint32)
        {
            ThrowOutOfRange(targetType, WireDataType.ULong, uint32);
        }

        public static void ThrowOutOfRangeInt64(Schema.Datatype targetType, long int64)
        {
            ThrowOutOfRange(targetType, WireDataType.Long64, int64);
        }

        public static void ThrowOutOfRangeUInt64(Schema.Datatype targetType, ulong uint64)
        {
            ThrowOutOfRange(targetType, WireDataType.ULong64, uint64);
        }

        public static void ThrowOutOfRangeFloat32(Schema.Datatype targetType, float float32)
        {
            ThrowOutOfRange(targetType, WireDataType.IeeeFloat, float32);
        }

        public static void ThrowOutOfRangeFloat64(Schema.Datatype targetType, double float64)
        {
            ThrowOutOfRange(targetType, WireDataType.IeeeDouble, float64);
        }

        public static InvalidConversionException CreateInvalidConversionFromString(
            Schema.Datatype targetType,
            string str,
            Exception cause = null)
        {
            // String input is always reported with the String wire type.
            return CreateInvalidConversion(targetType, WireDataType.String, str, cause);
        }
    }
}
