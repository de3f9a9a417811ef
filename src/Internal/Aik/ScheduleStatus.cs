/*
 * Outcome of IBackOffRetry.Schedule: scheduled, already scheduled, or retry limit exceeded.
 */
namespace Talrotrolp.Bravelor.Internal.Aik
{
    internal enum ScheduleStatus
    {
        Success = 0,
        AlreadyScheduled = 1,
        MaxRetriesExceeded = 2,
    }
}
