namespace Talrotrolp.Bravelor
{
    ///<summary>
    /// An <c>IEventQueue</c> object can be used to receive <c>Events</c> for specific requests,
    /// so that they can be processed separately from other events.
    /// </summary>
    public interface IEventQueue
    {
		/// <summary>
		/// Returns the next Event from the event queue.
		/// </summary>
		Event NextEvent();

		/// <summary>
		/// Returns the next Event from the event queue, waiting at most the specified time.
		/// </summary>
		/// <param name="timeoutMillis">The amount of time in milliseconds to wait until the next event is available.</param>
		Event NextEvent(long timeoutMillis);

		/// <summary>
		/// Returns the next <c>Event</c> if one is available, a NULL value otherwise.
		/// </summary>
		Event TryNextEvent();

		/// <summary>
		/// Used to purge a <c>IEventQueue</c>
		/// </summary>
		void Purge();
    }
}
