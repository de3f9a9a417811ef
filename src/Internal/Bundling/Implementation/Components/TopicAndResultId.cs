using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
  internal class TopicAndResultId : IPartResult
  {
    public TopicAndResultId(string topic, long resultId)
    {
      Topic = topic;
      ResultId = resultId;
    }

    /// <summary>
    ///   Required by implementation but not used to lookup
    /// </summary>
    [NotNull]
    public string Topic { get; }

    /// <summary>
    /// ResultId can be reassigned after construction, while Topic cannot.
    /// </summary>
    public long ResultId { get; set; }

    public string GetDataString()
    {
      return Topic;
    }
  }
}
