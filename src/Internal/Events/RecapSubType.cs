/*
 * Position within a recap: not set, start, intermediate, or end.
 */
namespace Talrotrolp.Bravelor.Internal.Events
{
    internal enum RecapSubType
    {
        RecapTypeNotSet = 0,
        RecapStart = 1,
        RecapIntermediate = 2,
        RecapEnd = 3,
    }
}
