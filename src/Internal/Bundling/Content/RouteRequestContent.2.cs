/*
 * Describes a route request part by a UTS string and a list of connectivity entries, offering the
 * UTS as its request part value.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
    using JetBrains.Annotations;

    internal class RouteRequestContent : IEquatable<RouteRequestContent>, IRequestPartContent
    {
        public RouteRequestContent([NotNull] string uts, [NotNull] IReadOnlyList<string> connectivity)
        {
            Uts = uts ?? throw new ArgumentNullException(nameof(uts));
            Connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
        }

        [NotNull]
        public string Uts { get; }

        [NotNull]
        public IReadOnlyList<string> Connectivity { get; }

        /// <summary>
        /// Implemented explicitly, so Value is reachable only through the IRequestPartContent
        /// interface.
        /// </summary>
        string IRequestPartContent.Value => Uts;

        public override bool Equals(object obj) => ObjectEx.EqualsClass(this, obj);

        public bool Equals(RouteRequestContent other)
        {
            if (other == null)
            {
                return false;
            }

            // Connectivity is compared by reference, so two instances whose lists hold the same
            // strings are unequal unless they share one list object.
            return Uts == other.Uts && ReferenceEquals(Connectivity, other.Connectivity);
        }

        public override int GetHashCode() =>
            HashCode<RouteRequestContent>.Hash(Uts).Hash(Connectivity);
    }
}
