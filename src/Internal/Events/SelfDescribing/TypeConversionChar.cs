/*
 * Converts bool, signed char and single-character string wire values to char.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal class TypeConversionChar: TypeConversionUtils
    {
        public static char FromBool(bool boolean)
        {
            // true becomes 'T' and false 'F', letters that TypeConversionBool reads back as the
            // same values.
            return boolean ? 'T' : 'F';
        }

        public static char FromChar(sbyte int8)
        {
            // Negative signed bytes are reported through ThrowOutOfRange.
            if (int8 < 0)
            {
                ThrowOutOfRange(Schema.Datatype.CHAR, WireDataType.Char, int8);
            }

            return (char) int8;
        }

        public static char FromString(String str)
        {
            Precondition.ParameterNotNull(str, nameof(str));
            // Only strings of length exactly one convert; empty strings throw.
            if (str.Length == 1)
            {
                return str[0];
            }

            throw CreateInvalidConversionFromString(Schema.Datatype.CHAR, str);
        }
    }
}
