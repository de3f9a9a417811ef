/*
 * Converts event enum values. Two methods shift a value into a fixed bit position of an integer
 * flag word. Two map one enum onto the matching Message enum and throw on any value they don't
 * list. Three generic helpers return an enum value's name, its Description attribute text or its
 * position, with fallbacks for non-enum types and undefined values.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    using Talrotrolp.Bravelor.Internal.Events;

    internal static class EnumExtensions
    {
        public static Int32 ToExtended2Flag(this RecapSubType recapSubType)
        {
            // Puts the raw value at bit 8 and above; for example, an underlying value of 2 becomes
            // 2 << 8 = 512.
            return (Int32) recapSubType << 8;
        }
        
        public static Int32 ToExtended2Flag(this InitPaintType initPaintType)
        {
            // Uses the same scheme starting at bit 10, so an underlying value of 1 becomes 1024.
            return (Int32) initPaintType << 10;
        }

        public static Message.Recap ToRecap(this InitPaintType initPaintType)
        {
            switch (initPaintType)
            {
                case InitPaintType.NotInitPaint:
                    return Message.Recap.NONE;
                case InitPaintType.InitPaint:
                    return Message.Recap.UNSOLICITED;
                case InitPaintType.SolicitedInitPaint:
                    return Message.Recap.SOLICITED;
                default:
                    // A value outside the three listed members, such as a cast integer, throws
                    // here instead of being mapped silently.
                    throw new ArgumentOutOfRangeException(
                        nameof(initPaintType),
                        initPaintType,
                        $"Unknown {nameof(InitPaintType)} value: '{initPaintType}'.");
            }
        }

        public static Message.Fragment ToFragment(this RecapSubType recapSubType)
        {
            switch (recapSubType)
            {
                case RecapSubType.RecapTypeNotSet:
                    return Message.Fragment.NONE;
                case RecapSubType.RecapStart:
                    return Message.Fragment.START;
                case RecapSubType.RecapIntermediate:
                    return Message.Fragment.INTERMEDIATE;
                case RecapSubType.RecapEnd:
                    return Message.Fragment.END;
                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(recapSubType),
                        recapSubType,
                        $"Unknown {nameof(RecapSubType)} value: '{recapSubType}'.");
            }
        }

        public static String GetName<T>(this T enumValue)
            where T : struct, IConvertible
        {
            // Enum.IsDefined is false for any value without a declared member, including combined
            // flag values, so such a value prints with its number, for example UNKNOWN(7).
            if (!typeof(T).IsEnum || !Enum.IsDefined(typeof(T), enumValue))
            {
                return $"UNKNOWN({enumValue})";
            }

            return enumValue.ToString();
        }

        public static String GetDescription<T>(this T enumValue)
            where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
                return null;
            }

            // For an undefined value, ToString gives a number or a comma-separated list, no field
            // has that name, and the method falls back to ToString.
            FieldInfo field = enumValue.GetType().GetField(enumValue.ToString());
            if (field != null)
            {
                object[] attrs = field.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attrs.Length > 0)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }
            return enumValue.ToString();
        }

        public static Int32 GetIndex<T>(this T enumValue)
            where T : struct 
        {
            if (!typeof(T).IsEnum)
            {
                return -1;
            }

            // Array.IndexOf compares the boxed values with Equals, so the result is the zero-based
            // position in Enum.GetValues order, which is sorted by underlying value, or -1 for an
            // undefined value.
            return Array.IndexOf(Enum.GetValues(typeof(T)), enumValue);
        }
    }
}
