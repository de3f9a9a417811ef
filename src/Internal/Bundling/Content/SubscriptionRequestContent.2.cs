/*
 * Holds a new subscription request's topic, service implementation and resolve flag, with value
 * equality that compares the service by reference.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
    using JetBrains.Annotations;

    internal class SubscriptionRequestContent : IEquatable<SubscriptionRequestContent>
    {
        /// <summary>
        /// Leaves Topic and Service null while requiring resolution.
        /// </summary>
        public SubscriptionRequestContent()
        {
            ResolveRequired = true;
        }

        /// <summary>
        /// No argument is checked here, so a null topic or service is stored as given.
        /// </summary>
        public SubscriptionRequestContent([CanBeNull] string topic, [NotNull] ServiceImpl service, bool resolveRequired)
        {
            Topic = topic;
            Service = service;
            ResolveRequired = resolveRequired;
        }

        [NotNull]
        public string Topic { get; }

        [NotNull]
        public ServiceImpl Service { get; }

        public bool ResolveRequired { get; }

        public override bool Equals(object obj) => ObjectEx.EqualsClass(this, obj);

        public bool Equals(SubscriptionRequestContent other)
        {
            if (other == null)
            {
                return false;
            }

            // Topic uses string equality, so two null topics match; the service must be the same
            // object.
            return Topic == other.Topic && ReferenceEquals(Service, other.Service) && ResolveRequired == other.ResolveRequired;
        }

        /// <summary>
        /// Hashes the same three fields Equals compares, keeping equal instances in the same hash
        /// bucket.
        /// </summary>
        public override int GetHashCode() =>
            HashCode<SubscriptionRequestContent>.Hash(Topic)
                                              .Hash(Service)
                                              .Hash(ResolveRequired);
    }
}
