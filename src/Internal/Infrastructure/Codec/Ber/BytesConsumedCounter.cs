/*
 * Running count of input octets that BER read methods add to.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber
{
    internal class BytesConsumedCounter
    {
        public int BytesConsumed { get; set; }
    }
}
