/*
 * Tracks one topic string a caller asked for, with its correlation id, while it is resolved. It
 * starts UNRESOLVED, with no resolved topic or service, and its settable properties take the
 * result. UserTopic and Cid are fixed at construction.
 */
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class TopicInfo
    {
        private readonly TopicString.FromUser  d_userTopic;
        private readonly CorrelationID d_cid;

        public TopicString.Resolved ResolvedTopic { get; set; }
        /// <summary>
        /// Nullable: the constructor may pass an id or leave it empty, and it can be set later.
        /// </summary>
        public long? TopicId { get; set; }
        public MessageImpl Msg { get; set; }
        public ResolutionStatus Status { get; set; }
        public ServiceImpl Service { get; set; }
        public bool FailureReported { get; set; }

        public TopicInfo(
            string uts,
            CorrelationID correlationID,
            long? topicId)
        {
            // The raw string is wrapped once here and exposed through UserTopic.
            d_userTopic = new TopicString.FromUser(uts);
            ResolvedTopic = null;
            d_cid = correlationID;
            TopicId = topicId;
            Status = ResolutionStatus.UNRESOLVED;
            Service = null;
        }

        public override string ToString()
        {
            // A null ResolvedTopic shows as an empty value inside the brackets.
            return $"Topic = [User = {d_userTopic}, Resolved = {ResolvedTopic}]";
        }
        
        public TopicString.FromUser UserTopic => d_userTopic;

        public CorrelationID Cid => d_cid;
    }
}
