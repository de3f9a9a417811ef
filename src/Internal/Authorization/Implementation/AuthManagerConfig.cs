/*
 * Holds the collaborators an authorization manager is built from, checked once and exposed as
 * read-only properties. The first constructor fills in a default retry strategy factory and
 * delegates to the second, where the checks and assignments are done, so both paths enforce the
 * same rules.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal class AuthManagerConfig
    {
        /// <summary>
        /// Wraps timerFactory in an AuthDelayedRetryStrategyFactory, so retries default to the
        /// fixed 10 second delay capped at 10 attempts. timerFactory itself is not checked here; a
        /// null value passes through and only fails when a strategy is created.
        /// </summary>
        public AuthManagerConfig(CorrelationRegistry correlationRegistry,
                                 PlatformProxy platformProxy,
                                 UserHandleRegistry identityRegistry,
                                 IRequestProvider requestProvider,
                                 TokenGeneratorIntf tokenGenerator,
                                 IEventPublisher eventPublisher,
                                 ITimerEventManagerFactory timerFactory,
                                 bool isCompat33x) :
            this(correlationRegistry,
                 platformProxy,
                 identityRegistry,
                 requestProvider,
                 tokenGenerator,
                 eventPublisher,
                 DefaultRetryStrategyFactory(timerFactory),
                 isCompat33x)
        {
        }

        /// <summary>
        /// Every reference argument must be non-null or a precondition fails before any property is
        /// set; isCompat33x is a plain flag and needs no check.
        /// </summary>
        public AuthManagerConfig(CorrelationRegistry correlationRegistry,
                                 PlatformProxy platformProxy,
                                 UserHandleRegistry identityRegistry,
                                 IRequestProvider requestProvider,
                                 TokenGeneratorIntf tokenGenerator,
                                 IEventPublisher eventPublisher,
                                 IAuthRetryStrategyFactory retryStrategyFactory,
                                 bool isCompat33x)
        {
            Precondition.ParameterNotNull(correlationRegistry, nameof(correlationRegistry));
            Precondition.ParameterNotNull(platformProxy, nameof(platformProxy));
            Precondition.ParameterNotNull(identityRegistry, nameof(identityRegistry));
            Precondition.ParameterNotNull(requestProvider, nameof(requestProvider));
            Precondition.ParameterNotNull(tokenGenerator, nameof(tokenGenerator));
            Precondition.ParameterNotNull(eventPublisher, nameof(eventPublisher));
            Precondition.ParameterNotNull(retryStrategyFactory, nameof(retryStrategyFactory));

            CorrelationRegistry = correlationRegistry;
            PlatformProxy = platformProxy;
            IdentityRegistry = identityRegistry;
            RequestProvider = requestProvider;
            TokenGenerator = tokenGenerator;
            EventPublisher = eventPublisher;
            RetryStrategyFactory = retryStrategyFactory;
            IsCompat33x = isCompat33x;
        }

        /// <summary>
        /// The properties are get-only and set once in the constructor, so a config cannot change
        /// after it is built.
        /// </summary>
        public CorrelationRegistry CorrelationRegistry { get; }
        public PlatformProxy PlatformProxy { get; }
        public UserHandleRegistry IdentityRegistry { get; }
        public IRequestProvider RequestProvider { get; }
        public TokenGeneratorIntf TokenGenerator { get; }
        public IEventPublisher EventPublisher { get; }
        public IAuthRetryStrategyFactory RetryStrategyFactory { get; }
        public bool IsCompat33x { get; }

        /// <summary>
        /// Static so it can be called inside the constructor chaining expression, before the
        /// instance exists.
        /// </summary>
        private static IAuthRetryStrategyFactory DefaultRetryStrategyFactory(ITimerEventManagerFactory timerFactory)
        {
            return new AuthDelayedRetryStrategyFactory(timerFactory);
        }
    }
}
