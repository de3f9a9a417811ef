using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl
{
	/// <summary>Iterator for messages that are in-memory</summary>
	internal class SimpleMessageIterator : MessageIteratorImpl
	{
		#region Private  Fields

		/// <summary>
		/// The count is taken once in the constructor, so messages added to the list later are not
		/// iterated.
		/// </summary>
		private readonly List<MessageImpl> d_messages;
		private          int               d_currMessageNumber;
		private readonly int               d_numMessages;

		#endregion

		#region Public Methods

		/// <summary>
		/// Construct new Message iterator with specified list
		/// of messages.
		/// </summary>
		/// <param name="messages">List of messages</param>
		public SimpleMessageIterator(List<MessageImpl> messages)
		{
			d_messages          = messages;
			d_currMessageNumber = 0;
			// A null list counts as empty, so isValid is false at once and value must not be
			// called.
			d_numMessages       = messages != null ? messages.Count : 0;
		}

		#endregion

		#region IMessageIterator Members

		public virtual bool isValid()
		{
			return (d_currMessageNumber < d_numMessages);
		}

		public virtual bool next()
		{
			// Moves forward and reports whether the new position is valid. Starting from 0 with 2
			// messages, the first call gives 1 and true, the second gives 2 and false.
			return ((++d_currMessageNumber) < d_numMessages);
		}

		public virtual MessageImpl value()
		{
			return d_messages[d_currMessageNumber];
		}

		#endregion
	}
}
