/*
 * Pairs a topic with a subscription handle as a value object: two instances are equal only when
 * both topic and handle match, and the hash combines both, so equal instances hash alike.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal class TopicSubhandle : IEquatable<TopicSubhandle>
    {
        public TopicSubhandle(string topic, long subscriptionHandle)
        {
            Topic = topic;
            SubscriptionHandle = subscriptionHandle;
        }

        public string Topic { get; }
        public long SubscriptionHandle { get; }

        public override bool Equals(object obj)
        {
            return this.EqualsClass(obj);
        }

        public override int GetHashCode()
        {
            return (int) HashCode<TopicSubhandle>.Hash(Topic)
                                                 .Hash(SubscriptionHandle);
        }

        public bool Equals(TopicSubhandle other)
        {
            if (other == null)
            {
                return false;
            }

            // The same topic under two handles, such as 1 and 2, gives two distinct values.
            return Topic == other.Topic && SubscriptionHandle == other.SubscriptionHandle;
        }
    }
}
