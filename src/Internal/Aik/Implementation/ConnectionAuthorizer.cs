/*
 * Authorizes an RdpIdentity over one connection by sending an authorize request, decoding the
 * reply and reporting through the success or failure callback. Communication errors, undecodable
 * replies and retryable error responses are retried with exponential backoff. The correlationId
 * field marks a request in flight. Authorize sets it and returns early if one is already pending,
 * while OnResponse and Cancel take and clear it under the mutex, so a response that arrives after
 * cancellation or after an earlier response is ignored. The retry runs Authorize again.
 * Deauthorize sends a separate request whose replies are discarded.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.RdpAuthorization.Implementation;
using Talrotrolp.Bravelor.Internal.Requests;

using JetBrains.Annotations;

using RequestResult = Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy.RequestResult;

namespace Talrotrolp.Bravelor.Internal.Aik.Implementation {
    internal class ConnectionAuthorizer : DisposableBase, IConnectionAuthorizer {
        /// <summary>
        /// ErrorInfo sources: RDPAUTH marks failures reported by the server, BRAVELOR marks
        /// failures found on this side.
        /// </summary>
        public const string ErrorSourceRdpAuth = "RDPAUTH";
        public const string ErrorSourceBravelor = "BRAVELOR";
        public const string ErrorCategory = "AUTH_FAILURE";

        private readonly IRequestProvider requestProvider;
        private readonly IAuthorizationMessageCodec messageCodec;
        private readonly ConnectionContext connectionContext;
        /// <summary>
        /// Owned by this authorizer and disposed in Dispose; its retry action is Authorize.
        /// </summary>
        private readonly DisposableInstance<IBackOffRetry> backOffRetry;
        private readonly RdpIdentity rdpIdentity;
        private readonly ConnectionAuthorizerSuccessCallback successCallback;
        private readonly ConnectionAuthorizerFailureCallback failureCallback;
        private readonly Logger logger;
        /// <summary>
        /// Non-null only while an authorize request is outstanding; read and written only under
        /// mutex.
        /// </summary>
        private CorrelationID correlationId;
        private readonly object mutex = new object();

        public ConnectionAuthorizer(IRequestProvider requestProvider, IAuthorizationMessageCodec codec, ConnectionContext connection,
                                    IBackOffRetryFactory retryFactory, RdpIdentity identity, ConnectionAuthorizerSuccessCallback successCallback,
                                    ConnectionAuthorizerFailureCallback failureCallback, LoggerCreator loggerCreator) {
            Precondition.ParameterNotNull(requestProvider, "requestProvider");
            Precondition.ParameterNotNull(codec, "codec");
            Precondition.ParameterNotNull(connection, "connection");
            Precondition.ParameterNotNull(retryFactory, "retryFactory");
            Precondition.ParameterNotNull(identity, "identity");
            Precondition.ParameterNotNull(successCallback, "successCallback");
            Precondition.ParameterNotNull(failureCallback, "failureCallback");
            this.requestProvider = requestProvider;
            messageCodec = codec;
            connectionContext = connection;
            rdpIdentity = identity;
            this.successCallback = successCallback;
            this.failureCallback = failureCallback;

            // The logger name embeds the identity and the connection, so log lines from different
            // authorizers can be told apart.
            var loggerName = $"{nameof(ConnectionAuthorizer)}.<{rdpIdentity}><{connectionContext}>";
            logger = loggerCreator.Create(loggerName);

            var subLogCreator = loggerCreator.NewForSubComponents(loggerName);
            // Authorize is the retry action, so a scheduled retry sends a fresh request with a new
            // correlation id.
            backOffRetry = retryFactory.CreateInstance(this.Authorize, subLogCreator);
        }

        /// <summary>
        /// If encoding fails, the failure callback gets SEND_FAILURE with a null guid, and nothing
        /// is sent.
        /// </summary>
        public void Authorize() {
            lock (mutex) {
                // A request is already in flight, so repeated calls do not send a second one.
                if (correlationId != null) {
                    return;
                }

                correlationId = new CorrelationID();
                logger.Verbose("Authorizing with cid = {0}", correlationId);
                MessageProlog prolog;
                ByteBufferOutputStream payload;
                try {
                    messageCodec.EncodeAuthorizeRequest(rdpIdentity, out prolog, out payload);
                } catch (EncodingErrorException e) {
                    logger.Debug("Failed to encode authorization request", e);
                    FailAuthorize(RequestResult.SEND_FAILURE, CreateErrorInfo(ErrorSourceBravelor, "Failed to encode request."), null);
                    return;
                }

                // Every result for this request is routed to OnResponse.
                IResponseHandler responseHandler =
                    new DelegateResponseHandler((result, messageProlog, buffer, guid) =>
                                                    OnResponse(result, messageProlog, buffer, guid));
                requestProvider.SendForceRequest(responseHandler, prolog, payload, correlationId, connectionContext);
            }
        }

        /// <summary>
        /// Stops any pending retry timer first, so that a retry cannot resend after the id has been
        /// cleared.
        /// </summary>
        public void Cancel() {
            logger.Verbose("Cancelling authorize request");
            backOffRetry.Instance.Cancel();
            CorrelationID cid = GetAndResetCorrelationId();
            // No request is outstanding, so there is nothing to cancel with the request provider.
            if (cid == null) {
                return;
            }
            requestProvider.CorrelationCanceler().Cancel(new List<CorrelationID> {cid}, null);
        }

        /// <summary>
        /// Does not touch correlationId, so it does not interfere with an outstanding authorize
        /// request. An encoding failure is only logged and gets no callback.
        /// </summary>
        public void Deauthorize() {
            logger.Verbose("Deauthorizing");
            MessageProlog prolog;
            ByteBufferOutputStream payload;
            try {
                messageCodec.EncodeDeauthorizeRequest(rdpIdentity, out prolog, out payload);
            } catch (EncodingErrorException e) {
                logger.Verbose("Failed to encode deauthorize request", e);
                return;
            }

            // The empty handler drops every result for the deauthorize request.
            IResponseHandler responseHandler = new DelegateResponseHandler((result, messageProlog, buffer, guid) => { });
            requestProvider.SendForceRequest(responseHandler, prolog, payload, new CorrelationID(), connectionContext);
        }

        protected override void Dispose(bool isDisposing) {
            backOffRetry.Dispose();
            base.Dispose(isDisposing);
        }

        /// <summary>
        /// Failures found on this side always use code -1 and the fixed AUTH_FAILURE category.
        /// </summary>
        private static ErrorInfo CreateErrorInfo(string source, string message) {
            var response = new ErrorInfo();
            response.setCode(-1);
            response.setSource(source);
            response.setCategory(ErrorCategory);
            response.setMessage(message);
            return response;
        }

        /// <summary>
        /// Server errors keep the server's code and message and are tagged with the RDPAUTH source.
        /// </summary>
        private static ErrorInfo CreateErrorInfo(Error error) {
            var response = new ErrorInfo();
            response.setCode(error.code);
            response.setSource(ErrorSourceRdpAuth);
            response.setCategory(ErrorCategory);
            response.setMessage(error.message);
            return response;
        }

        /// <summary>
        /// The id is cleared before the result is handled, so a retry scheduled here can later pass
        /// Authorize's pending check. For example, ERROR_COMM clears the id, Retry schedules a
        /// timer, and after 2 seconds Authorize sends again with a new id.
        /// </summary>
        private void OnResponse([NotNull] RequestResult result, [NotNull] MessageProlog prolog, [NotNull] ByteBuffer payload, [NotNull] RequestGuid guid) {
            if (GetAndResetCorrelationId() == null) {
                logger.Debug("Ignoring response. No outstanding requests.");
                return;
            }

            logger.Debug("Received response {0}.", result);
            switch (result) {
            case RequestResult.FINAL_RESPONSE:
                ProcessResponse(result, payload, guid);
                break;
            case RequestResult.PARTIAL_RESPONSE:
                FailAuthorize(result, CreateErrorInfo(ErrorSourceRdpAuth, "Received unexpected partial response"), guid);
                break;
            case RequestResult.ERROR_COMM:
                Retry(result, "Request timed out in the backend", guid);
                break;
            // Only logged; the id is already cleared, so this attempt ends without a callback.
            case RequestResult.IO_ERROR:
                logger.Debug("Ignoring IO_Error.");
                break;
            // These results are logged as errors and give no callback.
            case RequestResult.TIMEOUT:
            case RequestResult.AUTH_FAILURE:
                logger.Error("Received unexpected response {0}.", result);
                break;
            case RequestResult.SEND_FAILURE:
                FailAuthorize(result, CreateErrorInfo(ErrorSourceBravelor, "Failed to send request probably due to message exceeding the limit"), guid);
                break;
            // Any other enum value throws on the thread that delivers the response.
            default:
                throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }

        /// <summary>
        /// Success or AlreadyScheduled counts as retrying. Any other status becomes a failure; for
        /// example, the reason "Request timed out in the backend" becomes "Request timed out in the
        /// backend. Retry failed."
        /// </summary>
        private void Retry(RequestResult result, string reason, RequestGuid guid) {
            ScheduleStatus status = backOffRetry.Instance.Schedule();
            if (status == ScheduleStatus.Success || status == ScheduleStatus.AlreadyScheduled) {
                logger.Info("{0}. Retrying.", reason);
                return;
            }
            FailAuthorize(result, CreateErrorInfo(ErrorSourceRdpAuth, reason + ". Retry failed."), guid);
        }

        private void FailAuthorize(RequestResult result, ErrorInfo errorInfo, RequestGuid guid) {
            logger.Warning("{0} Failed to authorize identity due to {1}", result, errorInfo);
            failureCallback.Invoke(result, errorInfo, guid);
        }

        /// <summary>
        /// SUCCESS hands the privileges to the success callback. REJECTED reports the server's
        /// reason, or a default text when the reason is null. Other statuses are only logged.
        /// </summary>
        private void ProcessAuthorizeResponse(RequestResult result, AuthorizeResponse authorizeResponse, RequestGuid guid) {
            switch (authorizeResponse.status) {
            case AuthorizationStatus.SUCCESS:
                logger.Info("Authorization success.");
                successCallback.Invoke(authorizeResponse.privileges, guid);
                break;
            case AuthorizationStatus.REJECTED:
                FailAuthorize(result,
                              CreateErrorInfo(ErrorSourceRdpAuth,
                                              authorizeResponse.reason ?? "Rejected: Unknown error"), guid);
                break;
            default:
                logger.Error("Unexpected response: {0}", authorizeResponse);
                break;
            }
        }

        /// <summary>
        /// A decode failure and a retryable server error both retry. A non-retryable error fails
        /// with the server's code. Any other response choice is only logged.
        /// </summary>
        private void ProcessResponse(RequestResult result, [NotNull] ByteBuffer payload, RequestGuid guid) {
            Response response;
            try {
                response = messageCodec.DecodeResponse(payload);
            } catch (EncodingErrorException e) {
                Retry(result, $"Failed to decode response. {e}", guid);
                return;
            }

            if (response.IsErrorResponse()) {
                Error error = response.errorResponse;
                if (error.retryable) {
                    Retry(result, error.message, guid);
                    return;
                }
                FailAuthorize(result, CreateErrorInfo(error), guid);
            } else if (response.IsAuthorizeResponse()) {
                ProcessAuthorizeResponse(result, response.authorizeResponse, guid);
            } else {
                logger.Error("Unexpected response selection: {0}", response);
            }
        }

        /// <summary>
        /// Takes and clears the id in one locked step, so only one of OnResponse and Cancel sees a
        /// given id.
        /// </summary>
        private CorrelationID GetAndResetCorrelationId() {
            lock (mutex) {
                CorrelationID cid = correlationId;
                correlationId = null;
                return cid;
            }
        }
    }
}
