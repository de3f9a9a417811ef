using Talrotrolp.Bravelor.Internal.Interfaces;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal
{
  /// <summary>
  ///   Class for iterating through a simple collection.
  /// </summary>
  internal class SimpleMessageIterator : IMessageIterator
  {
    // List of messages (MessageImpl).
    private readonly List<MessageImpl> d_messages;
    private int d_currMessageNumber;

    // Number of valid elements in the d_messages list.
    private readonly int d_numMessages;

    /// <summary>
    ///   Create a SimpleMessageIterator based on the specified <paramref name="messages" />.
    /// </summary>
    /// <param name="messages">The list of messages for this iterator.</param>
    public SimpleMessageIterator(List<MessageImpl> messages)
    {
      d_messages = messages;
      d_currMessageNumber = 0;
      // The count is taken once, so items added to the list later are not visited. A null list
      // gives an iterator that is never valid.
      d_numMessages = messages != null ? messages.Count : 0;
    }

    /// <summary>
    ///   Determine if the 'Value()' is valid.
    /// </summary>
    public virtual bool IsValid => d_currMessageNumber < d_numMessages;

    /// <summary>
    ///   Move forward to the next position.
    /// </summary>
    /// <returns>true if the new position is valid; false if no more elements exist.</returns>
    public virtual bool Next() { return ++d_currMessageNumber < d_numMessages; }

    /// <summary>
    ///   Return the value of the element pointed by this instance.
    /// </summary>
    /// <returns>the value of the data pointed by this instance.</returns>
    public virtual MessageImpl Value() { return d_messages[d_currMessageNumber]; }
  }
}
