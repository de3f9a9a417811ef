using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Requests
{
    /// <summary>
    /// class represents request related information required for various processing
    /// </summary>
    internal class RequestInfo : DisposableBase
    {
        private ITimerEventManager logTimeoutTimerEventManager;

        /// <summary>
        /// initializes request info with all required properties
        /// </summary>
        /// <param name="requestId">request identifier of the request</param>
        /// <param name="requestGuid">guid of the request</param>
        /// <param name="responseCallback">PlatformProxy callback</param>
        /// <param name="prolog">request message prolog</param>
        /// <param name="payload">request message payload when sent asynchronously</param>
        public RequestInfo(
            RequestId requestId,
            RequestGuid requestGuid,
            [NotNull] PlatformProxy.ResponseCallback responseCallback,
            [NotNull] MessageProlog prolog,
            [CanBeNull] ByteBuffer[] payload)
        {
            Precondition.ParameterNotNull(responseCallback, nameof(responseCallback));
            Precondition.ParameterNotNull(prolog, nameof(prolog));

            RequestId = requestId;
            // Not checked for null, unlike the callback and prolog.
            RequestGuid = requestGuid;
            ResponseCallback = responseCallback;
            Prolog = prolog;
            // Null when the request was not sent asynchronously.
            Payload = payload;
        }

        /// <summary>
        /// gets the request identifier
        /// </summary>
        public RequestId RequestId { get; }

        /// <summary>
        /// gets the request identifier
        /// </summary>
        public RequestGuid RequestGuid { get; }

        /// <summary>
        /// gets the response callback
        /// </summary>
        public PlatformProxy.ResponseCallback ResponseCallback { get; }

        /// <summary>
        /// gets the message prolog
        /// </summary>
        public MessageProlog Prolog { get; }

        /// <summary>
        /// gets the message payload
        /// </summary>
        public ByteBuffer[] Payload { get; }

        public void SetLogTimeoutTimerEventManager([NotNull] ITimerEventManager timerEventManager)
        {
            Precondition.ParameterNotNull(timerEventManager, nameof(timerEventManager));
            // A second call replaces the earlier manager without disposing it; only the last one
            // is disposed.
            logTimeoutTimerEventManager = timerEventManager;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Only on explicit Dispose, not from a finalizer path, since the manager is a
                // managed object.
                logTimeoutTimerEventManager?.Dispose();
            }

            base.Dispose(isDisposing);
        }
    }
}
