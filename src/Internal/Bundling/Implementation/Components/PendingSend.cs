using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
  /// <summary>
  /// A sealed request waiting for the next Send, with the connection, identity and options it is
  /// sent with. Connection is null when the selector offered no endpoint.
  /// </summary>
  internal class PendingSend
  {
    public PendingSend([NotNull] EncodedRequestWithHandler request, [CanBeNull] ConnectionContext connection, AbstractIdentity identity, IList<MessageOption> userOptionsList)
    {
      Request = request;
      Connection = connection;
      Identity = identity;
      UserOptionsList = userOptionsList;
    }

    [NotNull]
    public EncodedRequestWithHandler Request { get; }

    [CanBeNull]
    public ConnectionContext Connection { get; }

    public AbstractIdentity Identity { get; }

    public IList<MessageOption> UserOptionsList { get; }
  }
}
