/*
 * Decodes platform responses and routes either decoded messages or error results back to the
 * requesters. Both public methods follow the same path. A status other than OK or
 * PARTIAL_RESPONSE, or a payload the codec cannot decode, goes to a local OnError handler.
 * Otherwise the decoded message goes to the caller's processor or handler. After that, a final OK
 * response is checked for entries that still lack a result. Part items use a ResultId of zero to
 * mean "already answered", and DeliverError sets that value itself so an item is reported only
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation
{
    internal class ResponseContentDecoder : IResponseContentDecoder
    {
        public ResponseContentDecoder(IEncodableCodec codec, LoggerCreator loggerCreator)
        {
            logger = loggerCreator.Create("ResponseContentDecoder");
            this.codec = codec;
        }

        /// <summary>
        /// Decodes the response received for a request for subscription.
        /// </summary>
        public void ProcessSubscriptionManagementResponse<TResponse, TResult, TResultItem>(RequestPart<TResult, TResultItem> requestPart,
            PlatformProxy.RequestResult status,
            [CanBeNull] MessageProlog prolog,
            ByteBuffer payload,
            [CanBeNull] RequestGuid guid,
            MessageProcessor<TResponse, TResult, TResultItem> processMessage)
            where TResponse : IEncodable, new()
            where TResult : class
            where TResultItem : IPartResult
        {
            // Errors are sent only to items that still have a nonzero ResultId. Those items are
            // then cleared by DeliverError.
            Action<string> OnError = error =>
            {
                Precondition.ParameterNotNull(error, nameof(error));
                DeliverError(status, requestPart, guid, error);
            };

            if (!IsSuccess(status))
            {
                var errorMessage = $"Received unexpected response: {status}";
                if (Logger.IsLoggable(System.Diagnostics.TraceLevel.Warning))
                {
                    logger.Warning("{0} for: {1}", errorMessage, LogValidData(requestPart));
                }
                OnError(errorMessage);
                return;
            }

            // A decode failure has already been logged inside DecodeResponse, so only the error
            // delivery remains.
            if (!DecodeResponse(payload, out TResponse response))
            {
                OnError("Failed to decode payload.");
                return;
            }

            processMessage(status, response, requestPart, guid);

            // Only OK is checked for unanswered items. PARTIAL_RESPONSE accepts items that still
            // have a nonzero ResultId.
            if (status == PlatformProxy.RequestResult.OK)
            {
                // The predicate matches items whose ResultId is still nonzero, meaning items that
                // processMessage left without a result. Any such item makes the final response
                // count as incomplete.
                var firstInvalid = requestPart.ResultItems.FirstOrDefault(x => IsResultItemValid(x));
                if (firstInvalid != null)
                {
                    if (Logger.IsLoggable(System.Diagnostics.TraceLevel.Warning))
                    {
                        logger.Warning("{0} {1}",
                            "Received FINAL_RESPONSE, but not all the elements in the request got a result.",
                            LogValidData(requestPart));
                    }
                    // The error goes only to the remaining nonzero items, so items that were
                    // already answered are not reported a second time.
                    OnError("Received FINAL_RESPONSE, but not all the elements in the request got a result.");
                }
            }
        }

        /// <summary>
        /// Processes the response.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys.</typeparam>
        /// <typeparam name="TValue">The type of the values.</typeparam>
        /// <param name="resultIdMap">The result identifier map.</param>
        /// <param name="resultHandler">The result handler.</param>
        /// <param name="deliverNullHandler">The deliver empty handler.</param>
        /// <param name="status">The status.</param>
        /// <param name="prolog">The prolog.</param>
        /// <param name="payload">The payload.</param>
        /// <param name="guid">The unique identifier.</param>
        public void ProcessResponse<TResponse, TKey, TValue>(
                            Dictionary<TKey, TValue> resultIdMap,
                            ResultHandler<Dictionary<TKey, TValue>, TResponse> resultHandler,
                            ContentManagers.DeliverErrorHandler<Dictionary<TKey, TValue>> deliverNullHandler,
                            PlatformProxy.RequestResult status,
                            [CanBeNull] MessageProlog prolog,
                            ByteBuffer payload,
                            [CanBeNull] RequestGuid guid)
            where TResponse : IEncodable, new()
        {
            // Clearing the map after delivering the error means the same entries are not reported
            // again by a later call that shares this map.
            Action<string> OnError = error =>
            {
                logger.Warning(error);
                deliverNullHandler(status, resultIdMap, guid, error);
                resultIdMap.Clear();
            };

            if (!IsSuccess(status))
            {
                OnError($"Request failed: {status}");
                return;
            }

            if (!DecodeResponse(payload, out TResponse response))
            {
                OnError("Failed to decode payload.");
                return;
            }

            // The handler receives the live map. Whatever entries it leaves in the map are treated
            // as unanswered by the post-check.
            resultHandler(status, resultIdMap, response, guid);

            if (!ProcessResponsePostCheck(status, resultIdMap))
            {
                OnError("Received FINAL_RESPONSE, but not all the entries in the request got a result.");
                return;
            }
        }

        /// <summary>
        /// Processes the response post check.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys.</typeparam>
        /// <typeparam name="TValue">The type of the values.</typeparam>
        /// <param name="status">The status.</param>
        /// <param name="resultIdMap">The result identifier map.</param>
        /// <returns>true if there is no error</returns>
        private static bool ProcessResponsePostCheck<TKey, TValue>(PlatformProxy.RequestResult status, IDictionary<TKey, TValue> resultIdMap)
        {
            // For example, an OK status with two entries left in the map fails the check. A
            // PARTIAL_RESPONSE with the same two entries passes.
            if (status == PlatformProxy.RequestResult.OK)
            {
                if (resultIdMap.Count > 0)
                {
                    return false;
                }
            }

            return true;
        }

        private static bool IsSuccess(PlatformProxy.RequestResult status)
        {
            return status == PlatformProxy.RequestResult.OK
                || status == PlatformProxy.RequestResult.PARTIAL_RESPONSE;
        }

        private static void DeliverError<TResult, TResultItem>(PlatformProxy.RequestResult status, RequestPart<TResult, TResultItem> part, [CanBeNull] RequestGuid guid, string error)
            where TResult : class
            where TResultItem : IPartResult
        {
            Precondition.ParameterNotNull(part, nameof(part));
            Precondition.ParameterNotNull(error, nameof(error));
            var set = Wrapper.Set<ResultIdAndResult<TResult>>();
            // Each still-open item gets the error text under its own ResultId. Its ResultId is
            // then set to zero so that later checks and error deliveries skip it.
            foreach (var validItem in part.ResultItems.Where(x => IsResultItemValid(x)))
            {
                var idAndResult = new ResultIdAndResult<TResult>(validItem.ResultId, error);
                validItem.ResultId = 0;
                set.Add(idAndResult);
            }

            // The handler is called even when the set is empty, which happens when every item had
            // already been answered.
            part.DeliverErrorHandler(status, set, guid);
        }

        private static string LogValidData<TResult, TResultItem>(RequestPart<TResult, TResultItem> part)
            where TResult : class
            where TResultItem : IPartResult
        {
            var sb = new System.Text.StringBuilder();
            // Only items that still have a nonzero ResultId are listed, one per line and each
            // prefixed by ">>>".
            foreach (var validItem in part.ResultItems.Where(x => IsResultItemValid(x)))
            {
                sb.Append("\n>>> " + validItem.GetDataString());
            }

            return sb.ToString();
        }

        private static bool IsResultItemValid(IPartResult item)
        {
            return item.ResultId != 0;
        }

        /// <summary>
        /// Only EncodingErrorException is turned into a false result that leaves the response at
        /// its default value. Any other exception from the codec reaches the caller unchanged.
        /// </summary>
        private bool DecodeResponse<TResponse>(ByteBuffer payload, out TResponse response)
            where TResponse : IEncodable, new()
        {
            try
            {
                response = codec.DecodeResponse<TResponse>(payload);
                return true;
            }
            catch (EncodingErrorException e)
            {
                logger.Error(string.Empty, e);
                response = default(TResponse);
                return false;
            }
        }

        private readonly Logger logger;
        private readonly IEncodableCodec codec;
    }
}
