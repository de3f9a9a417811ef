namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// An interface for holding a list of pair (CorrelationID, topic [, status]).
    /// </summary>
    public interface ITopicList 
	{
		/// <summary>
		/// Returns the number of CorrelationIDs on ITopicList
		/// </summary>
		System.Int32 Size {
			// Size is a property here, while IResolutionList.Size is a method.
			get;
		}

        /// <summary>
        /// Add specified topic to this ITopicList.
        /// </summary>
        void Add(System.String topic);

        /// <summary>
        /// Add specified topic to this ITopicList associated with the specified CorrelationId.
        /// </summary>
        void Add(System.String topic, CorrelationID correlationId);

        /// <summary>
        /// Add a Topic to this topic list.
        /// </summary>
        void Add(Message message);

        /// <summary>
        /// Add topic to this ITopicList associated with specified CorrelationId.
        /// </summary>
        void Add(Message message, CorrelationID correlationId);

        /// <summary>
        /// Returns the CorrelationID at the specified index.
        /// </summary>
        /// <param name="index">The index for the CorrelationID to fetch.</param>
        /// <returns>The CorrelationID at the specified index.</returns>
        CorrelationID CorrelationIdAt(System.Int32 index);

        /// <summary>
        /// Returns the topic associated with the specified CorrelationId.
        /// </summary>
        System.String TopicString(CorrelationID correlationId);

        /// <summary>
        /// Returns the topic string at the specified index.
        /// </summary>
        System.String TopicStringAt(System.Int32 index);

        /// <summary>
        /// Returns the TopicStatus associated with the specified CorrelationId.
        /// </summary>
        TopicList.TopicStatus Status(CorrelationID correlationId);

        /// <summary>
        /// Returns the TopicStatus at the specified index.
        /// </summary>
        TopicList.TopicStatus StatusAt(System.Int32 index);

        /// <summary>
        /// Returns the message associated with the specified correlationId.
        /// </summary>
        Message Message(CorrelationID correlationId);

        /// <summary>
        /// Returns the message corresponding to the CorrelationID at the specified index.
        /// </summary>
        Message MessageAt(System.Int32 index);
    }
}
