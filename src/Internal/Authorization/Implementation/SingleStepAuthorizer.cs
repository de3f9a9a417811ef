/*
 * Runs a whole authorization in one call: it makes sure the auth service is open, obtains a token
 * and sends the authorization request, then reports one final status. Authorize checks the
 * options, then either continues at once, when the service is already open, or opens it
 * asynchronously and resumes in GenerateTokenAfterOpeningAuthService. GenerateToken uses a
 * supplied token directly or asks the token generator, whose callback leads to SendAuthRequest.
 * Early outcomes such as invalid options, a failed open, a failed token or a failed send are
 * queued through DispatchCallback on the event dispatcher. The authorization manager's success and
 * failure callbacks call the completion callback directly. Exceptions thrown by the collaborators
 * are logged and turned into statuses.
 */
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates;
using Talrotrolp.Bravelor.Internal.Requests;
using System;
using System.Net;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal class SingleStepAuthorizer : ISingleStepAuthorizer
    {
        /// <summary>
        /// One name is used both to look the service up and to open it, so a lookup after a
        /// successful open finds the same service.
        /// </summary>
        public const string AuthService = "//jaltetra/apiauth";

        public SingleStepAuthorizer(
            TokenGeneratorIntf tokenGenerator,
            IServiceManager serviceManager,
            IAuthorizationManager authorizationManager,
            IEventDispatcher eventDispatcher,
            LoggerCreator loggerCreator)
        {
            Precondition.ParameterNotNull(tokenGenerator, nameof(tokenGenerator));
            Precondition.ParameterNotNull(serviceManager, nameof(serviceManager));
            // eventDispatcher and loggerCreator are not checked; loggerCreator is used
            // immediately, and eventDispatcher is first used on the first dispatched callback.
            Precondition.ParameterNotNull(authorizationManager, nameof(authorizationManager));

            this.tokenGenerator = tokenGenerator;
            this.serviceManager = serviceManager;
            this.authorizationManager = authorizationManager;
            this.eventDispatcher = eventDispatcher;
            logger = loggerCreator.Create(nameof(SingleStepAuthorizer));
        }

        public void Authorize(UserHandleImpl identity, CorrelationID correlationId, AuthOptions authOptions, IPAddress ipAddressHint, SingleStepAuthCompletionCallback completionCb)
        {
            Precondition.ParameterNotNull(identity, nameof(identity));
            Precondition.ParameterNotNull(correlationId, nameof(correlationId));
            Precondition.ParameterNotNull(authOptions, nameof(authOptions));
            Precondition.ParameterNotNull(completionCb, nameof(completionCb));

            // Options of type None are rejected before any service lookup or open, and the status
            // is still delivered through the dispatcher.
            if (authOptions.AuthOptionsType == AuthOptionsType.None)
            {
                DispatchCallback(completionCb, SingleStepAuthStatus.InvalidAuthOptions,
                                 correlationId, identity);
                return;
            }

            ServiceImpl authService = GetAuthService();
            // A non-null service means it is already open, so the flow continues synchronously
            // without an open round trip.
            if (authService != null)
            {
                GenerateToken(identity, correlationId, authOptions, ipAddressHint, completionCb);
                return;
            }

            // open //jaltetra/apiauth service asynchronously
            ServiceOperationCompletionCallback openCb = (result, serviceImpl) =>
            {
                GenerateTokenAfterOpeningAuthService(identity, correlationId, authOptions,
                                                     ipAddressHint, result, completionCb);
            };

            serviceManager.OpenService(AuthService, correlationId, openCb);
        }

        // sync method
        private ServiceImpl GetAuthService()
        {
            return serviceManager.GetService(AuthService);
        }

        private void GenerateTokenAfterOpeningAuthService(UserHandleImpl identity, CorrelationID correlationId,
                                                          AuthOptions authOptions, IPAddress ipAddressHint, DetailedResult result, SingleStepAuthCompletionCallback completionCb)
        {
            Precondition.ParameterNotNull(identity, nameof(identity));
            Precondition.ParameterNotNull(correlationId, nameof(correlationId));
            Precondition.ParameterNotNull(authOptions, nameof(authOptions));
            Precondition.ParameterNotNull(result, nameof(result));
            Precondition.ParameterNotNull(completionCb, nameof(completionCb));

            // A failed open ends the flow with AuthServiceOpenFailure; no token is generated.
            if (result.isFailure())
            {
                DispatchCallback(completionCb, SingleStepAuthStatus.AuthServiceOpenFailure,
                                 correlationId, identity);
                return;
            }

            GenerateToken(identity, correlationId, authOptions, ipAddressHint, completionCb);
        }

        private void GenerateToken(UserHandleImpl identity, CorrelationID correlationId,
                                   AuthOptions authOptions, IPAddress ipAddressHint, SingleStepAuthCompletionCallback completionCb)
        {
            Precondition.ParameterNotNull(identity, nameof(identity));
            Precondition.ParameterNotNull(correlationId, nameof(correlationId));
            Precondition.ParameterNotNull(authOptions, nameof(authOptions));
            Precondition.ParameterNotNull(completionCb, nameof(completionCb));

            // An identity that is already authorized gets AlreadyAuthorized and no request is
            // sent.
            if (identity.IsAuthorized())
            {
                DispatchCallback(completionCb, SingleStepAuthStatus.AlreadyAuthorized,
                                 correlationId, identity);
                return;
            }

            if (authOptions.AuthOptionsType == AuthOptionsType.Token)
            {
                // A Token option with a null Token throws from here and is not reported through
                // the callback.
                Precondition.ParameterNotNull(authOptions.Token, nameof(authOptions.Token));
                // token is already available; send auth request
                SendAuthRequest(identity, correlationId, authOptions.Token.TokenString, completionCb);
                return;
            }

            // token needs to be generated
            try
            {
                // generate token
                TokenCompletionCallback tokenCb =
                    (cid, tokenStatus, tokenValue, guid) =>
                    {
                        // send auth request
                        SendAuthRequestAfterTokenGeneration(identity, correlationId, tokenStatus,
                                                            tokenValue, completionCb, guid);
                    };

                tokenGenerator.GenerateToken(correlationId, null, authOptions, ipAddressHint, tokenCb);
            }
            catch (Exception e)
            {
                logger.Error("Failed to generate token.", e);
                DispatchCallback(completionCb, SingleStepAuthStatus.TokenGenerationFailure, correlationId, identity);
            }
        }

        // this is all sync code
        private RequestImpl CreateAuthRequest(string token)
        {
            Precondition.ParameterNotNull(token, nameof(token));

            // Looks the service up again, so by now it must be open; a null service or a null
            // token throws, and SendAuthRequest reports that as AuthRequestCreationFailure.
            Request request = GetAuthService().CreateAuthorizationRequest();
            request.Set(TokenName, token);
            return (RequestImpl)request;
        }

        private void SendAuthRequestAfterTokenGeneration(
            UserHandleImpl identity,
            CorrelationID correlationId,
            TokenStatus tokenStatus,
            string token,
            SingleStepAuthCompletionCallback completionCb,
            RequestGuid guid)
        {
            Precondition.ParameterNotNull(identity, nameof(identity));
            Precondition.ParameterNotNull(correlationId, nameof(correlationId));
            Precondition.ParameterNotNull(completionCb, nameof(completionCb));

            if (tokenStatus == TokenStatus.Failure)
            {
                // The generator's guid goes to the caller along with the failure status.
                DispatchCallback(completionCb, SingleStepAuthStatus.TokenGenerationFailure,
                                 correlationId, identity, guid);
                return;
            }

            SendAuthRequest(identity, correlationId, token, completionCb);
        }

        private void SendAuthRequest(UserHandleImpl identity, CorrelationID correlationId,
            string token, SingleStepAuthCompletionCallback completionCb)
        {
            Precondition.ParameterNotNull(identity, nameof(identity));
            Precondition.ParameterNotNull(correlationId, nameof(correlationId));
            Precondition.ParameterNotNull(completionCb, nameof(completionCb));

            // create auth request
            RequestImpl authReq = null;
            try
            {
                authReq = CreateAuthRequest(token);
            }
            catch (Exception e)
            {
                logger.Error("Failed to create auth request", e);
                DispatchCallback(completionCb, SingleStepAuthStatus.AuthRequestCreationFailure,
                                 correlationId, identity);
                return;
            }

            // These adapters map the manager's outcome onto the single completion callback:
            // success carries a null guid, failure carries the manager's guid.
            AuthorizationSuccessCallback successCb = (cid, ident) =>
            {
                completionCb(SingleStepAuthStatus.AuthSuccess, cid, ident, null);
            };

            AuthorizationFailureCallback failureCb = (cid, ident, failureGuid) =>
            {
                completionCb(SingleStepAuthStatus.AuthFailure, cid, ident, failureGuid);
            };

            try
            {
                // send auth request
                authorizationManager.SendAuthorizationRequest(authReq, identity, correlationId, successCb, failureCb, null);
            }
            catch (Exception e)
            {
                logger.Error("Failed to send auth request.", e);
                DispatchCallback(completionCb, SingleStepAuthStatus.AuthFailure,
                                 correlationId, identity);
            }
        }

        /// <summary>
        /// Queues the completion callback as a job instead of calling it inline, so Authorize's
        /// caller does not receive these results on its own stack. If dispatching fails, the error
        /// is logged and rethrown, since the callback cannot be delivered any other way.
        /// </summary>
        private void DispatchCallback(SingleStepAuthCompletionCallback completionCb,
                                      SingleStepAuthStatus status, CorrelationID correlationId,
                                      UserHandleImpl identity, RequestGuid guid = null)
        {
            try
            {
                eventDispatcher.dispatch(new EventDispatcherJob(() =>
                {
                    completionCb(status, correlationId, identity, guid);
                }));
            }
            catch (Exception e)
            {
                logger.Error("Failed to dispatch a job.", e);
                throw;
            }
        }

        /// <summary>
        /// The element name under which the token string is set on the authorization request.
        /// </summary>
        private static readonly Name TokenName = Name.GetName("token");

        private readonly Logger logger;
        private readonly TokenGeneratorIntf tokenGenerator;
        private readonly IServiceManager serviceManager;
        private readonly IAuthorizationManager authorizationManager;
        private readonly IEventDispatcher eventDispatcher;
    }
}
