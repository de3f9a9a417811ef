namespace Talrotrolp.Bravelor.Internal.Interfaces
{
    /// <summary>
    /// Walks the messages of an event, using next() to advance and value() to read the current
    /// message.
    /// </summary>
    internal interface MessageIteratorImpl
    {
        bool isValid();
        /// <summary>
        /// Advance this iterator to the next message.
        /// </summary>
        bool next();
        /// <summary>
        /// Gets message pointed by this iterator.
        /// </summary>
        MessageImpl value();
    }
}
