/*
 * Gates the release of one RdpIdentity on two conditions: every initial connection has been
 * removed, and the identity has been verified. SetAuthorization or TrySkipAuthorization marks it
 * verified; FailAuthorization and Cancel clear that mark. On release the identity is marked
 * authorized and the callback gets Success. A failure reports Failure to the callback at once.
 */
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Requests;
using System.Diagnostics;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal.RdpAuthorization.Implementation
{
    internal class ReleasableIdentity
    {
        private readonly HashSet<ConnectionContext> initialConnections;

        private readonly RdpAuthorizationCallback releaseFunction;

        private readonly Logger logger;

        private bool isReleased;

        private bool isVerified;

        public ReleasableIdentity(RdpIdentity rdpIdentity, List<ConnectionContext> initialConnections, RdpAuthorizationCallback releaseCallback, Logger logger)
        {
            Precondition.ParameterNotNull(rdpIdentity, nameof(rdpIdentity));
            Precondition.ParameterNotNull(initialConnections, nameof(initialConnections));
            Precondition.ParameterNotNull(releaseCallback, nameof(releaseCallback));
            this.RdpIdentity = rdpIdentity;
            this.initialConnections = new HashSet<ConnectionContext>(initialConnections);
            this.releaseFunction = releaseCallback;
            this.logger = logger;
        }

        public RdpIdentity RdpIdentity { get; }

        /// <summary>
        /// Returns whether ctx was pending, not whether the identity was released. Once released,
        /// it always returns false.
        /// </summary>
        public bool RemoveConnectionAndTryRelease(ConnectionContext ctx, RequestGuid guid = null)
        {
            if (isReleased)
            {
                return false;
            }

            logger.Debug($"Removing connection {ctx} to attempt release of {this.RdpIdentity}");
            var result = initialConnections.Remove(ctx);
            // With connections {c1, c2} and SetAuthorization(c1): removing c1 leaves c2 pending;
            // removing c2 empties the set and, being verified, releases. If the set empties before
            // verification, nothing is released. A later call after verification, even with an
            // unknown ctx, still releases, because the count stays at zero.
            if (initialConnections.Count == 0)
            {
                if (isVerified)
                {
                    logger.Info($"Identity {this.RdpIdentity} ready");
                    isReleased = true;
                    // The identity is marked authorized before the callback runs, so the callback
                    // sees it as authorized.
                    this.RdpIdentity.SetAuthorized();
                    releaseFunction.Invoke(RdpAuthStatus.Success, guid, null);
                    return result;
                }

                logger.Debug($"Identity {this.RdpIdentity} not ready because it has not been authorized on any connection yet.");
                return result;
            }

            if (Logger.IsLoggable(TraceLevel.Verbose))
            {
                logger.Debug($"Identity {this.RdpIdentity} not ready because there " +
                                             $"are pending connections: {string.Join(",", initialConnections)}");
            }

            return result;
        }

        public void SetAuthorization(ConnectionContext ctx, Privileges privileges)
        {
            this.isVerified = true;
            this.RdpIdentity.SetAuthorization(ctx, privileges);
        }

        public void FailAuthorization(ConnectionContext ctx, ErrorInfo errorInfo, RequestGuid guid)
        {
            // isReleased is not set, so if verification is marked again, a later removal can still
            // release the identity.
            isVerified = false;
            this.RdpIdentity.FailConnectionAuthorization(ctx);
            releaseFunction.Invoke(RdpAuthStatus.Failure, guid, errorInfo);
        }

        public void Cancel()
        {
            // Unlike FailAuthorization, this neither calls the callback nor marks the identity
            // released.
            isVerified = false;
            this.RdpIdentity.Clear();
        }

        public bool TrySkipAuthorization(ConnectionContext ctx, SessionInfo sessionInfo)
        {
            Precondition.ParameterNotNull(ctx, nameof(ctx));
            var isEnabled = this.RdpIdentity.IsEnabled(ctx, sessionInfo);
            // An enabled identity is not skipped: the method returns false and leaves verification
            // unchanged. A disabled identity is marked verified without recording privileges on
            // any connection.
            if (isEnabled)
            {
                return false;
            }

            isVerified = true;
            return true;
        }
    }
}
