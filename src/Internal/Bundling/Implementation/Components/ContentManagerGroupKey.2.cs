/*
 * Keys a content manager group by connection, identity and user message options, so callers that
 * share all three map to the same group. Equals and GetHashCode both look at these same three
 * fields.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal class ContentManagerGroupKey : IEquatable<ContentManagerGroupKey>
    {
        public ContentManagerGroupKey(ConnectionContext connection, AbstractIdentity identity, IList<MessageOption> userOptionsList)
        {
            Connection = connection;
            Identity = identity;
            UserOptionsList = userOptionsList;
        }

        public ConnectionContext Connection { get; }
        public AbstractIdentity Identity { get; }
        public IList<MessageOption> UserOptionsList { get; }

        public override bool Equals(object obj)
        {
            return this.EqualsClass(obj);
        }

        public bool Equals(ContentManagerGroupKey other)
        {
            if (other == null)
            {
                return false;
            }

            // ReferenceEquals is true when both lists are null or are the same instance, and in
            // that case the element-by-element comparison is skipped.
            bool bothAreNull = ReferenceEquals(UserOptionsList, other.UserOptionsList);
            bool isSequenceEqual = bothAreNull || UserOptionsList.SequenceEquals(other.UserOptionsList);

            // Identity counts only when it is the very same object, so an equal-looking identity
            // held in another instance yields a different key. Connection is compared through
            // ObjectEx.Equals.
            return ObjectEx.Equals(Connection, other.Connection)
                   && ReferenceEquals(Identity, other.Identity)
                   && isSequenceEqual;
        }

        public override int GetHashCode()
        {
            return (int) HashCode<ContentManagerGroupKey>.Hash(Connection)
                                                         .Hash(Identity)
                                                         .HashEnumerable(UserOptionsList);
        }
    }
}
