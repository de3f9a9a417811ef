/*
 * Init-paint kinds; the value 2 is unassigned, so SolicitedInitPaint is 3.
 */
namespace Talrotrolp.Bravelor.Internal.Events
{
    internal enum InitPaintType
    {
        NotInitPaint = 0,
        InitPaint = 1,
        SolicitedInitPaint = 3,
    }
}
