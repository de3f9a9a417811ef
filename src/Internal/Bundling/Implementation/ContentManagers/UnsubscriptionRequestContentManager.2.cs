/*
 * Collects pending unsubscriptions keyed by subscription handle and, when EncodeRequests runs,
 * bundles them into one or more UNSUBSCRIPTION_REQUEST messages, starting a new message whenever
 * RequestSplitter says the current one is full. Each encoded message carries a response handler
 * bound to its own handle-to-result-id map, so responses and errors can be reported per result id
 * through RaiseOnResultEvent. Entries rejected for size, and chunks that fail to encode, are
 * gathered as bundle errors and passed to HandleBundleErrors. Include and EncodeRequests share the
 * pending map under a single lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using static Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
    /// <exception cref="EncodingErrorException">
    /// An exception has occurred in <see cref="RequestContentEncoder"/>
    /// </exception>
    internal class UnsubscriptionRequestContentManager : ContentManagerBase<UnsubscriptionRequestContent, UnsubscriptionResult>
    {
        private readonly IRequestContentEncoder requestContentEncoder;
        private readonly IResponseContentDecoder responseContentDecoder;
        private readonly object @lock = new object();
        /// <summary>
        /// Pending entries map subscription handle to result id; including the same handle twice
        /// keeps the later id, e.g. handle 5 with id 1 and then id 2 leaves 5 mapped to 2.
        /// </summary>
        private readonly Dictionary<long, long> unsubscriptionContent = new Dictionary<long, long>();

        public UnsubscriptionRequestContentManager(IRequestContentEncoder requestContentEncoder,
                                                   IResponseContentDecoder responseContentDecoder,
                                                   IRequestSplitter requestSplitter,
                                                   IAsyncDispatcher asyncDispatcher,
                                                   LoggerCreator loggerCreator)
            : base(requestSplitter, asyncDispatcher, loggerCreator)
        {
            this.requestContentEncoder = requestContentEncoder ?? throw new ArgumentNullException(nameof(requestContentEncoder));
            this.responseContentDecoder = responseContentDecoder ?? throw new ArgumentNullException(nameof(responseContentDecoder));
        }

        /// <exception cref="EncodingErrorException">
        /// An exception has occurred in <see cref="RequestContentEncoder"/>
        /// </exception>
        public override IReadOnlyCollection<EncodedRequestWithHandler> EncodeRequests()
        {
            // The lock keeps Include from adding entries between encoding and the clear below,
            // which would drop them unsent.
            lock (@lock)
            {
                var requests = new List<EncodedRequestWithHandler>();

                // With nothing pending, the returned list is empty and the encoder is not called.
                if (unsubscriptionContent.Count > 0)
                {
                    EncodeRequests(requests);
                    // Clearing after encoding means each entry is handled once, whether it was
                    // encoded or became a bundle error.
                    unsubscriptionContent.Clear();
                }

                return requests;
            }
        }

        public override void Include(UnsubscriptionRequestContent content, long resultId)
        {
            lock (@lock)
            {
                // Writes by index, so a repeated handle overwrites the earlier entry rather than
                // throwing.
                unsubscriptionContent[content.SubscriptionHandle] = resultId;
            }
        }

        /// <exception cref="EncodingErrorException">
        /// An exception has occurred in <see cref="RequestContentEncoder"/>
        /// </exception>
        private void EncodeRequests(ICollection<EncodedRequestWithHandler> requests)
        {
            // One request object is reused for every chunk, and its handle list is cleared at each
            // split; payloadBytes is measured once, on the still empty request.
            var request = new UnsubscriptionRequest();
            int payloadBytes = requestContentEncoder.CalculatePayloadBytes(request);

            var bundleErrors = new List<BundleError<Tuple<long, long>>>();

            var originalRequest = new Dictionary<long, long>();
            foreach (KeyValuePair<long, long> content in unsubscriptionContent)
            {
                // Entries the splitter rejects become an Error-type bundle error carrying their
                // handle and result id, and they are left out of every chunk.
                if (!RequestSplitter.IsEntryValidLength<UnsubscriptionRequest>(payloadBytes, request.subscriptionHandle().Count))
                {
                    var error = BundleError.Create("The specified topic exceeds the maximum size.", ErrorType.Error,
                        new[] {Tuple.Create(content.Key, content.Value)}, AppendContentItemDump, GetResultIdForItem);
                    bundleErrors.Add(error);
                    continue;
                }

                // When the current chunk is full it is encoded first; a new map is needed because
                // the response handler of the encoded chunk keeps the old one.
                if (RequestSplitter.ShouldSplit<UnsubscriptionRequest>(payloadBytes, request.subscriptionHandle().Count))
                {
                    EncodeRequest(originalRequest);
                    originalRequest = new Dictionary<long, long>();
                    request.subscriptionHandle().Clear();
                }

                long subscriptionHandle = content.Key;
                originalRequest.Add(subscriptionHandle, content.Value);
                request.subscriptionHandle().Add(subscriptionHandle);
            }

            // Encodes the last, partly filled chunk; when every entry was rejected, nothing is
            // encoded.
            if (originalRequest.Count > 0)
            {
                EncodeRequest(originalRequest);
            }

            // Bundle errors are handed over only after every chunk has been tried.
            HandleBundleErrors(bundleErrors);

            // Encodes the current contents of request with a handler for originalContent; an
            // EncodingErrorException turns this chunk's entries into one Exception-type bundle
            // error instead of escaping, so later chunks are still tried.
            void EncodeRequest(Dictionary<long, long> originalContent)
            {
                try
                {
                    EncodedRequestWithHandler encoded = requestContentEncoder.EncodeRequest(request,
                        CreateResponseHandler(originalContent),
                        MessageType.UNSUBSCRIPTION_REQUEST);
                    requests.Add(encoded);
                    Logger.Verbose("{0}", request);
                }
                catch (EncodingErrorException ex)
                {
                    var items = Enumerate(originalContent).ToList();
                    var bundleError = BundleError.Create(ex.ToString(), ErrorType.Exception, items, AppendContentItemDump, GetResultIdForItem);
                    bundleErrors.Add(bundleError);
                }
            }
        }

        private IResponseHandler CreateResponseHandler(Dictionary<long, long> requestElements)
        {
            // Binds this chunk's map to the decoder call, which receives ProcessResult and
            // DeliverError as the callbacks for parsed results and for errors.
            return new DelegateResponseHandler((status, prolog, payload, guid) =>
            {
                responseContentDecoder.ProcessResponse<UnsubscriptionResponse, long, long>(requestElements
                    , ProcessResult
                    , DeliverError
                    , status, prolog, payload, guid);
            });
        }

        /// <exception cref="ArgumentException">
        /// A parameter has been passed that is not allowed, null, empty or only whitespace.
        /// </exception>
        private void DeliverError(RequestResult status, Dictionary<long, long> resultIds,
                                  [CanBeNull] RequestGuid guid, string error)
        {
            // Every result id of the chunk gets the same error text, and all of them go out in a
            // single result event.
            IEnumerable<ResultIdAndResult<UnsubscriptionResult>> values =
                resultIds.Values.Select(value => new ResultIdAndResult<UnsubscriptionResult>(value, error));

            RaiseOnResultEvent(status, values.ToSetWrapper(), guid);
        }

        /// <exception cref="ArgumentNullException">
        /// A <see langword="null"/> value is passed to an argument
        /// for which <see langword="null"/> is not a valid value.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// A parameter has been passed that is not allowed, null, empty or only whitespace.
        /// </exception>
        private void ProcessResult(RequestResult status, IDictionary<long, long> subscriptionHandleToResultId,
                                   UnsubscriptionResponse response, [CanBeNull] RequestGuid guid)
        {
            Logger.Verbose("UnsubscriptionResponse = {0}", response);
            var values = Wrapper.Set<ResultIdAndResult<UnsubscriptionResult>>();
            // Each returned handle is mapped back to its result id through ContentManagerUtil;
            // handles it finds no mapping for are logged as warnings and skipped, so they produce
            // no result.
            foreach (UnsubscriptionResult result in response.unsubscriptionResult())
            {
                if (!ContentManagerUtil.GetResultIdAndRemoveMapping(out long resultId, result.subscriptionHandle(),
                    subscriptionHandleToResultId))
                {
                    Logger.Warning("Unexpected subscription handle '{0}' in UnsubscriptionResponse", result.subscriptionHandle());
                    continue;
                }

                values.Add(new ResultIdAndResult<UnsubscriptionResult>(resultId, result));
            }

            // Result ids with no matching entry in the response are not reported by this event.
            RaiseOnResultEvent(status, values, guid);
        }

        private long GetResultIdForItem(Tuple<long, long> pair)
        {
            // Items pair the subscription handle first with the result id second, as built in
            // EncodeRequests and Enumerate.
            return pair.Item2;
        }

        /// <exception cref="ArgumentNullException">
        /// A <see langword="null"/> value is passed to an argument
        /// for which <see langword="null"/> is not a valid value.
        /// </exception>
        private void AppendContentItemDump(StringBuilder sb, Tuple<long, long> pair)
        {
            Precondition.ParameterNotNull(sb, nameof(sb));
            Precondition.ParameterNotNull(pair, nameof(pair));
            AppendContentItemDump(sb, pair.Item1, pair.Item2);
        }

        private static void AppendContentItemDump(StringBuilder sb, long subscriptionHandle, long resultId)
        {
            // Writes one indented block per item, e.g. handle 7 and result id 3 give lines for
            // resultId 3 and subscriptionHandle 7 between braces.
            sb.Append($"    {{{Environment.NewLine}" +
                      $"        \"resultId\": {resultId}{Environment.NewLine}" +
                      $"        \"subscriptionHandle:\": {subscriptionHandle}{Environment.NewLine}" +
                      $"    }}{Environment.NewLine}");
        }

        private static IEnumerable<Tuple<long, long>> Enumerate(Dictionary<long, long> multi)
        {
            // Turns the map into handle and result id tuples, which is the item form used by
            // bundle errors.
            return multi.Select(x => Tuple.Create(x.Key, x.Value));
        }
    }
}
