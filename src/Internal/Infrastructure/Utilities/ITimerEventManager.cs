/*
 * The factory overloads take the same arguments as the System.Threading.Timer constructors: either
 * a callback alone, or a callback, a state object, a due time and a period as int, uint, long or
 * TimeSpan. The returned manager offers the matching Change overloads, which return bool, and
 * Dispose(WaitHandle) in addition to IDisposable.Dispose, so timer code can work through these two
 * interfaces.
 */
using System;

using System.Threading;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
  internal interface ITimerEventManagerFactory
  {
    ITimerEventManager TimerEventManager(TimerCallback callback);
    ITimerEventManager TimerEventManager(TimerCallback callback, Object state, int dueTime, int period);
    ITimerEventManager TimerEventManager(TimerCallback callback, Object state, uint dueTime, uint period);
    ITimerEventManager TimerEventManager(TimerCallback callback, Object state, long dueTime, long period);
    ITimerEventManager TimerEventManager(TimerCallback callback, Object state, TimeSpan dueTime, TimeSpan period);
  }

  internal interface ITimerEventManager : IDisposable
  {
    bool Change(int dueTime, int period);
    bool Change(uint dueTime, uint period);
    bool Change(long dueTime, long period);
    bool Change(TimeSpan dueTime, TimeSpan period);
    bool Dispose(WaitHandle notifyObject);
  }
}
