/*
 * Schedules a retry, reporting the outcome as a ScheduleStatus, or cancels it.
 */
namespace Talrotrolp.Bravelor.Internal.Aik
{
    internal interface IBackOffRetry
    {
        ScheduleStatus Schedule();

        void Cancel();
    }
}
