namespace Talrotrolp.Bravelor
{
    using Talrotrolp.Bravelor.Internal;
    using Talrotrolp.Bravelor.Internal.Interfaces;

    /// <summary>
    /// A pool of threads that delivers the events of the sessions it is given to their event
    /// handlers. It must be started before the sessions that use it.
    /// </summary>
    public class EventDispatcher
    {
        private readonly EventDispatcherImpl d_impl;

        /// <summary>
        /// A dispatcher with one thread.
        /// </summary>
        public EventDispatcher()
        {
            d_impl = new EventDispatcherImpl();
        }

        public EventDispatcher(int numThreads)
        {
            d_impl = new EventDispatcherImpl(numThreads);
        }

        /// <summary>
        /// Starts the threads; false if the dispatcher is still stopping.
        /// </summary>
        public bool Start()
        {
            return d_impl.start();
        }

        /// <summary>
        /// Stops the threads and waits for them to end.
        /// </summary>
        public void Stop()
        {
            d_impl.stop(IEventDispatcher.StopOption.SYNC);
        }

        internal EventDispatcherImpl dispatcherImpl()
        {
            return d_impl;
        }
    }
}
