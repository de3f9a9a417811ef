namespace Talrotrolp.Bravelor
{
	/// <summary>An interface for holding a list of pair (CorrelationId, topic[, status]).
	/// </summary>
	public interface IResolutionList 
	{
		/// <summary>
		///  Returns the number of CorrelationIDs on <c>IResolutionList</c>
		/// </summary>
		int Size();

		/// <summary>
		///  Add a topic to this resolution list.
		/// </summary>
		/// <param name="topic">The topic to add to the list</param>
		void Add(string topic);

		/// <summary>
		///  Add a topic to this resolution list associated with the specified CorrelationId.
		/// </summary>
		/// <param name="topic">The topic to add to the list</param>
		/// <param name="correlationId">The correlation ID to associate with the topic</param>
		void Add(string topic, CorrelationID correlationId);

		/// <summary>
		///  Add a Topic to this resolution list.
		/// </summary>
		/// <seealso cref="Add(string)"/>
		void Add(Message message);

		/// <summary>
		///  Add a topic to this resolution list associated with the specified CorrelationId.
		/// </summary>
		/// <seealso cref="Add(string, CorrelationID)"/>
		void Add(Message message, CorrelationID correlationId);

		/// <summary>
		///  Returns the CorrelationID at the specified index.
		/// </summary>
		/// <param name="index">The index for the <see cref="CorrelationID"/> to fetch.</param>
		/// <returns>The <see cref="CorrelationID"/> at the specified index.</returns>
		CorrelationID CorrelationIdAt(int index);

		/// <summary>
		///  Returns the topic associated with the specified CorrelationId
		/// </summary>
		string TopicString(CorrelationID correlationId);

		/// <summary>
		///  Returns the topic string at the specified index.
		/// </summary>
		string TopicStringAt(int index);

		/// <summary>
		///  Returns the ResolutionStatus associated with the specified CorrelationId.
		/// </summary>
		ResolutionStatus Status(CorrelationID correlationId);

		/// <summary>
		///  Returns the ResolutionStatus at the specified index.
		/// </summary>
		ResolutionStatus StatusAt(int index);

		/// <summary>
		///  Returns the message associated with the specified correlationId.
		/// </summary>
		/// <param name="correlationId">The CorrelationID used to look up the <see cref="Message"/>.</param>
		Message Message(CorrelationID correlationId);

		/// <summary>
		///  Returns the message corresponding to the <see cref="CorrelationID"/> at the specified
		///  <paramref name="index"/>.
		/// </summary>
		Message MessageAt(int index);
	}
}
