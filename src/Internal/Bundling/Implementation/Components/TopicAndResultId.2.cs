/*
 * Pairs a topic with a result id that stays settable after construction; GetDataString exposes the
 * topic as the part's data string.
 */
namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal class TopicAndResultId : IPartResult
    {
        public TopicAndResultId(string topic, long resultId)
        {
            Topic = topic;
            ResultId = resultId;
        }

        public string Topic { get; }

        public long ResultId { get; set; }

        public string GetDataString()
        {
            return Topic;
        }
    }
}
