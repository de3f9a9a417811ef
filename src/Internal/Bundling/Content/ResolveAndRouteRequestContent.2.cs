/*
 * Describes a resolve-and-route request part by a topic and an ordered connectivity list, and both
 * are required to be non-null. Equality needs the same topic and the same connectivity entries,
 * and the hash folds in the topic and every connectivity entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
    internal class ResolveAndRouteRequestContent : IEquatable<ResolveAndRouteRequestContent>, IRequestPartContent
    {
        public ResolveAndRouteRequestContent(string topic, IReadOnlyList<string> connectivity)
        {
            Topic = topic ?? throw new ArgumentNullException(nameof(topic));
            Connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
        }

        public string Topic { get; }
        public IReadOnlyList<string> Connectivity { get; }

        /// <summary>
        /// Through IRequestPartContent the topic is the part's value, and connectivity is not
        /// exposed there.
        /// </summary>
        string IRequestPartContent.Value => Topic;

        public override bool Equals(object obj)
        {
            return this.EqualsClass(obj);
        }

        public bool Equals(ResolveAndRouteRequestContent other)
        {
            if (other == null)
            {
                return false;
            }

            // SequenceEqual compares entries position by position, so lists holding the same
            // strings in another order are unequal.
            return Topic == other.Topic && Connectivity.SequenceEqual(other.Connectivity);
        }

        public override int GetHashCode()
        {
            return (int) HashCode<ResolveAndRouteRequestContent>.Hash(Topic)
                                                                .HashEnumerable(Connectivity);
        }
    }
}
