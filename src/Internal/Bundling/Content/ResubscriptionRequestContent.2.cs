/*
 * Holds the data of a resubscription request: a topic, an existing subscription handle, the
 * service implementation and whether resolution is needed. Instances compare by value on all four,
 * except that the service counts as equal only when both refer to the same object.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
    using JetBrains.Annotations;

    internal class ResubscriptionRequestContent : IEquatable<ResubscriptionRequestContent>
    {
        /// <summary>
        /// Leaves Topic and Service null, with handle zero and resolution required.
        /// </summary>
        public ResubscriptionRequestContent()
        {
            SubscriptionHandle = 0;
            ResolveRequired = true;
        }

        public ResubscriptionRequestContent([NotNull] string topic, long subscriptionHandle,
            [NotNull] ServiceImpl service, bool resolveRequired)
        {
            // A null topic or service throws, so the full constructor never produces an instance
            // missing either.
            if (topic == null)
            {
                throw new ArgumentNullException(nameof(topic));
            }

            Topic = topic;
            SubscriptionHandle = subscriptionHandle;
            Service = service ?? throw new ArgumentNullException(nameof(service));
            ResolveRequired = resolveRequired;
        }

        [NotNull]
        public string Topic { get; }

        public long SubscriptionHandle { get; }

        [NotNull]
        public ServiceImpl Service { get; }

        public bool ResolveRequired { get; }

        public override bool Equals(object obj) => ObjectEx.EqualsClass(this, obj);

        public bool Equals(ResubscriptionRequestContent other)
        {
            if (other == null)
            {
                return false;
            }

            // The service is compared by reference, so two distinct service objects never match
            // even if they would otherwise be alike.
            return Topic == other.Topic && SubscriptionHandle == other.SubscriptionHandle &&
                   ReferenceEquals(Service, other.Service) && ResolveRequired == other.ResolveRequired;
        }

        /// <summary>
        /// Combines the same four fields that Equals compares, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode() =>
            HashCode<ResubscriptionRequestContent>.Hash(Topic)
                .Hash(SubscriptionHandle)
                .Hash(Service)
                .Hash(ResolveRequired);
    }
}
