/*
 * Builds an IAikAuthManager from its collaborators: a connection authorizer factory, a message
 * codec, a timer event manager factory, the platform proxy, an async dispatcher, a prolog appender
 * registry and a logger creator. Create returns the manager inside a DisposableInstance wrapper
 * rather than as a bare interface.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PrologAppender;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Aik
{
    internal interface IAikAuthManagerFactory
    {
        DisposableInstance<IAikAuthManager> Create(
            IConnectionAuthorizerFactory factory,
            IAuthorizationMessageCodec codec,
            ITimerEventManagerFactory timerEventManagerFactory,
            PlatformProxy platformProxy,
            IAsyncDispatcher dispatcher,
            IPrologAppenderRegistry prologAppenderRegistry,
            LoggerCreator loggerCreator);
    }
}
