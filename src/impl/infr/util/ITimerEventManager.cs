/*
 * Mirrors the Change and Dispose overloads of System.Threading.Timer, so a timer can be
 * rescheduled or disposed through this interface.
 */
using System;
using System.Threading;

namespace Talrotrolp.Bravelor.impl.infr.util
{
    interface ITimerEventManager
    {
        bool Change(Int32 dueTime, Int32 period);
        bool Change(Int64 dueTime, Int64 period);
        bool Change(TimeSpan dueTime, TimeSpan period);
        bool Change(UInt32 dueTime, UInt32 period);
        void Dispose();
        bool Dispose(WaitHandle notifyObject);
    }
}
