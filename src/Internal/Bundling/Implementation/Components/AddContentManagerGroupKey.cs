/*
 * Composite key made of an endpoint selector handle, an identity and a user options list, for use
 * in hashed collections. Equality applies a different rule to each part: the handle uses its own
 * Equals, the identity must be the very same instance, and the options lists must be the same list
 * or match by SequenceEquals.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Routing;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
  internal class AddContentManagerGroupKey: System.IEquatable<AddContentManagerGroupKey>
  {
    [NotNull]
    private readonly IEndpointSelectorHandle handle;

    [NotNull]
    private readonly AbstractIdentity identity;

    [NotNull]
    private readonly IList<MessageOption> userOptionsList;

    public AddContentManagerGroupKey([NotNull] IEndpointSelectorHandle handle, [NotNull] AbstractIdentity identity, [NotNull] IList<MessageOption> userOptionsList)
    {
      this.handle = handle;
      this.identity = identity;
      this.userOptionsList = userOptionsList;
    }

    [NotNull]
    public AbstractIdentity Identity
    {
      get { return identity; }
    }

    [NotNull]
    public IList<MessageOption> UserOptionsList
    {
      get { return userOptionsList; }
    }

    public override bool Equals(object obj)
    {
      return ObjectEx.EqualsClass(this, obj);
    }

    public bool Equals(AddContentManagerGroupKey other)
    {
      if (other == null)
      {
        return false;
      }
      bool userOptionsListEqual = ReferenceEquals(userOptionsList, other.userOptionsList) || userOptionsList.SequenceEquals(other.userOptionsList);
      // Identity is compared by reference, so two distinct identity objects never give equal keys,
      // even if they hold the same values.
      return Equals(handle, other.handle) && ReferenceEquals(identity, other.identity) && userOptionsListEqual;
    }

    public override int GetHashCode()
    {
      // The handle, the identity and each options element are fed into one chained hash code,
      // which is then cast to int.
      HashCode<AddContentManagerGroupKey>.Code code = HashCode<AddContentManagerGroupKey>.Hash(handle).Hash(identity);
      return (int) code.HashEnumerable(userOptionsList);
    }
  }
}
