/*
 * Composite key of an optional connection, an identity and a user options list. Connections are
 * compared through ObjectEx.Equals, identities only by reference, and options lists by being the
 * same list or by SequenceEquals. GetHashCode chains the same three parts.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
  internal class ContentManagerGroupKey : System.IEquatable<ContentManagerGroupKey>
  {
    public ContentManagerGroupKey([CanBeNull] ConnectionContext connection, [NotNull] AbstractIdentity identity, [NotNull] IList<MessageOption> userOptionsList)
    {
      Connection = connection;
      Identity = identity;
      UserOptionsList = userOptionsList;
    }

    [CanBeNull]
    public ConnectionContext Connection { get; }

    [NotNull]
    public AbstractIdentity Identity { get; }

    [NotNull]
    public IList<MessageOption> UserOptionsList { get; }

    public override bool Equals(object obj)
    {
      return ObjectEx.EqualsClass(this, obj);
    }

    public bool Equals(ContentManagerGroupKey other)
    {
      if (other == null)
      {
        return false;
      }
      bool userOptionsListEqual = ReferenceEquals(UserOptionsList, other.UserOptionsList) || UserOptionsList.SequenceEquals(other.UserOptionsList);
      // Connection may be null, so it is compared through the ObjectEx helper rather than by
      // calling a member on it.
      return ObjectEx.Equals<ConnectionContext>(Connection, other.Connection) && ReferenceEquals(Identity, other.Identity) && userOptionsListEqual;
    }

    public override int GetHashCode()
    {
      HashCode<ContentManagerGroupKey>.Code code = HashCode<ContentManagerGroupKey>.Hash(Connection).Hash(Identity);
      return (int) code.HashEnumerable(UserOptionsList);
    }
  }
}
