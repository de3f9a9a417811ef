/*
 * Decides whether one sequence number comes before another from the sign of their difference.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    internal class NumberUtils
    {
        public static bool SequenceNumbersAreOrdered(int sequenceNumber1, int sequenceNumber2)
        {
            // In an unchecked context, int.MinValue - int.MaxValue wraps to 1, so MaxValue counts
            // as ordered before MinValue.
            return (sequenceNumber2 - sequenceNumber1) > 0;
        }
    }
}
