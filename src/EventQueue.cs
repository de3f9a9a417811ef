namespace Talrotrolp.Bravelor
{
    using Talrotrolp.Bravelor.Internal;

    /// <summary>
    /// A queue of the events of the requests it is passed to; the application reads them with
    /// NextEvent or TryNextEvent.
    /// </summary>
    public class EventQueue : IEventQueue
    {
        private readonly EventQueueImpl d_impl;

        public EventQueue()
        {
            d_impl = new EventQueueImpl();
        }

        public Event NextEvent()
        {
            return d_impl.NextEvent();
        }

        /// <summary>
        /// Waits up to timeoutMillis; on expiry it returns an event of type TIMEOUT.
        /// </summary>
        public Event NextEvent(long timeoutMillis)
        {
            return d_impl.NextEvent(timeoutMillis);
        }

        /// <summary>
        /// Returns null when the queue is empty.
        /// </summary>
        public Event TryNextEvent()
        {
            return d_impl.TryNextEvent();
        }

        /// <summary>
        /// Cancels the requests registered with this queue.
        /// </summary>
        public void Purge()
        {
            d_impl.Purge();
        }

        internal EventQueueImpl impl()
        {
            return d_impl;
        }
    }
}
