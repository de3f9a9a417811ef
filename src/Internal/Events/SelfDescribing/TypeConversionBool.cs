/*
 * Converts bool, char, unsigned char and string wire values to bool. Characters T, Y, t, y give
 * true and F, N, f, n give false. Strings accept true, yes and y or false, no and n in any case.
 * Every other value throws an InvalidConversionException naming the source.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal class TypeConversionBool : TypeConversionUtils
    {
        public static bool FromBool(bool boolean)
        {
            return boolean;
        }

        public static bool FromChar(sbyte int8)
        {
            return FromCharacter((char) int8, WireDataType.Char);
        }

        public static bool FromUChar(byte uint8)
        {
            return FromCharacter((char)uint8, WireDataType.UnsignedChar);
        }

        /// <summary>
        /// The comparison is ordinal and ignores case, but the string is not trimmed, so " yes"
        /// throws.
        /// </summary>
        public static bool FromString(String str)
        {
            Precondition.ParameterNotNull(str, nameof(str));
            if ("true".Equals(str, StringComparison.OrdinalIgnoreCase)
                || "yes".Equals(str, StringComparison.OrdinalIgnoreCase)
                || "y".Equals(str, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            
            if ("false".Equals(str, StringComparison.OrdinalIgnoreCase)
                || "no".Equals(str, StringComparison.OrdinalIgnoreCase)
                || "n".Equals(str, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            throw CreateInvalidConversionFromString(Schema.Datatype.BOOL, str);
        }

        /// <summary>
        /// Both the char and unsigned char paths end here. Digits such as '1' or '0' are not
        /// accepted and throw.
        /// </summary>
        private static bool FromCharacter(char ch, WireDataType wireType)
        {
            switch (ch)
            {
                case 'T':
                case 'Y':
                case 't':
                case 'y':
                    return true;
                case 'F':
                case 'N':
                case 'f':
                case 'n':
                    return false;
                default:
                    throw CreateInvalidConversion(Schema.Datatype.BOOL, wireType, ch);
            }
        }
    }
}
