/*
 * Handle around a snapshot context that can cancel the context's status request when it is closed.
 * Close runs at most once, whether it is called directly, through Dispose or from the finalizer.
 * After close, GetSnapshotContext refuses to hand out the context.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal
{
    internal class RequestTemplateImpl : RequestTemplate, IDisposable
    {
        private readonly ISnapshotContext snapshotContext;
        private readonly IRequestCanceller canceler;
        private readonly Logger logger;
        /// <summary>
        /// Set by the first close call; it makes close idempotent and blocks GetSnapshotContext
        /// afterwards.
        /// </summary>
        private bool closeIsAlreadyCalled;

        public RequestTemplateImpl(ISnapshotContext context, IRequestCanceller canceler)
        {
            Precondition.ParameterNotNull(context, nameof(context));
            Precondition.ParameterNotNull(canceler, nameof(canceler));

            this.snapshotContext = context;
            this.canceler = canceler;
            logger = LoggerCreator.CreateUnscoped("RequestTemplateImpl");
            closeIsAlreadyCalled = false;
        }

        /// <summary>
        /// The finalizer only warns and closes when the context is not Terminated. An explicit
        /// Dispose suppresses it entirely.
        /// </summary>
        ~RequestTemplateImpl()
        {
            if (snapshotContext.State() != SnapshotContextState.Terminated)
            {
                logger.Warning(
                    "Request template handle is destroyed but it was never closed and the request template is not in Terminated state.");
                Dispose(false);
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        public ISnapshotContext GetSnapshotContext()
        {
            if (closeIsAlreadyCalled)
            {
                throw new InvalidOperationException("Attempted to use the closed request template handle");
            }
            return snapshotContext;
        }

        public void close()
        {
            if (closeIsAlreadyCalled)
            {
                return;
            }
            closeIsAlreadyCalled = true;

            // A terminated context needs no cancel, but the handle still counts as closed.
            if (snapshotContext.State() == SnapshotContextState.Terminated)
            {
                return;
            }

            // Cancel is sent for the context's status correlation ID only when
            // CancelWhenNoRequests returns true.
            if (snapshotContext.CancelWhenNoRequests())
            {
                canceler.cancel(snapshotContext.StatusCid());
            }
        }

        /// <summary>
        /// Both disposal paths do the same work; isDisposing is not consulted.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            close();
        }
    }
}
