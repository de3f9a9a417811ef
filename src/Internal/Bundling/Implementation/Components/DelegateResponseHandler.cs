/*
 * Adapts a four-argument delegate to IResponseHandler, so a response handler can be built from a
 * lambda that captures per-request state. OnResponse forwards its arguments to the delegate
 * unchanged.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;
using RequestResult = Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy.RequestResult;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
  internal class DelegateResponseHandler : IResponseHandler
  {
    [NotNull]
    private readonly Action<RequestResult, MessageProlog, ByteBuffer, RequestGuid> action;

    public DelegateResponseHandler(Action<RequestResult, MessageProlog, ByteBuffer, RequestGuid> action)
    {
      this.action = action;
    }

    public void OnResponse(RequestResult status, MessageProlog prolog, ByteBuffer payload, [CanBeNull] RequestGuid guid)
    {
      // guid may be null and is passed on as is, so the delegate must handle null.
      action(status, prolog, payload, guid);
    }
  }
}
