using System.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Implementation
{
    /// <summary>
    /// The timeout of one timed read. The timer fires once, after timeout milliseconds, and
    /// passes this instance to the callback as its state.
    /// </summary>
    internal sealed class TimerReq
    {
        public TimerReq(ITimerEventManagerFactory timerEventManagerFactory,
                        TimerCallback callback,
                        long timeout,
                        ReadRequest readRequest)
        {
            ReadRequest = readRequest;
            Timer = timerEventManagerFactory.TimerEventManager(callback, this, timeout, Timeout.Infinite);
        }

        public ITimerEventManager Timer { get; }

        public ReadRequest ReadRequest { get; }

        public bool IsCancelled { get; set; }
    }
}
