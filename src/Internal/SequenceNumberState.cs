/*
 * Whether a sequence number is not set, local or global.
 */
namespace Talrotrolp.Bravelor.Internal
{
    internal enum SequenceNumberState
    {
        SequenceNumberNotSet,
        LocalSequenceNumber,
        GlobalSequenceNumber
    }
}
