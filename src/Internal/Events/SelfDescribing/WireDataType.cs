/*
 * Byte-sized type codes for self-describing wire data, numbered 0 to 18 and followed by aliases.
 */
namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal enum WireDataType : byte
    {
        Char = 0,
        UnsignedChar = 1,
        Short = 2,
        UnsignedShort = 3,
        Long = 4,
        ULong = 5,
        IeeeFloat = 6,
        IeeeDouble = 7,
        Date = 8,
        Time = 9,
        DateOrTime = 10,
        String = 11,
        Complex = 12,
        Boolean = 13,
        Long64 = 14,
        ULong64 = 15,
        DateTimeTz = 16,
        Raw = 17,
        HpTime = 18,

        // The same codes under the names the field element uses.
        Bool = Boolean,
        /// <summary>
        /// Each alias shares its target's value, so Int32 equals Long (4); ToString on such a value
        /// may give either name.
        /// </summary>
        Int32 = Long,
        UnsignedInt32 = ULong,
        Int64 = Long64,
        UnsignedInt64 = ULong64,
        Float32 = IeeeFloat,
        Float64 = IeeeDouble,
    }
}
