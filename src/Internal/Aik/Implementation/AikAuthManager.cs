/*
 * Sets up AIK authorization once per instance. The first Start call builds an AikIdentity from the
 * given AIK and registers it as a prolog appender. It then passes the identity and the callback to
 * the RDP authorization manager. A mutex serializes Start, so concurrent callers cannot create two
 * identities.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PrologAppender;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.RdpAuthorization;

namespace Talrotrolp.Bravelor.Internal.Aik.Implementation
{
    internal class AikAuthManager : IAikAuthManager
    {
        private readonly LoggerCreator loggerCreator;
        private readonly Logger logger;
        private readonly IPrologAppenderRegistry prologAppenderRegistry;
        private readonly IRdpAuthManager rdpAuthManager;
        /// <summary>
        /// Guards isStarted and aikIdentity so the check and set in Start happen as one step.
        /// </summary>
        private readonly object mutex = new object();

        private bool isStarted;
        private AikIdentity aikIdentity;

        public AikAuthManager(IRdpAuthManager authManager, IPrologAppenderRegistry prologAppenderRegistry, LoggerCreator loggerCreator)
        {
            Precondition.ParameterNotNull(authManager, nameof(authManager));
            Precondition.ParameterNotNull(prologAppenderRegistry, nameof(prologAppenderRegistry));

            this.rdpAuthManager = authManager;
            this.prologAppenderRegistry = prologAppenderRegistry;
            this.loggerCreator = loggerCreator;
            this.logger = loggerCreator.Create(nameof(AikAuthManager));
        }

        public void Start(string providedAik, RdpAuthorizationCallback callback)
        {
            lock (this.mutex)
            {
                // Later calls are ignored, including their AIK and callback, and the first
                // identity stays registered.
                if (this.isStarted)
                {
                    this.logger.Debug("{0} should only be started once.", nameof(AikAuthManager));
                    return;
                }

                this.aikIdentity = new AikIdentity(providedAik, this.loggerCreator);
                // Registration, the started flag and AddIdentity all run inside the lock, so no
                // second Start can run between them.
                this.prologAppenderRegistry.RegisterPrologAppender(this.aikIdentity);
                this.isStarted = true;
                this.logger.Info("Adding aik with identity {0}", this.aikIdentity);
                this.rdpAuthManager.AddIdentity(this.aikIdentity, callback);
            }
        }
    }
}
