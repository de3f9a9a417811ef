/*
 * Adapts a delegate to IResponseHandler: OnResponse passes status, prolog, payload and guid
 * straight to the stored action. The unsubscription manager uses it to tie each encoded request to
 * the chunk it was built from.
 */
using System;
using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using static Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal class DelegateResponseHandler : IResponseHandler
    {
        private readonly Action<RequestResult, MessageProlog, ByteBuffer, RequestGuid> action;

        public DelegateResponseHandler(Action<RequestResult, MessageProlog, ByteBuffer, RequestGuid> action)
        {
            this.action = action;
        }

        /// <summary>
        /// A null guid is passed on unchanged to the action.
        /// </summary>
        public void OnResponse(RequestResult status, MessageProlog prolog, ByteBuffer payload,
                               [CanBeNull] RequestGuid guid)
        {
            action(status, prolog, payload, guid);
        }
    }
}
