/*
 * Sends token-generation and token-clone requests through a request provider and turns each
 * response into a callback and, for generated tokens, an admin event. GenerateToken and CloneToken
 * record the correlation ID in a shared dictionary under one lock and then send a forced request.
 * The nested response handler of that request carries the cid, queue and callbacks back into
 * HandleGenerateTokenResponse or HandleCloneTokenResponse. Each handler first removes the cid and
 * drops the response if it was already gone. Cancel removes cids the same way and forwards only
 * the ones it actually removed to the provider's canceler.
 */
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens;
using ErrorInfo = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens.ErrorInfo;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Net;
using System.Security.Principal;
using RequestResult = Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy.RequestResult;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// One instance owns d_cidSet, and every read or write of that dictionary happens while d_lock
    /// is held, whether from callers or from response threads.
    /// </summary>
    internal class TokenGenerator : TokenGeneratorIntf, CorrelationCanceler
    {
        // Admin Events
        private static readonly Name TOKEN_GENERATION_SUCCESS =
            Name.GetName("TokenGenerationSuccess");
        private static readonly Name TOKEN_GENERATION_FAILURE =
            Name.GetName("TokenGenerationFailure");

        /// <summary>
        /// Default error source, used whenever a failure carries no ErrorInfo of its own, in both
        /// generate and clone paths.
        /// </summary>
        private const string S_SOURCE = "Session";
        /// <summary>
        /// Guards d_cidSet. In SendForcedRequest and CloneToken it is also held across the send, so
        /// registering a cid and sending for it form one step with respect to Cancel.
        /// </summary>
        private readonly object d_lock = new object();
        private Talrotrolp.Bravelor.Internal.Requests.IRequestProvider d_requestProvider;
        private IEventPublisher d_eventPublisher;

        /// <summary>
        /// Used as a set of outstanding correlation IDs: the value is always 1 and only the key
        /// matters. A key lives from the send until the first of its response or Cancel removes it.
        /// Sending twice with one cid while pending just overwrites the entry, so only the first
        /// response for it is delivered and the second is logged and dropped.
        /// </summary>
        private Dictionary<CorrelationID, int> d_cidSet;
        private Talrotrolp.Bravelor.Internal.Logging.Logger logger;

        /// <summary>
        /// Immutable pair of a correlation ID and a sequence number; ToString with seqNum 3 gives
        /// "[cid = &lt;cid&gt; seqNum = 3]".
        /// </summary>
        private class TokenSeq
        {
            private int d_seqNum;
            private CorrelationID d_cid;

            public TokenSeq(CorrelationID cid, int seqNum)
            {
                d_seqNum = seqNum;
                d_cid = cid;
            }

            public int SeqNum => d_seqNum;
            public CorrelationID CorrelationID => d_cid;

            public override string ToString()
            {
                return string.Format("[cid = {0} seqNum = {1}]", d_cid, d_seqNum);
            }
        }

        /// <summary>
        /// Starts with an empty outstanding set; nothing is sent until GenerateToken or CloneToken
        /// is called.
        /// </summary>
        public TokenGenerator(Talrotrolp.Bravelor.Internal.Requests.IRequestProvider requestProvider,
                              IEventPublisher eventPublisher,
                              LoggerCreator loggerCreator)
        {
            logger = loggerCreator.Create("TokenGenerator");
            d_requestProvider = requestProvider;
            d_eventPublisher = eventPublisher;
            d_cidSet = new Dictionary<CorrelationID, int>();
        }

        /// <summary>
        /// Registers the cid and sends while holding d_lock. The handler built here captures the
        /// cid, queue and callback, so the later response reaches HandleGenerateTokenResponse with
        /// exactly what the caller passed.
        /// </summary>
        private void SendForcedRequest(CorrelationID correlationId,
                                       Infrastructure.Messages.ApiTokens.Request request,
                                       EventQueueImpl eventQueue,
                                       TokenCompletionCallback completionCb)
        {
            lock (d_lock) {
                // The cid is registered before the send, so even a response that arrives at once
                // finds it. The indexer does not throw on a cid that is already present.
                d_cidSet[correlationId] = 1;

                // The check avoids encoding the whole request to text when verbose logging is off.
                if (Logger.IsLoggable(TraceLevel.Verbose))
                {
                    logger.Verbose("<-- send token request " +
                                PlainTextEncoderUtil.encodeToString(
                                request.generateTokenRequest()) + " " +
                                string.Format("for {0}", correlationId));
                }

                // CloneToken uses the same forced-send arguments; only the handler and request
                // differ between the two paths.
                d_requestProvider.SendForceRequest(
                                          new AnonymousResponseHandlerForToken(this,
                                                                   correlationId,
                                                                   eventQueue,
                                                                   completionCb),
                                          null,
                                          request,
                                          correlationId,
                                          MessageType.REQUEST,
                                          113u,
                                          SessionUtil.AGENT_INFO_OPTION,
                                          null,
                                          null, null, null);
            }
        }

        /// <summary>
        /// Builds the request from the auth options, the address hint and two functions that supply
        /// the current user's identity, then sends it. The caller's cid is returned unchanged, so
        /// results are matched by the ID the caller chose.
        /// </summary>
        public CorrelationID GenerateToken(CorrelationID correlationId,
                                         EventQueueImpl eventQueue,
                                         AuthOptions authOptions,
                                         IPAddress addressHint,
                                         TokenCompletionCallback completionCb)
        {
            // Binds to the current Windows user's directory object through an LDAP SID path and
            // returns the named property as a string. TokenUtil receives the function and decides
            // which properties, if any, to read.
            string GetActiveDirectoryProperty(string propertyName)
            {
                var identity = WindowsIdentity.GetCurrent();
                DirectoryEntry directoryEntryFromSid = new DirectoryEntry(
                                                    "LDAP://<SID=" + identity.User.Value + ">"
                                                    );
                return directoryEntryFromSid.Properties[propertyName].Value.ToString();
            }

            logger.Verbose("Requested to generate token for : {0}",
                           correlationId);
            // The identity functions are passed as delegates, so they run only if
            // TokenUtil.CreateTokenRequest calls them.
            Infrastructure.Messages.ApiTokens.Request request = TokenUtil.CreateTokenRequest(
                                                authOptions,
                                                addressHint,
                                                WindowsIdentityGetDomainUsername,
                                                GetActiveDirectoryProperty);

            SendForcedRequest(correlationId, request, eventQueue, completionCb);
            return correlationId;
        }

        /// <summary>
        /// Builds a request for numTokens copies of baseToken and sends it the same way
        /// SendForcedRequest does. The result reaches tokenHandler through OnTokensCloned or
        /// OnError, not through an event queue.
        /// </summary>
        public CorrelationID CloneToken(String baseToken,
                                        int numTokens,
                                        CorrelationID correlationId,
                                        ICloneHandler tokenHandler)
        {
            logger.Verbose(
                "Requested to clone token for {0}",
                correlationId);
            // makeCloneTokenRequest switches the request to its clone variant before
            // cloneTokenRequest() is used to fill in the original token and the copy count.
            Infrastructure.Messages.ApiTokens.Request request = new Infrastructure.Messages.ApiTokens.Request();
            request.makeCloneTokenRequest();
            CloneTokenRequest cloneRequest = request.cloneTokenRequest();
            cloneRequest.setOriginal(baseToken);
            cloneRequest.setNumCopies(numTokens);
            lock (d_lock)
            {
                d_cidSet[correlationId] = 1;

                if (Logger.IsLoggable(TraceLevel.Verbose))
                {
                    logger.Verbose("<-- clone token request " +
                                PlainTextEncoderUtil.encodeToString(cloneRequest) + " " +
                                string.Format("for {0}", correlationId));
                }

                d_requestProvider.SendForceRequest(new AnonymousResponseHandlerForCloneToken(this, correlationId, tokenHandler),
                                                   null,
                                                   request,
                                                   correlationId,
                                                   MessageType.REQUEST,
                                                   113u,
                                                   SessionUtil.AGENT_INFO_OPTION,
                                                   null,
                                                   null, null, null);
                // Returning inside the lock block still releases d_lock on exit.
                return correlationId;
            }
        }

        /// <summary>
        /// Cancels one clone by reusing the general Cancel with no message options.
        /// </summary>
        public void CancelCloneToken(CorrelationID cid)
        {
            List<CorrelationID> cids = new List<CorrelationID>() { cid };
            Cancel(cids, null);
        }

        /// <summary>
        /// Removes cids under the lock, then forwards them after releasing it. For example, with
        /// [A, B] where only A is pending, A is removed and only [A] goes to the canceler. An empty
        /// list forwards an empty list. A later response for A then takes the "not in the cidSet"
        /// branch and is dropped.
        /// </summary>
        public void Cancel(IList<CorrelationID> correlators,
                                IList<MessageOption> userOptionsList)
        {
            IList<CorrelationID> cidsList = new List<CorrelationID>();
            lock (d_lock)
            {
                foreach (var cid in correlators)
                {
                    if (d_cidSet.Remove(cid))
                    {
                        cidsList.Add(cid);
                    }
                }
            }

            // Runs after d_lock is released, so the provider's canceler is called without this
            // generator's lock held.
            d_requestProvider.CorrelationCanceler().Cancel(cidsList, userOptionsList);
        }

        /// <summary>
        /// Under d_lock it removes the cid, turns the result into either an error text or a decoded
        /// Response, and builds a single event. After the lock it calls the completion callback and
        /// then delivers that event.
        /// </summary>
        private void HandleGenerateTokenResponse(RequestResult result,
                                                 MessageProlog prolog,
                                                 ByteBuffer payload,
                                                 CorrelationID correlationId,
                                                 RequestGuid requestGuid,
                                                 EventQueueImpl eventQueue,
                                                 TokenCompletionCallback completionCb)
        {
            logger.Verbose(" --> Token response for cid: {0}, requestId: {1}",
                           correlationId, requestGuid);
            EventImpl eventImpl = null;
            Trace.Assert(correlationId != null);

            // Stays Failure with tokenStr null unless the success branch below finds a token.
            TokenStatus tokenStatus = TokenStatus.Failure; // default
            string tokenStr = null;

            lock (d_lock)
            {
                // Removing the cid claims the request. Whichever of this handler or Cancel removes
                // it first wins, and the other sees it missing.
                if (!d_cidSet.Remove(correlationId))
                {
                    logger.Info("Cid: {0}, not in the cidSet, maybe cancelled, RequestId: {1}",
                                correlationId, requestGuid);
                    return;
                }
                Response response = new Response();
                string error = null;
                // ERROR_COMM and IO_ERROR set fixed messages without reading the payload.
                // FINAL_RESPONSE and PARTIAL_RESPONSE decode it. Other results leave both error
                // and eventImpl unset.
                switch (result)
                {
                case RequestResult.ERROR_COMM:
                    error = "Failed: Most likely due to Timeout at backend";
                    break;
                case RequestResult.IO_ERROR:
                    error = "Failed: Most likely due to connection down";
                    break;
                case RequestResult.TIMEOUT:
                case RequestResult.AUTH_FAILURE:
                    JaltetraAssert.Fail();
                    break;
                case RequestResult.FINAL_RESPONSE:
                case RequestResult.PARTIAL_RESPONSE:
                    ByteBufferInputStream bufferStream =
                        new ByteBufferInputStream(payload);

                    try
                    {
                        // Decodes the BER payload into response. An IOException becomes the
                        // decode-failure message, which is then reported like a transport error.
                        BerDecoderUtil.Decode(bufferStream, response);
                    }
                    catch (IOException e)
                    {
                        error = "Failed to decode generate token response";

                        logger.Warning("{0}, Cid: {1}, RequestId: {2}", error,
                                       correlationId, requestGuid,  e);
                    }
                    break;
                default:
                    break;
                }
                // Transport or decode failures build an event with source "Session", code 1016,
                // category "IO_ERROR", the error text as message and no subcategory. For example,
                // IO_ERROR yields the message "Failed: Most likely due to connection down".
                if (error != null)
                {
                    logger.Info("Failed to generate token: {0}, CorrelationId: {1}, RequestId: {2}",
                               error, correlationId, requestGuid);

                     eventImpl = AdminEventsUtil.CreateTokenStatusEvent(GetAdminSchema(),
                             TOKEN_GENERATION_FAILURE,
                             S_SOURCE,
                             1016,
                             "IO_ERROR",
                             error,
                             null,
                             correlationId, requestGuid);
                }
                else
                {
                    if (Logger.IsLoggable(TraceLevel.Verbose))
                    {
                        logger.Verbose(" --> received token response " +
                                        $" for Cid: {correlationId}, RequestId: {requestGuid}, " +
                                        PlainTextEncoderUtil.encodeToString(
                                        response));
                    }

                    GenerateTokenResponse genTokenResponse =
                                                        response.generateTokenResponse();

                    // The response counts as valid only when it has a generate-token part that
                    // holds a token. Anything else is a failure whose default fields are replaced
                    // by ErrorInfo when that is present.
                    if (genTokenResponse == null || !genTokenResponse.isTokenValue())
                    {
                        int errorCode = 1016;
                        string errorSource = S_SOURCE;
                        string errorCategory = "UNCLASSIFIED";
                        string errorSubcategory = null;
                        string errorMessage = "Invalid GenerateTokenResponse";

                        // A response holding ErrorInfo supplies all five fields. A null
                        // GenerateTokenResponse keeps 1016, "Session", "UNCLASSIFIED", no
                        // subcategory and "Invalid GenerateTokenResponse".
                        if (null != genTokenResponse &&
                            genTokenResponse.isErrorInfoValue())
                        {
                            ErrorInfo errorInfo = genTokenResponse.errorInfo();
                            errorCode = errorInfo.code();
                            errorSource = errorInfo.source();
                            errorCategory = errorInfo.category();
                            errorSubcategory = errorInfo.subcategory();
                            errorMessage = errorInfo.message();
                        }

                        logger.Info("Failed to generate token: {0}, CorrelationId: {1}, RequestId: {2}",
                                    errorMessage, correlationId, requestGuid);

                        eventImpl = AdminEventsUtil.CreateTokenStatusEvent(
                                            GetAdminSchema(),
                                            TOKEN_GENERATION_FAILURE,
                                            errorSource,
                                            errorCode,
                                            errorCategory,
                                            errorMessage,
                                            errorSubcategory,
                                            correlationId, requestGuid);
                    }
                    else
                    {
                        // This is the only branch that sets Success and a non-null token string
                        // for the callback.
                        tokenStatus = TokenStatus.Success;
                        tokenStr = genTokenResponse.token();

                        eventImpl = AdminEventsUtil.CreateTokenStatusEvent(
                                            GetAdminSchema(),
                                            TOKEN_GENERATION_SUCCESS,
                                            tokenStr,
                                            correlationId, requestGuid);
                    }
                }
            }

            // eventImpl stays null only when TIMEOUT or AUTH_FAILURE reach JaltetraAssert.Fail, or on
            // an unhandled result; in those cases neither the callback nor an event is raised,
            // although the cid has already been removed.
            if (eventImpl != null)
            {
                // The callback runs before the event is delivered, and both run outside d_lock, so
                // code they call into does not hold this generator's lock.
                completionCb(correlationId,
                             tokenStatus,
                             tokenStr,
                             requestGuid
                             );

                ProcessEvent(eventImpl, eventQueue);
            }
        }

        /// <summary>
        /// Only the cid removal happens under d_lock. Decoding and the calls to cloneHandler run
        /// after the lock is released, and no admin event is raised on this path.
        /// </summary>
        private void HandleCloneTokenResponse(RequestResult result,
                                              MessageProlog prolog,
                                              ByteBuffer payload,
                                              CorrelationID correlationId,
                                              RequestGuid requestGuid,
                                              ICloneHandler cloneHandler)
        {
            logger.Verbose(" --> clone token response for cid: {0}, requestId: {1}",
                correlationId, requestGuid);
            Trace.Assert(correlationId != null);

            lock (d_lock)
            {
                if (!d_cidSet.Remove(correlationId))
                {
                    logger.Info(
                        "Cid: {0}, not in the cidSet, maybe cancelled, RequestId: {1}",
                        correlationId, requestGuid);
                    return;
                }
            }
            Response response = new Response();
            string error = null;
            // Results are mapped as in the generate path, but there is no default branch. A result
            // matched by no case leaves error null and sends the undecoded Response on to the
            // validity check below.
            switch (result)
            {
                case RequestResult.ERROR_COMM:
                    error = "Failed: Most likely due to Timeout at backend";
                    break;
                case RequestResult.IO_ERROR:
                    error = "Failed: Most likely due to connection down";
                    break;
                case RequestResult.TIMEOUT:
                case RequestResult.AUTH_FAILURE:
                    {
                        JaltetraAssert.Fail();
                    }
                    break;
                case RequestResult.FINAL_RESPONSE:
                case RequestResult.PARTIAL_RESPONSE:
                    {
                        ByteBufferInputStream bufferStream =
                           new ByteBufferInputStream(payload);

                        try
                        {
                            BerDecoderUtil.Decode(bufferStream, response);
                        }
                        catch (IOException e)
                        {
                            error = "Failed to decode clone token response";
                            logger.Warning(error, e);
                        }
                    }
                    break;
            }
            // Transport or decode failures call OnError with code 1016, the error text, source
            // "Session", category "IO_ERROR" and no subcategory. Note that the argument order here
            // is code, message, source, category, subcategory.
            if (error != null)
            {
                cloneHandler.OnError(correlationId, requestGuid,
                                     1016,
                                     error,
                                     S_SOURCE,
                                     "IO_ERROR",
                                     null);
            }
            else
            {
                if (Logger.IsLoggable(TraceLevel.Verbose))
                {
                    logger.Verbose(" --> clone token response " +
                            $" for Cid: {correlationId}, RequestId: {requestGuid}, " +
                                   PlainTextEncoderUtil.encodeToString(response));
                }

                CloneTokenResponse cloneTokenResponse = response.cloneTokenResponse();

                // The same fallback as the generate path applies: ErrorInfo fields when present,
                // otherwise 1016, "Session", "UNCLASSIFIED" and "Invalid CloneTokenResponse".
                if (cloneTokenResponse == null || !cloneTokenResponse.isTokenValue())
                {
                    int errorCode = 1016;
                    string errorSource = S_SOURCE;
                    string errorCategory = "UNCLASSIFIED";
                    string errorSubcategory = null;
                    string errorMessage = "Invalid CloneTokenResponse";

                    if (null != cloneTokenResponse &&
                        cloneTokenResponse.isErrorInfoValue())
                    {
                        ErrorInfo errorInfo = cloneTokenResponse.errorInfo();
                        errorCode = errorInfo.code();
                        errorSource = errorInfo.source();
                        errorCategory = errorInfo.category();
                        errorSubcategory = errorInfo.subcategory();
                        errorMessage = errorInfo.message();
                    }

                    cloneHandler.OnError(correlationId, requestGuid, errorCode,
                                         errorMessage, errorSource, errorCategory, errorSubcategory);
                }
                else
                {
                    // The token from the response is passed to the handler as returned.
                    cloneHandler.OnTokensCloned(correlationId, requestGuid, cloneTokenResponse.token());
                }
            }
        }

        /// <summary>
        /// Looks up the admin service schema on every call; both success and failure events are
        /// built against it.
        /// </summary>
        private static SchemaImpl GetAdminSchema()
        {
            return AdminEventsUtil.AdminServiceDefinition().Schema();
        }

        /// <summary>
        /// Puts the event on the caller's queue when one was given. With a null queue it goes
        /// through the event publisher instead.
        /// </summary>
        private void ProcessEvent(EventImpl eventImpl, EventQueueImpl queue)
        {
            if (null != queue)
            {
                queue.PutEvent(eventImpl);
            }
            else
            {
                // Publish to all queues
                d_eventPublisher.PublishEvent(eventImpl);
            }
        }

        internal static void WindowsIdentityGetDomainUsername(out string domain, out string username)
        {
            // The logon's DOMAIN\\user as Windows gives it; Environment gives the same parts on
            // every platform, where WindowsIdentity throws PlatformNotSupportedException.
            domain = Environment.UserDomainName;
            username = Environment.UserName;
        }

        /// <summary>
        /// Captures the generator, cid, queue and callback at send time. OnResponse adds the
        /// provider's result, prolog, payload and request guid and forwards everything to
        /// HandleGenerateTokenResponse.
        /// </summary>
        private class AnonymousResponseHandlerForToken : IResponseHandler
        {
            private TokenGenerator d_instance;
            private EventQueueImpl d_eventQueue;
            private CorrelationID d_cid;
            private TokenCompletionCallback d_completionCb;

            public AnonymousResponseHandlerForToken(
                                          TokenGenerator instance,
                                          CorrelationID cid,
                                          EventQueueImpl eventQueue,
                                          TokenCompletionCallback completionCb)
            {
                d_instance = instance;
                d_cid = cid;
                d_eventQueue = eventQueue;
                d_completionCb = completionCb;
            }
            public void OnResponse(RequestResult result,
                                   MessageProlog prolog,
                                   ByteBuffer payload,
                                   RequestGuid guid)
            {
                d_instance.HandleGenerateTokenResponse(result,
                                                   prolog,
                                                   payload,
                                                   d_cid,
                                                   guid,
                                                   d_eventQueue,
                                                   d_completionCb);
            }
        }
        /// <summary>
        /// The clone counterpart: it holds the cid and the ICloneHandler from CloneToken and
        /// forwards each response to HandleCloneTokenResponse.
        /// </summary>
        private class AnonymousResponseHandlerForCloneToken : IResponseHandler
        {
            private TokenGenerator d_instance;
            private CorrelationID d_cid;
            private ICloneHandler d_cloneHandler;

            public AnonymousResponseHandlerForCloneToken(TokenGenerator instance,
                                          CorrelationID cid,
                                          ICloneHandler cloneHandler)
            {
                d_instance = instance;
                d_cid = cid;
                d_cloneHandler = cloneHandler;
            }

            public void OnResponse(RequestResult result,
                                   Talrotrolp.Bravelor.Internal.Infrastructure.Messages.MessageProlog prolog,
                                   Talrotrolp.Bravelor.Internal.Infrastructure.Io.ByteBuffer payload,
                                   RequestGuid guid)
            {
                d_instance.HandleCloneTokenResponse(result,
                                                   prolog,
                                                   payload,
                                                   d_cid,
                                                   guid,
                                                   d_cloneHandler);
            }
        }
    }
}
