using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Interfaces;
using static Talrotrolp.Bravelor.AbstractSession;

namespace Talrotrolp.Bravelor.Internal.SessionImplementation
{
    /// <summary>
    /// Owns the session event queue and the publishers that feed it from different threads.
    /// </summary>
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface ISessionEventManager
    {
        /// <summary>
        /// Sets the session status, notifies waiting listeners.  First call starts threads and establishes connection
        /// </summary>
        /// <returns><code>true</code> for the first call; <code>false</code> for subsequent calls</returns>
        bool Start();

        /// <summary>
        /// Has to be called for final event to be put in queue
        /// </summary>
        void PublishAndStop(EventImpl lastEvent);

        /// <summary>
        /// stopOption picks between synchronous and asynchronous stop.
        /// </summary>
        void Stop(StopOption stopOption);

        /// <summary>
        /// SessionEvent are published from thread Dispatch, SessionLifetimeEvent are published from PlatformController context thread and subscription events from MessageListener threads.
        /// </summary>
        /// <returns>generic event publisher</returns>
        IEventPublisher GenericEventPublisherForced();

        /// <summary>
        /// Publisher for events tied to a subscription.
        /// </summary>
        IEventPublisher SubscriptionEventPublisher();

        /// <summary>
        /// Provide an EventPublisher for messages that don't map to a subscription.  Currently only SubscriptionStatus and ParseException are published via this mechanism.
        /// </summary>
        /// <returns>subscription even publisher</returns>
        IEventPublisher SubscriptionEventPublisherForced();

        /// <summary>
        /// Return an event dispatcher instance
        /// </summary>
        IEventDispatcher Dispatcher();

        /// <summary>
        /// Waits up to timeoutMillis for the next queued event.
        /// </summary>
        EventImpl NextEvent(long timeoutMillis);

        /// <summary>
        /// Returns without waiting when no event is queued.
        /// </summary>
        EventImpl TryNextEvent();

        /// <summary>
        /// Count of events queued but not yet taken.
        /// </summary>
        int NumPendingEvents();
    }
}
