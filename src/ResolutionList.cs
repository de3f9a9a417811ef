namespace Talrotrolp.Bravelor
{
    using System;
    using Talrotrolp.Bravelor.Internal;

    /// <summary>
    /// A list of resolved topics.
    /// </summary>
    public class ResolutionList : IResolutionList
    {
        /// <summary>
        /// Element of a TopicSubscribed message that holds the topic string, read by Add(Message,
        /// CorrelationID).
        /// </summary>
        private static readonly Name NAME_topic = Name.GetName("topic");

        private TopicListImpl d_resolutionList;

        /// <summary>
        /// Create an empty <code>ResolutionList</code>.
        /// </summary>
        public ResolutionList()
        {
            // Starts empty; entries are kept in add order, so index lookups follow the order of
            // Add calls.
            d_resolutionList = new TopicListImpl(0);
        }

        /// <summary>
        /// Add the specified <code>topic</code> to this <code>ResolutionList</code>. The
        /// <code>correlationId</code> is the <code>CorrelationId</code> which will be
        /// used in the resolution status.
        /// </summary>
        /// <param name="topic">The topic string which needs to be added.</param>
        /// <param name="correlationId">The request correlation id.</param>
        public void Add(string topic, CorrelationID correlationId)
        {
            // The correlation id is the key for the by-id lookups below, so reusing an id across
            // entries makes those lookups ambiguous.
            d_resolutionList.Add(topic, correlationId);
        }

        /// <summary>
        /// Add the specified <code>topic</code> to this <code>ResolutionList</code>. The
        /// correlationId which will be used in the resolution status is assigned by this method.
        /// </summary>
        /// <param name="topic">The topic string which needs to be added.</param>
        public void Add(string topic)
        {
            // Each call gets a new CorrelationID; the caller can recover it via CorrelationIdAt in
            // add order.
            Add(topic, new CorrelationID());
        }

        /// <summary>
        /// Deprecated. Attributes are no longer supported.
        /// </summary>
        /// <param name="attribute">The name of requested attribute.</param>
        [Obsolete("Deprecated. Attributes are no longer supported.")]
        public void AddAttribute(Name attribute)
        {
            // Kept only so old callers compile; it always throws.
            throw new NotSupportedException("Attributes are no longer supported.");
        }

        /// <summary>
        /// Deprecated. Attributes are no longer supported.
        /// </summary>
        /// <param name="attributeName">The name of requested attribute.</param>
        /// <param name="correlationId">The <code>CorrelationID</code>.</param>
        [Obsolete("Deprecated. Attributes are no longer supported.")]
        public Element Attribute(Name attributeName, CorrelationID correlationId)
        {
            throw new NotSupportedException("Attributes are no longer supported.");
        }

        /// <summary>
        /// Deprecated. Attributes are no longer supported.
        /// </summary>
        /// <param name="attributeName">The name of requested attribute.</param>
        /// <param name="index">Index of the attribute to be retrieved.</param>
        [Obsolete("Deprecated. Attributes are no longer supported.")]
        public Element AttributeAt(Name attributeName, int index)
        {
            throw new NotSupportedException("Attributes are no longer supported.");
        }

        /// <summary>
        /// Return the message corresponding to the topic identified by the specified
        /// <code>CorrelationID</code> or null if for some reason it wasn't resolved.
        /// </summary>
        /// <param name="correlationId">The <code>CorrelationID</code>.</param>
        /// <returns>The message corresponding to the resolved topic.</returns>
        /// <remarks>
        /// Note: it is unwise to call this method without previous call to GetResolutionStatus,
        /// because the topic might not be resolved!
        /// </remarks>
        public Message Message(CorrelationID correlationId)
        {
            return d_resolutionList.GetMessage(correlationId);
        }

        /// <summary>
        /// Return the message corresponding to the topic at the specified index The resolved
        /// messages in the List are indexed from zero to N-1, where N is the size of this
        /// ResolutionList. The ordering in the list is the same order in which topics are added.
        /// </summary>
        /// <param name="index">Index of the message to be retrieved.</param>
        /// <returns>The message associated at the specified index.</returns>
        public Message MessageAt(int index)
        {
            return d_resolutionList.GetMessage(index);
        }

        /// <summary>
        /// Return the <code>CorrelationID</code> of the requested resolved topic.
        /// </summary>
        /// <param name="index">Index of the correlation Id which is to be retrieved.</param>
        /// <returns>The <code>CorrelationID</code> at the specific index.</returns>
        public CorrelationID CorrelationIdAt(int index)
        {
            return d_resolutionList.GetCorrelationId(index);
        }

        /// <summary>
        /// Return the topic string for the topic specified by the specified
        /// <code>CorrelationID</code>.
        /// </summary>
        /// <param name="correlationId">The <code>CorrelationID</code>.</param>
        /// <returns>The topic string of a given topic.</returns>
        public string TopicString(CorrelationID correlationId)
        {
            return d_resolutionList.GetTopicString(correlationId);
        }

        /// <summary>
        /// Return the topic string for the topic specified by the specific index. The resolved
        /// topics in the List are indexed from zero to N-1, where N is the size of this
        /// ResolutionList. The ordering in the list is the same order in which topics are added.
        /// </summary>
        /// <param name="index">Index of the topic which is to be retrieved.</param>
        /// <returns>The topic string at a specific index.</returns>
        public string TopicStringAt(int index)
        {
            return d_resolutionList.GetTopicString(index);
        }

        /// <summary>
        /// Return the resolution status of the topic directed by the specified
        /// <code>CorrelationID</code>.
        /// </summary>
        /// <param name="correlationId">The <code>CorrelationID</code>.</param>
        /// <returns>The resolution status for a given <code>CorrelationID</code>.</returns>
        public ResolutionStatus Status(CorrelationID correlationId)
        {
            // The internal status value is cast straight to the public enum, so both must keep the
            // same numbering.
            return (ResolutionStatus)d_resolutionList.GetStatus(correlationId);
        }

        /// <summary>
        /// Return the resolution status of the topic identified by the specific index.  The
        /// resolved topics in the List are indexed from zero to N-1, where N is the size of this
        /// ResolutionList. The ordering in the list is the same order in which topics are added.
        /// </summary>
        /// <param name="index">Index of the resolution status to be retrieved.</param>
        /// <returns>The resolution status of a given topic.</returns>
        public ResolutionStatus StatusAt(int index)
        {
            return (ResolutionStatus)d_resolutionList.GetStatus(index);
        }

        /// <summary>
        /// Return the size of this <code>ResolutionList</code>.
        /// </summary>
        /// <returns>The size of a given <code>ResolutionList</code>.</returns>
        public int Size()
        {
            return d_resolutionList.Size();
        }

        /// <summary>
        /// Exposes the live internal list, not a copy; ProviderSession resolves through it and
        /// fills it in place.
        /// </summary>
        internal TopicListImpl Impl()
        {
            return d_resolutionList;
        }

        public void Add(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // Checked here too so the error names the parameter before a new id is made.
            Add(message, new CorrelationID());
        }

        public void Add(Message message, CorrelationID correlationId)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // Only TopicSubscribed messages are accepted; their topic string and topic id are
            // stored together, and any other message throws ArgumentException.
            if (message.AsElement.Name.Equals(Names.TopicSubscribed))
            {
                // The cast assumes messages built by this library.
                d_resolutionList.Add(
                    message.GetElementAsString(NAME_topic), correlationId, ((MessageImpl)message).topicId());
            }
            else
            {
                throw new ArgumentException("Invalid message to add into resolution list");
            }
        }
    }
}
