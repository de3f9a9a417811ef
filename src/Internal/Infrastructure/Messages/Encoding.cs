/*
 * Byte-sized payload encoding kinds, from STRUCT through MULTIPART.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal enum Encoding : byte
    {
        STRUCT = 0,
        XML = 1,
        BER = 2,
        API_SELF_DESCRIBING = 3,
        MULTIPART = 4
    }
}
