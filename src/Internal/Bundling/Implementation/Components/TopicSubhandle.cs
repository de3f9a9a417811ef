/*
 * Value key of a topic and a subscription handle. Two instances are equal only when the topic
 * strings match, compared ordinally by ==, and the handles match. The hash combines the same two
 * fields.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
  internal class TopicSubhandle : System.IEquatable<TopicSubhandle>
  {
    public TopicSubhandle(string topic, long subscriptionHandle)
    {
      Topic = topic;
      SubscriptionHandle = subscriptionHandle;
    }

    [NotNull]
    public string Topic { get; }

    public long SubscriptionHandle { get; }

    public override bool Equals(object obj)
    {
      return ObjectEx.EqualsClass(this, obj);
    }

    public override int GetHashCode()
    {
      return (int) HashCode<TopicSubhandle>.Hash(Topic).Hash(SubscriptionHandle);
    }

    public bool Equals(TopicSubhandle other)
    {
      if (other == null)
      {
        return false;
      }

      return Topic == other.Topic && SubscriptionHandle == other.SubscriptionHandle;
    }
  }
}
