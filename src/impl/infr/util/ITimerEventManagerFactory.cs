/*
 * Creates ITimerEventManager instances with the argument sets of the System.Threading.Timer
 * constructors: a callback alone, or a callback, state object, due time and period given as Int32,
 * Int64, TimeSpan or UInt32.
 */
using System;
using System.Threading;

namespace Talrotrolp.Bravelor.impl.infr.util
{
    interface ITimerEventManagerFactory
    {
        ITimerEventManager TimerEventManager(TimerCallback callback);
        ITimerEventManager TimerEventManager(
            TimerCallback callback, Object state,
            Int32 dueTime, Int32 period);
        ITimerEventManager TimerEventManager(
            TimerCallback callback, Object state,
            Int64 dueTime, Int64 period);
        ITimerEventManager TimerEventManager(
            TimerCallback callback, Object state,
            TimeSpan dueTime, TimeSpan period);
        ITimerEventManager TimerEventManager(
            TimerCallback callback, Object state,
            UInt32 dueTime, UInt32 period);
    }
}
