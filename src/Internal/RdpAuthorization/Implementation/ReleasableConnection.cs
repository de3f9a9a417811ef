/*
 * Holds a connection back until every identity in its initial set has been removed, then calls the
 * completion callback once. Identities leave through RemoveIdentityAndTryRelease. TryRelease alone
 * releases when the set is already empty. After release, IsReleased makes every later call return
 * at once.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal.RdpAuthorization.Implementation
{
    internal class ReleasableConnection
    {
        private readonly ConnectionContext connection;

        private readonly HashSet<RdpIdentity> initialIdentities;

        private readonly CompletionCallback releaseFunction;

        private readonly Logger logger;

        public ReleasableConnection(ConnectionContext ctx, IEnumerable<RdpIdentity> initialIdentities, CompletionCallback releaseFunc, Logger logger)
        {
            Precondition.ParameterNotNull(ctx, nameof(ctx));
            Precondition.ParameterNotNull(initialIdentities, nameof(initialIdentities));
            Precondition.ParameterNotNull(releaseFunc, nameof(releaseFunc));
            this.connection = ctx;
            // The identities are copied into a new set, so duplicates collapse and the caller's
            // collection is not shared.
            this.initialIdentities = new HashSet<RdpIdentity>(initialIdentities);
            this.releaseFunction = releaseFunc;
            this.logger = logger;
        }

        public bool IsReleased { get; private set; }

        public void RemoveIdentityAndTryRelease(RdpIdentity rdpIdentity)
        {
            if (IsReleased)
            {
                return;
            }

            logger.Debug($"Removing identity {rdpIdentity} and attempting release of {connection}.");
            // Removing an identity that is not in the set does nothing, but the release check
            // still runs. With identities {A, B}, removing A leaves B pending; removing B then
            // releases the connection.
            initialIdentities.Remove(rdpIdentity);
            this.TryRelease();
        }

        public void TryRelease()
        {
            if (IsReleased)
            {
                return;
            }

            if (initialIdentities.Count != 0)
            {
                // The joined list of pending identities is built only when verbose logging is on.
                if (Logger.IsLoggable(TraceLevel.Verbose))
                {
                    logger.Debug($"Connection {connection} not ready " +
                                                 "as there are pending identities " +
                                                 $"{string.Join(",", initialIdentities)}");
                }

                return;
            }

            logger.Debug($"Connection {connection} ready");
            // The flag is set before the callback, so a call back into this object from the
            // callback returns early and cannot release twice.
            IsReleased = true;
            releaseFunction.onCompletion();
        }
    }
}
